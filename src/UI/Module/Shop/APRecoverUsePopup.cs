using System.Collections;
using UI.Module.Common.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Shop
{
	/// <summary>
	/// Asks whether to use the chosen stone or AP medicine (datas["recoverItem"]) and shows the count
	/// before and after. IsUse is true only when the player pressed the use button.
	/// </summary>
	public class APRecoverUsePopup : PopupBase
	{
		[SerializeField]
		private Text noteText = null;

		[SerializeField]
		private Text beforeText = null;

		[SerializeField]
		private Text afterText = null;

		public bool IsUse { get; private set; }

		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);
			IsUse = false;
			var item = datas != null ? datas["recoverItem"] as APRecoverItem : null;
			if (item == null)
			{
				return;
			}
			int have = item.GetRecoverItemNum();
			int use = item.GetRecoverItemUseNum();
			string name = item.IsStone() ? Singleton<LocaleTextManager>.Instance.GetText("COIN") : item.GetItem().name;
			noteText.text = string.Format(Singleton<LocaleTextManager>.Instance.GetText("SHOP_AP_RECOVER_USE_CONFIRM_LABEL"), name, use);
			beforeText.text = have.ToString();
			afterText.text = (have - use).ToString();
		}

		public void OnClickUse()
		{
			IsUse = true;
			OnClickClose();
		}

		public void OnClickCancel()
		{
			IsUse = false;
			OnClickClose();
		}
	}
}
