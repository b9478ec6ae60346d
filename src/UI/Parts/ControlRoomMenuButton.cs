/*
 * Menu button that carries a ViewState and swaps between a released image and a pushed image.
 * Awake starts it released. OnClickEvent marks it pushed and then passes its ViewState to the
 * assigned callback. LeftMenuModule then sets the final pushed state of every button. Image
 * references that are not assigned are skipped.
 */
using App;
using App.Util;

using System;

using UI;

using UnityEngine;
using UnityEngine.UI;

namespace UI.Parts
{
	public class ControlRoomMenuButton : MonoBehaviour
	{
		[SerializeField]
		private ControlRoomPackage.ViewState viewState = ControlRoomPackage.ViewState.None;
		[SerializeField]
		private Transform releaseImage = null;
		[SerializeField]
		private Transform pushImage = null;

		public Action<ControlRoomPackage.ViewState> OnClickControlRoomMenuButton = null;

		void Awake()
		{
			if(releaseImage != null)
			{
				releaseImage.gameObject.SetActive(true);
			}
			if(pushImage != null)
			{
				pushImage.gameObject.SetActive(false);
			}
		}

		public ControlRoomPackage.ViewState GetViewState()
		{
			return viewState;
		}

		public void ChangeState(bool pushed)
		{
			if(releaseImage != null)
			{
				releaseImage.gameObject.SetActive(!pushed);
			}
			if(pushImage != null)
			{
				pushImage.gameObject.SetActive(pushed);
			}
		}

		public void OnClickEvent()
		{
			// Shows the pushed image at once. If the callback changes the view, it also updates
			// this button's state.
			ChangeState(true);

			if (OnClickControlRoomMenuButton != null)
			{
				OnClickControlRoomMenuButton(viewState);
			}
		}

		void Destroy()
		{
			if (OnClickControlRoomMenuButton != null)
			{
				OnClickControlRoomMenuButton = null;
			}
		}
	}
}
