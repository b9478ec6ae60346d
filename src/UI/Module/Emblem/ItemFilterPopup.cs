/*
 * Lets the player choose item categories and reports them through onFilterCallback. It sends null
 * when every choice is selected, and otherwise the list of selected keys, which may be empty.
 */
namespace UI.Module.Emblem {
	using System.Collections;
	using System.Collections.Generic;

	using UnityEngine;
	using UnityEngine.UI;

	using UI.Module.Common.Popup;
	using UI.Parts;
	using App;
	using App.Model;

	public class ItemFilterPopup : SelectPopup<ItemTypeChoice> {
		public enum TextKeys {
			TagText,
		}

		public delegate void OnFilterCallback(List<ItemCreateFilter.Keys> filters);
		public OnFilterCallback onFilterCallback;

		[SerializeField]
		private Text tagText;

		public override void UpdateView(Hashtable datas) {
			if (datas == null) {
				return;
			}
			string txt = datas.ContainsKey(TextKeys.TagText) ? datas[TextKeys.TagText] as string : string.Empty;
			tagText.text = txt;

			List<ItemCreateFilter.Keys> caches = datas[Keys.Choices] as List<ItemCreateFilter.Keys>;
			// No stored list means no filter, so every choice starts selected.
			if (caches == null) {
				SetSelectAllChoices();
				return;
			}

			int cacheCount = caches.Count;
			foreach (ItemTypeChoice choice in choices) {
				// An empty stored list turns every choice off; otherwise only the listed keys are
				// on.
				if (cacheCount == 0 || !caches.Contains(choice.GetChoice())) {
					choice.Off();
				} else {
					choice.On();
				}
			}
		}

		protected override void OnFilter() {
			if (onFilterCallback == null) {
				Debug.LogError("onFilterCallback is null.");
				return;
			}

			// For example, with 5 choices all selected, null is sent rather than a full list, so
			// the module stops filtering.
			if (GetSelectedCount() >= choices.Length) {
				onFilterCallback(null);
				return;
			}

			List<ItemCreateFilter.Keys> result = new List<ItemCreateFilter.Keys>();
			foreach (ItemTypeChoice choice in choices) {
				if (choice.IsSelected()) {
					result.Add(choice.GetChoice());
				}
			}
			onFilterCallback(result);
		}
	}
}
