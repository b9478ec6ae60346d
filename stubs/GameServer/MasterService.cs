// Game-server stand-in, master service: the master tables master/loadall/<table> answers.
using System;
using System.Collections.Generic;

namespace GameServerStandIn
{
	public partial class GameServer
	{
		/// <summary>Master tables by name, answered by master/loadall/&lt;table&gt;.</summary>
		public readonly Dictionary<string, List<Dictionary<string, object>>> Masters = new Dictionary<string, List<Dictionary<string, object>>>();

		private void RegisterMaster() { SeedMasters(); }

		private string LoadMaster(string table)
		{
			List<Dictionary<string, object>> rows;
			Masters.TryGetValue(table, out rows);
			return Ok(new Dictionary<string, object> { { "response", rows ?? new List<Dictionary<string, object>>() } });
		}

		private void SeedMasters()
		{
			int id = 0;
			Func<string, string, int, Dictionary<string, object>> constant = (key, value, type) => new Dictionary<string, object> {
				{ "id", ++id }, { "key", key }, { "value", value }, { "type", type }, { "priority", 0 }, { "status", "open" } };
			Masters["constant"] = new List<Dictionary<string, object>> {
				constant("user_coin_max", "999999", 2), constant("user_cash_max", "999999999", 2),
				constant("user_friendpoint_max", "999999", 2), constant("user_medal_max", "999999", 2),
				constant("user_item_max", "9999", 2), constant("user_recovery_sec_ap", "300", 2) };
			Masters["item"] = new List<Dictionary<string, object>> {
				new Dictionary<string, object> { { "id", 1 }, { "icon_id", 1 }, { "name", "item 1" }, { "description", "" }, { "resource_type", 1 } },
				new Dictionary<string, object> { { "id", 2 }, { "icon_id", 2 }, { "name", "item 2" }, { "description", "" }, { "resource_type", 1 } } };
		}
	}
}
