/*
 * Shows the unit slot extension offer: current and resulting slot counts, the coin cost and a buy
 * button. UpdateView reads the slots and cost per purchase from constants, each defaulting to 0,
 * and enables the button only when CanExpandMaxUnit is true. OnClickExtendButton sends the
 * request, or calls OnRequirePayment when coins fall short. A successful response updates the
 * user's coins and max_unit, notifies listeners, calls OnSuccessDeckExtend and closes the popup.
 */
using System.Collections;
using System.Collections.Generic;
using UI.Module.Common.Popup;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace UI.Parts
{
	public class DeckExtendPopup : PopupBase
	{
		public enum Keys
		{
			Info
		}

		[SerializeField]
		private Text contentText;
		[SerializeField]
		private Text beforeDeckSlots;
		[SerializeField]
		private Text afterDeckSlots;
		[SerializeField]
		private Text costButtonText;
		[SerializeField]
		private Button extendButton;
		[SerializeField]
		private Text extendButtonText;
		[SerializeField]
		private Image extendButtonImage;

		public System.Action OnSuccessDeckExtend;
		public System.Action OnRequirePayment;

		int deckExtendSlots;
		int deckExtendCost;

		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);

			// A non-empty Info string from the caller replaces the body text computed below.
			var correspondMessage = datas != null ? datas[Keys.Info] as string : null;

			var cantExpand = UserData.OwnUser.CanExpandMaxUnit();

			deckExtendSlots = App.Data.Constant.GetIntValue("shop_extend_unit_num",0);
			deckExtendCost = App.Data.Constant.GetIntValue("shop_extend_unit_coin",0);

			var cur = UserData.OwnUser.max_unit;
			// With max_unit 100 and 10 slots per purchase the counts read 100 and 110; when no
			// expansion is possible, both read the current value.
			var add = cantExpand ? UserData.OwnUser.max_unit + deckExtendSlots : cur;

			string text = cantExpand ? 
				string.Format(Singleton<LocaleTextManager>.Instance.GetText("SHOP_DECK_EXTEND_SLOTS"), deckExtendCost) : 
				Singleton<LocaleTextManager>.Instance.GetText("SHOP_DECK_EXTEND_SLOTS_MAX");

			if (!string.IsNullOrEmpty(correspondMessage))
			{
				text = correspondMessage;
			}

			Title = Singleton<LocaleTextManager>.Instance.GetText("SHOP_DECK_EXTEND_POPUP_TITLE");
			costButtonText.text = "x" + deckExtendCost;
			beforeDeckSlots.text = cur.ToString();
			afterDeckSlots.text = add.ToString();

			contentText.text = text;

			extendButton.interactable = cantExpand;
			extendButtonText.color = extendButton.interactable ? Color.white : App.Colors.Disable;
			costButtonText.color = extendButton.interactable ? Color.white : App.Colors.Disable;
			extendButtonImage.color = extendButton.interactable ? Color.white : App.Colors.Disable;

		}

		public void OnClickExtendButton()
		{
			// The cost compared here is the one read at the last UpdateView.
			if (UserData.OwnUser.coin >= deckExtendCost)
			{
				StartCoroutine(RequestExtendMaxUnitNum());
			}
			else
			{
				if (OnRequirePayment != null)
					OnRequirePayment();
			}
		}

		IEnumerator RequestExtendMaxUnitNum()
		{
			var shopService = new App.Service.ShopService();
			yield return shopService.RequestExtendMaxUnitNum();
			var response = shopService.ResponseExtendMaxUnit;
			
		    // On error the popup closes without touching user data.
		    if (response == null || response.IsError)
		    {
				OnClickClose();
				Debug.LogError("[RequestExtendMaxUnitNum] Response error ");
		        yield break;
		    }

		    // コイン更新
	        UserData.OwnUser.UpdateCoins(response.coin, response.free_coin, response.pay_coin);
	        UserData.OwnUser.max_unit = response.max_unit;
	        UserData.NotifyChangeOwnUser();

		    // 購入完了の通知
	        if (OnSuccessDeckExtend != null)
	        {
				OnSuccessDeckExtend();
	        }

			OnClickClose();
		}
	}
}
