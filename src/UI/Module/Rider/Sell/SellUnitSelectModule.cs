using UI.Module.Rider.Common;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Rider.Sell
{
	/// <summary>
	/// Unit picker for selling that also shows how much cash the current selection sells for.
	/// </summary>
	public class SellUnitSelectModule : UnitSelectModule
	{
		[SerializeField] protected Text cashText;
		protected App.Model.UnitUpdate.Sell sell;

		public void InitializeSell(App.Model.UnitUpdate.Sell s)
		{
			sell = s;
			// sell must be set before Initialize, because UpdateView reads it.
			Initialize();
		}

		public override void UpdateView()
		{
			base.UpdateView();
			if (sell == null || cashText == null)
			{
				return;
			}
			cashText.text = sell.CalcSellCash(this.list.GetSelectUnitList()).ToString();
		}
	}
}
