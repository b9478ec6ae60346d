/*
 * Fills the note text with a localized format string and the item's UnitEnhanceItemMax value.
 */
using App;
using System.Collections;
using UI.Module.Common.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Common.Popup
{
	public class UnitEnhanceItemMaxPopup : PopupBase
	{
		[SerializeField]
		private Text noteText;

		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);

			noteText.text = string.Format(Singleton<LocaleTextManager>.Instance.GetText("UNIT_ENHANCE_ITEM_MAX_NOTE"), App.Data.Item.UnitEnhanceItemMax);
		}
	}
}
