using System.Collections;
using App;
using App.Service;
using UI.Module.Common.Popup;
using UI.Parts.Common.Icon;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Shop
{
	/// <summary>
	/// Confirms buying one shop item (datas "UserShop", "PurchaseStatusText", "PurchaseAvailable").
	/// The purchase request pays with the item's currency, stores what was bought and hands the
	/// result to the shop screen; a refused request closes the popup with the shop's error.
	/// </summary>
	public class ShopPurchaseConfirmPopup : PopupBase
	{
		[SerializeField]
		protected IconBase icon;

		[SerializeField]
		protected Text nameText;

		[SerializeField]
		protected Text priceText;

		[SerializeField]
		protected Text statusText;

		[SerializeField]
		protected Button purchaseButton;

		[HideInInspector]
		public ShopPackage shopPackage;

		protected App.Model.UserShop userShop;

		private bool isRequest;

		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);
			isRequest = false;
			userShop = datas["UserShop"] as App.Model.UserShop;
			statusText.text = datas["PurchaseStatusText"] as string;
			bool available = datas.ContainsKey("PurchaseAvailable") && (bool)datas["PurchaseAvailable"];
			icon.SetIcon(userShop);
			nameText.text = userShop.name;
			priceText.text = userShop.price.ToString();
			purchaseButton.interactable = available && HasEnoughPrice();
		}

		/// <summary>
		/// 支払う通貨が足りているか
		/// </summary>
		protected bool HasEnoughPrice()
		{
			var user = UserData.OwnUser;
			if (userShop.IsUseFriendPoint())
			{
				return user.friend_point >= userShop.price;
			}
			if (userShop.IsMedal())
			{
				return user.medal >= userShop.price;
			}
			if (userShop.IsPayCoinOnly())
			{
				return user.pay_coin >= userShop.price;
			}
			return user.coin >= userShop.price;
		}

		public void OnClickPurchase()
		{
			if (isRequest || userShop == null)
			{
				return;
			}
			isRequest = true;
			StartCoroutine(PurchaseRoutine());
		}

		private IEnumerator PurchaseRoutine()
		{
			purchaseButton.interactable = false;
			var service = new ShopService();
			yield return StartCoroutine(service.RequestPurchase(userShop));
			var response = service.ResponseShopItemPurchase;
			if (response == null || response.IsError)
			{
				// The shop reloads its list when its error popup closes.
				if (response != null && response.IsErrorReturn)
				{
					OnClickClose();
					shopPackage.ShowErrorExpired();
				}
				isRequest = false;
				yield break;
			}

			var user = UserData.OwnUser;
			user.UpdateCoins(response.coin, response.free_coin, response.pay_coin);
			user.friend_point = response.friend_point;
			user.medal = response.medal;
			if (response.response != null)
			{
				Receivable.Receive(response.response);
			}
			UserData.NotifyChangeOwnUser();

			OnClickClose();
			shopPackage.ShowResultPopup(userShop);
		}
	}
}
