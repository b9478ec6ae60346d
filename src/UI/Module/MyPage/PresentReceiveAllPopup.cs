/*
 * Shows the result of a receive-all as a list of receivables under a summary subtitle. InitList
 * rebuilds the list with node clicks turned off, UpdateView sets the subtitle and window height,
 * and OnClickConfirm hides the popup and empties the list.
 */
using App.Model;
using App.Service;
using UI.Module.Common.Popup;
using UI.Parts;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.MyPage
{
public class PresentReceiveAllPopup : PopupBase
{
	[SerializeField]
	private ReceivableListController listController;
	[SerializeField]
	private Text subTitle;

	public enum Keys
	{
		HasCantReceive
	}

	protected PresentService service;

	public override void Initialize()
	{
		base.Initialize();

		if (listController != null)
		{
			listController.Initialize();
		}
	}

	public override void UpdateView(System.Collections.Hashtable datas)
	{
		var hasCantReceive = false;
		// The flag is optional and defaults to false; when it is true, an extra line is appended
		// and the window height grows from 449 to 505 with the width kept.
		if (datas.Contains(Keys.HasCantReceive))
		{
			hasCantReceive = (bool)datas[Keys.HasCantReceive];
		}

		subTitle.text = Singleton<LocaleTextManager>.Instance.GetText("PRESENT_RECEIVE_RESULT_ALL");
		if (hasCantReceive)
		{
			subTitle.text += System.Environment.NewLine +
				Singleton<LocaleTextManager>.Instance.GetText("PRESENT_RECEIVE_RESULT_ALL_OVER");

			SetWindowSize(new Vector2(contentTopRect.sizeDelta.x, 505f));
		}
		else
		{
			SetWindowSize(new Vector2(contentTopRect.sizeDelta.x, 449f));
		}
	}

	public void InitList(System.Collections.Generic.List<App.IReceivable> list)
	{
		listController.onClickNode = null;
		listController.RemoveAll();
		listController.CreateList(list);
	}

	public void OnClickConfirm()
	{
		Hide();
		listController.RemoveAll();
	}
}

}

/// <summary>
/// Non-generic subclass that fixes the item type to IReceivable for the listController field.
/// </summary>
public class ReceivableListController : ListController<App.IReceivable>
{
}
