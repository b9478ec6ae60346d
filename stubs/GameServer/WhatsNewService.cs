// Game-server stand-in, what's-new service: whatsnew/index and the whats_new block user/load carries.
using System;
using System.Collections.Generic;

namespace GameServerStandIn
{
	public partial class GameServer
	{
		private void RegisterWhatsNew()
		{
			On("whatsnew/index", c => Ok(new Dictionary<string, object> {
				{ "whats_new", WhatsNew(c.User) }, { "has_present", false }, { "has_report", false },
				{ "broadcast", new object[0] } }));
		}

		/// <summary>What each service adds to the whats_new block (user/load and whatsnew/index carry it).</summary>
		private readonly List<Action<UserState, Dictionary<string, object>>> onWhatsNew = new List<Action<UserState, Dictionary<string, object>>>();

		private Dictionary<string, object> WhatsNew(UserState u)
		{
			var block = new Dictionary<string, object> {
				{ "has_present", false }, { "has_friend_report", false }, { "has_complete_patrol", false },
				{ "has_review", false }, { "has_guild_alert", false }, { "has_new_guild_board_message", false },
				{ "login_bonus", new object[0] } };
			foreach (var add in onWhatsNew) add(u, block);
			return block;
		}
	}
}
