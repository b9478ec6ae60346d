// Game-server stand-in, master service: the master tables master/loadall/<table> answers, read from
// Data/master.json (table name -> rows, with the field names of the client's App.Model classes). The
// same file holds the server-only tables the other services answer from (battle, round, mission,
// stage_reward, gashas, patrol, login_bonus, achievement, shop, new_user, new_user_present, tutorial_user, ...).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace GameServerStandIn
{
	public partial class GameServer
	{
		/// <summary>Master tables by name, answered by master/loadall/&lt;table&gt;. Values are plain: int, long, double, string, bool, null, List&lt;object&gt;, Dictionary&lt;string, object&gt;.</summary>
		public readonly Dictionary<string, List<Dictionary<string, object>>> Masters = new Dictionary<string, List<Dictionary<string, object>>>();

		private void RegisterMaster() { LoadMasterFile(); }

		private string LoadMaster(string table)
		{
			List<Dictionary<string, object>> rows;
			Masters.TryGetValue(table, out rows);
			return Ok(new Dictionary<string, object> { { "response", rows ?? new List<Dictionary<string, object>>() } });
		}

		/// <summary>Fills Masters from the master.json the assembly carries.</summary>
		private void LoadMasterFile()
		{
			using (var stream = typeof(GameServer).Assembly.GetManifestResourceStream("GameServerStandIn.Data.master.json"))
			using (var document = JsonDocument.Parse(stream))
			{
				foreach (var table in document.RootElement.EnumerateObject())
					Masters[table.Name] = table.Value.EnumerateArray().Select(row => (Dictionary<string, object>)Plain(row)).ToList();
			}
		}

		private static object Plain(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					return e.EnumerateObject().ToDictionary(p => p.Name, p => Plain(p.Value));
				case JsonValueKind.Array:
					return e.EnumerateArray().Select(Plain).ToList();
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					int i;
					long l;
					if (e.TryGetInt32(out i)) return i;
					if (e.TryGetInt64(out l)) return l;
					return e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
	}
}
