/*
 * Stores, matches and persists unit-list filter selections. IsMatch sends a material to item or
 * unit matching. Unit matching requires any in-deck key to hold, then ORs the remaining keys,
 * except that attribute and battle-style keys together form an AND of two ORs. Filter selections
 * per screen key live in a static dictionary that is loaded lazily from PlayerPrefs by
 * InitializeCache and written back as JSON by SetCache.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ModelUserRider = App.Model.UserRider;
using ModelItem = App.Model.Item;
using JsonFx;

namespace App.Model.UnitUpdate
{
    public class UnitFilter
    {
        public enum Keys
        {
            Item,
            Unit,

            ItemSSUp,
            ItemExpUp,
            ItemRankUp,

            AtPower,
            AtSkill,
            AtSpeed,

            BsAttack,
            BsBalance,
            BsShooter,

            InDeck,

            /// <summary>
            /// Rare1..Rare7 must stay contiguous and in order, because IsMatchUnitDeck turns a key
            /// into a rarity as (int)key - (int)Rare1 + 1; for example, Rare3 gives 3.
            /// </summary>
            Rare1,
            Rare2,
            Rare3,
            Rare4,
            Rare5,
            Rare6,
            Rare7,
            MaxRare = Rare7,

            Protect,
            Unprotect,
        }

        /// <summary>
        /// These two groups decide when IsMatchUnit switches from a plain OR to requiring one match
        /// from each group.
        /// </summary>
        protected static List<Keys> unitAttributekeys = new List<Keys>() { Keys.AtPower, Keys.AtSkill, Keys.AtSpeed };
        protected static List<Keys> unitBattleStylekeys = new List<Keys>() { Keys.BsBalance, Keys.BsAttack, Keys.BsShooter };

        protected static Dictionary<string, FilterKey[]> caches = new Dictionary<string, FilterKey[]>();
        /// <summary>
        /// This list is not persisted, so defaults are merged into each screen key once per process
        /// run.
        /// </summary>
        protected static List<string> checkedDefaultKeys = new List<string>();
        private const string saveKey = "UnitFilterKey";
        /// <summary>
        /// Only InitializeCache triggers Load, so it must run before SetCache or GetFilterCache, or
        /// stored filters are not read and a later Save overwrites them.
        /// </summary>
        private static bool isLoad = false;

        public class FilterKey
        {
            public Keys key;
            public bool isSelected;

            /// <summary>
            /// Gives JSON deserialization a parameterless constructor to build stored entries.
            /// </summary>
            public FilterKey()
            { }

            public FilterKey(Keys key, bool isSelected)
            {
                this.key = key;
                this.isSelected = isSelected;
            }
        }

        /// <summary>
        /// Compares only the key and ignores isSelected, so a default entry counts as already
        /// present whatever its selection state.
        /// </summary>
        public class FilterKeyEqualityComparer : IEqualityComparer<FilterKey>
        {
            public FilterKeyEqualityComparer()
            { }

            public bool Equals(FilterKey filter1, FilterKey filter2)
            {
                if (filter1.key == filter2.key)
                    return true;
                return false;
            }

            public int GetHashCode(FilterKey filter)
            {
                int hCode = (int)filter.key;
                return hCode;
            }
        }

        public static bool IsMatch(List<Keys> filterKeys, UnitMaterial um)
        {
            if (um.IsItem)
                return IsMatchItem(filterKeys, um.item.Item);

            if (um.IsUnit)
                return IsMatchUnit(filterKeys, um.unit);

            // A material that is neither an item nor a unit never passes a filter.
            return false;
        }

        public static bool IsMatchItem(List<Keys> filterKeys, ModelItem item)
        {
            // This is an OR over the keys, so an empty list returns false; keys that are not item
            // keys simply fail.
            return filterKeys.Any(key => IsMatchItem(key, item));
        }

        public static bool IsMatchItem(Keys filterKey, ModelItem item)
        {
            switch (filterKey)
            {
                case Keys.ItemSSUp: return item.IsSpecialUp();
                case Keys.ItemExpUp: return item.IsExp();
                case Keys.ItemRankUp: return item.IsRankUp() || item.IsSpecialLimitBreak();
            }
            return false;
        }

        public static bool IsMatchUnitDeck(List<Keys> filterKeys, ModelUserRider unit)
        {
            // At least one selected rarity key must equal the unit's rarity. A rarity outside 1..7
            // therefore never passes.
            if (filterKeys.Any(key => key >= Keys.Rare1 && key <= Keys.Rare7 && unit.unit.rarity == (int)key - (int)Keys.Rare1 + 1) == false)
                return false;
            // The unit's protection state must itself be selected: Protect for protected units,
            // Unprotect otherwise.
            if (unit.IsProtected())
            {
                if (filterKeys.Contains(Keys.Protect) == false)
                    return false;
            }
            else if (filterKeys.Contains(Keys.Unprotect) == false)
                return false;

            // Rarity and protection keys fail in the single-key IsMatchUnit, so an attribute,
            // battle style or in-deck key must still match here.
            return IsMatchUnit(filterKeys, unit);
        }

        public static bool IsMatchUnit(List<Keys> filterKeys, ModelUserRider unit)
        {
            // InDeck is a required condition, not one more OR option.
            if (filterKeys.Contains(Keys.InDeck) && !IsMatchUnit(Keys.InDeck, unit))
                return false;

            // Building a new list leaves the caller's list untouched. A list holding only InDeck
            // ends up empty, and the final Any then returns false.
            filterKeys = filterKeys.Where(fk => fk != Keys.InDeck).ToList();

            // When both groups are selected, a unit needs one matching attribute and one matching
            // style. With AtPower, AtSkill and BsShooter, a Skill/Shooter unit passes but a
            // Skill/Attack unit does not.
            if (filterKeys.Any(IsUnitAttribute)
                && filterKeys.Any(IsUnitBattleStyle))
            {
                bool isMatchAttribute = false;
                bool isMatchBattleStyle = false;

                foreach (var key in filterKeys)
                {
                    if (isMatchAttribute == false && IsUnitAttribute(key) && IsMatchUnit(key, unit))
                    {
                        isMatchAttribute = true;
                    }
                    else if (isMatchBattleStyle == false && IsUnitBattleStyle(key) && IsMatchUnit(key, unit))
                    {
                        isMatchBattleStyle = true;
                    }
                }

                return isMatchAttribute && isMatchBattleStyle;
            }

            // Otherwise any single matching key is enough.
            return filterKeys.Any(key => IsMatchUnit(key, unit));
        }

        public static bool IsMatchUnit(Keys filterKey, ModelUserRider unit)
        {
            switch (filterKey)
            {
                case Keys.AtPower: return unit.unit.IsAttributePower();
                case Keys.AtSkill: return unit.unit.IsAttributeSkill();
                case Keys.AtSpeed: return unit.unit.IsAttributeSpeed();
                case Keys.BsAttack: return unit.unit.IsBattleStyleAttack();
                case Keys.BsBalance: return unit.unit.IsBattleStyleBalance();
                case Keys.BsShooter: return unit.unit.IsBattleStyleShooter();
                case Keys.InDeck: return unit.IsInDeck();
            }
            return false;
        }

        public static bool IsUnitAttribute(Keys key)
        {
            return unitAttributekeys.Contains(key);
        }

        public static bool IsUnitBattleStyle(Keys key)
        {
            return unitBattleStylekeys.Contains(key);
        }

        /// <summary>
        /// cacheã¯å¿ãåæåãããªããã°ãªããªã
        /// ãã åå¨ã®ã¿ãcache é£é¨åãè¿½å ããï¼ä¸æåæ
        /// </summary>
        public static void InitializeCache(string key, List<FilterKey> cache)
        {
            // This loads lazily from PlayerPrefs on the first call only.
            if (isLoad == false)
                Load();

            if (checkedDefaultKeys.Contains(key) == false)
            {
                if (IsInitializedCache(key))
                {
                    var comparer = new FilterKeyEqualityComparer();
                    var except = new List<FilterKey>(cache);
                    // The entries removed are those whose key is already stored. For example,
                    // stored [AtPower:true] with defaults [AtPower:false, AtSkill:false] leaves
                    // [AtSkill:false] to append, so the stored selection wins.
                    except.RemoveAll(filter => caches[key].Contains(filter, comparer));
                    if (0 < except.Count)
                    {
                        // The merge is kept only in memory; it reaches PlayerPrefs on the next
                        // SetCache or Save.
                        caches[key] = caches[key].Concat(except).ToArray();
                    }
                }
                else
                {
                    caches[key] = cache.ToArray();
                }

                checkedDefaultKeys.Add(key);
            }
        }

        protected static bool IsInitializedCache(string key)
        {
            return caches.ContainsKey(key);
        }

        /// <summary>
        /// This replaces the whole entry for the key and then persists every screen's filters.
        /// </summary>
        public static void SetCache(string key, List<FilterKey> cache)
        {
            caches[key] = cache.ToArray();

            Save();
        }

        public static List<FilterKey> GetFilterCache(string key)
        {
            if (IsInitializedCache(key))
                return caches[key].ToList();
            return new List<FilterKey>();
        }

        public static void Save()
        {
            var json = JsonWriter.Serialize(caches);
            PlayerPrefs.SetString(saveKey, json);
            // Flush writes the preferences to disk right away instead of waiting for application
            // exit.
            PlayerPrefs.Flush();
        }

        public static void Load()
        {
            var json = PlayerPrefs.GetString(saveKey, string.Empty);
            try
            {
                var loadData = JsonReader.Deserialize<Dictionary<string, FilterKey[]>>(json);
                if (loadData != null)
                    caches = loadData;
            }
            catch { }
            // The flag is set even after a failed parse, so loading is never retried.
            isLoad = true;
        }
    }
}
