/*
 * Lists item creation and exchange recipes in a scroll list, filtered by the selected tab for
 * normal recipes and by categories chosen in a filter popup. Selecting a row opens the create
 * popup, and confirming there deducts the cost locally, starts an optional effect and runs a
 * server request coroutine. That coroutine refunds the cost on error, or applies the result and
 * shows the result popup once the create popup and effect have finished. SetRecipeType has to be
 * called before Initialize, which builds the list once from the recipe type then set.
 */
namespace UI.Module.Emblem {
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	using UnityEngine;

	using App.Model;
	using App.Service;

	using UI.Module.Common;
	using UI.Module.Common.Popup;

	using ItemRecipe = App.Model.ItemRecipe;

	public class ItemCreateModule : ModuleBase {
		public System.Action<int, ModelBase, System.Action> onPlayEffect;
		public System.Action onFinish;

		[SerializeField]
		private ScrollListController scrollListController;
		[SerializeField]
		private TabButtonController tabs;
		[SerializeField]
		private RectTransform scrollViewRect;
		[SerializeField]
		private RectTransform collectionScrollViewRect;

		private ItemService itemService = new ItemService();

		private ItemCreatePopup itemCreatePopup;
		private ItemCreateResultPopup itemCreateResultPopup;
		private ItemFilterPopup itemFilterPopup;

		/// <summary>
		/// Set while the create popup is open; it blocks a second popup and holds the result popup
		/// back until cleared.
		/// </summary>
		private bool isPoppedItemCreate = false;
		private bool isEffectPlaying = false;

		private List<ItemCreate> itemCreateList;

		/// <summary>
		/// Static, so the chosen categories are shared by all instances and persist after this
		/// module is gone; null means no filter.
		/// </summary>
		private static List<ItemCreateFilter.Keys> filterCategories;

		private ItemRecipe.ItemRecipeType viewRecipeType = ItemRecipe.ItemRecipeType.normal;
		private ItemRecipe.ItemTabID selectTabID = ItemRecipe.ItemTabID.TabEvent;

		/// <summary>
		/// Indexed by tab button id, which starts at 1, so id 1 maps to TabEvent, the initial
		/// selectTabID, and slot 0 fills the unused index.
		/// </summary>
		ItemRecipe.ItemTabID[] tabID = new ItemRecipe.ItemTabID[]{
			ItemRecipe.ItemTabID.TabNone,
			ItemRecipe.ItemTabID.TabEvent,
			ItemRecipe.ItemTabID.TabGigantCrush,
			ItemRecipe.ItemTabID.TabDifficult,
			ItemRecipe.ItemTabID.TabEtc,
		};

		public override void Initialize() {
			// A second call returns at once, so a later SetRecipeType does not rebuild the list.
			if (IsInitialize) {
				return;
			}
			base.Initialize();

			itemCreateList = GetCreateItemList();
			scrollListController.Initialize(GetFilteredList());
			scrollListController.onSelectNode = OnSelect;
			tabs.Initialize();
			tabs.OnChangeSelect = OnChangeTab;
			
			// 交換画面の場合は、タブ管理を無効化して、そのまま表示させます.
			if (viewRecipeType == ItemRecipe.ItemRecipeType.collection) {
				// タブ管理無効化
				tabs.gameObject.SetActive(false);
				// スクロールビューの表示位置をタブがあったときの位置に変更．
				scrollViewRect.localPosition = collectionScrollViewRect.localPosition;
				// スクロールビューのサイズを変更
				scrollViewRect.sizeDelta = collectionScrollViewRect.sizeDelta;
			}

			tabs.InitScrollPosStack (scrollListController);
			ShowStartCallBack = OnShowStartCallback;
		}

		public void SetRecipeType(ItemRecipe.ItemRecipeType rt) {
			viewRecipeType = rt;
		}

		private void OnShowStartCallback() {
			ResetList();
		}

		// LightMode差分でブランクが表示されないので、ここでリセットをかけておく.
		private void ResetList() {
			scrollListController.Reset();
		}

		private List<ItemCreate> GetCreateItemList() {
			List<ItemCreate> result = new List<ItemCreate>();
			// Highest priority first; for priorities 5, 9 and 2 the rows come out as 9, 5, 2.
			foreach (var ir in App.Data.ItemRecipe.GetSessionList(viewRecipeType).OrderByDescending(ir => ir.priority)) {
				result.Add(new ItemCreate {
					recipe = ir
				});
			}
			return result;
		}

		private IEnumerator RequestCreateRoutine(ItemCreate itemCreate) {
			yield return StartCoroutine(itemService.RequestCreate(itemCreate));

			// The cost was already subtracted in OnCreateItem, so a missing or failed response
			// adds it back.
			if (itemService.ItemCreate == null || itemService.ItemCreate.IsError) {
				UserData.OwnUser.AddCash(itemCreate.GetCost());
				UserData.NotifyChangeOwnUser();

				if (itemService.ItemCreate != null && itemService.ItemCreate.error.IsErrorActionReturn) {
					ReloadList();
				}
				yield break;
			}

			// 作成初期化.
			itemCreate.SubItems();
			UserData.ItemCreateHistory.UpdateCounts(itemCreate);

			// receive
			App.Receivable.Receive(itemService.ItemCreate.result);

			// 他の演出が終わるまで待機
			while (isPoppedItemCreate || isEffectPlaying) {
				yield return new WaitForEndOfFrame();
			}

			// ユーザ情報更新.
			UserData.NotifyChangeOwnUser();

			// popup
			if (itemCreateResultPopup == null) {
				itemCreateResultPopup = ModuleFactory.CreateModule<ItemCreateResultPopup>();
			}
			Hashtable datas = new Hashtable();
			datas.Add(ItemCreateResultPopup.Keys.ItemCreate, itemCreate);
			itemCreateResultPopup.ShowFinishCallBack = () => {
				if (onFinish != null) {
					onFinish();
				}
			};

            string title = (viewRecipeType == ItemRecipe.ItemRecipeType.normal) ? null : Singleton<LocaleTextManager>.Instance.GetText("ITEM_EXCHANGE");
			Singleton<SceneManager>.Instance.AddPopup(itemCreateResultPopup, title, null, datas);
			itemCreate.ResetCreateCount();
			// Saving and restoring around the reset keeps the list at the same scroll position
			// while its nodes are redrawn.
			scrollListController.PushScrollPos();
			ResetList();
			scrollListController.PopScrollPos();
		}

		public void FilterPopup() {
			if (itemFilterPopup == null) {
				itemFilterPopup = ModuleFactory.CreateModule<ItemFilterPopup>();
				itemFilterPopup.onFilterCallback = OnFilter;
			}

			Hashtable datas = new Hashtable();
			datas.Add(SelectPopup<UI.Parts.ItemTypeChoice>.Keys.Choices, filterCategories);

			var commonText = (viewRecipeType == ItemRecipe.ItemRecipeType.collection) ? "ITEM_EXCHANGE" : "ITEM_CREATE_BUTTON";
			datas.Add(ItemFilterPopup.TextKeys.TagText,
				Singleton<LocaleTextManager>.Instance.GetText(commonText));
			Singleton<SceneManager>.Instance.AddPopup(itemFilterPopup, null, null, datas);
		}

		public void DestroyPopup() {
			List<PopupBase> popups = new List<PopupBase> { itemCreatePopup, itemCreateResultPopup, itemFilterPopup };
			foreach (var popup in popups) {
				if (popup != null) {
					popup.Destroy();
					GameObject.Destroy(popup.gameObject);
				}
			}
		}

		private List<ItemCreate> GetFilteredList() {
			List<ItemCreate> filtered = itemCreateList;

			// Only normal recipes are split by tab; collection recipes, shown without tabs, are
			// all kept.
			if (viewRecipeType == ItemRecipe.ItemRecipeType.normal) {
				filtered = itemCreateList.Where(ic => ic.recipe.GetTabID() == selectTabID).ToList();
			}

			if (filterCategories == null) {
				return filtered;
			}
			// An empty filter, from a popup with every category cleared, yields a null list rather
			// than an empty one.
			if (filterCategories.Count == 0) {
				return null;
			}

			return filtered.Where(ic => ItemCreateFilter.IsMatch(filterCategories, ic.recipe)).ToList();
		}

		private void OnFilter(List<ItemCreateFilter.Keys> filters) {
			filterCategories = filters;
			ReloadList();
		}

		private void ReloadList() {
			scrollListController.UpdateList(GetFilteredList());
			ResetList();
		}

		private void OnSelect(int index, object data, ScrollListNode node) {
			if (isPoppedItemCreate) {
				return;
			}
			isPoppedItemCreate = true;

			// popup
			ItemCreate itemCreate = data as ItemCreate;
			Hashtable datas = new Hashtable();
			datas.Add(ItemCreatePopup.Keys.ItemCreate, itemCreate);
			if (itemCreatePopup == null) {
				itemCreatePopup = ModuleFactory.CreateModule<ItemCreatePopup>();
				itemCreatePopup.onCreateItem = OnCreateItem;
				itemCreatePopup.onDeckExpand = ReloadList;
			}
			string title = (viewRecipeType == ItemRecipe.ItemRecipeType.normal) ? null : Singleton<LocaleTextManager>.Instance.GetText("ITEM_EXCHANGE");
			// The close callback frees the guard so another row can be opened.
			Singleton<SceneManager>.Instance.AddPopup(itemCreatePopup, title, (popup) => {
				isPoppedItemCreate = false;
			}, datas);
		}

		private void OnCreateItem(ItemCreate itemCreate) {
			// 先にキャッシュを引いておく.
			UserData.OwnUser.SubCash(itemCreate.GetCost());
			UserData.NotifyChangeOwnUser();
			// Without an effect handler the flag stays false, so the result popup is held back
			// only by the create popup.
			if (onPlayEffect != null) {
				isEffectPlaying = true;
				onPlayEffect(1, itemCreate, () => {
					isEffectPlaying = false;
				});
			} else {
				Debug.Log("onPlayEffect is null.");
			}

			StartCoroutine(RequestCreateRoutine(itemCreate));
		}

		private void OnChangeTab(int lastTab, int currentTab) {
			// For example, tab 3 selects TabDifficult, and the list is rebuilt for it.
			selectTabID = tabID[currentTab];
			ReloadList();
		}
	}
}
