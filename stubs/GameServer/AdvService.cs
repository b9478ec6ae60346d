// Game-server stand-in, story (adv) service: adv/get answers a story's script from the server-only
// table "adv" (short placeholder lines in the commands AdvPlayer and AdvStageModule read), adv/done
// marks a stage's story before or after its battle as seen.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
	public partial class GameServer
	{
		private void RegisterAdv()
		{
			On("adv/get", c =>
			{
				var adv = Masters["adv"].FirstOrDefault(r => Convert.ToInt32(r["id"]) == c.GetInt("adv_id"));
				if (adv == null) return c.Error(400, "no such story: " + c.Get("adv_id"), "Return");
				return Ok(new Dictionary<string, object> { { "adv", new Dictionary<string, object> { { "id", adv["id"] }, { "script", adv["script"] } } } });
			});
			// The story must be the stage's story before or after its battle (UserStage.DoneAdv's rule); its
			// flag is kept in the user's record of the stage, which user/load's stages carry.
			On("adv/done", c =>
			{
				int stageId = c.GetInt("stage_id"), advId = c.GetInt("adv_id");
				var stage = MasterRow("stage", "id", stageId);
				if (stage == null) return c.Error(400, "no such stage: " + c.Get("stage_id"), "Return");
				if (!OpenStages(c.User).Contains(stage)) return c.Error(400, "stage " + stageId + " is not open", "Return");
				var record = c.User.StageRecordOf(stageId);
				if (advId != 0 && QuestRows.Int(stage, "before_adv_id") == advId) record.BeforeAdvDone = 1;
				else if (advId != 0 && QuestRows.Int(stage, "after_adv_id") == advId) record.AfterAdvDone = 1;
				else return c.Error(400, "story " + advId + " is not stage " + stageId + "'s", "Return");
				return Ok();
			});
		}
	}
}
