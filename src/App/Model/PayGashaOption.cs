/*
 * Options for paid gasha draws: discount figures for single and lump draws, and reward sets for
 * single, lump and ticket draws.
 */
namespace App.Model
{
    /// <summary>
    /// ガシャ回数オプション。
    /// </summary>
    public class PayGashaOption : ModelBase
    {
        public int              discount_one;
        public int              discount_lump;
        public GashaRewards     rewards_one;
        public GashaRewards     rewards_lump;
        public GashaRewards     rewards_ticket;
    }
}
