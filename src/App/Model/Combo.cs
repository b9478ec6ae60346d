/*
 * Serializable combo record pairing an id with a special skill id; ComboIdNone is 0.
 */
using System;


namespace App.Model
{
    [Serializable]
    public class Combo : ModelBase
    {
        public const int ComboIdNone = 0;

        public int id;
        public long special_skill_id;
    }
}
