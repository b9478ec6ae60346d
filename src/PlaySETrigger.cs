/*
 * Plays sound effects when its Button is clicked or pressed. A non-interactable button plays the
 * Unselectable sound instead of the configured one.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class PlaySETrigger : PlaySETriggerBase {

    [SerializeField]
    private Button button = null;
    public App.SeId onClickSE = App.SeId.None;
    public App.SeId onPressSE = App.SeId.None;

    public override void OnPointerClick(PointerEventData data) {
        PlaySE(onClickSE);
    }

    public override void OnPointerDown(PointerEventData data) {
        PlaySE(onPressSE);
    }

	public override void PlaySE( App.SeId seId )
	{
        // None means silence for this event, not the Unselectable sound.
        if (seId == App.SeId.None) return;
        if (button == null) {
            base.PlaySE(seId);
        }else if (button.interactable) {
			base.PlaySE(seId);
		}else{
            base.PlaySE(App.SeId.Unselectable);
        }

    }
}
