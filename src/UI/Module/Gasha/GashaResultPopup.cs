/*
 * Popup that lists the units from a normal draw, with the result count in its title. The results
 * come from datas under Keys.GashaResults. After the show animation they become a model list, and
 * the scrollbar is shown only when there are more than ten. Clicking a result opens a reusable
 * UserRiderPopup for that rider. If the user asks to draw again there, this popup records
 * gashaAgain and closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using App.Model;
using UI.Module.Common.Popup;
using UI.Module.UserRiderPopup;

namespace UI.Module.Gasha {
	public class GashaResultPopup : GashaResultPopupBase {
		private const int HideScrollbarLimit = 10;
		
		public enum Keys {
			GashaResults,
		}

		public enum AgainCostType {
			Stone,
			Thicket,
			Friend,
		}

		[SerializeField]
		private ModelListController listcontroller;
		[SerializeField]
		private GameObject content;
		[SerializeField]
		private GameObject scrollBar;
		[SerializeField]
		private Text title;

		private List<App.Model.GashaResult> gashaResults;
		private UserRiderPopup.UserRiderPopup userRiderPopup;

		public override void Initialize()
		{
			if (IsInitialize){
				return;
			}
			base.Initialize();

			listcontroller.onClickNode = OnClickGashaResult;
		}

		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);

			// The as cast gives null for another type, and the Count read below then throws.
			gashaResults = datas[Keys.GashaResults] as List<App.Model.GashaResult>;
			SetActiveAgain(isGashaExist);

			gashaAgain = false;
			ShowFinishCallBack = ShowFinish;

			// The localized title is a format string that receives the result count as its first
			// argument.
			title.text = string.Format(Singleton<LocaleTextManager>.Instance.GetText("GASHA_RESULT_TITLE"), gashaResults.Count);
		}

		private void ShowFinish () {
			scrollBar.SetActive(gashaResults.Count > HideScrollbarLimit);
			listcontroller.CreateList(new List<ModelBase>(gashaResults.ToArray()));
		}

		public void OnClickGashaResult (int clickPos) {
			// clickPos is 1-based, so a click at 1 shows gashaResults[0].
			int pos = clickPos-1;
			ShowUserRiderPopup(gashaResults[pos].rider);
		}

		public void ShowUserRiderPopup(UserRider userRider){
			if (userRiderPopup == null){
				userRiderPopup = ModuleFactory.CreateModule<UserRiderPopup.UserRiderPopup>();
			}
			var popupData = new Hashtable();
			popupData.Add(UserRiderPopup.UserRiderPopup.Keys.Rider, userRider);
			popupData.Add(UserRiderPopup.UserRiderPopup.Keys.Unit, userRider.unit);
			popupData.Add(UserRiderPopup.UserRiderPopup.Keys.User, UserData.OwnUser);
			popupData.Add(UserRiderPopup.UserRiderPopup.Keys.IsFromGashaResult, true);
			popupData.Add(UserRiderPopup.UserRiderPopup.Keys.CanGashaAgain, isGashaExist);
			Singleton<SceneManager>.Instance.AddPopup(userRiderPopup, userRider.unit.name, UserRiderPopupClose, popupData);
		}

		private void UserRiderPopupClose (PopupBase popupBase) {
			// The popup only closes when the rider popup requested another draw; otherwise it
			// stays open.
			if (userRiderPopup.GashaAgain) {
				gashaAgain = true;
				base.OnClickClose();
			}
		}

		private int GetItemCount(long key) {
			App.Model.UserItem item = UserData.Item.FindById(key);
			// Returns -1 when the item is not owned, so that case can be told apart from a count
			// of 0.
			return item == null ? -1 : item.count;
		}	

		protected override void OnDestroy()
		{
			// The rider popup is created lazily and owned by this popup, so it is destroyed here.
			if (userRiderPopup != null && userRiderPopup.gameObject != null){
				Destroy(userRiderPopup.gameObject);
				userRiderPopup = null;
			}
			base.OnDestroy();
		}
	}
}
