/*
 * Achievement category filter popup. SetFilters switches each choice on or off to match a list,
 * and GetFilters reads back the selected categories. OnFilter invokes OnCloseCallback, where the
 * owner can call GetFilters to apply the selection.
 */
using System;
using System.Collections.Generic;
using UI.Module.Common.Popup;
using UI.Parts.Common;

namespace UI.Module.Profile
{
    public class AchievementCategoryFilterPopup : SelectPopup<AchievementCategoryFilterChoice>
    {
        /// <summary>
        /// ポップアップを閉じる時に呼ぶコールバック
        /// </summary>
        public Action OnCloseCallback;

        /// <summary>
        /// 選択フィルターをセット
        /// </summary>
        /// <param name="filters">選択フィルターリスト</param>
        public void SetFilters(List<App.Model.Achievement.CategoryType> filters)
        {
            // Choices not in the list are switched off, so an empty list clears every choice.
            foreach (AchievementCategoryFilterChoice choice in choices)
            {
                if (filters.Contains(choice.GetChoice()))
                {
                    choice.On();
                }
                else
                {
                    choice.Off();
                }
            }
        }

        /// <summary>
        /// 選択フィルターを取得
        /// </summary>
        /// <returns>選択フィルターリスト</returns>
        public List<App.Model.Achievement.CategoryType> GetFilters()
        {
            var list = new List<App.Model.Achievement.CategoryType>();

            // Categories are returned in choice order, not in the order given to SetFilters.
            foreach (AchievementCategoryFilterChoice choice in choices)
            {
                if (choice.IsSelected())
                {
                    list.Add(choice.GetChoice());
                }
            }

            return list;
        }

        protected override void OnFilter()
        {
            // Without a callback, the filter action only logs a warning.
            if (OnCloseCallback == null)
            {
                UnityEngine.Debug.LogWarning("callback is null");
                return;
            }

            OnCloseCallback();
        }
    }
}
