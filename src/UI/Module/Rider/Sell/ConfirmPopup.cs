/*
 * Sell confirmation popup. It lists the units being sold and shows the gold gained, the gold
 * before and the gold after. It runs a sell coroutine before closing.
 */
using static App.Data;
using App.Model.UnitUpdate;
using System;
using System.Collections;
using UI.Module.Common.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Rider.Sell
{
	public class ConfirmPopup : PopupBase
	{
		public enum HashTableKeys
		{
			Sell
		}

		[SerializeField]
		private Transform listParent;

		[SerializeField]
		private Button sellButton;

		[SerializeField]
		private Button closeButton;

		[SerializeField]
		private Text sellGold;

		[SerializeField]
		private Text beforeGold;

		[SerializeField]
		private Text afterGold;

		[SerializeField]
		private Text noticeText;

		[SerializeField]
		protected UnitMaterialListController list;

		public Func<IEnumerator> SellButtonCallBack
		{
			private get;
			set;
		}

		public override void Initialize()
		{
			base.Initialize();
			this.list.Initialize();
			this.list.onClickNode = new ListController<UnitMaterial>.OnClickNode(this.OnClickListNode);
			this.SetActiveButtons(true);
		}

		public override void UpdateView(Hashtable datas)
		{
			// The view changes only when a Sell object is passed under the Sell key.
			if (datas == null || !datas.ContainsKey(ConfirmPopup.HashTableKeys.Sell))
			{
				return;
			}
			App.Model.UnitUpdate.Sell sell = datas[ConfirmPopup.HashTableKeys.Sell] as App.Model.UnitUpdate.Sell;
			if (sell == null)
			{
				return;
			}
			this.list.CreateList(sell.GetList());
			this.sellGold.text = string.Format(Singleton<LocaleTextManager>.Instance.GetText("UNIT_SELL_CONFIRM_POPUP_TOTAL"), sell.CalcSellCash().ToString());
			this.beforeGold.text = UserData.OwnUser.cash.ToString();
			// If the sale would go past the cash cap, the cap value from user_cash_max is shown in
			// red.
			if (!UserData.OwnUser.CanAddCash(sell.CalcSellCash()))
			{
				this.afterGold.text = Constant.GetIntValue("user_cash_max", 0).ToString();
				this.afterGold.color = Color.red;
			}
			else
			{
				this.afterGold.text = (UserData.OwnUser.cash + sell.CalcSellCash()).ToString();
			}
			this.SetActiveButtons(true);
		}

		public void OnClickSell()
		{
			base.StartCoroutine(this.OnClickSellRoutine());
		}

		protected IEnumerator OnClickSellRoutine()
		{
			// Both buttons stay disabled while the sell callback runs, so repeat taps are ignored.
			// Only Initialize and UpdateView turn them back on.
			this.SetActiveButtons(false);
			if (this.SellButtonCallBack != null)
			{
				yield return base.StartCoroutine(this.SellButtonCallBack());
			}
			base.OnClickClose();
			yield break;
		}

		public void OnClickListNode(int id)
		{
		}

		protected void SetActiveButtons(bool isActive)
		{
			this.sellButton.interactable = isActive;
			this.closeButton.interactable = isActive;
		}
	}
}
