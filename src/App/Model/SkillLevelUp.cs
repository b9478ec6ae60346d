/*
 * Skill level-up probability record keyed by same or different category and unit rarity, with
 * helpers that map the category flag and scale weights to rates.
 */
using System;
using UnityEngine;

namespace App.Model
{
    [Serializable]
    public class SkillLevelUp : ModelBase
    {
        /// <summary>
        ///  :同カテゴリ
        /// </summary>
        public const int LevelupTypeCategorySame = 1;

        /// <summary>
        ///  :別カテゴリ
        /// </summary>
        public const int LevelupTypeCategoryDiff = 2;

        public int levelup_type;
        public int unit_rarity;
        public int probability;

        public static int GetLevelupTypeValue(bool isSameCategory)
        {
            // true maps to 1, false to 2.
            return isSameCategory ? LevelupTypeCategorySame : LevelupTypeCategoryDiff;
        }

        public const float Divisor = 100f;

        public static int GetRate(int weight)
        {
            // Divides by 100, floors and caps at 100. A weight of 2550 gives 25 and 15000 gives
            // 100. There is no lower clamp: -50 gives -1.
            return Mathf.Min(Mathf.FloorToInt(weight / Divisor), 100);
        }
    }
}
