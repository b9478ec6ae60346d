/*
 * Slides the housing menu in and out vertically with iTween. It rests 700 units up on its anchor
 * and moves to y 0 over 0.5 s on show. On hide it moves back and resets to that position once
 * hiding finishes.
 */
using UI;
using System.Collections;
using UnityEngine;

namespace UI.Module.ControllRoom
{
	public class HousingMenuModule : ModuleBase
	{
		public override void Initialize()
		{
			base.Initialize();

			InitialDisplay();
		}

		protected void InitialDisplay()
		{
			this.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0, 700);
		}

		protected override IEnumerator ShowAnimation()
		{
			// Starts the tween and then runs the base animation alongside it. iTween calls
			// onStartCallBack on this object when the move completes.
			iTween.MoveTo(this.gameObject, iTween.Hash("y", 0, "time", 0.5f, "easetype", iTween.EaseType.easeOutQuint, "isAnchors", true, "oncomplete", "onStartCallBack", "oncompletetarget", this.gameObject));

			yield return StartCoroutine(base.ShowAnimation());
		}

		protected override IEnumerator HideAnimation()
		{
			iTween.MoveTo(this.gameObject, iTween.Hash("y", 700f, "time", 0.5f, "easetype", iTween.EaseType.easeOutQuint, "isAnchors", true, "oncomplete", "onStopCallBack", "oncompletetarget", this.gameObject));

			yield return StartCoroutine(base.HideAnimation());
		}

		protected override void OnFinishHide()
		{
			base.OnFinishHide();

			// Restores the offscreen starting position after hiding so the next show slides in
			// again.
			InitialDisplay();
		}
	}
}
