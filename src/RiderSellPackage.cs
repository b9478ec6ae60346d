/*
 * Drives the rider sell screen around one shared Sell model. OnCreate wires the selection list and
 * the status panel to that model, and icon clicks update the panel. The select button leads
 * through an optional warning popup, then a confirm popup whose sell button runs SellExecute.
 * SellExecute sends the request, applies the response and refreshes the screen. Popups are created
 * on first use and reused, and OnFinish clears the model and destroys whichever modules exist.
 */
using System.Collections;
using UI.Module.Common.Header;
using UI.Module.Common.Window;
using UI.Module.Rider.Sell;
using UnityEngine;

public class RiderSellPackage : PackageBase
{
	[SerializeField]
	protected SellUnitSelectModule unitSelect;

	[SerializeField]
	protected SellUnitStatusModule unitStatus;

	[SerializeField]
	private TweenPosition mainWindowTweenPosition;

	protected UI.Module.Common.ConfirmPopup warningPopup;

	protected UI.Module.Rider.Sell.ConfirmPopup confirmPopup;

	protected UnitSellResultPopup resultPopup;

	/// <summary>
	/// One instance is shared by the select list, the confirm popup and the sell request, so all
	/// three see the same selection; OnFinish clears it.
	/// </summary>
	protected App.Model.UnitUpdate.Sell sell = new App.Model.UnitUpdate.Sell();

	public override IEnumerator OnCreate()
	{
		Singleton<SceneManager>.Instance.ChangeFormHeaderMenu(HeaderMenuModule.FormType.Minimum);
		Singleton<SceneManager>.Instance.SetHeaderMenuButton(Singleton<LocaleTextManager>.Instance.GetText("HEADER_BUTTON_RIDER"), OnClickReturnButton);
		// The list is handed this same Sell instance rather than a copy of its contents.
		unitSelect.InitializeSell(sell);
		unitSelect.OnClickIconCallback = OnClickUnitIcon;
		unitSelect.OnClickSelectCallback = OnClickSellConfirm;
		unitStatus.SetButtonType(UI.Module.Rider.Common.RiderStatusMenuModule.ButtonType.Detail);
		unitStatus.Initialize();
		unitStatus.SetUserRiderPopupProtectEnable(false);
		unitStatus.SetDefaultEmptyString(Singleton<LocaleTextManager>.Instance.GetText("UNIT_SELL_UNIT_EMPTY"));
		unitStatus.SetEmpty(string.Empty);
		yield return StartCoroutine(base.OnCreate());
	}

	public override void OnFinish()
	{
		base.OnFinish();
		sell.Clear();
		// Each field is null-checked because the popups only exist after their first use.
		if (unitSelect != null)
		{
			unitSelect.Destroy();
			Object.Destroy(unitSelect.gameObject);
		}
		if (unitStatus != null)
		{
			unitStatus.Destroy();
			Object.Destroy(unitStatus.gameObject);
		}
		if (warningPopup != null)
		{
			warningPopup.Destroy();
			Object.Destroy(warningPopup.gameObject);
		}
		if (confirmPopup != null)
		{
			confirmPopup.Destroy();
			Object.Destroy(confirmPopup.gameObject);
		}
		if (resultPopup != null)
		{
			resultPopup.Destroy();
			Object.Destroy(resultPopup.gameObject);
		}
	}

	protected void OnClickUnitIcon(App.Model.UnitUpdate.UnitMaterial mat, bool isSelected)
	{
		// Selecting a unit shows it with the Detail button, selecting an item shows it with no
		// button, and deselecting empties the panel; a material that is neither unit nor item
		// leaves the panel as it was.
		if (isSelected)
		{
			if (mat.IsUnit)
			{
				unitStatus.SetButtonType(UI.Module.Rider.Common.RiderStatusMenuModule.ButtonType.Detail);
				unitStatus.SetUnit(mat.unit, true);
				unitStatus.ShowStatus(mat.unit);
			}
			else if (mat.IsItem)
			{
				unitStatus.SetButtonType(UI.Module.Rider.Common.RiderStatusMenuModule.ButtonType.None);
				unitStatus.ShowStatus(mat.item.Item);
			}
		}
		else
		{
			unitStatus.SetButtonType(UI.Module.Rider.Common.RiderStatusMenuModule.ButtonType.None);
			unitStatus.SetEmpty(string.Empty);
		}
		// Runs in every branch so the list's selection marks follow each click.
		unitSelect.UpdateView();
	}

	protected void OnClickSellConfirm()
	{
		// The list's current selection is copied into the model first, so CanSell and
		// GetConfirmNotice judge what is selected now.
		sell.UpdateMaterialList(unitSelect.List.GetSelectUnitList());
		if (!sell.CanSell())
		{
			Debug.LogWarning("can not sell");
			return;
		}
		string confirmNotice = sell.GetConfirmNotice();
		// A non-empty notice puts a warning in front of the confirm popup, which opens only if the
		// player presses OK there; any other close ends the flow.
		if (confirmNotice != string.Empty)
		{
			if (warningPopup == null)
			{
				warningPopup = ModuleFactory.CreateModule<UI.Module.Common.ConfirmPopup>();
			}
			Hashtable addParams = UI.Module.Common.ConfirmPopup.GetPreset(UI.Module.Common.ConfirmPopup.PresetKey.SimpleWideMessage);
			addParams[UI.Module.Common.ConfirmPopup.keys.Note] = confirmNotice;
			Singleton<SceneManager>.Instance.AddPopup(warningPopup, Singleton<LocaleTextManager>.Instance.GetText("UNIT_SELL_WARNING"), delegate
			{
				if (warningPopup.IsOk())
				{
					CreateConfirmPopup();
				}
			}, addParams);
			// Returns here so the confirm popup is not opened straight away; the warning's close
			// callback opens it instead.
			return;
		}
		CreateConfirmPopup();
	}

	protected void CreateConfirmPopup()
	{
		if (confirmPopup == null)
		{
			confirmPopup = ModuleFactory.CreateModule<UI.Module.Rider.Sell.ConfirmPopup>();
			// The callback is set only at creation, which is enough because the same popup object
			// is reused afterwards.
			confirmPopup.SellButtonCallBack = SellExecute;
		}
		Hashtable hashtable = new Hashtable();
		// The popup receives the shared Sell model itself under its Sell key.
		hashtable.Add(UI.Module.Rider.Sell.ConfirmPopup.HashTableKeys.Sell, sell);
		Hashtable addParams = hashtable;
		Singleton<SceneManager>.Instance.AddPopup(confirmPopup, Singleton<LocaleTextManager>.Instance.GetText("UNIT_SELL_CONFIRM"), null, addParams);
	}

	protected IEnumerator SellExecute()
	{
		// The model is checked again at execution time, separately from the check made when the
		// select button was pressed.
		if (!sell.CanSell())
		{
			Debug.LogWarning("can not sell");
			yield break;
		}
		App.Service.UnitService service = new App.Service.UnitService();
		yield return StartCoroutine(service.RequestSell(sell));
		// Only a non-null, non-error response changes anything; otherwise the coroutine ends and
		// the list and panel stay as they were.
		if (service.ResponseSell != null && !service.ResponseSell.IsError)
		{
			// Sold applies the server response to the model and returns the result object that the
			// complete popup displays.
			App.Model.UnitUpdate.Sell.SellResult result = sell.Sold(service.ResponseSell);
			UserData.Deck.TakeConsistencyOfAllDeckBGM();
			ShowCompletePopup(result);
			// The list is reloaded and redrawn after the sale, and the status panel is emptied.
			unitSelect.Reload();
			unitSelect.UpdateView();
			unitStatus.SetEmpty(string.Empty);
		}
	}

	protected void ShowCompletePopup(App.Model.UnitUpdate.Sell.SellResult sellResult)
	{
		if (resultPopup == null)
		{
			resultPopup = ModuleFactory.CreateModule<UnitSellResultPopup>();
		}
		Hashtable hashtable = new Hashtable();
		hashtable.Add(UnitSellResultPopup.Keys.Result, sellResult);
		Hashtable addParams = hashtable;
		Singleton<SceneManager>.Instance.AddPopup(resultPopup, string.Empty, null, addParams);
	}

	private void OnClickReturnButton()
	{
		// The header back button plays the cancel sound and wipes back to the Rider scene.
		Singleton<App.SoundManager>.Instance.PlaySE(App.SeId.CancelOrBack);
		Singleton<SceneManager>.Instance.NextScene(SceneLabel.Rider, true, UI.TransitionEffect.EffectType.Wipe);
	}
}
