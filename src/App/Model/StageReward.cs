/*
 * Stage reward data holding a difficulty value and three reward arrays.
 */
namespace App.Model
{
	public class StageReward : ModelBase
	{
		public int difficult;
		public Reward[] first_reward;
		public Reward[] regular_reward;
		public Reward[] defeat_reward;
	}
}
