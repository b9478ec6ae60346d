/*
 * Holds the player's state for one feature, including points, rank, next rewards and GVG rival,
 * round, match, pop and floor data. Merge refreshes it from a newer server copy. before_ep keeps a
 * snapshot of total_ep taken by ResetBeforeEp, so IsChangeEp can report a change since the last
 * reset. The Has methods are null checks on the nested objects.
 */
using UnityEngine;

namespace App.Model
{
    public class UserFeature : ModelBase
    {
        public int feature_id;
        public int total_ep;
        public int today_ep;
        public int rank; // 順位
        public int next_reward_ep;
        public float next_reward_ep_rate;
        public Reward[] next_rewards;
        public bool is_read_news;
        /// <summary>
        /// Merge does not copy this, so it keeps the value from the last ResetBeforeEp; e.g.
        /// before_ep 100 and a merged total_ep of 150 make IsChangeEp true until the next reset.
        /// </summary>
        public int before_ep;
        public UserFeatureRival rival;          // 戦闘中のgvgRival
        public int rescue_gvg_rival_id;         // GVG救助時のrival.id
        public int rescue_count;                // GVG救助された回数
        public int pop_rival_count;             // ポップした回数
        public int pop_rival_id;                // ポップしたgvgRival.id
        public string use_rival_pop_type;       // レア敵出現有無
        public string guild_member_type;
        public GvgRound round;
        public GvgMatch match;
        public FeatureGvgRivalPop[] feature_gvg_rival_pops;
        public GcFloor floor;

        // 倒したレア敵のランキング表示用
        public UserFeatureRival defeated_rival;

        public Feature Feature
        {
            get { return Data.Feature.GetByKey(feature_id); }
        }

        public static UserFeature NewFeature(int featureId)
        {
            // New records start with rank -1 rather than 0.
            return new UserFeature { feature_id = featureId, rank = -1 };
        }

        /// <summary>
        /// Copies every server field except feature_id, is_read_news and before_ep; nested objects
        /// and arrays are replaced by reference.
        /// </summary>
        public void Merge(UserFeature src)
        {
            total_ep = src.total_ep;
            today_ep = src.today_ep;
            rank = src.rank;
            next_reward_ep = src.next_reward_ep;
            next_reward_ep_rate = src.next_reward_ep_rate;
            next_rewards = src.next_rewards;
            rival = src.rival;
            rescue_gvg_rival_id = src.rescue_gvg_rival_id;
            rescue_count = src.rescue_count;
            pop_rival_count = src.pop_rival_count;
            pop_rival_id = src.pop_rival_id;
            use_rival_pop_type = src.use_rival_pop_type;
            guild_member_type = src.guild_member_type;
            round = src.round;
            match = src.match;
            feature_gvg_rival_pops = src.feature_gvg_rival_pops;
            floor = src.floor;
            defeated_rival = src.defeated_rival;
        }

        public bool IsChangeEp()
        {
            return before_ep != total_ep;
        }

        public void ResetBeforeEp()
        {
            before_ep = total_ep;
        }

        public Reward GetNextRewardFirst()
        {
            // Returns null, not an exception, when there are no next rewards.
            if (next_rewards != null && next_rewards.Length > 0)
            {
                return next_rewards[0];
            }
            return null;
        }

        public bool HasRound()
        {
            return round != null;
        }

        public bool HasMatch()
        {
            return match != null;
        }

        public bool HasFloor()
        {
            return floor != null;
        }

        public bool HasRival()
        {
            return rival != null;
        }

        public bool HasDefeatedRival()
        {
            return defeated_rival != null;
        }
    }
}
