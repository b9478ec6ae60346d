/*
 * Remembers, per important-news id, when the player last checked that news, so that a notice is
 * offered again at most once per app day. The checked entries live in PlayerPrefs as a single
 * string. LoadPref parses that string into CheckedImportantNews records, and SavePref writes them
 * back. Each query or update reloads the whole list first, and Save and Clear also drop entries
 * that are three or more app days old.
 */
using System;
using System.Collections.Generic;
using App.Model;
using UnityEngine;

namespace App.Util
{
    public class ImportantNewsChecker
    {
        /// <summary>
        /// Shared by all callers. Initialize replaces the contents rather than the list object, so
        /// references held elsewhere stay current.
        /// </summary>
        public static List<ImportantNews> importantNewsList = new List<ImportantNews>();

        private class CheckedImportantNews
        {
            public string news_id;
            public string date;

            public CheckedImportantNews(string news_id, string date)
            {
                this.news_id = news_id;
                this.date = date;
            }
        }

        /// <summary>
        /// The whole checked list is stored under this key in the form "id,date;id,date;".
        /// </summary>
        private const string PrefKeyImportantNewsList = "checked_important_news_list";

        public static void Initialize(List<ImportantNews> list)
        {
            importantNewsList.Clear();
            importantNewsList.AddRange(list);
        }

        /// <summary>
        /// Returns true only while the own user passes IsOpen and the stored check time falls on a
        /// different app day than now. An id that was never checked gets the 1970 fallback from
        /// GetCheckedDate.
        /// </summary>
        public static bool CanShowNews(string newsId)
        {
            if (!UserData.OwnUser.IsOpen())
            {
                return false;
            }

            if (!AppTime.IsSameAppDay(GetCheckedDate(newsId)))
            {
                return true;
            }

            return false;
        }

        public static void Save(string newsId)
        {
            List<CheckedImportantNews> newsList = LoadPref();

            // The loop walks backwards so that RemoveAt does not shift entries it has yet to
            // visit. An existing entry for newsId is dropped, so the id appears once after the Add
            // below.
            for (int i = newsList.Count - 1; i >= 0; --i)
            {
                if (newsList[i].news_id == newsId)
                {
                    newsList.RemoveAt(i);
                }
                else
                {
                    DateTime now = AppTime.AppDay(AppTime.Now);
                    DateTime date = AppTime.AppDay(newsList[i].date.ToDateTime());
                    int days = (now - date).Days;

                    // Days counts whole app days. For example, an entry checked on app day 10
                    // survives on day 12 (2 days) and is removed on day 13 (3 days).
                    if (days >= 3)
                    {
                        // 3日より古いものは削除する
                        newsList.RemoveAt(i);
                    }
                    else
                    {
                        // important newsが更新されている可能性があるので残しておく
                    }
                }
            }

            // The time is stored with ToString and read back with ToDateTime, so both must agree
            // on the format.
            newsList.Add(new CheckedImportantNews(newsId, AppTime.Now.ToString()));
            SavePref(newsList);
        }

        /// <summary>
        /// Uses the same pruning as Save but does not re-add the entry, so GetCheckedDate no longer
        /// finds a check time for newsId.
        /// </summary>
        public static void Clear(string newsId)
        {
            List<CheckedImportantNews> newsList = LoadPref();

            for (int i = newsList.Count - 1; i >= 0; --i)
            {
                if (newsList[i].news_id == newsId)
                {
                    newsList.RemoveAt(i);
                }
                else
                {
                    DateTime now = AppTime.AppDay(AppTime.Now);
                    DateTime date = AppTime.AppDay(newsList[i].date.ToDateTime());
                    int days = (now - date).Days;

                    if (days >= 3)
                    {
                        // 3日より古いものは削除する
                        newsList.RemoveAt(i);
                    }
                    else
                    {
                        // important newsが更新されている可能性があるので残しておく
                    }
                }
            }

            SavePref(newsList);
        }

        /// <summary>
        /// Returns true for any stored entry with this id, whatever its age. Entries are aged out
        /// only by Save or Clear.
        /// </summary>
        public static bool IsChecked(string newsId)
        {
            List<CheckedImportantNews> newsList = LoadPref();

            foreach (CheckedImportantNews news in newsList)
            {
                if (news.news_id == newsId)
                {
                    return true;
                }
            }

            return false;
        }

        protected static DateTime GetCheckedDate(string newsId)
        {
            List<CheckedImportantNews> newsList = LoadPref();

            foreach (CheckedImportantNews news in newsList)
            {
                if (news.news_id == newsId)
                {
                    return news.date.ToDateTime();
                }
            }

            // Fallback for an id with no entry: a date long before any real check time.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        }

        private static List<CheckedImportantNews> LoadPref()
        {
            List<CheckedImportantNews> newsList = new List<CheckedImportantNews>();

            if (!PlayerPrefs.HasKey(PrefKeyImportantNewsList))
            {
                return newsList;
            }

            string data = PlayerPrefs.GetString(PrefKeyImportantNewsList);
            // The trailing ';' leaves an empty last segment. For example, "a,t1;" splits into
            // "a,t1" and "". The length check skips that segment and any other segment that lacks
            // exactly one comma.
            string[] newsListPlainText = data.Split(';');

            foreach (string newsPlainText in newsListPlainText)
            {
                string[] parameter = newsPlainText.Split(',');

                if (parameter.Length == 2)
                {
                    newsList.Add(new CheckedImportantNews(parameter[0], parameter[1]));
                }
            }

            return newsList;
        }

        private static void SavePref(List<CheckedImportantNews> newsList)
        {
            string data = string.Empty;

            foreach (CheckedImportantNews news in newsList)
            {
                // Each entry ends with ';' to match the split in LoadPref. An empty list is stored
                // as an empty string.
                data += (news.news_id + "," + news.date + ";");
            }

            PlayerPrefs.SetString(PrefKeyImportantNewsList, data);
            PlayerPrefs.Flush();
        }
    }
}
