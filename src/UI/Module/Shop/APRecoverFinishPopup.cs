using System.Collections;
using UI.Module.Common.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Shop
{
	/// <summary>
	/// Tells the player AP was recovered, with the AP now held.
	/// </summary>
	public class APRecoverFinishPopup : PopupBase
	{
		[SerializeField]
		private Text apText = null;

		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);
			apText.text = UserData.OwnUser.ap.ToString();
		}

		public void OnClickOK()
		{
			OnClickClose();
		}
	}
}
