/*
 * Popup with a sort tab and a filter tab that reports the chosen filters and sort key only when it
 * is closed through OnDecide. SetDefaultChoices preloads the toggles, and the sort choices act as
 * a single selection tracked in currentSortChoice. After the hide animation finishes,
 * OnHideFinishCallBack builds the filter list and sort key and passes them to onFilterAndSort.
 * Closing through OnClickClose hides the popup without reporting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Model.UnitUpdate;
using UI.Parts.Unit.Common;
using UI.Module.Common;
using UI.Module.Common.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Rider.Common
{
	public class SortFilterPopup : PopupBase
	{
		public Action<List<UnitFilter.FilterKey>, UnitSort.Keys> onFilterAndSort;


		[SerializeField]
		private TabButtonController tabButtonController;


		[SerializeField]
		private GameObject sortContent;
		[SerializeField]
		List<UnitSortSelect> sortChoices;

		UnitSortSelect currentSortChoice;
	
		[SerializeField]
		private Button filterSelectAllButton;
		[SerializeField]
		private GameObject filterContent;
		[SerializeField]
		List<UnitFilterChoice> filterChoices;



		bool isDecideClose = false;


		public override void Initialize ()
		{
			// Repeated calls stop here, so listeners are not added twice.
			if (IsInitialize)
				return;
			base.Initialize ();

			tabButtonController.Initialize ();
			tabButtonController.OnChangeSelect = OnChangeTab;
			// OnChangeTab ignores lastTab, so -1 only fills that slot. Tab 1 shows sort content
			// and tab 2 shows filter content.
			OnChangeTab (-1, tabButtonController.defaultButtonNumber);
		
			foreach(var c in sortChoices) {
				c.OnSelect = OnSortSelect;
			}

			filterSelectAllButton.onClick.AddListener (OnFilterSelectAll);

			HideFinishCallBack = OnHideFinishCallBack;
		}

		public void SetDefaultChoices (List<UnitFilter.FilterKey> filters, UnitSort.Keys sort)
		{
			foreach (var choice in filterChoices) {
				bool isSelected;
				// A null list selects every filter. Otherwise a choice is selected only when the
				// list holds its key marked as selected.
				if (filters != null) {
					isSelected = filters.Any ((key) => {
						return key.key == choice.GetChoice () && key.isSelected;
					});
				} else {
					isSelected = true;
				}
				choice.SetSelect (isSelected);

			}

			// If no choice matches sort, every choice is switched off and currentSortChoice keeps
			// its previous value, which may be null.
			foreach (var choice in sortChoices) {
				if (choice.GetChoice () == sort) {
					currentSortChoice = choice;
					choice.On ();
				} else {
					choice.Off ();
				}
			}
		}

		protected override void OnStartShow ()
		{
			base.OnStartShow ();

			// The stored window size is restored before the show animation runs.
			contentTopRect.sizeDelta = originWindowSize;
		}

		protected override IEnumerator ShowAnimation ()
		{
			// 初期位置へ移動
			contentTop.transform.localPosition = animationStartPos;

			// アニメーション
			float animationDuration = 0.4f;

			iTween.MoveTo (contentTop, iTween.Hash (
				"x", originWindowPos.x,
				"y", originWindowPos.y,
				"time", animationDuration,
				"isAnchors", true));
			yield return new WaitForSeconds (animationDuration);
		}

		protected override IEnumerator HideAnimation ()
		{
			// アニメーション
			float animationDuration = 0.4f;

			iTween.MoveTo (contentTop, iTween.Hash (
				"x", animationEndPos.x,
				"y", animationEndPos.y,
				"time", animationDuration,
				"isAnchors", true));
			yield return new WaitForSeconds (animationDuration);

		}

		private void OnHideFinishCallBack ()
		{
			if (!isDecideClose) {
				return;
			}

			if (onFilterAndSort == null) {
				Debug.LogError ("onFilterAndSort is null.");
			}

			var filters = filterChoices.Select ((choice) => {
				return new UnitFilter.FilterKey (choice.GetChoice (), choice.IsSelected ());
			}).ToList ();
			// InsDate is used when no sort choice is selected.
			var sort = UnitSort.Keys.InsDate;

			foreach (var choice in sortChoices) {
				if (choice.IsSelected ()) {
					sort = choice.GetChoice ();
					break;
				}
			}
			onFilterAndSort (filters, sort);

		}

		private void OnChangeTab (int lastTab, int currentTab)
		{
			switch (currentTab) {
			case 1:
				sortContent.SetActive (true);
				filterContent.SetActive (false);
				break;
			case 2:
				sortContent.SetActive (false);
				filterContent.SetActive (true);
				break;
			default:
				break;
			}
		}

		private void OnSortSelect ()
		{
			if (currentSortChoice == null)
				return;

			UnitSortSelect selected = null;
			foreach (var choice in sortChoices) {
				// This finds a choice that is on other than the current one. If several are on,
				// the last one in list order wins.
				if (choice.IsSelected () && choice.GetChoice () != currentSortChoice.GetChoice ()) {
					selected = choice;
				}
			}

			// If nothing new is selected, the current choice was toggled off, so it is switched
			// back on and one sort stays selected.
			if (selected == null) {
				currentSortChoice.On ();
			} else {
				currentSortChoice.Off ();
				currentSortChoice = selected;
			}
		}

		private void OnFilterSelectAll ()
		{
			foreach (var choice in filterChoices) {
				choice.On ();
			}
		}


		public override void OnClickClose ()
		{
			isDecideClose = false;
			base.OnClickClose ();
		}

		public void OnDecide ()
		{
			// OnHideFinishCallBack reads this flag later, after the hide animation.
			isDecideClose = true;
			base.OnClickClose ();
		}
	}
}
