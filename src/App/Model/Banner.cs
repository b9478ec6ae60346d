/*
 * Banner master record with enums for its type and display scene. The int fields type and scene
 * are compared against those enums by the predicate methods. These let callers filter banners by
 * scene, player level, date range and weekday, and popup hide-day settings.
 */
using System;
using App.Util;

namespace App.Model
{
    /// <summary>
    /// Banner entity.
    /// </summary>
    public class Banner : ModelBase
    {
        /// <summary>
        /// Banner type.
        /// </summary>
        public enum BannerTypes
        {
            /// <summary>
            /// Values match the int stored in type, which stays a plain int and is cast to compare.
            /// </summary>
            Normal = 0,
            Startdash = 1,
            PopupPayCoin = 2,
            PopupShop = 3,
        }

        public enum SceneType
        {
            /// <summary>
            /// Values match the int stored in scene, which the scene predicates compare after
            /// casting.
            /// </summary>
            MyPage = 0,
            Title = 1,
            Publicity = 2,
        }

        public int id;

        public string file_name;

        public int priority;

        public int type;

        public int scene;

        public string link;

        public int lower_level;

        public int upper_level;

        public string start_date;

        public string end_date;

        public int day_of_week;

        public string popup_target_id;
        public int popup_hide_days;

        public DateTime StartDate
        {
            get
            {
                return start_date.ToDateTime();
            }
        }

        public DateTime EndDate
        {
            get
            {
                return end_date.ToDateTime();
            }
        }

        public bool IsLevelInRange(int level)
        {
            // Both bounds are inclusive: with lower_level 10 and upper_level 20, levels 10 and 20
            // pass and 21 fails.
            return this.lower_level <= level && level <= this.upper_level;
        }

        public bool IsInSession()
        {
            var now = AppTime.Now;
            // Only the date range and weekday are checked here; unlike Area, there is no
            // time-of-day window.
            return AppTime.IsDateInRange( now, StartDate, EndDate ) &&
                AppTime.IsDayOfWeek( now, day_of_week );
        }

        /// <summary>
        /// startDashバナーかどうか判定する.
        /// </summary>
        public bool IsStartdash()
        {
            return this.type == (int)BannerTypes.Startdash;
        }

        /// <summary>
        /// ポップアップ非表示日数を設定されているかどうか判定する.(課金促進)
        /// </summary>
        public bool IsHideDaysSetPopupPayCoin()
        {
            // A popup counts only if its type matches, popup_target_id is anything but the string
            // "0", and popup_hide_days is positive; type 2 with hide days 0 gives false.
            return this.type == (int)BannerTypes.PopupPayCoin &&
                this.popup_target_id != "0" && this.popup_hide_days > 0;
        }

        /// <summary>
        /// ポップアップ非表示日数を設定されているかどうか判定する.(ガチャ)
        /// </summary>
        public bool IsHideDaysSetPopupShop()
        {
            // Uses the same three conditions as the pay-coin check, except that the type must be
            // PopupShop.
            return this.type == (int)BannerTypes.PopupShop &&
                this.popup_target_id != "0" && this.popup_hide_days > 0;
        }

        /// <summary>
        /// ポップアップ非表示日数を設定されているかどうか判定する.
        /// </summary>
        public bool IsHideDaysSetPopup()
        {
            // True for either popup type; since type holds one value, at most one branch can
            // match.
            return IsHideDaysSetPopupPayCoin() || IsHideDaysSetPopupShop();
        }

        /// <summary>
        /// MyPage banner type check.
        /// </summary>
        /// <returns><c>true</c>, if MyPage banner, <c>false</c> otherwise.</returns>
        public bool IsMyPageBanner()
        {
            return this.scene == (int)SceneType.MyPage;
        }

        /// <summary>
        /// Title banner type check.
        /// </summary>
        /// <returns><c>true</c>, if title banner, <c>false</c> otherwise.</returns>
        public bool IsTitleBanner()
        {
            return this.scene == (int)SceneType.Title;
        }

        /// <summary>
        /// PubliciTy banner type check.
        /// </summary>
        /// <returns><c>true</c>, if PubliciTy banner, <c>false</c> otherwise.</returns>
        public bool IsPublicityBanner()
        {
            return this.scene == (int)SceneType.Publicity;
        }
    }
}
