using System;
using System.Collections;
using App.Model;
using UI.Module.Common.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Shop
{
	/// <summary>
	/// Lets the player pick the unit a start-dash choice item gives: every unit offered for start
	/// dash now. Choosing one hands it to onSelectUnit (the shop then asks to confirm the purchase).
	/// </summary>
	public class ShopStartDashUnitPopup : PopupBase
	{
		[SerializeField]
		private ScrollListController listController = null;

		[SerializeField]
		private Button selectButton = null;

		public Action<Unit> onSelectUnit;

		private Unit selected;
		private bool isListInitialized;

		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);
			selected = null;
			selectButton.interactable = false;
			var units = App.Data.Unit.GetList().FindAll(u => u.ForStartdash());
			if (!isListInitialized)
			{
				isListInitialized = true;
				listController.Initialize(units);
				listController.onSelectNode = OnSelectNode;
			}
			else
			{
				listController.UpdateList(units);
			}
		}

		private void OnSelectNode(int index, object data, ScrollListNode node)
		{
			selected = data as Unit;
			selectButton.interactable = selected != null;
		}

		public void OnClickSelect()
		{
			if (selected == null || onSelectUnit == null)
			{
				return;
			}
			onSelectUnit(selected);
		}
	}
}
