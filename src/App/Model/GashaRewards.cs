/*
 * Splits gasha rewards into fixed rewards and lot-drawn rewards.
 */
namespace App.Model
{
	public class GashaRewards : ModelBase
	{
		public Reward[] fixed_rewards;
		public Reward[] lot_rewards;
	}
}
