/*
 * Per-player-level record: the experience figure and the caps and ids that apply at that level.
 */
using System;

namespace App.Model
{
    [Serializable]
    public class Level : ModelBase
    {
        public int level;
        public int exp;
        public int summon_id;
        public int max_attack_summon_rate;
        public int max_base_hp;
        public int max_action_point;
        public int max_deck_num;
        public int max_deck_cost;
        public int max_extend_unit_num;
        public int max_follow_friend;
        public int reward_id;
    }
}
