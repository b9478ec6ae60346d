/*
 * Supplies sort values and sort directions for unit-list entries, and remembers one sort key per
 * screen key. GetSortValue turns a unit or item into an integer, and IsSortAsc gives the direction
 * for that key. Choices are loaded lazily by InitializeCache and saved to PlayerPrefs as JSON on
 * every change.
 */
using UnityEngine;
using System.Collections.Generic;
using ModelUserRider = App.Model.UserRider;
using JsonFx;

namespace App.Model.UnitUpdate
{
    public class UnitSort
    {
        public enum Keys
        {
            InsDate,
            Level,
            /// <summary>
            /// CostHigh/CostLow and SeriesNew/SeriesOld share a sort value and differ only in
            /// IsSortAsc.
            /// </summary>
            CostHigh,
            CostLow,
            Rarity,
            Hp,
            Attack,
            Move,
            SeriesNew,
            SeriesOld,
        }

        protected static Dictionary<string, Keys> caches = new Dictionary<string, Keys>();
        private const string saveKey = "UnitSortKey";
        private static bool isLoad = false;

        public static int GetSortValue(Keys sortKey, UnitMaterial um)
        {
            if (um.IsUnit == false)
                return IsSortAsc(sortKey) ? um.item.item_id * -1 : um.item.item_id;

            return GetSortValue(sortKey, um.unit);
        }

        public static int GetSortValue(Keys sortKey, ModelUserRider unit)
        {
            switch (sortKey)
            {
                case Keys.InsDate: return unit.id;
                case Keys.Level: return unit.level;
                case Keys.CostHigh:
                case Keys.CostLow: return unit.unit.deck_cost;
                case Keys.Rarity: return unit.unit.rarity;
                case Keys.Hp: return unit.GetHp();
                case Keys.Attack: return unit.GetAttack();
                case Keys.Move: return unit.GetMoveSpeed();
                case Keys.SeriesNew:
                case Keys.SeriesOld: return unit.unit.series_id;
            }
            // A key with no case here sorts every unit equally.
            return 0;
        }

        public static bool IsSortAsc(Keys sortKey)
        {
            switch (sortKey)
            {
                case Keys.InsDate: return false;
                case Keys.Level: return false;
                case Keys.CostHigh: return false;
                case Keys.CostLow: return true;
                case Keys.Rarity: return false;
                case Keys.Hp: return false;
                case Keys.Attack: return false;
                case Keys.Move: return false;
                case Keys.SeriesNew: return false;
                case Keys.SeriesOld: return true;
            }
            // Unlisted keys default to ascending.
            return true;
        }

        /// <summary>
        /// cacheã¯å¿ãåæåãããªããã°ãªããªã
        /// </summary>
        public static void InitializeCache(string key, Keys value)
        {
            if (isLoad == false)
                Load();

            // A stored choice wins over the default. A missing one is set and saved at once.
            if (caches.ContainsKey(key) == false)
            {
                SetSortCache(key, value);
            }
        }

        public static void SetSortCache(string key, Keys value)
        {
            caches[key] = value;

            Save();
        }

        public static Keys GetSortCache(string key)
        {
            if (caches.ContainsKey(key))
                return caches[key];

            // Reading before InitializeCache logs an error and falls back to InsDate.
            UnityEngine.Debug.LogError("sort cache does not initialized.");
            return Keys.InsDate;
        }

        public static void Save()
        {
            var json = JsonWriter.Serialize(caches);
            PlayerPrefs.SetString(saveKey, json);
            PlayerPrefs.Flush();
        }

        public static void Load()
        {
            var json = PlayerPrefs.GetString(saveKey, string.Empty);
            try
            {
                // Empty or malformed data is ignored. The flag below is still set, so loading is
                // not retried.
                var loadData = JsonReader.Deserialize<Dictionary<string, Keys>>(json);
                if (loadData != null)
                    caches = loadData;
            }
            catch { }
            isLoad = true;
        }
    }
}
