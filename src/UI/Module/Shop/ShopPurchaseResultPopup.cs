/*
 * Shows the bought shop item's icon and a localized message made by putting the item's name into
 * the SHOP_PURCHASE_RESULT text; the OK button only closes the popup.
 */
using System.Collections;
using UI.Module.Common.Popup;
using UI.Parts.Common.Icon;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Shop
{
	/// <summary>
	/// After a purchase: what was bought (datas["UserShopItem"]).
	/// </summary>
	public class ShopPurchaseResultPopup : PopupBase
	{
		[SerializeField]
		private IconBase icon = null;

		[SerializeField]
		private Text messageText = null;

		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);
			var userShop = datas != null ? datas["UserShopItem"] as App.Model.UserShop : null;
			// With no datas or no UserShop under the key, the icon and message keep whatever they
			// showed before.
			if (userShop == null)
			{
				return;
			}
			icon.SetIcon(userShop);
			messageText.text = string.Format(Singleton<LocaleTextManager>.Instance.GetText("SHOP_PURCHASE_RESULT"), userShop.name);
		}

		public void OnClickOK()
		{
			OnClickClose();
		}
	}
}
