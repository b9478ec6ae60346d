/*
 * Skill evolution entry for a target rarity, with a cost and a date window. It offers two separate
 * effectiveness checks, one by rarity and one by rider.
 */
using System;

namespace App.Model
{
    public class SpecialSkillEvolution : ModelBase
    {
        public long id;
        public int sort_order;
        public int cost;
        public int target_rarity;
        public long lot_group_id;
        public DateTime start_date;
        public DateTime end_date;

        public bool IsEffective(int rarity)
        {
            // Only an exact rarity match counts.
            return target_rarity == rarity;
        }

        public bool IsEffective(UserRider rider)
        {
            // This overload checks that the rider's skill is at maximum and that the window is
            // current. It does not look at target_rarity.
            return rider.IsSpecialSkillMax() && App.Util.AppTime.IsDateInRange(start_date, end_date);
        }
    }
}
