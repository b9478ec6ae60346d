/*
 * Lists the user's presents in a tabbed scroll list and lets the user receive one present, or
 * every present in the current tab, through PresentService. The full server list is fetched once
 * into listCache and filtered by tab on each change. It is dropped after a receive-all and when
 * the popup finishes hiding, which forces a fresh request. The isInputDisabled flag serializes
 * actions: a receive or close sets it, and it clears when the request returns or when the popup
 * that action opened closes. Helper popups are created on first need and destroyed in
 * OnHideFinishCallBack.
 */
using App.Model;
using App.Service;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UI.Module.Common;
using UI.Module.Common.Popup;
using UI.Parts;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.MyPage
{

public class PresentPopup : PopupBase
{
	[SerializeField]
	private TabButtonController tabs;
	[SerializeField]
	private ScrollListController scrollListController;
	[SerializeField]
	private Text textNothing;
	[SerializeField]
	private Text textDescription;
	[SerializeField]
	private Button receiveAllButton;
	[SerializeField]
	private Text receiveAllButtonText;

	private PresentReceivePopup presentReceivePopup;
	private PresentReceiveAllPopup presentReceiveAllPopup;
	private UI.Module.Common.Popup.UnitEnhanceItemMaxPopup unitEnhanceItemMaxPopup;
	private DeckExtendModule deckExtend;
	private ConfirmPopup apConfirmPopup;
	private ConfirmPopup errorPopup;

	private PresentService service;

	private bool isInputDisabled;
	private int selectTab;

	private List<Present> listCache;

	public override void Initialize()
	{
		// Returning early keeps a second call from adding another receive-all listener.
		if (IsInitialize)
		{
			return;
		}

		base.Initialize();

		HideFinishCallBack = OnHideFinishCallBack;

		scrollListController.Initialize();
		scrollListController.onSelectNode = OnRecieveOne;
		receiveAllButton.onClick.AddListener(ReceiveAll);
		
		selectTab = tabs.defaultButtonNumber;
		tabs.Initialize();
		tabs.OnChangeSelect = OnChangeTab;

		textDescription.text = Singleton<LocaleTextManager>.Instance.GetText("PRESENT_DESCRIPTION");
	}

	public override void UpdateView(Hashtable datas)
	{
		base.UpdateView(datas);
		textNothing.gameObject.SetActive(false);
		// A new service on each view update discards the results of earlier requests; the list
		// stays hidden until UpdatePresentList shows it.
		service = new PresentService();
		scrollListController.gameObject.SetActive(false);

		isInputDisabled = false;
	}

	protected override void OnFinishShow()
	{
		base.OnFinishShow();
		StartCoroutine(UpdatePresentList());
	}

	protected override void OnDestroy()
	{
		// Releasing helper popups here also covers destruction without a finished hide.
		OnHideFinishCallBack();
		base.OnDestroy();
	}

	private void OnHideFinishCallBack()
	{
		if (presentReceivePopup != null)
		{
			Destroy(presentReceivePopup.gameObject);
			presentReceivePopup = null;
		}
		if (presentReceiveAllPopup != null)
		{
			Destroy(presentReceiveAllPopup.gameObject);
			presentReceiveAllPopup = null;
		}
		if (deckExtend != null)
		{
			deckExtend.Release();
			deckExtend = null;
		}
		if (errorPopup != null)
		{
			Destroy(errorPopup.gameObject);
			errorPopup = null;
		}
		if (apConfirmPopup != null)
		{
			Destroy(apConfirmPopup.gameObject);
			apConfirmPopup = null;
		}
		if (unitEnhanceItemMaxPopup != null)
		{
			Destroy(unitEnhanceItemMaxPopup.gameObject);
			unitEnhanceItemMaxPopup = null;
		}
	}

	private void OnChangeTab(int lastTab, int currentTab)
	{
		selectTab = currentTab;
		StartCoroutine(UpdatePresentList());
	}

	private IEnumerator UpdatePresentList()
	{
		// On a failed request the list stays hidden and listCache stays null, so the next tab
		// change or show requests the list again.
		if (listCache == null)
		{
			yield return service.RequestList();
			var result = service.PresentList;
			if (result == null || result.IsError)
			{
				yield break;
			}
			listCache = result.list;
		}

		scrollListController.gameObject.SetActive(true);

		var filterList = listCache.Where(m => m.IsMatch(selectTab)).ToList();
		scrollListController.UpdateList(filterList);
		
		UpdateUI(filterList);
	}

	private void UpdateUI(List<Present> list)
	{
		// HasPresent counts the whole cache, not the filtered tab: a tab with 0 entries while
		// another tab holds 3 shows the empty text yet keeps HasPresent true.
		var count = (listCache != null) ? listCache.Count : 0;
		UserData.HasPresent = (count > 0);

		textNothing.gameObject.SetActive(list == null || list.Count <= 0);

		// Receive-all is enabled only when at least one present in the filtered list can be bulk
		// received.
		receiveAllButton.interactable = (list != null &&
			list.Any(row => row.CanBulkReceive()));

		receiveAllButtonText.color = (receiveAllButton.interactable) ?
			Color.white : App.Colors.Disable;
	}

	private void OnRecieveOne(int index, object data, ScrollListNode a)
	{
		// Checks run in this order: closing state, null data, then the input flag. The flag is set
		// before branching, and each branch leaves clearing it to the request routine or to a
		// popup's close callback.
		if (State == PopupState.Hide)
		{
			// prevent while closing
			return;
		}

		var present = (data as Present);
		if (present == null)
		{
			Debug.LogError("present is null.");
			return;
		}

		if (isInputDisabled)
		{
			return;
		}

		var receivable = present.CreateReceivable();
		isInputDisabled = true;

		if (receivable.CanReceive())
		{
			// AP回復のみ確認を挟む
			if (receivable is App.ApReceivable)
			{
				RecieveApConfirm(index, present);
			}
			else
			{
				StartCoroutine(RecieveOneRoutine(index, present));
			}
		}
		else
		{
			SetErrorPopup(receivable);
		}
	}

	private void RecieveApConfirm(int index, Present present)
	{
		if (apConfirmPopup == null)
		{
			apConfirmPopup = (ModuleFactory.CreateModule<ConfirmPopup>()) as ConfirmPopup;
		}

		var n = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
		n[ConfirmPopup.keys.Note] = Singleton<LocaleTextManager>.Instance.GetText("PRESENT_AP_CONFIRM_NOTE");
		n[ConfirmPopup.keys.CloseDisp] = true;

		Singleton<SceneManager>.Instance.AddPopup(
			apConfirmPopup,
			Singleton<LocaleTextManager>.Instance.GetText("CONFIRM"),
			(p) =>
			{
				var c = (p as ConfirmPopup);
				// On OK the receivable is rebuilt and CanReceive is checked again rather than
				// reusing the earlier result; Cancel only clears the input flag.
				if (c.IsOk())
				{
					var receivable = present.CreateReceivable();
					if (receivable.CanReceive())
					{
						StartCoroutine(RecieveOneRoutine(index, present));
					}
					else
					{
						SetErrorPopup(receivable);
					}
				}
				else
				{
					isInputDisabled = false;
				}
			},
			n);
	}

	private IEnumerator RecieveOneRoutine(int index, Present present)
	{
		yield return StartCoroutine(service.RequestRecieveOne(present.id));

		// The input flag clears as soon as the request returns, before success is known; an error
		// hides the whole popup.
		isInputDisabled = false;

		var result = service.PresentReceivable;
		if (result == null || result.IsError)
		{
			Hide();
			yield break;
		}

		// AP is written back only when the response carries a positive amount and a set date.
		if (result.ap > 0 && result.last_ap_date != System.DateTime.MinValue)
        {
            UserData.OwnUser.UpdateAP(
                result.ap,
                result.last_ap_date);
        }
		
		// The row is removed by its index and the present by reference from the cache; the UI then
		// recomputes from the rows still shown for the current tab.
		scrollListController.RemoveAtIndex(index);
		listCache.Remove(present);
		UpdateUI(scrollListController.GetList<Present>());

		var receivables = App.Receivable.Receive(result.response);

		// Exactly one receivable is expected; any other count logs an error and shows no result
		// popup.
		if (receivables.Count == 1)
		{
			PopupReceiveOneConfirm(receivables[0]);
		}
		else
		{
			Debug.LogError("receivables count != 1");
		}
	}

	private void PopupReceiveOneConfirm(App.IReceivable receivable)
	{
		if (presentReceivePopup == null)
		{
			presentReceivePopup = (ModuleFactory.CreateModule<PresentReceivePopup>()) as PresentReceivePopup;
		}

		presentReceivePopup.InitResult(receivable);
		Singleton<SceneManager>.Instance.AddPopup(
			presentReceivePopup,
			Singleton<LocaleTextManager>.Instance.GetText("PRESENT_RECEIVE_SUCCESS"),
			OnReceiveOneConfirmed);
	}

	private void OnReceiveOneConfirmed(PopupBase popup)
	{
		UserData.NotifyChangeOwnUser();
	}

	private void ReceiveAll()
	{
		if (State == PopupState.Hide)
		{
			// prevent while closing
			return;
		}

		if (isInputDisabled)
		{
			return;
		}

		isInputDisabled = true;
		StartCoroutine(RecieveAllRoutine());
	}

	private IEnumerator RecieveAllRoutine()
	{
		// Only the selected tab is sent, matching the filter used below for hasCantReceive.
		yield return service.RequestRecieveAll(selectTab);

		isInputDisabled = false;

		var result = service.PresentReceivable;
		if (result == null || result.IsError)
		{
			Hide();
			yield break;
		}

		var receivables = App.Receivable.Receive(result.response);

		// Computed from the cache before it is refreshed: true when the current tab still holds a
		// present that bulk receive skips.
		var hasCantReceive = listCache.Any(
			p => (p.IsMatch(selectTab) && !p.CanBulkReceive()) );

		// The view is cleared now, but listCache keeps the old rows until the result popup closes
		// and OnReceiveAllConfirmed reloads it.
		scrollListController.RemoveAll();
		PopupReceiveAllConfirm(receivables, hasCantReceive);
	}

	private void PopupReceiveAllConfirm(List<App.IReceivable> list, bool hasCantReceive)
	{
		if (presentReceiveAllPopup == null)
		{
			presentReceiveAllPopup = (ModuleFactory.CreateModule<PresentReceiveAllPopup>()) as PresentReceiveAllPopup;
		}

		var h = new Hashtable()
		{
			{ PresentReceiveAllPopup.Keys.HasCantReceive, hasCantReceive }
		};
		
		presentReceiveAllPopup.InitList(list);
		Singleton<SceneManager>.Instance.AddPopup(
			presentReceiveAllPopup,
			Singleton<LocaleTextManager>.Instance.GetText("PRESENT_RECEIVE_SUCCESS"),
			OnReceiveAllConfirmed,
			h);
	}

	private void OnReceiveAllConfirmed(PopupBase popup)
	{
		UserData.NotifyChangeOwnUser();

		listCache = null;
		StartCoroutine(UpdatePresentList());
	}

	private void SetErrorPopup(App.IReceivable receivable)
	{
		var isUnitOver = false;
		var isAp = false;
		var isUnitEnhanceItemMax = false;

		// Unit receivables go to the deck extension popup, and items whose model is a unit enhance
		// item go to their own max popup. All others, AP included, go to a generic confirm popup.
		// Each path clears the input flag when its popup closes.
		if (receivable is App.UnitReceivable)
		{
			isUnitOver = true;
		}
		else if (receivable is App.ApReceivable)
		{
			isAp = true;
		}
		else if (receivable is App.ItemReceivable)
		{
			var item = receivable.GetModel() as Item;
			isUnitEnhanceItemMax = (item != null && item.IsUnitEnhance());
		}

		if (isUnitOver)
		{
			if (deckExtend == null)
			{
				deckExtend = new DeckExtendModule();
			}

			// The note is the plain error text when CanExpandMaxUnit is true and the max text when
			// it is not.
			var h = new Hashtable()
			{
				{
					DeckExtendPopup.Keys.Info,	// 拡張Popupに渡すキー名
					UserData.OwnUser.CanExpandMaxUnit () ?
					Singleton<LocaleTextManager>.Instance.GetText("PRESENT_RECEIVE_ERROR_NOTE") :
					Singleton<LocaleTextManager>.Instance.GetText("PRESENT_RECEIVE_ERROR_MAX_NOTE") // 上限を知らせる文言
				}
			};
			deckExtend.OnClosePopup = () => isInputDisabled = false;
			deckExtend.ShowDeckExtendPopup(h);
		}
		else if (isUnitEnhanceItemMax)
		{
			if (unitEnhanceItemMaxPopup == null)
			{
				unitEnhanceItemMaxPopup = (ModuleFactory.CreateModule<UI.Module.Common.Popup.UnitEnhanceItemMaxPopup>()) as UI.Module.Common.Popup.UnitEnhanceItemMaxPopup;
			}

			Singleton<SceneManager>.Instance.AddPopup(
				unitEnhanceItemMaxPopup,
				null,
				(_) => isInputDisabled = false);
		}
		else
		{
			if (errorPopup == null)
			{
				errorPopup = (ModuleFactory.CreateModule<ConfirmPopup>()) as ConfirmPopup;
			}

			var h = new Hashtable()
			{
				{ ConfirmPopup.keys.Size, new Vector2(780, 475) },
				{ ConfirmPopup.keys.OK, Singleton<LocaleTextManager>.Instance.GetText("OK") }
			};

			if (isAp)
			{
				h.Add(ConfirmPopup.keys.Note,
					Singleton<LocaleTextManager>.Instance.GetText("SHOP_AP_RECOVER_ALREADY_MAX_LABEL"));
			}
			else
			{
				h.Add(ConfirmPopup.keys.Note,
					Singleton<LocaleTextManager>.Instance.GetText("PRESENT_RECEIVE_ERROR_NOTE"));
			}

			Singleton<SceneManager>.Instance.AddPopup(
				errorPopup,
				Singleton<LocaleTextManager>.Instance.GetText("PRESENT_RECEIVE_FAILED"),
				_ => isInputDisabled = false,
				h);
		}
	}

	public override void OnClickClose()
	{
		// A set flag blocks closing during a request or while a helper popup is open, and setting
		// it here ignores repeated close clicks; OnFinishHide clears it.
		if (isInputDisabled)
		{
			return;
		}
		isInputDisabled = true;

		base.OnClickClose();
	}

	protected override void OnFinishHide()
	{
		base.OnFinishHide();
		isInputDisabled = false;

		// Clearing the cache makes the next show fetch the list again.
		listCache = null;
	}
}

}
