/*
 * Lists owned emblems, keeping only those whose category is in the active filter set and ordering
 * them with OriginalSort; tapping one opens a detail popup. The filter popup edits the active
 * categories, and on close its selection replaces filterCategories and the list is rebuilt without
 * reloading. filterCategories is static, so the chosen filter is shared by every instance and
 * persists after the module closes. Tapped emblems are marked as seen through the list controller,
 * whose new-icon state is loaded on request in UpdateList and saved in OnClose.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.Model.UnitUpdate;

namespace UI.Module.Profile
{
	public class OwnedEmblemMenuModule : ModuleBase
	{
		/// <summary>
		/// Starts with R, G, B and Y; emblems of any other category stay hidden unless the filter
		/// adds it.
		/// </summary>
		private static List<App.Model.Emblem.Category> filterCategories = new List<App.Model.Emblem.Category>() {
			App.Model.Emblem.Category.R,
			App.Model.Emblem.Category.G,
			App.Model.Emblem.Category.B,
			App.Model.Emblem.Category.Y,
		};

		//所持エンブレムリスト
		[SerializeField]
		protected OwnedEmblemListController scrollListController;

		/// <summary>
		/// Source of the emblem list; it is created in Initialize, so UpdateList needs Initialize
		/// to have run.
		/// </summary>
		Equip equip;

		EmblemDetailPopup detailPopup;
		OwnedEmblemFilterPopup filterPopup;

		/// <summary>
		/// モジュールの初期化処理
		/// </summary>
		public override void Initialize()
		{
			// モジュールの初期化が終わっている場合はこれ以上処理しない
			if (IsInitialize) { return; }

			//初期化
			base.Initialize();

			this.equip = new Equip();

			this.scrollListController.Initialize(null);
			this.scrollListController.onSelectNode = this.OnSelectNode;
		}

		/// <summary>
		/// リストの更新
		/// </summary>
		public void UpdateList(bool reload, bool loadNewIconChecker = false)
		{
			if (loadNewIconChecker)
			{
				scrollListController.LoadNewIconChecker();
			}

			// reload is passed straight to GetList; the filter-popup path passes false.
			var tmpEmblemList = equip.GetList(reload);
	
			// FindAll builds a new list, so the in-place Sort below does not reorder the list
			// returned by equip.
			var emblemList = tmpEmblemList.FindAll(x => IsActiveCategory(x.emblem.GetCategory()));
			emblemList.Sort((a, b) => OriginalSort(a.emblem, b.emblem));

			scrollListController.UpdateList(emblemList);
		}
		/// <summary>
		/// Comparison for List.Sort: type descending, then category, series from the target pattern
		/// and id, all ascending. For example, types 2 and 1 give 1 - 2 = -1, so the type 2 emblem
		/// comes first.
		/// </summary>
		private int OriginalSort(App.Model.Emblem a, App.Model.Emblem b)
		{
			//種類順
			if (a.type != b.type) {
				return b.type - a.type;
			}
			//カテゴリ
			if (a.category != b.category) {
				return a.category - b.category;
			}
			//シリーズ
			if (a.GetSeriesFromTargetPattern() != b.GetSeriesFromTargetPattern()) {
				return a.GetSeriesFromTargetPattern() - b.GetSeriesFromTargetPattern();
			}
			//ID順
			return a.id - b.id;
		}

		public void OnClose()
		{
			if (detailPopup != null) {
				Destroy(detailPopup.gameObject);
			}
			if (filterPopup != null)
			{
				Destroy(filterPopup.gameObject);
				filterPopup = null;
			}

			// Persists the seen state recorded by Checked so the new markers stay cleared after
			// closing.
			scrollListController.SaveNewIconChecker();
		}

		void OnSelectNode(int index, object obj, ScrollListNode node)
		{
			// Detail用のポップアップを初回呼び出し時に初期化
			if (this.detailPopup == null) {
				// Created on the first tap and reused afterwards.
				this.detailPopup = ModuleFactory.CreateModule<EmblemDetailPopup>();
			}

			EmblemEquip emblemEquip = obj as EmblemEquip;

			//タップされた時点で見たことにする
			if (!scrollListController.IsChecked(emblemEquip))
			{
				// Marks the emblem seen and redraws only this node, so its new marker disappears
				// at once.
				scrollListController.Checked(emblemEquip);
				node.UpdateNode(index, emblemEquip);
			}

			//一覧から詳細を表示したときはタップしたエンブレムの表示
			var parameters = new Hashtable();
			// The detail popup receives only the first entry returned by GetEmblems for the tapped
			// item.
			parameters.Add(EmblemDetailPopup.Keys.UserEmblemModel, emblemEquip.GetEmblems()[0]);

			// モジュールを表示
			Singleton<SceneManager>.Instance.AddPopup(detailPopup, parameters);
		}

		private List<App.Model.Emblem.Category> GetActiveCategoryTypes()
		{
			// Returns the static list itself rather than a copy, so the filter popup receives the
			// live collection.
			return filterCategories;
		}

		private bool IsActiveCategory(App.Model.Emblem.Category category)
		{
			return filterCategories.Contains(category);
		}

		private void SetActiveCategory(List<App.Model.Emblem.Category> activeCategoryList)
		{
			// Contents are replaced in place rather than reassigned, so the reference returned by
			// GetActiveCategoryTypes reflects the new set.
			filterCategories.Clear();
			filterCategories.AddRange(activeCategoryList);
		}

		/// <summary>
		/// Close callback of the filter popup: stores its categories, then rebuilds the list from
		/// cached data without loading new-icon state.
		/// </summary>
		protected void OnCloseFilterOrSortPopup()
		{
			// 条件(のフラグ)を保存
			this.SetActiveCategory(this.filterPopup.GetFilters());

			// リストを更新
			this.UpdateList(false, false);
		}

		public void OnClickFilter()
		{
			// Filter用のポップアップを初回呼び出し時に初期化
			if (this.filterPopup == null)
			{
				this.filterPopup = ModuleFactory.CreateModule<OwnedEmblemFilterPopup>();
				// The close callback is attached once, when the popup is created.
				this.filterPopup.OnCloseCallback = OnCloseFilterOrSortPopup;
			}

			// 現在のフィルター条件を渡す
			this.filterPopup.SetFilters(this.GetActiveCategoryTypes());

			// モジュールを表示
			Singleton<SceneManager>.Instance.AddPopup(filterPopup, Singleton<LocaleTextManager>.Instance.GetText("FILTER"), null, CanvasLabel.ForeFront);
		}
	}
}
