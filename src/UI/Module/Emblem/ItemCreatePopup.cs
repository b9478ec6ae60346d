/*
 * Shows one recipe with its materials, cost and create counter, and hands a confirmed creation to
 * onCreateItem after hiding itself. Before that, OnConfirmCreate disables the create button and
 * checks whether a day change, the item capacity or the unit capacity stops the creation. In those
 * cases it opens an error popup, a confirmation or the deck extension flow instead, and their
 * close callbacks turn the button back on. The follow-up popups and the deck extension module are
 * created on demand and destroyed when this popup finishes hiding.
 */
namespace UI.Module.Emblem {
	using System.Collections;
	using System.Collections.Generic;

	using UnityEngine;
	using UnityEngine.UI;

	using App.Model;

	using UI.Parts;
	using UI.Module.Common;
	using UI.Module.Common.Popup;

	public class ItemCreatePopup : PopupBase {
		public enum Keys {
			ItemCreate,
		}

		public delegate void OnCreateItem(ItemCreate itemCreate);
		public OnCreateItem onCreateItem;

		[SerializeField]
		private ModelListController listController;
		[SerializeField]
		private ItemCreateListNode itemNode;
		[SerializeField]
		private EmblemConsumeCash consumeCashParts;
		[SerializeField]
		private ItemCreateLimit itemCreateLimit;
		[SerializeField]
		private Text consumeCostText;
		[SerializeField]
		private CreateCounter createCounter;
		[SerializeField]
		private Text beforeCashText;
		[SerializeField]
		private Text afterCashText;
		[SerializeField]
		private Button createButton;
		[SerializeField]
		private Text createButtonText;
		[SerializeField]
		private Text termTitle;
		[SerializeField]
		private Text countTtitle;
		[SerializeField]
		private Button detailButton;

		private ItemCreate itemCreate = null;

		private UnitEnhanceItemMaxPopup errorPopup;
		private ConfirmPopup deckExtendConrimfPopup;

		private DeckExtendModule deckExtend;

		public System.Action onDeckExpand;

		public override void Initialize() {
			base.Initialize();

			itemCreate = null;

			listController.Initialize();
			createCounter.onChangeCount = OnChangeCount;
			createButton.onClick.AddListener(OnConfirmCreate);

			HideFinishCallBack = () => {
				if (errorPopup != null) {
					GameObject.Destroy(errorPopup.gameObject);
					errorPopup = null;
				}
				if (deckExtendConrimfPopup != null) {
					GameObject.Destroy(deckExtendConrimfPopup.gameObject);
					deckExtendConrimfPopup = null;
				}
				if (deckExtend != null) {
					deckExtend.Release();
					deckExtend = null;
				}
			};
		}

		public override void UpdateView(Hashtable datas) {
			// The data must carry an ItemCreate under Keys.ItemCreate; without it nothing is drawn
			// and the previous state stays.
			itemCreate = datas[Keys.ItemCreate] as ItemCreate;
			if (itemCreate == null) {
				Debug.LogError("create item is null.");
				return;
			}

			itemNode.Draw(itemCreate, false);
			itemCreateLimit.Draw(itemCreate);
			createCounter.Init(itemCreate);
			listController.CreateList(new List<ModelBase>(itemCreate.GetItemMatList().ToArray()));

			consumeCashParts.Draw(itemCreate.GetCost());
			createButton.interactable = itemCreate.CanCreate();
			createButtonText.color = createButton.interactable ? Color.white : App.Colors.Disable;
			string resKey = itemCreate.recipe.IsNormal() ? "CREATE" : "ITEM_EXCHANGE_BUTTON_TEXT";
			createButtonText.text = Singleton<LocaleTextManager>.Instance.GetText(resKey);
			string termKey = itemCreate.recipe.IsNormal() ? "ITEM_CREATE_TERM" : "ITEM_EXCHANGE_TERM";
			termTitle.text = Singleton<LocaleTextManager>.Instance.GetText(termKey);
			string countKey = itemCreate.recipe.IsNormal() ? "ITEM_CREATE_NUM" : "ITEM_EXCHANGE_NUM";
			countTtitle.text = Singleton<LocaleTextManager>.Instance.GetText(countKey);
			if (detailButton != null) {
				// The detail button is optional in the layout and is shown only when the recipe
				// reports IsUnit.
				detailButton.gameObject.SetActive((itemCreate.recipe.IsUnit()) ? true : false);
			}
		}

		private void OnChangeCount() {
			// Material nodes are read from child index 1 onward, so the first material pairs with
			// child 1, the second with child 2, and so on; children without an ItemMatListNode are
			// skipped.
			int index = 1;
			foreach (var item in itemCreate.GetItemMatList()) {
				GameObject child = listController.GetChild(index);
				ItemMatListNode node = child.GetComponent<ItemMatListNode>();
				if (node != null) {
					node.UpdateView(item);
				}
				++index;
			}

			consumeCashParts.Draw(itemCreate.GetCost());
			createButton.interactable = itemCreate.CanCreate();
			createButtonText.color = createButton.interactable ? Color.white : App.Colors.Disable;
		}

		public void OnConfirmCreate() {
			if (onCreateItem == null || itemCreate == null) {
				Debug.LogError("onCreateItem or itemCreate is null.");
				return;
			}
			// Disabled first so a repeated tap cannot start a second creation while a check or
			// follow-up popup is open.
			createButton.interactable = false;

			if (Singleton<GameManager>.Instance.NextDayChanged()) {
				return;
			}
			
			// Item capacity is checked before unit capacity, so when both are full only the error
			// popup appears.
			if (itemCreate.IsNeedExtendUnitItemNum()) {
				ShowErrorPopup();
				return;
			}
			if (itemCreate.IsNeedExtendUnitNum()) {
				ShowUnitExtendConfirmPopup();
				return;
			}

			Hide();
			onCreateItem(itemCreate);
		}

		private void ShowErrorPopup() {
			if (errorPopup == null) {
				errorPopup = ModuleFactory.CreateModule<UI.Module.Common.Popup.UnitEnhanceItemMaxPopup>();
			}
			Singleton<SceneManager>.Instance.AddPopup(errorPopup, null, (p) =>{
				createButton.interactable = true;			
			}, null);
		}

		private void ShowUnitExtendConfirmPopup() {
			if (deckExtendConrimfPopup == null) {
				deckExtendConrimfPopup = ModuleFactory.CreateModule<ConfirmPopup>();
			}

			bool canExpand = UserData.OwnUser.CanExpandMaxUnit();
			// When the unit limit can still be raised, a confirm preset is used; otherwise only a
			// message is shown.
			ConfirmPopup.PresetKey presetKey = canExpand ? ConfirmPopup.PresetKey.SimpleConfirm : ConfirmPopup.PresetKey.SimpleMessage;
			Hashtable datas = ConfirmPopup.GetPreset(presetKey);
			string noteKey = canExpand ? "ITEM_CREATE_UNIT_MAX_EXPANDABLE" : "ITEM_CREATE_UNIT_MAX";
			datas[ConfirmPopup.keys.Note] = Singleton<LocaleTextManager>.Instance.GetText(noteKey);
			datas[ConfirmPopup.keys.CloseDisp] = true;
			Singleton<SceneManager>.Instance.AddPopup(deckExtendConrimfPopup, Singleton<LocaleTextManager>.Instance.GetText("CONFIRM"), (p) => {
				ConfirmPopup popup = p as ConfirmPopup;
				// OK opens the deck extension flow, which re-enables the button when it closes;
				// any other result re-enables it here.
				if (popup.IsOk()) {
					ShowUnitExendPopup();
				} else {
					createButton.interactable = true;
				}
			}, datas);
		}

		private void ShowUnitExendPopup() {
			if (deckExtend == null) {
				deckExtend = new DeckExtendModule();
			}
			// Reassigned on every showing, so a successful extension calls the current
			// onDeckExpand handler.
			deckExtend.OnSuccessDeckExtend = onDeckExpand;
			deckExtend.OnClosePopup = () => {
				createButton.interactable = true;
			};
			deckExtend.ShowDeckExtendPopup();
		}

		public override void OnClickClose() {
			// Resets the counter chosen in this popup before closing; this needs UpdateView to
			// have set itemCreate.
			itemCreate.ResetCreateCount();
			base.OnClickClose();
		}

        public void OnClickUnitDetail() {
            // webUrl open.
            SceneManager manager = Singleton<SceneManager>.Instance;
            if (!manager.IsShowWebview) {
                manager.ShowWebviewRelativeUrl(string.Format("webview/gasha/unitdetail?unit_id={0}&is_direct=1", itemCreate.recipe.GetTargetId()), null);
            }
        }
	}
}
