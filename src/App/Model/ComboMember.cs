/*
 * Combo member row: combo_id and seq order it, Leader names seq 1, and target_type selects Unit or
 * Category for target_id.
 */
using System;


namespace App.Model
{
    [Serializable]
    public class ComboMember : ModelBase
    {
        public enum ComboMemberType
        {
            Unit = 1,
            Category = 2,
        }

        public enum ComboSequence
        {
            Leader = 1,
        }

        public int combo_id;
        public int seq;
        public int target_type;
        public long target_id;
    }
}
