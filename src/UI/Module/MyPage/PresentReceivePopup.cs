/*
 * Shows the result of receiving one present: the received item's display name above a localized
 * result line, set by InitResult before the popup is added.
 */
using App.Model;
using System;
using System.Text.RegularExpressions;
using UI.Module.Common.Popup;
using UI.Parts;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.MyPage
{
public class PresentReceivePopup : PopupBase
{
	protected Present presentModel;
	[SerializeField]
	protected Text resultText;

	public override void Initialize()
	{
		base.Initialize();
	}

	public void InitResult(App.IReceivable receivable)
	{
		if (resultText == null)
		{
			Debug.LogError("not found require members");
			return;
		}

		string name;
		// Only the exact UnitReceivable type uses its name, with each "#n" turned into a line
		// break; all other types use GetTitle.
		if (receivable.GetType() == typeof(App.UnitReceivable))
		{
			name = Regex.Replace(receivable.GetName(), @"#n", "\n");
		}
		else
		{
			name = receivable.GetTitle();
		}

		resultText.text = string.Format("{0}\n{1}",
			name,
		    Singleton<LocaleTextManager>.Instance.GetText("PRESENT_RECEIVE_RESULT_ONE"));
	}

	public void OnClickConfirm()
	{
		Hide();
	}
}

}
