/*
 * Popup that shows the owned unit count against max_unit through a localized format string. Its
 * extend button fires OnDeckExtend and then closes the popup.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using App;
using UI.Module.Common.Popup;

namespace UI.Parts
{
	public class DeckExtendResultPopup : PopupBase
	{

		[SerializeField]
		UnityEngine.UI.Text unitCountText;

		public Action OnDeckExtend;

		public override void UpdateView (Hashtable datas)
		{
			base.Initialize (datas);

			// The current unit count and max_unit are passed as format arguments 0 and 1.
			this.unitCountText.text = string.Format (GameManager.Instance.LocaleTextManager.GetText ("SHOP_DECK_EXTEND_SLOTS_CONFIRM"),
				UserData.OwnUser.GetUnitNum (), 
				UserData.OwnUser.max_unit);
		}

		public void OnClickDeckExtendButton(){
			if (this.OnDeckExtend != null)
				this.OnDeckExtend ();
			this.OnClickClose ();
		}


	}
}
