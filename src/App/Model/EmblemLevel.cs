/*
 * Emblem level table row holding a boost value and probabilities for levels 2 through 9. Every row
 * shares the same cap of 9 through MaxLevel, whatever its id, and Emblem.GetMaxLevel uses that cap
 * as its upper bound.
 */
using System;
using UnityEngine;

namespace App.Model
{
    [Serializable]
    public class EmblemLevel : ModelBase
    {
        // max level
        private const int max_level = 9;

        public int id;
        public int boost;
        // from lv2
        public int probability2;
        public int probability3;
        public int probability4;
        public int probability5;
        public int probability6;
        public int probability7;
        public int probability8;
        public int probability9;

        /// <summary>
        /// 最大レベルを取得
        /// </summary>
        public int MaxLevel { get { return max_level; } }

        /// <summary>
        /// レベルに対応する確率を取得する
        /// </summary>
        public int GetProbability(int level)
        {
            // Levels 2 to 9 map to their probability fields; level 1, 0, negative levels and
            // anything above 9 return 0.
            switch (level)
            {
                case 2:
                    return probability2;
                case 3:
                    return probability3;
                case 4:
                    return probability4;
                case 5:
                    return probability5;
                case 6:
                    return probability6;
                case 7:
                    return probability7;
                case 8:
                    return probability8;
                case 9:
                    return probability9;
                default:
                    return 0;
            }
        }
    }
}
