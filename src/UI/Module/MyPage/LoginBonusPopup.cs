/*
 * Shows a popup with one reward node per login bonus entry and a title chosen by bonus type.
 * UpdateView opens the popup, stores the type and destroys the nodes from any earlier call. It
 * then instantiates the prefab into the container at the same index as each entry. OnFinishShow
 * reads the stored type to set the localized title once showing finishes, and GetLoginBonusType
 * returns it.
 */
using System.Collections.Generic;
using UI.Module.Common.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.MyPage
{
	public class LoginBonusPopup : PopupBase
	{
		[SerializeField]
		private Text loginBonusTypeText;

		[SerializeField]
		private List<Transform> rewardContainers;

		[SerializeField]
		private GameObject loginBonusRewardPrefab;

		private App.Model.LoginBonus.Type loginBonusType;
		private List<LoginBonusRewardNode> loginBonusRewardNodes = new List<LoginBonusRewardNode>();
		
		public void UpdateView(App.Model.LoginBonus.Type loginBonusType, List<App.Model.LoginBonus> loginBonusList)
		{
			ShowPopup();
			
			this.loginBonusType = loginBonusType;

			foreach (var node in loginBonusRewardNodes)
			{
				if (node != null && node.gameObject != null)
					Destroy(node.gameObject);
			}
			loginBonusRewardNodes.Clear();

			for (int i = 0; i < loginBonusList.Count; i++)
			{
				var loginBonus = loginBonusList[i];
				// Entry i always goes to container i, so a null entry leaves its container empty
				// and entries past the last container are dropped: 7 entries with 5 containers
				// give 5 nodes.
				if (loginBonus == null || i >= rewardContainers.Count) continue;

				// generate loginbonus node
				var loginBonusRewardGameObject = Object.Instantiate(loginBonusRewardPrefab) as GameObject;
				loginBonusRewardGameObject.transform.SetParent(rewardContainers[i], true);
				// Zeroing the local position and setting unit scale after parenting puts the node
				// at the container's origin, whatever the prefab's world transform was.
				loginBonusRewardGameObject.transform.localPosition = Vector3.zero;
				loginBonusRewardGameObject.transform.localScale = new Vector3(1, 1, 1);

				var loginBonusRewardNode = loginBonusRewardGameObject.GetComponent<LoginBonusRewardNode>();
				loginBonusRewardNodes.Add(loginBonusRewardNode);
				loginBonusRewardNode.UpdateView(loginBonus);
			}
		}

		public App.Model.LoginBonus.Type GetLoginBonusType()
		{
			return loginBonusType;
		}

		public void OnClickSkipButton()
		{
			OnClickClose();
		}

		protected override void OnFinishShow()
		{
			// A type without a case leaves the title text unchanged.
			switch (loginBonusType)
			{
				case App.Model.LoginBonus.Type.Start:
					loginBonusTypeText.text = Singleton<GameManager>.Instance.LocaleTextManager.GetText("LOGIN_BONUS_START");
					break;
				case App.Model.LoginBonus.Type.Monthly:
					loginBonusTypeText.text = Singleton<GameManager>.Instance.LocaleTextManager.GetText("LOGIN_BONUS_MONTHLY");
					break;
				case App.Model.LoginBonus.Type.Event:
					loginBonusTypeText.text = Singleton<GameManager>.Instance.LocaleTextManager.GetText("LOGIN_BONUS_EVENT");
					break;
				case App.Model.LoginBonus.Type.SpecialDay:
					loginBonusTypeText.text = Singleton<GameManager>.Instance.LocaleTextManager.GetText("LOGIN_BONUS_SPECIAL_DAY");
					break;
			}
		}

		private void ShowPopup()
		{
			gameObject.SetActive(true);
			Show();
		}
	}
}
