/*
 * Server reply listing the rewards for a battle stage.
 */
using System.Collections.Generic;
using App.Model;

namespace App.Service
{
	public class ResponseBattleStageRewardList : CommonResponse
	{
		public List<StageReward> stage_reward;
	}
}
