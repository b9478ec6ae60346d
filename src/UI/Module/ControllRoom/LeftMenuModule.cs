/*
 * Runs the control room's left menu. It links each menu button's click to ChangeViewState and
 * starts on the PowerUp view. It highlights only the button for the current view and asks
 * ControlRoomPackage to show the matching panel. It also slides itself vertically with iTween,
 * resting 750 units up.
 */
using App;
using App.Util;

using System.Collections;
using System.Collections.Generic;

using UI;
using UI.Module;
using UI.Module.ControllRoom;
using UI.Module.Common;
using UI.Parts;

using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.ControllRoom
{
	public class LeftMenuModule : ModuleBase
	{
		[SerializeField]
		private List<ControlRoomMenuButton> menuButtons = null;
		[SerializeField]
		private ControlRoomPackage controlRoomPackage = null;

		/// <summary>
		/// Starts as None, which is the enum's zero value, so the first PowerUp request passes the
		/// same-state check.
		/// </summary>
		private ControlRoomPackage.ViewState currentViewState;

		// Use this for initialization
		void Start()
		{
			if (menuButtons != null && menuButtons.Count > 0)
			{
				foreach (ControlRoomMenuButton _button in menuButtons)
				{
					_button.OnClickControlRoomMenuButton = ChangeViewState;
				}

				// Runs only when buttons are assigned. With an empty list, no panel is chosen
				// here.
				ChangeViewState(ControlRoomPackage.ViewState.PowerUp);
			}

			InitialDisplay();
		}

		protected void InitialDisplay()
		{
			this.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0, 750);
		}

		protected override IEnumerator ShowAnimation()
		{
			iTween.MoveTo(this.gameObject, iTween.Hash("y", 0, "time", 0.5f, "easetype", iTween.EaseType.easeOutQuint, "isAnchors", true, "oncomplete", "onStartCallBack", "oncompletetarget", this.gameObject));

			yield return StartCoroutine(base.ShowAnimation());
		}

		protected override IEnumerator HideAnimation()
		{
			iTween.MoveTo(this.gameObject, iTween.Hash("y", 750f, "time", 0.5f, "easetype", iTween.EaseType.easeOutQuint, "isAnchors", true, "oncomplete", "onStopCallBack", "oncompletetarget", this.gameObject));

			yield return StartCoroutine(base.HideAnimation());
		}

		protected override void OnFinishHide()
		{
			base.OnFinishHide();

			InitialDisplay();
		}

		/// <summary>
		/// Selecting the current view again does nothing. Otherwise, every button is set pushed or
		/// released by comparing its own view state, and only PowerUp shows the power-up panel.
		/// Every other state, such as WallA, shows the housing panel.
		/// </summary>
		public void ChangeViewState(ControlRoomPackage.ViewState changingViewState)
		{
			if (currentViewState == changingViewState)
			{
				return;
			}

			currentViewState = changingViewState;

			if(menuButtons != null && menuButtons.Count > 0)
			{
				foreach (ControlRoomMenuButton _button in menuButtons)
				{
					_button.ChangeState(_button.GetViewState() == currentViewState);
				}
			}

			if (currentViewState == ControlRoomPackage.ViewState.PowerUp)
			{
				controlRoomPackage.ShowPowerUpView();
			}
			else
			{
				controlRoomPackage.ShowHousingView();
			}
		}
	}
}
