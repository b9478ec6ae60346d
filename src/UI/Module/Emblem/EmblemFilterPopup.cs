/*
 * Category filter popup for the emblem list. UpdateView fills the button labels from the given
 * strings and turns each choice on when it is in the current filter; with no filter it selects
 * every choice. OnFilter reports null when every choice is selected and otherwise the selected
 * keys, following the list's rule that null means unfiltered.
 */
using System.Collections;
using System.Collections.Generic;
using UI.Module.Common.Popup;
using UI.Parts;
using UnityEngine;
using UnityEngine.UI;
using FilterKeys = App.Model.Emblem.FilterKeys;

namespace UI.Module.Emblem
{
    public class EmblemFilterPopup : SelectPopup<EmblemCategoryChoice>
    {
        [SerializeField] private Text tagPropertyText = default;
        [SerializeField] private Text canButtonOnText = default;
        [SerializeField] private Text canButtonOffText = default;
        [SerializeField] private Text canNotButtonOnText = default;
        [SerializeField] private Text canNotButtonOffText = default;
        public enum TextKeys
        {
            CanText,
            CanNotText,
            TagText,
        }

        public OnFilterCallback onFilterCallback;

        public override void UpdateView(Hashtable datas)
        {
            if (datas == null)
            {
                return;
            }
            var filters = datas[Keys.Choices] as List<FilterKeys>;
            var can = datas[TextKeys.CanText] as string;
            var canNot = datas[TextKeys.CanNotText] as string;
            var tag = datas[TextKeys.TagText] as string;
            canButtonOffText.text = canButtonOnText.text = can;
            canNotButtonOffText.text = canNotButtonOnText.text = canNot;
            tagPropertyText.text = tag;
            // A null filter means unfiltered, so every choice starts selected.
            if (filters == null)
            {
                SetSelectAllChoices();
                return;
            }
            int count = filters.Count;
            foreach (var btn in choices)
            {
                // An empty filter turns every choice off.
                if (count == 0 || !filters.Contains(btn.GetChoice()))
                {
                    btn.Off();
                }
                else
                {
                    btn.On();
                }
            }
        }

        protected override void OnFilter()
        {
            if (onFilterCallback == null)
            {
                Debug.LogError("onFilterCallback is null.");
                return;
            }
            // Selecting everything collapses to null, so the list shows every recipe. For example,
            // with 5 choices all 5 selected gives null, while none selected gives an empty list
            // and no rows.
            if (GetSelectedCount() >= choices.Length)
            {
                onFilterCallback(null);
                return;
            }
            var result = new List<FilterKeys>();
            foreach (var btn in choices)
            {
                if (btn.IsSelected())
                {
                    result.Add(btn.GetChoice());
                }
            }
            onFilterCallback(result);
        }

        public delegate void OnFilterCallback(List<FilterKeys> filters);
    }
}
