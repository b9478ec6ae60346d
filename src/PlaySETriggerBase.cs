/*
 * Receives pointer click and press events and plays sound effects through the SoundManager
 * singleton. The event handlers are empty here for subclasses to override. Awake initializes at
 * once if GameManager is ready and otherwise defers Initialize to its initialization callback.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public class PlaySETriggerBase : MonoBehaviour, IPointerClickHandler, IPointerDownHandler {

    protected Action<int> onClick;
    protected Action<int> onPress;
    protected App.SoundManager soundManager = null;
    protected bool isInitialized = false;

    protected virtual void Awake () {

        if (Singleton<GameManager>.Instance.IsInitilaized == false) {
            Singleton<GameManager>.Instance.OnInitializedCallback += Initialize;
        }
        else {
            Initialize();
        }
    }

    public void Initialize () {

        this.soundManager = Singleton<App.SoundManager>.Instance;
        this.isInitialized = true;
    }

    public virtual void OnPointerClick(PointerEventData data)
    {
    }

    public virtual void OnPointerDown(PointerEventData data)
    {
    }

    public virtual void PlaySE(App.SeId seId) {

        // Sounds requested before initialization are dropped silently rather than queued.
        if (!this.isInitialized) {
            return;
        }
        this.soundManager.PlaySE(seId);
    }
}
