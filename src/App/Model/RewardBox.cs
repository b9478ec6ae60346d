/*
 * Reward box dropped by a round unit. Its tier comes from the reward_box_type of the attached
 * item.
 */
using UnityEngine;

namespace App.Model
{
    /// <summary>
    /// 報酬箱
    /// 内部で参照する Item は「 reward_box_type 」が設定されているやつ
    /// </summary>
    public class RewardBox : ModelBase
    {
        public int      reward_count;
        public Item     item;

        public enum BoxType
        {
            None = 0,
            Iron = 1,
            Bronze = 2,
            Silver = 3,
            Gold = 4,

            /// <summary>
            /// One past the highest tier, Gold.
            /// </summary>
            Max = 5,
        }

        public BoxType GetBoxType()
        {
            // Without an item, the box reports None and logs an error instead of throwing.
            if (this.item == null)
            {
                Debug.LogError("item is null.");
                return BoxType.None;
            }
            return (BoxType)item.reward_box_type;
        }
    }
}
