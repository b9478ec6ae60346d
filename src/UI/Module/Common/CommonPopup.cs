using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Common
{
	/// <summary>
	/// Plain notice popup: a message (datas["MainText"]) and an OK button that closes it.
	/// </summary>
	public class CommonPopup : Popup.PopupBase
	{
		public const string MainTextKey = "MainText";

		[SerializeField]
		protected Text mainText;

		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);
			// A missing or non-string entry leaves the message empty, so text from an earlier
			// showing never carries over.
			mainText.text = datas != null && datas.ContainsKey(MainTextKey) ? datas[MainTextKey] as string : string.Empty;
		}

		public void OnClickOK()
		{
			OnClickClose();
		}
	}
}
