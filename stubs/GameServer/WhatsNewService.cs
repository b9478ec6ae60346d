// Game-server stand-in, what's-new service: whatsnew/index, the whats_new block user/load carries
// (notice flags from the user's state, and the login bonuses the calendar grants each app day, whose
// rewards go to the present box), and the broadcasts (the notices the services add for the user:
// a present arrived, an achievement unlocked...).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
	public partial class UserState
	{
		/// <summary>Login days counted per login bonus (login_bonus id -> login_num reached).</summary>
		public Dictionary<int, int> LoginBonusDays = new Dictionary<int, int>();
		/// <summary>The app day the login bonuses were last granted on.</summary>
		public DateTime LoginBonusDay;
		/// <summary>Login bonuses granted and not yet sent in a whats_new block.</summary>
		public List<int> LoginBonusUnsent = new List<int>();
		/// <summary>The user's broadcasts, rows with the client's Broadcast field names.</summary>
		public List<Dictionary<string, object>> Broadcasts = new List<Dictionary<string, object>>();
	}

	public partial class GameServer
	{
		/// <summary>The client's Broadcast.BroadcastType values the services send.</summary>
		internal const int BroadcastAchievement = 5, BroadcastPresent = 9;
		/// <summary>The client's Broadcast.ViewPage.MyPage.</summary>
		private const int BroadcastMyPage = 2;

		private void RegisterWhatsNew()
		{
			On("whatsnew/index", c =>
			{
				var block = WhatsNew(c.User);
				return Ok(new Dictionary<string, object> {
					{ "whats_new", block }, { "has_present", block["has_present"] }, { "has_report", block["has_friend_report"] },
					{ "broadcast", WhatsNewBroadcasts(c.User) } });
			});
		}

		/// <summary>What each service adds to the whats_new block (user/load and whatsnew/index carry it).</summary>
		private readonly List<Action<UserState, Dictionary<string, object>>> onWhatsNew = new List<Action<UserState, Dictionary<string, object>>>();

		private Dictionary<string, object> WhatsNew(UserState u)
		{
			WhatsNewGrantLoginBonus(u);
			AchievementGrantTiers(u);
			var bonuses = u.LoginBonusUnsent.Select(id => WhatsNewLoginBonus(u, id)).ToList();
			u.LoginBonusUnsent.Clear();
			var block = new Dictionary<string, object> {
				{ "has_present", PresentsOf(u).Any() }, { "has_friend_report", false }, { "has_complete_patrol", false },
				{ "has_review", false }, { "has_guild_alert", false }, { "has_new_guild_board_message", false },
				{ "login_bonus", bonuses } };
			foreach (var add in onWhatsNew) add(u, block);
			return block;
		}

		/// <summary>The app day a time falls in: days change at the constant next_day_hour_threshold (AppTime.AppDay).</summary>
		private DateTime WhatsNewAppDay(DateTime time)
		{
			var row = Masters["constant"].FirstOrDefault(r => (string)r["key"] == "next_day_hour_threshold");
			return time.AddHours(-(row == null ? 0 : Convert.ToInt32(row["value"]))).Date;
		}

		/// <summary>
		/// The calendar: on the first call of an app day, each login bonus counts one more login day and
		/// puts that day's rewards in the present box; a bonus whose days are all taken gives nothing.
		/// </summary>
		private void WhatsNewGrantLoginBonus(UserState u)
		{
			var today = WhatsNewAppDay(DateTime.Now);
			if (u.LoginBonusDay == today) return;
			u.LoginBonusDay = today;
			foreach (var bonus in Masters["login_bonus"])
			{
				int id = Convert.ToInt32(bonus["id"]);
				int day;
				u.LoginBonusDays.TryGetValue(id, out day);
				var next = ((List<object>)bonus["login_bonus_rewards"]).Cast<Dictionary<string, object>>()
					.FirstOrDefault(r => Convert.ToInt32(r["login_num"]) == day + 1);
				if (next == null) continue;
				u.LoginBonusDays[id] = day + 1;
				string message = bonus["title"] + " " + ((string)bonus["step_text"]).Replace("%d", (day + 1).ToString());
				foreach (Dictionary<string, object> reward in (List<object>)next["rewards"])
					AddPresent(u, Convert.ToInt32(reward["type"]), Convert.ToInt64(reward["id"]), Convert.ToInt32(reward["count"]), message);
				u.LoginBonusUnsent.Add(id);
			}
		}

		/// <summary>A login bonus as the client's LoginBonus reads it: the days taken are is_received.</summary>
		private Dictionary<string, object> WhatsNewLoginBonus(UserState u, int id)
		{
			var bonus = Masters["login_bonus"].First(r => Convert.ToInt32(r["id"]) == id);
			int day = u.LoginBonusDays[id];
			var rewards = ((List<object>)bonus["login_bonus_rewards"]).Cast<Dictionary<string, object>>()
				.Select(r => new Dictionary<string, object> {
					{ "login_num", r["login_num"] }, { "rewards", r["rewards"] }, { "is_received", Convert.ToInt32(r["login_num"]) <= day } })
				.ToList();
			return new Dictionary<string, object> {
				{ "id", id }, { "type", bonus["type"] }, { "login_num", day }, { "title", bonus["title"] },
				{ "step_text", bonus["step_text"] }, { "login_bonus_rewards", rewards } };
		}

		/// <summary>Adds a broadcast for the user on My page, shown for a day.</summary>
		internal void AddBroadcast(UserState u, int type, string text)
		{
			var now = DateTime.Now;
			u.Broadcasts.Add(new Dictionary<string, object> {
				{ "type", type }, { "priority", u.Broadcasts.Count + 1 }, { "view_page", BroadcastMyPage }, { "text", text },
				{ "start_date", now.ToString("yyyy-MM-dd HH:mm:ss") }, { "end_date", now.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss") },
				{ "start_time", "" }, { "end_time", "" } });
		}

		/// <summary>The user's broadcasts still in their dates (older ones are dropped).</summary>
		private List<Dictionary<string, object>> WhatsNewBroadcasts(UserState u)
		{
			string now = Now();
			u.Broadcasts.RemoveAll(b => string.CompareOrdinal((string)b["end_date"], now) < 0);
			return u.Broadcasts.ToList();
		}
	}
}
