/*
 * Record for one housing item; category holds a Category value as a plain int.
 */
using System;

namespace App.Model
{
    [Serializable]
    public class HousingItem : ModelBase
    {
        public int id;
        public int category;
        public string name;
        public string description;

        /// <summary>
        /// Values start at 1, so a category of 0 matches no member.
        /// </summary>
        public enum Category
        {
            WALL = 1,
            FLOOR = 2,
            WALL_DECO_LEFT = 3,
            /// <summary>
            /// 中央のマスは表示しないため未使用
            /// </summary>
            WALL_DECO_MIDDLE = 4,
            WALL_DECO_RIGHT = 5,
            DECO_LEFT = 6,
            DECO_RIGHT = 7,
        }
    }
}
