/*
 * Debug tool top screen package whose OnCreate only runs the base creation and whose OnStart
 * starts a coroutine that waits for the end of the frame before asking the scene manager for the
 * title scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DebugToolTopPackage : PackageBase
{
    [SerializeField]
    private GameObject uiRoot;

    // -------------------------------------------------
    
    [SerializeField]
    private Slider gamesSpeedSlider;
    [SerializeField]
    private Text gamesSpeedText;

    private const float defaultGameSpeed = 1f;

    // -------------------------------------------------

    [SerializeField]
    private Text uidText;

    [SerializeField]
    private Text guidText;

    [SerializeField]
    private Text dispUIDText;

    // -------------------------------------------------
    
    public DebugToolTopPackage() 
        : base()
    {
    }

    public override IEnumerator OnCreate()
    {
        yield return StartCoroutine(base.OnCreate());
    }

    public override void OnStart()
    {
        base.OnStart();
        // Run as a coroutine so OnStart returns before the transition is requested.
        StartCoroutine(TransitionTitle());
    }

    /// <summary>
    /// タイトル遷移 (むりやり１フレーム待たないとバグる)
    /// </summary>
    private IEnumerator TransitionTitle()
    {
        // Resumes after the current frame has finished rendering, not at the start of the next
        // frame.
        yield return new WaitForEndOfFrame();
        Singleton<SceneManager>.Instance.NextScene(SceneLabel.Title, true);
    }
}
