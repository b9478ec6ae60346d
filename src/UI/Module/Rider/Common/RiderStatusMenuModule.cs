/*
 * Status panel that shows one of three views: a rider, an item or an empty message. It hides the
 * other views first and places its detail and change buttons to match. The detail button opens a
 * user-rider popup that is built on first use and kept until Destroy, filled with the current
 * unit, the own user and the protect flag. The change button forwards to ChangeButtonCallback.
 * Item icons load asynchronously from a global atlas, and the item view turns on only when the
 * sprite arrives.
 */
using System.Collections;
using App.Model;
using Resource;
using UI.Module.Base;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.Module.Rider.Common
{
	public class RiderStatusMenuModule : AbstractRiderStatusModule
	{
		[SerializeField]
		private GameObject riderStatus;

		[SerializeField]
		private GameObject itemStatus;

		[SerializeField]
		private GameObject emptyStatus;

		[SerializeField]
		protected  Image itemImage;

		[SerializeField]
		protected  Text itemText;

		[SerializeField]
		private Text titleText;

		[SerializeField]
		private Text emptyText;

		[SerializeField]
		private GameObject detailButton;
	
		[SerializeField]
		private	GameObject changeButton;

		protected UserRiderPopup.UserRiderPopup userRiderPopup;
		protected string defaultEmptyString = string.Empty;
		/// <summary>
		/// This value is inverted into the popup's IsProtectDisable entry when the detail popup
		/// opens.
		/// </summary>
		protected bool isUserRiderPopupProtectButtonEnable = true;

		public UnityAction ChangeButtonCallback { private get; set; }

		/// <summary>
		/// This callback is copied into the popup only when GetUserRiderPopup first creates it, so
		/// setting it later does not reach an existing popup.
		/// </summary>
		public UnityAction UpdateProtectCallback { private get; set; }

		public override void Initialize ()
		{
			base.Initialize ();
			if (detailButton != null) {
				AddBtnEventListener (detailButton, OnDetailButton);
			}
			if (changeButton != null) {
				AddBtnEventListener (changeButton, OnChangeButton);
			}
		}

		public override void Destroy ()
		{
			// The popup belongs to this module and is destroyed with it. Clearing the field lets
			// GetUserRiderPopup build a new one if it is asked again.
			if (userRiderPopup != null) {
				Destroy (userRiderPopup.gameObject);
				userRiderPopup = null;
			}
			base.Destroy ();
		}


		private void AllHide ()
		{
			if (riderStatus != null) {
				riderStatus.SetActive (false);
			}

			if (itemStatus != null) {
				itemStatus.SetActive (false);
			}

			if (emptyStatus != null) {
				emptyStatus.SetActive (false);
			}
		}

		private void SetTitleText (string text)
		{
			if (titleText == null)
				return;

			titleText.text = text;
		}

		protected UserRiderPopup.UserRiderPopup GetUserRiderPopup ()
		{
			if (userRiderPopup == null) {
				userRiderPopup = ModuleFactory.CreateModule<UserRiderPopup.UserRiderPopup> ();
				userRiderPopup.UpdateProtectCallback = UpdateProtectCallback;
			}
			return userRiderPopup;
		}

		public void SetUserRiderPopupProtectEnable (bool enable)
		{
			isUserRiderPopupProtectButtonEnable = enable;
		}

		public virtual void ShowStatus (UserRider unit)
		{
			// With no rider view assigned, the call does nothing and the current view stays as it
			// is.
			if (riderStatus == null)
				return;
			AllHide ();
			riderStatus.SetActive (true);
			UpdateStatus (unit);
			SetButtonDetail ();
			TryLoadModel ();
		}

		public virtual void ShowStatus (Item item)
		{
			if (itemStatus == null)
				return;
			AllHide ();
			// Only itemStatus is null-checked, so titleText, itemText and itemImage must be
			// assigned.
			titleText.text = item.name;
			itemText.text = item.description;
			// The image stays hidden until the new sprite is set, so the previous icon is not
			// shown meanwhile.
			itemImage.enabled = false;

			//アイテムはRiderのAtlasに無いので外出し専用を設ける
			var imgDownload = new ImageDownloadService ();
			// For icon_id 5 the sprite name is icon_5, and the atlas name comes from
			// AtlasNameManager. On error only a warning is logged, and the item view stays hidden.
			StartCoroutine (imgDownload.GetAtlasSprite (ImageBundleType.Global, App.Util.AtlasNameManager.ConvertItemIconAtlasName (item.icon_id), string.Format ("icon_{0}", item.icon_id), 
				(sp)=> {
					if (itemImage != null) {
						itemImage.sprite = sp;
						itemImage.enabled = true;
					}
					itemStatus.SetActive (true);
				}, 
				(errorMessage)=> {
					Debug.LogWarningFormat("load icon error, icon_id = {0}, err msg = {1}", item.icon_id, errorMessage);
				}, false));

		}

		public void SetEmpty (string text = "")
		{
			if (emptyStatus == null)
				return;

			// A null or empty argument falls back to the text given to SetDefaultEmptyString.
			var str = !string.IsNullOrEmpty (text) ? text : defaultEmptyString;
			AllHide ();
			emptyStatus.SetActive (true);
			emptyText.text = str;
			SetTitleText (string.Empty);
			SetButtonType (ButtonType.None);
			ClearModel ();
		}

		public void SetDefaultEmptyString (string str)
		{
			defaultEmptyString = str;
		}

		public void SetButtonDetail ()
		{
			SetButtonType (ButtonType.Detail);
		}

		public void SetButtonChange ()
		{
			SetButtonType (ButtonType.Change);
		}

		public void SetButtonNone ()
		{
			SetButtonType (ButtonType.None);
		}

		public enum ButtonType
		{
			None,
			Detail,
			Change,
		}

		public void SetButtonType (ButtonType type)
		{
			// When Detail is shown alone it sits at x 182. When Change is also shown, detail moves
			// left to x 56, and the change button keeps its own position.
			switch (type) {
			case ButtonType.Detail:
				SetButtonActive (detailButton, true);
				SetButtonActive (changeButton, false);
				SetButtonPosition (detailButton, new Vector3 (182f, -230f));
				break;

			case ButtonType.Change:
				SetButtonActive (detailButton, true);
				SetButtonActive (changeButton, true);
				SetButtonPosition (detailButton, new Vector3 (56f, -230f));
				break;

			case ButtonType.None:
			default:
				SetButtonActive (detailButton, false);
				SetButtonActive (changeButton, false);
				break;
			}
		}

		protected void SetButtonActive (GameObject buttonObj, bool isActive)
		{
			if (buttonObj == null) {
				return;
			}
			buttonObj.SetActive (isActive);
		}

		protected void SetButtonPosition (GameObject buttonObj, Vector3 toPos)
		{
			if (buttonObj == null) {
				return;
			}
			buttonObj.transform.localPosition = toPos;
		}

		protected void TryShowDetailPopup ()
		{
			// With no rider or no unit data behind it, the detail button does nothing.
			if (unit == null || unit.unit == null) {
				return;
			}

			var hashTable = new Hashtable ();
			hashTable.Add (Module.UserRiderPopup.UserRiderPopup.Keys.Rider, unit);
			hashTable.Add (Module.UserRiderPopup.UserRiderPopup.Keys.Unit, unit.unit);
			hashTable.Add (Module.UserRiderPopup.UserRiderPopup.Keys.User, UserData.OwnUser);
			hashTable.Add (Module.UserRiderPopup.UserRiderPopup.Keys.IsProtectDisable, !isUserRiderPopupProtectButtonEnable);

			// The popup title is the unit's name, and the same popup instance is reused on each
			// press.
			Singleton<SceneManager>.Instance.AddPopup (GetUserRiderPopup (), unit.unit.name, null, hashTable);
		}

		public void OnDetailButton ()
		{
			TryShowDetailPopup ();
		}

		public void OnChangeButton ()
		{
			if (ChangeButtonCallback != null) {
				ChangeButtonCallback.Invoke ();
			}
		}
	}
}
