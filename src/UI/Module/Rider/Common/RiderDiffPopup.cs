/*
 * Popup that compares a rider's base status with its estimated status after an update and lets the
 * user confirm. UpdateView reads a button label and an UpdateBase from the hashtable under the
 * ButtonText and UpdateData keys. It fills one module from the update's base and the other from
 * its estimate, and it enables the confirm button only when the update can be applied. Pressing
 * the button calls ConfirmButtonCallBack if one is set.
 */
using System.Collections;
using App.Model;
using App.Model.UnitUpdate;
using UI.Module.Common.Popup;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.Module.Rider.Common
{
	public class RiderDiffPopup : PopupBase
	{
		public const string UpdateData = "UpdateData";
		public const string ButtonText = "ButtonText";

		[SerializeField]
		protected Button updateButton;

		[SerializeField]
		protected Text updateButtonText;
		[SerializeField]
		protected RiderStatusMenuModule baseUnitStatus;
		[SerializeField]
		protected UpdateRiderStatusMenuModule updateUnitStatus;

		public UnityAction ConfirmButtonCallBack { private get; set; }

		public override void Initialize ()
		{
			base.Initialize ();
			baseUnitStatus.Initialize ();
			updateUnitStatus.Initialize ();
			// The detail popup of the updated module opens with IsProtectDisable set to true,
			// because this flag is inverted there.
			updateUnitStatus.SetUserRiderPopupProtectEnable (false);
			baseUnitStatus.SetButtonType (RiderStatusMenuModule.ButtonType.Detail);
			updateUnitStatus.SetButtonType (RiderStatusMenuModule.ButtonType.Detail);

			AddBtnEventListener (updateButton.gameObject, OnConfirmButton);
		}

		public override void Destroy ()
		{
			if (baseUnitStatus != null) {
				baseUnitStatus.Destroy ();
				Destroy (baseUnitStatus.gameObject);
			}

			if (updateUnitStatus) {
				updateUnitStatus.Destroy ();
				Destroy (updateUnitStatus.gameObject);
			}

			base.Destroy ();
		}

		public override void UpdateView (Hashtable dataParams)
		{
			// The label is set before the checks below, so it changes even when the update is not
			// ready or has nothing to show.
			updateButtonText.text = dataParams [ButtonText] as string;

			UpdateBase update = dataParams [UpdateData] as UpdateBase;
			if (update == null || !update.IsReady () || !update.HasUpdate ())
				return;

			baseUnitStatus.SetUnit (update.GetBase (), true);
			updateUnitStatus.SetUpdateData (update);

			updateButton.interactable = update.CanUpdate ();
			// A disabled button also gets the disabled text colour.
			updateButtonText.color = updateButton.interactable ? Color.white : App.Colors.Disable;
		}

		public void SetUpdateProtectCallback (UnityAction callback)
		{
			baseUnitStatus.UpdateProtectCallback = callback;
		}

		private void OnConfirmButton ()
		{
			if (ConfirmButtonCallBack != null) {
				ConfirmButtonCallBack.Invoke ();
			}
		}
	}
}
