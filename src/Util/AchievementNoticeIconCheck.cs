using System;
using UnityEngine;

namespace Util
{
    /// <summary>
    /// デイリーアチーブメントの通知アイコン表示判定.
    /// </summary>
    public static class AchievementNoticeIconCheck
    {
        public const string DailyAchievementLookedDateKey = "DailyAchievementLookedDateKey";

        private static DateTime dailyAchievementLookedDate;

        /// <summary>
        /// デイリーアチーブメント解放レベル.
        /// </summary>
        public static int AchievementDailyUnlockLevel
        {
            get; private set;
        }

        /// <summary>
        /// デイリーアチーブメントを最後に確認した日時.
        /// </summary>
        public static DateTime DailyAchievementLookedDate
        {
            get
            {
                return dailyAchievementLookedDate;
            }
            set
            {
                dailyAchievementLookedDate = value;
                // Stored through DateTime.ToString in the current culture's format; Initialize falls
                // back to the default when the stored text no longer parses.
                PlayerPrefs.SetString(DailyAchievementLookedDateKey, value.ToString());
                PlayerPrefs.Flush();
            }
        }

        public static void Initialize()
        {
            AchievementDailyUnlockLevel = App.Data.Constant.GetIntValue("achievement_daily_unlock_level", 0);
            // The default is yesterday, so on first launch the date differs from today and the
            // notice can show.
            // A stored date that does not parse (e.g. saved under another culture's format) is
            // treated as missing.
            DateTime lookedDate;
            if (!DateTime.TryParse(PlayerPrefs.GetString(DailyAchievementLookedDateKey, string.Empty), out lookedDate))
            {
                lookedDate = App.Util.AppTime.Now.AddDays(-1);
            }
            DailyAchievementLookedDate = lookedDate;
        }

        public static bool CanShowNoticeIcon()
        {
            // Shows only when the user's level reaches the unlock level and the last look was on a
            // different app day.
            return UserData.OwnUser.level >= AchievementDailyUnlockLevel && !App.Util.AppTime.IsSameAppDay(DailyAchievementLookedDate);
        }
    }
}
