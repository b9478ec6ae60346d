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
		}
	}
}
