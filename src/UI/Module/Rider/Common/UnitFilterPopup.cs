/*
 * Keeps a filter popup's choices in step with a list of UnitFilter.FilterKey values. SetFilters
 * copies selection states onto the choices, and GetFilters reads them back as new keys. The
 * auto-select action reapplies the keys given to SetDefaultFilter, and OnFilter hands control to
 * OnCloseCallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App;
using App.Model.UnitUpdate;
using UI.Parts.Common;
using UI.Parts.Unit.Common;
using UI.Module.Common.Popup;

namespace UI.Module.Rider.Common
{
	public class UnitFilterPopup : SelectPopup<UnitFilterChoice>
	{

		public System.Action OnCloseCallback;
		public List<UnitFilter.FilterKey> defaultFilter;

		public void SetDefaultFilter(List<UnitFilter.FilterKey> defaultFilter){
			this.defaultFilter = defaultFilter;
		}

		/// <summary>
		/// Each choice takes the isSelected of the first key whose key equals the choice's value.
		/// If no key matches, First throws, or it throws because filters is null (for example an
		/// auto-select before SetDefaultFilter). In either case the catch logs a warning and
		/// switches that choice on.
		/// </summary>
		public void SetFilters(List<UnitFilter.FilterKey> filters) {
			foreach (var choice in this.choices) {
				try {
					var key = filters.First (f => f.key == choice.GetChoice ());
					choice.SetSelect (key.isSelected);
				} catch {
					UnityEngine.Debug.LogWarningFormat ("Not fond FilterKey(UnitFilterPopup");
					choice.On ();
				}
			}
		}

		public List<UnitFilter.FilterKey> GetFilters(){
			return this.choices.Select (filter => new UnitFilter.FilterKey (filter.GetChoice (), filter.IsSelected())).ToList();
		}

		protected override void OnFilter ()
		{

			if (OnCloseCallback == null) {
				UnityEngine.Debug.LogWarning ("callback is null");
				return;
			}
			OnCloseCallback ();
		}

		protected override void OnAutoSelect(){
			this.SetFilters(this.defaultFilter);
		}


	}
}
