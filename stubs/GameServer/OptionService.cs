// Game-server stand-in, option service: option/update keeps the user's options (push switches 0/1,
// BGM and SE volume 0-100) and echoes them; user/load's option block carries them.
using System.Collections.Generic;

namespace GameServerStandIn
{
	public partial class UserState
	{
		/// <summary>The user's options, by the client's Option field names.</summary>
		public Dictionary<string, int> Option = new Dictionary<string, int> {
			{ "push_system", 1 }, { "push_ap", 1 }, { "push_patrol", 1 }, { "push_friend", 1 }, { "push_guild_rival_pop", 1 },
			{ "bgm", 50 }, { "se", 50 } };
	}

	public partial class GameServer
	{
		private void RegisterOption()
		{
			On("option/update", c =>
			{
				var option = new Dictionary<string, int>();
				foreach (var key in c.User.Option.Keys)
				{
					if (!c.Form.ContainsKey(key)) return c.Error(400, "option " + key + " missing", "Return");
					int value = c.GetInt(key);
					int max = key.StartsWith("push_") ? 1 : 100;
					if (value < 0 || value > max) return c.Error(400, "option " + key + " out of range", "Return");
					option[key] = value;
				}
				c.User.Option = option;
				return Ok(new Dictionary<string, object> { { "option", option } });
			});
			onLoadUser.Add((u, reply) => ((Dictionary<string, object>)reply["user"])["option"] = new Dictionary<string, int>(u.Option));
		}
	}
}
