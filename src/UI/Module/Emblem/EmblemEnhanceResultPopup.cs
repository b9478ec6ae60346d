/*
 * Shows the outcome of an enhancement: UpdateView takes the emblem and a result string from the
 * table, picks the success text for "1" and the failure text for any other value, then draws the
 * emblem node. The confirm button only hides the popup.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UI.Parts;
using App.Model;

using UI.Module.Common.Popup;

namespace UI.Module.Emblem
{
	public class EmblemEnhanceResultPopup : PopupBase
	{
		[SerializeField]
		private EmblemListNode emblemNode;
		
		[SerializeField]
		private Text resultText;
		
		[SerializeField]
		private Button confirmButton;
		
		public enum Keys
		{
			UserEmblem,
			Result,
		}
		
		public override void Initialize ()
		{
			base.Initialize ();
			confirmButton.onClick.AddListener(OnConfirm);
		}
		
		public override void UpdateView (Hashtable datas)
		{
			UserEmblem userEmblem = datas[Keys.UserEmblem] as UserEmblem;
			if (userEmblem == null)
			{
				Debug.LogError("userEmblem is null.");
				return;
			}
			
			// A missing key and a non-string value both yield null, which counts as empty and
			// stops drawing.
			string result = datas[Keys.Result] as string;
			if (string.IsNullOrEmpty(result))
			{
				Debug.LogError("result is null or empty.");
				return;
			}
			
			if (result == "1")
			{
				resultText.text = Singleton<LocaleTextManager>.Instance.GetText("EMBLEM_ENHANCE_SUCCESS");
			}
			else
			{
				resultText.text = Singleton<LocaleTextManager>.Instance.GetText("EMBLEM_ENHANCE_FAILURE");
			}
			
			emblemNode.Draw(userEmblem, true);
		}
		
		#region COMMON
		private void OnConfirm()
		{
			Hide();
		}
		#endregion
	}
}
