/*
 * Filter popup whose choices map to emblem categories. SetFilters turns each choice on or off by
 * membership in the given list, GetFilters collects the selected categories in choice order, and
 * OnFilter passes control to OnCloseCallback.
 */
namespace UI.Module.Profile
{
	using System.Collections.Generic;
	using UnityEngine;
	using UI.Module.Common.Popup;

	public class OwnedEmblemFilterPopup : SelectPopup<OwnedEmblemCategoryFilterChoice>
	{
		public System.Action OnCloseCallback;

		public OwnedEmblemFilterPopup()
		{ }

		public void SetFilters(List<App.Model.Emblem.Category> filters)
		{
			foreach(var e in choices) {
				if(filters.Contains(e.GetChoice())) {
					e.On();
				} else {
					e.Off();
				}
			}
		}

		public List<App.Model.Emblem.Category> GetFilters()
		{
			var ret = new List<App.Model.Emblem.Category>();

			foreach(var e in choices) {
				if(e.IsSelected()) {
					ret.Add(e.GetChoice());
				}
			}

			return ret;
		}

		protected override void OnFilter()
		{
			// Without a callback, the filter result is dropped with a warning.
			if(OnCloseCallback == null) {
				Debug.LogWarning("callback is null");
				return;
			}

			OnCloseCallback();
		}
	}
}
