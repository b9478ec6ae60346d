// Game-server stand-in, patrol service: patrol/list (the patrol rows in session that the user's level
// opens, each with the user's patrol state), patrol/start (a deck of the user's goes out), patrol/cancel,
// patrol/shortcut (brought back at once for coins) and patrol/complete (once its time has ended on the
// server's clock, or the patrol navigation's own patrol), the rewards from the patrol's reward_set
// rows, and whats_new's has_complete_patrol.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GameServerStandIn
{
	/// <summary>A user's state of one patrol (the client's UserPatrol).</summary>
	public class UserPatrolState
	{
		/// <summary>"start" while out, then "complete" or "cancel" (UserPatrol.PatrolStatus, lower case).</summary>
		public string Status = "";
		public int DeckId;
		public DateTime StartDate;
		/// <summary>Minutes.</summary>
		public int Duration;

		public bool IsOut { get { return Status == "start"; } }

		public DateTime EndDate { get { return StartDate.AddMinutes(Duration); } }
	}

	public partial class UserState
	{
		/// <summary>The user's patrols by patrol id.</summary>
		public Dictionary<int, UserPatrolState> Patrols = new Dictionary<int, UserPatrolState>();
	}

	public partial class GameServer
	{
		/// <summary>The durations a patrol may take (PatrolStartConfirmPopup's), in minutes; each brings the patrol's low, middle or high reward set.</summary>
		private static readonly int[] PatrolDurations = { 60, 180, 480 };
		/// <summary>The patrol navigation (TutorialManager.NavigationId.FuncPatrol), whose own patrol completes at once.</summary>
		private const int PatrolNavigationId = 204001;
		private const string PatrolDateFormat = "yyyy-MM-dd HH:mm:ss";

		private void RegisterPatrol()
		{
			On("patrol/list", c => Ok(new Dictionary<string, object> {
				{ "list", PatrolRows(c.User).Select(p => PatrolOf(c.User, p)).ToList() } }));
			On("patrol/start", PatrolStart);
			On("patrol/cancel", PatrolCancel);
			On("patrol/shortcut", PatrolShortcut);
			On("patrol/complete", PatrolComplete);
			onWhatsNew.Add((u, block) => block["has_complete_patrol"] = u.Patrols.Values.Any(p => p.IsOut && p.EndDate <= DateTime.Now));
		}

		/// <summary>The patrol rows in session now (dates, weekday and daily hours) that the user's level opens.</summary>
		private IEnumerable<Dictionary<string, object>> PatrolRows(UserState u)
		{
			var now = DateTime.Now;
			return Masters["patrol"].Where(p => PatrolInt(p, "unlock_level") <= u.Level && PatrolInSession(p, now));
		}

		private static int PatrolInt(Dictionary<string, object> row, string key)
		{
			return Convert.ToInt32(row[key]);
		}

		/// <summary>Patrol.IsInSession: within start_date..end_date, within start_time..end_time (empty: all day), on day_of_week (9: every day).</summary>
		private static bool PatrolInSession(Dictionary<string, object> p, DateTime now)
		{
			var start = DateTime.ParseExact((string)p["start_date"], PatrolDateFormat, CultureInfo.InvariantCulture);
			var end = DateTime.ParseExact((string)p["end_date"], PatrolDateFormat, CultureInfo.InvariantCulture);
			if (now < start || now > end) return false;
			int day = PatrolInt(p, "day_of_week");
			if (day != 9 && (int)now.DayOfWeek != day) return false;
			string from = (string)p["start_time"], to = (string)p["end_time"];
			if (from == "" || to == "") return true;
			var time = now.TimeOfDay;
			return time >= TimeSpan.Parse(from, CultureInfo.InvariantCulture) && time <= TimeSpan.Parse(to, CultureInfo.InvariantCulture);
		}

		private static UserPatrolState UserPatrolOf(UserState u, int patrolId)
		{
			UserPatrolState state;
			if (!u.Patrols.TryGetValue(patrolId, out state)) u.Patrols[patrolId] = state = new UserPatrolState { StartDate = DateTime.Now };
			return state;
		}

		/// <summary>A patrol row as the client's Patrol: the master fields and the user's user_patrol.</summary>
		private static Dictionary<string, object> PatrolOf(UserState u, Dictionary<string, object> row)
		{
			var patrol = new Dictionary<string, object>(row);
			var state = UserPatrolOf(u, PatrolInt(row, "id"));
			patrol["user_patrol"] = new Dictionary<string, object> {
				{ "status", state.Status }, { "deck_id", state.DeckId }, { "start_date", state.StartDate.ToString(PatrolDateFormat) }, { "duration", state.Duration } };
			return patrol;
		}

		private Dictionary<string, object> PatrolDeck(UserState u, int deckId)
		{
			return u.Decks.FirstOrDefault(d => Convert.ToInt32(d["deck_id"]) == deckId);
		}

		private string PatrolStart(Call c)
		{
			var u = c.User;
			var row = PatrolRows(u).FirstOrDefault(p => PatrolInt(p, "id") == c.GetInt("patrol_id"));
			if (u.Level < ConstantInt("patrol_unlock_level", 0) || row == null) return c.Error(400, "no such patrol open: " + c.Get("patrol_id"), "Return");
			var state = UserPatrolOf(u, PatrolInt(row, "id"));
			if (state.IsOut) return c.Error(400, "the patrol is out already", "Return");
			int duration = c.GetInt("duration");
			if (!PatrolDurations.Contains(duration)) return c.Error(400, "no such patrol duration: " + c.Get("duration"), "Return");
			var deck = PatrolDeck(u, c.GetInt("deck_id"));
			if (deck == null) return c.Error(400, "no such deck: " + c.Get("deck_id"), "Return");
			var riders = ((IEnumerable<int>)deck["rider_ids"]).Where(id => id != 0).ToList();
			if (riders.Count == 0) return c.Error(400, "the deck holds no rider", "Return");
			if (riders.Any(id => FindUnit(u, id) == null)) return c.Error(400, "a rider of the deck is not the user's", "Return");
			if (Convert.ToInt32(deck["searching"]) == 1) return c.Error(400, "the deck is out on a patrol", "Return");

			// The start is the server's time, which the reply carries (the client stamps its patrol with it).
			var now = DateTime.Now;
			now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
			state.Status = "start";
			state.DeckId = Convert.ToInt32(deck["deck_id"]);
			state.StartDate = now;
			state.Duration = duration;
			deck["searching"] = 1;
			Write("patrol: user " + u.Uid + " sends deck " + state.DeckId + " on patrol " + c.Get("patrol_id") + " for " + duration + " min, back at " + state.EndDate.ToString(PatrolDateFormat));
			return Ok(new Dictionary<string, object> { { "server_time", now.ToString(PatrolDateFormat) } });
		}

		/// <summary>The user's patrol out on that id (its row and state), or an error reply.</summary>
		private string OutPatrol(Call c, out Dictionary<string, object> row, out UserPatrolState state)
		{
			int id = c.GetInt("patrol_id");
			row = Masters["patrol"].FirstOrDefault(p => PatrolInt(p, "id") == id);
			state = null;
			if (row == null || !c.User.Patrols.TryGetValue(id, out state) || !state.IsOut)
				return c.Error(400, "no patrol out: " + c.Get("patrol_id"), "Return");
			return null;
		}

		/// <summary>The patrol is back: its deck is free and its status set.</summary>
		private void EndPatrol(UserState u, UserPatrolState state, string status)
		{
			var deck = PatrolDeck(u, state.DeckId);
			if (deck != null) deck["searching"] = 0;
			state.Status = status;
			state.DeckId = 0;
			state.Duration = 0;
			state.StartDate = DateTime.Now;
		}

		private string PatrolCancel(Call c)
		{
			Dictionary<string, object> row;
			UserPatrolState state;
			string error = OutPatrol(c, out row, out state);
			if (error != null) return error;
			EndPatrol(c.User, state, "cancel");
			Write("patrol: user " + c.User.Uid + " calls patrol " + c.Get("patrol_id") + " back (no rewards)");
			return Ok();
		}

		/// <summary>The coins that bring a patrol back now: patrol_shortcut_n for every patrol_shortcut_m minutes left, rounded up (PatrolStatusPopup.GetShortcutCoin).</summary>
		private int ShortcutCoin(UserPatrolState state)
		{
			int m = ConstantInt("patrol_shortcut_m", 1), n = ConstantInt("patrol_shortcut_n", 1);
			int minutes = (int)Math.Ceiling((state.EndDate - DateTime.Now).TotalSeconds / 60.0);
			if (m <= 0 || minutes <= 0) return 0;
			return (int)Math.Ceiling(minutes / (double)m) * n;
		}

		private string PatrolShortcut(Call c)
		{
			var u = c.User;
			Dictionary<string, object> row;
			UserPatrolState state;
			string error = OutPatrol(c, out row, out state);
			if (error != null) return error;
			if (u.Level < ConstantInt("patrol_unlock_level", 0)) return c.Error(400, "the shortcut is not open at level " + u.Level, "Return");
			// The user pays what the status popup showed (use_coin), which the device's clock may round a
			// minute above the server's; less than the server's price is refused.
			int cost = ShortcutCoin(state), useCoin = c.GetInt("use_coin");
			if (useCoin < cost) return c.Error(400, "the shortcut costs " + cost + " coins", "Return");
			if (!ChargeCoins(u, useCoin)) return c.Error(400, "not enough coins: " + useCoin + " needed", "Return");
			Write("patrol: user " + u.Uid + " brings patrol " + c.Get("patrol_id") + " back now for " + useCoin + " coins");
			return PatrolBack(c, row, state, useCoin);
		}

		private string PatrolComplete(Call c)
		{
			var u = c.User;
			Dictionary<string, object> row;
			UserPatrolState state;
			string error = OutPatrol(c, out row, out state);
			if (error != null) return error;
			// The patrol navigation's own patrol comes back at once, once.
			bool navigation = c.Get("is_tutorial") == "1" && !u.DoneNavigationIds.Contains(PatrolNavigationId);
			if (!navigation && state.EndDate > DateTime.Now)
				return c.Error(400, "the patrol is not back yet (at " + state.EndDate.ToString(PatrolDateFormat) + ")", "Return");
			return PatrolBack(c, row, state, 0);
		}

		/// <summary>
		/// The patrol comes back: the reward set of its duration (60 min: low, 180: middle, 480: high)
		/// is given, and ResponseComplete answers: the rewards, the level reached (1 low .. 3 high),
		/// the coins spent and the user's coins.
		/// </summary>
		private string PatrolBack(Call c, Dictionary<string, object> row, UserPatrolState state, int useCoin)
		{
			var u = c.User;
			int level = Array.IndexOf(PatrolDurations, state.Duration) + 1;
			int setId = PatrolInt(row, new[] { "reward_low_id", "reward_middle_id", "reward_high_id" }[level - 1]);
			var set = Masters["reward_set"].First(r => Convert.ToInt32(r["id"]) == setId);
			var rewards = ((List<object>)set["rewards"]).Cast<Dictionary<string, object>>().ToList();
			var received = GiveRewards(u, rewards);
			EndPatrol(u, state, "complete");
			Write("patrol: user " + u.Uid + " gets patrol " + row["id"] + "'s reward set " + setId + " (level " + level + ")");
			return Ok(new Dictionary<string, object> {
				{ "patrol_rewards", received }, { "achived_level", level }, { "use_coin", useCoin },
				{ "coin", u.FreeCoin + u.PayCoin }, { "free_coin", u.FreeCoin }, { "pay_coin", u.PayCoin } });
		}
	}
}
