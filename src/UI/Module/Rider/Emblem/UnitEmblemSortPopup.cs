/*
 * Sort picker for the emblem list: GetChoice returns the selected option, else the default, else
 * InsDate, and OnFilter only calls onChangeSortCallback, warning when it is unset.
 */
using UnityEngine;
using UI.Module.Common.Popup;
using UI.Parts.Unit.Common;
using App.Model.UnitUpdate;

namespace UI.Module.Rider.Emblem {
	public class UnitEmblemSortPopup : SingleSelectPopup<UnitEmblemSortSelect> {
		public System.Action onChangeSortCallback;

		public EmblemEquip.Sort GetChoice() {
			if(IsSelected()) {
				return GetSelected().GetChoice();
			} else if(HasDefault()) {
				return defaultSelect.GetChoice();
			}
			return EmblemEquip.Sort.InsDate;
		}

		protected override void OnFilter() {
			if (onChangeSortCallback == null) {
				Debug.LogWarning("callback is null");
				return;
			}
			onChangeSortCallback();
		}
	}
}
