using UnityEngine;

namespace App.Util
{
    /// <summary>
    /// Remembers whether the player ticked "checked" on the start-up news. The latest news id comes
    /// with the user load; a tick holds for that news id on the app day it was made, so newer news
    /// or a new day shows the news again.
    /// </summary>
    public static class NewsChecker
    {
        private const string PrefKeyLastNewsId = "last_news_id";
        private const string PrefKeyCheckedNewsId = "checked_news_id";
        private const string PrefKeyCheckedDate = "checked_news_date";

        public static void SetLastNewsId(int newsId)
        {
            PlayerPrefs.SetInt(PrefKeyLastNewsId, newsId);
        }

        /// <summary>
        /// A tick is stored for the latest news id.
        /// </summary>
        public static bool IsChecked()
        {
            return PlayerPrefs.HasKey(PrefKeyCheckedNewsId)
                && PlayerPrefs.GetInt(PrefKeyCheckedNewsId) == PlayerPrefs.GetInt(PrefKeyLastNewsId);
        }

        public static void Save()
        {
            PlayerPrefs.SetInt(PrefKeyCheckedNewsId, PlayerPrefs.GetInt(PrefKeyLastNewsId));
            PlayerPrefs.SetString(PrefKeyCheckedDate, AppTime.Now.ToString());
            PlayerPrefs.Flush();
        }

        public static void Clear()
        {
            PlayerPrefs.DeleteKey(PrefKeyCheckedNewsId);
            PlayerPrefs.DeleteKey(PrefKeyCheckedDate);
            PlayerPrefs.Flush();
        }

        /// <summary>
        /// Never while the own user is not open; otherwise unless the latest news was ticked this
        /// app day.
        /// </summary>
        public static bool CanShowNews()
        {
            if (!UserData.OwnUser.IsOpen())
            {
                return false;
            }
            if (!IsChecked())
            {
                return true;
            }
            return !AppTime.IsSameAppDay(PlayerPrefs.GetString(PrefKeyCheckedDate).ToDateTime());
        }
    }
}
