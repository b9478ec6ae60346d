/*
 * Single-choice sort popup that resolves the sort key in a fixed order: first the selected choice,
 * then the default choice, then UnitSort.Keys.InsDate. Closing runs OnCloseCallback.
 */
using System;
using UI.Parts.Unit.Common;
using UI.Module.Common.Popup;
using App.Model.UnitUpdate;

namespace UI.Module.Rider.Common
{
	public class UnitSortPopup : SingleSelectPopup<UnitSortSelect> {

		public Action OnCloseCallback;

		public new UnitSort.Keys GetChoice(){
			if (this.IsSelected ()) {
				return this.GetSelected ().GetChoice ();
			} else {
				return this.HasDefault () ?
					defaultSelect.GetChoice () :
					UnitSort.Keys.InsDate;
			}
		}

		protected override void OnFilter() {
			if (OnCloseCallback == null){
				UnityEngine.Debug.LogWarning ("callback is null");
				return;
			}
			OnCloseCallback ();
		}


	}
}
