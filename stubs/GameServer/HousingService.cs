// Game-server stand-in, housing, book, achievement and feature news lists.
using System.Collections.Generic;

namespace GameServerStandIn
{
	public partial class GameServer
	{
		private void RegisterHousing()
		{
			On("housing/list", c =>
			{
				long target = c.GetLong("uid");
				if (!users.ContainsKey(target)) return c.Error(400, "no such user", "Return");
				return Ok(new Dictionary<string, object> { { "uid", target }, { "list", new object[0] } });
			});
			foreach (var path in new[] { "book/list", "achievement/list", "feature/news" })
				On(path, c => Ok(new Dictionary<string, object> { { "list", new object[0] } }));
		}
	}
}
