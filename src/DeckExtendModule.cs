/*
 * Drives the deck extension flow by lazily creating an extension popup and a result popup and
 * reusing them between calls. A successful extension fires OnSuccessDeckExtend and then opens the
 * result popup, whose own extend action reopens the extension popup. A payment request from the
 * extension popup starts the IAP payment coroutine, and Release destroys both popups.
 */
using System.Collections;

using UnityEngine;



public class DeckExtendModule {
	/// <summary>
	/// デッキ拡張実行後の通知を受け取るコールバック
	/// </summary>
	public System.Action OnSuccessDeckExtend;

	/// <summary>
	/// ポップアップを全て終了した直後に呼ばれるコールバック
	/// </summary>
	public System.Action OnClosePopup;

	protected UI.Parts.DeckExtendPopup deckExtendPopup;
	protected UI.Parts.DeckExtendResultPopup deckExtendResultPopup;

	public void ShowDeckExtendPopup() {
		ShowDeckExtendPopup(null);
	}

	public void ShowDeckExtendPopup(Hashtable datas) {
		if (deckExtendPopup == null) {
			deckExtendPopup = ModuleFactory.CreateModule<UI.Parts.DeckExtendPopup>();
			deckExtendPopup.OnSuccessDeckExtend = OnSuccessDeckExtendAction;
			deckExtendPopup.OnRequirePayment = ShowPaymentPopup;
		}
		
		// A missing data table is replaced by an empty one, and OnClosePopup is read only when the
		// popup closes, so a handler assigned after this call still runs.
		Singleton<SceneManager>.Instance.AddPopup(deckExtendPopup, datas != null ? datas : new Hashtable(),
													(p) => { if (OnClosePopup != null) { OnClosePopup(); } } );
	}

	public void ShowDeckExtendResultPopup() {
		if (deckExtendResultPopup == null) {
			deckExtendResultPopup = ModuleFactory.CreateModule<UI.Parts.DeckExtendResultPopup>();
			deckExtendResultPopup.OnDeckExtend = ShowDeckExtendPopup;
		}
		
		Singleton<SceneManager>.Instance.AddPopup(deckExtendResultPopup, string.Empty, null, null);
	}

	public void ShowPaymentPopup() {
		App.Core.Coroutine.BeginCoroutine(Singleton<IAPManager>.Instance.StartPayment(), null);
	}

	private void OnSuccessDeckExtendAction() {
		if (OnSuccessDeckExtend != null) {
			OnSuccessDeckExtend();
		}
		ShowDeckExtendResultPopup();
	}

	public void Release() {
		OnSuccessDeckExtend = null;
		OnClosePopup = null;
		if (deckExtendPopup != null) {
			GameObject.Destroy(deckExtendPopup.gameObject);
		}
		if (deckExtendResultPopup != null) {
			GameObject.Destroy(deckExtendResultPopup.gameObject);
		}
	}
}
