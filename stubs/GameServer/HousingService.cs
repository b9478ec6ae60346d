// Game-server stand-in, housing, book, achievement and feature news lists. achievement/list answers
// the achievement rows of the asked type with the user's progress (value) from the row's counter;
// each tier (bronze, silver, gold) the user reaches puts its reward in the present box once.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
	public partial class UserState
	{
		/// <summary>Achievement tiers granted (achievement id -> tiers reached; daily ones count per app day).</summary>
		public Dictionary<int, int> AchievementTiers = new Dictionary<int, int>();
		/// <summary>The app day the daily achievements' tiers count for.</summary>
		public DateTime AchievementDay;
	}

	public partial class GameServer
	{
		/// <summary>
		/// The counters an achievement row names (its "counter"): the user's progress. A service keeping
		/// what a counter counts adds it here; a counter nobody adds reads 0.
		/// </summary>
		private readonly Dictionary<string, Func<UserState, int>> achievementCounters = new Dictionary<string, Func<UserState, int>>();
		private static readonly string[] AchievementTierNames = { "bronze", "silver", "gold" };

		private void RegisterHousing()
		{
			On("housing/list", c =>
			{
				long target = c.GetLong("uid");
				if (!users.ContainsKey(target)) return c.Error(400, "no such user", "Return");
				return Ok(new Dictionary<string, object> { { "uid", target }, { "list", new object[0] } });
			});
			foreach (var path in new[] { "book/list", "feature/news" })
				On(path, c => Ok(new Dictionary<string, object> { { "list", new object[0] } }));

			achievementCounters["level"] = u => u.Level;
			achievementCounters["units"] = u => u.Units.Count;
			achievementCounters["follows"] = u => u.Follows.Count;
			On("achievement/list", c =>
			{
				var u = c.User;
				AchievementGrantTiers(u);
				string type = c.Get("type");
				var list = Masters["achievement"].Where(r => type == "daily" ? (string)r["type"] == "daily" : (string)r["type"] == (type == "guild" ? "guild" : "total"))
					.Select(r => AchievementRow(u, r)).ToList();
				return Ok(new Dictionary<string, object> { { "list", list } });
			});
		}

		private int AchievementValue(UserState u, Dictionary<string, object> row)
		{
			object counter;
			Func<UserState, int> count;
			return row.TryGetValue("counter", out counter) && achievementCounters.TryGetValue((string)counter, out count) ? count(u) : 0;
		}

		/// <summary>An achievement row as the client's Achievement reads it, with the user's progress.</summary>
		private Dictionary<string, object> AchievementRow(UserState u, Dictionary<string, object> row)
		{
			var result = row.Where(kv => kv.Key != "counter").ToDictionary(kv => kv.Key, kv => kv.Value);
			result["value"] = AchievementValue(u, row);
			return result;
		}

		/// <summary>Puts the reward of each tier newly reached in the present box, with a broadcast.</summary>
		private void AchievementGrantTiers(UserState u)
		{
			var today = WhatsNewAppDay(DateTime.Now);
			foreach (var row in Masters["achievement"])
			{
				int id = Convert.ToInt32(row["id"]);
				bool daily = (string)row["type"] == "daily";
				if (daily && u.AchievementDay != today) u.AchievementTiers.Remove(id);
				int granted;
				u.AchievementTiers.TryGetValue(id, out granted);
				int value = AchievementValue(u, row);
				while (granted < AchievementTierNames.Length)
				{
					string tier = AchievementTierNames[granted];
					int need = Convert.ToInt32(row[tier + "_value"]);
					if (need <= 0 || value < need) break;
					var reward = (Dictionary<string, object>)row[tier + "_reward"];
					string message = row["title"] + " (" + tier + ")";
					AddPresent(u, Convert.ToInt32(reward["type"]), Convert.ToInt64(reward["id"]), Convert.ToInt32(reward["count"]), message);
					AddBroadcast(u, BroadcastAchievement, "Achievement: " + message);
					granted++;
				}
				u.AchievementTiers[id] = granted;
			}
			u.AchievementDay = today;
		}
	}
}
