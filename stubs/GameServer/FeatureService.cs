// Game-server stand-in, feature service: the feature (event) quests of the feature table. quest/feature
// and user/load's features (the user's EP, rank, next reward, rival, GvG round and match, GC floor);
// feature/news; the GvG portal, load, rescues (request, list, start, cancel, contributions) and done;
// the GC floor (load, supply list, supply, floor info, contributions). Rivals appear from
// feature_rival, EP comes from feature_stage and pays out feature_reward; the GC floors and their
// supplies (gc_floor, gc_supply_item) are kept per guild. A feature stage's battle/start and
// battle/win replies get their feature fields here (BattleService passes them through
// onBattleStart and onBattleWin, and asks FeatureBattleRefusal first).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
	/// <summary>A rival met in a feature (the client's UserFeatureRival), and the damage each user has done it.</summary>
	public class FeatureRivalState
	{
		public int Id;
		public int FeatureId;
		public int RivalId;
		public long UnitId;
		public int UnitLevel;
		public int Health;
		public int DefeatedHealth;
		public DateTime StartDate;
		public int TimeLimitSec;
		public List<int> EncounterStageIds = new List<int>();
		/// <summary>Whose rival it is (0: a guild's, on a GC floor).</summary>
		public long Uid;
		public int GuildId;
		public bool IsRescuable;
		public DateTime LastModDate;
		public readonly Dictionary<long, int> Damage = new Dictionary<long, int>();

		public bool IsDefeat { get { return DefeatedHealth >= Health; } }
		public bool IsTimeLimit { get { return DateTime.Now >= StartDate.AddSeconds(TimeLimitSec); } }
		public bool IsOver { get { return IsDefeat || IsTimeLimit; } }
	}

	/// <summary>A user's part in one feature.</summary>
	public class UserFeatureState
	{
		public int FeatureId;
		public int TotalEp;
		public int TodayEp;
		public DateTime TodayDate;
		public DateTime LastEpDate;
		public bool IsReadNews;
		/// <summary>The user's own rival, and the rival of another the user helps (GvG rescue), by rival id (0: none).</summary>
		public int OwnRivalId;
		public int RescueRivalId;
		public int PopRivalCount;
		/// <summary>The last rival the user saw defeated, and a GC rival whose contributions the user has not yet seen.</summary>
		public int DefeatedRivalId;
		public int UnconfirmedRivalId;
	}

	/// <summary>A guild's climb through a GC feature's floors.</summary>
	public class GcProgress
	{
		public int FloorIndex;
		public int Round = 1;
		/// <summary>GcFloor.FloorStatus: 1 open (supplies wanted), 2 fight (the rival is out), 3 close.</summary>
		public int Status = 1;
		public readonly Dictionary<int, int> Supplied = new Dictionary<int, int>();
		public int RivalId;
		public readonly List<Dictionary<string, object>> Logs = new List<Dictionary<string, object>>();
	}

	public partial class UserState
	{
		public readonly Dictionary<int, UserFeatureState> Features = new Dictionary<int, UserFeatureState>();
	}

	public partial class GameServer
	{
		private readonly Dictionary<int, FeatureRivalState> featureRivals = new Dictionary<int, FeatureRivalState>();
		private readonly Dictionary<Tuple<int, int>, GcProgress> gcProgress = new Dictionary<Tuple<int, int>, GcProgress>();
		private int nextFeatureRivalId = 1;

		/// <summary>What battle/start's and battle/win's replies get from the services (BattleService runs them through BattleReply).</summary>
		private readonly List<Action<Call, BattleRun, Dictionary<string, object>>> onBattleStart = new List<Action<Call, BattleRun, Dictionary<string, object>>>();
		private readonly List<Action<Call, BattleRun, Dictionary<string, object>>> onBattleWin = new List<Action<Call, BattleRun, Dictionary<string, object>>>();

		/// <summary>The rivals met in the features, by id.</summary>
		public FeatureRivalState FindFeatureRival(int id)
		{
			lock (sync) { FeatureRivalState r; return featureRivals.TryGetValue(id, out r) ? r : null; }
		}

		/// <summary>A guild's GC progress in a feature (null before any of its members looked).</summary>
		public GcProgress FindGcProgress(int guildId, int featureId)
		{
			lock (sync) { GcProgress p; return gcProgress.TryGetValue(Tuple.Create(guildId, featureId), out p) ? p : null; }
		}

		/// <summary>A reply passed through the hooks of battle/start or battle/win.</summary>
		private Dictionary<string, object> BattleReply(List<Action<Call, BattleRun, Dictionary<string, object>>> hooks, Call c, BattleRun run, Dictionary<string, object> reply)
		{
			foreach (var add in hooks) add(c, run, reply);
			return reply;
		}

		private void RegisterFeature()
		{
			onLoadUser.Add((u, reply) => reply["features"] = u.Features.Values.Select(f => UserFeatureRow(u, f)).ToList());
			onBattleStart.Add((c, run, reply) =>
			{
				var feature = StageFeature(run.StageId);
				if (feature != null) reply["feature"] = UserFeatureRow(c.User, UserFeatureOf(c.User, QuestRows.Int(feature, "id")));
			});
			onBattleWin.Add(FeatureBattleWin);
			On("quest/feature", c =>
			{
				var quest = MasterRow("quest", "id", c.GetInt("quest_id"));
				if (quest == null || QuestRows.Int(quest, "feature_id") == 0 || !QuestInSession(quest)) return c.Error(400, "no such feature quest", "Return");
				return Ok(new Dictionary<string, object> { { "feature", UserFeatureRow(c.User, UserFeatureOf(c.User, QuestRows.Int(quest, "feature_id"))) } });
			});
			On("feature/news", c =>
			{
				// No news are written for the features here: the list is empty, and the news read.
				var f = FeatureCall(c, null);
				if (f == null) return c.Error(400, "no such feature", "Return");
				f.IsReadNews = true;
				return Ok(new Dictionary<string, object> { { "list", new object[0] } });
			});
			On("feature/gvgPortal", FeatureGvgPortal);
			On("feature/gvgLoad", c => FeatureReply(c, "gvg", (u, f) => new Dictionary<string, object>()));
			On("feature/gvgRescueRequest", FeatureGvgRescueRequest);
			On("feature/gvgRescueList", FeatureGvgRescueList);
			On("feature/gvgRescueStart", c => FeatureGvgRescueSelect(c, true));
			On("feature/gvgRescueCancel", c => FeatureGvgRescueSelect(c, false));
			On("feature/gvgRescueContributions", c =>
			{
				if (FeatureCall(c, "gvg") == null) return FeatureRefusal(c, "gvg");
				var rival = FindRivalOf(c, 2);
				if (rival == null) return c.Error(400, "no such rival", "Return");
				return Ok(new Dictionary<string, object> { { "list", ContributionRows(rival) }, { "rival_defeated_health", rival.DefeatedHealth } });
			});
			On("feature/gvgDone", FeatureGvgDone);
			On("feature/gcLoad", c => FeatureReply(c, "gc", (u, f) =>
			{
				// A defeated floor rival's contributions are shown once.
				int unconfirmed = f.UnconfirmedRivalId;
				f.UnconfirmedRivalId = 0;
				return new Dictionary<string, object> { { "unconfirmed_rival_id", unconfirmed } };
			}));
			On("feature/gcSupplyList", c => FeatureReply(c, "gc", (u, f) =>
				new Dictionary<string, object> { { "supply_items", SupplyRows(GuildOf(u), f.FeatureId) } }));
			On("feature/gcSupply", FeatureGcSupply);
			On("feature/gcFloorInfo", c =>
			{
				var f = FeatureCall(c, "gc");
				if (f == null) return FeatureRefusal(c, "gc");
				var progress = GcProgressOf(GuildOf(c.User), f.FeatureId);
				return Ok(new Dictionary<string, object> { { "rewards", RewardRows(GcFloors(f.FeatureId)[progress.FloorIndex], "rewards") }, { "logs", progress.Logs } });
			});
			On("feature/gcContributions", c =>
			{
				if (FeatureCall(c, "gc") == null) return FeatureRefusal(c, "gc");
				var rival = FindRivalOf(c, 3);
				if (rival == null) return c.Error(400, "no such rival", "Return");
				return Ok(new Dictionary<string, object> { { "rival_id", rival.Id }, { "list", ContributionRows(rival) } });
			});
		}

		/// <summary>The feature row of a feature quest's stage, or null.</summary>
		private Dictionary<string, object> StageFeature(int stageId)
		{
			var stage = MasterRow("stage", "id", stageId);
			var area = stage == null ? null : MasterRow("area", "id", QuestRows.Int(stage, "area_id"));
			var quest = area == null ? null : MasterRow("quest", "id", QuestRows.Int(area, "quest_id"));
			int featureId = QuestRows.Int(quest, "feature_id");
			return featureId == 0 ? null : MasterRow("feature", "id", featureId);
		}

		private UserFeatureState UserFeatureOf(UserState u, int featureId)
		{
			UserFeatureState f;
			if (!u.Features.TryGetValue(featureId, out f)) u.Features[featureId] = f = new UserFeatureState { FeatureId = featureId };
			if (f.TodayDate != DateTime.Today)
			{
				f.TodayEp = 0;
				f.TodayDate = DateTime.Today;
			}
			return f;
		}

		/// <summary>
		/// The user's part in the request's feature_id: a feature whose quest is in session, and for a
		/// guild feature (type gvg, gc) one the user's guild takes part in; null when refused.
		/// </summary>
		private UserFeatureState FeatureCall(Call c, string type)
		{
			var feature = MasterRow("feature", "id", c.GetInt("feature_id"));
			var quest = feature == null ? null : MasterRow("quest", "feature_id", QuestRows.Int(feature, "id"));
			if (quest == null || !QuestInSession(quest)) return null;
			if (type != null && (string)feature["type"] != type) return null;
			if (IsGuildFeatureType((string)feature["type"]) && GuildOf(c.User) == null) return null;
			return UserFeatureOf(c.User, QuestRows.Int(feature, "id"));
		}

		/// <summary>Why FeatureCall refused: no such feature, or a guild feature without a guild (the client's QUEST_STAGE_GVG_NOT_JOIN_GUILD).</summary>
		private string FeatureRefusal(Call c, string type)
		{
			var feature = MasterRow("feature", "id", c.GetInt("feature_id"));
			if (feature != null && (type == null || (string)feature["type"] == type) && GuildOf(c.User) == null && IsGuildFeatureType((string)feature["type"]))
				return c.Error(400, "not in a guild", "Return");
			return c.Error(400, "no such feature", "Return");
		}

		/// <summary>A reply with the user's feature (ResponseUserFeature) and the fields more gives.</summary>
		private string FeatureReply(Call c, string type, Func<UserState, UserFeatureState, Dictionary<string, object>> more)
		{
			var f = FeatureCall(c, type);
			if (f == null) return FeatureRefusal(c, type);
			var fields = more(c.User, f);
			fields["user_feature"] = UserFeatureRow(c.User, f);
			return Ok(fields);
		}

		/// <summary>A rival of the request's rival_id in the user's reach: the user's own, one the user helps or has helped, or the guild's.</summary>
		private FeatureRivalState FindRivalOf(Call c, int featureId)
		{
			FeatureRivalState rival;
			if (!featureRivals.TryGetValue(c.GetInt("rival_id"), out rival)) return null;
			var guild = GuildOf(c.User);
			bool reach = rival.Uid == c.User.Uid || rival.Damage.ContainsKey(c.User.Uid) || (guild != null && rival.GuildId == guild.Id);
			return reach && rival.FeatureId == c.GetInt("feature_id") ? rival : null;
		}

		private List<Dictionary<string, object>> ContributionRows(FeatureRivalState rival)
		{
			return rival.Damage.OrderByDescending(kv => kv.Value).Select(kv =>
			{
				UserState u;
				users.TryGetValue(kv.Key, out u);
				return new Dictionary<string, object> { { "uid", kv.Key }, { "nickname", u == null ? "" : u.Nickname }, { "damage", kv.Value } };
			}).ToList();
		}

		private static List<Dictionary<string, object>> RewardRows(Dictionary<string, object> row, string field)
		{
			return QuestRows.Rows(row, field).Select(r => new Dictionary<string, object> {
				{ "type", QuestRows.Int(r, "type") }, { "id", QuestRows.Long(r, "id") }, { "count", QuestRows.Int(r, "count") } }).ToList();
		}

		private FeatureRivalState RivalById(int id)
		{
			FeatureRivalState r;
			return id != 0 && featureRivals.TryGetValue(id, out r) ? r : null;
		}

		/// <summary>The rival the user fights in a feature now: the one helped, else the user's own, else (GC) the guild's floor rival.</summary>
		private FeatureRivalState CurrentRival(UserState u, UserFeatureState f)
		{
			var rival = RivalById(f.RescueRivalId) ?? RivalById(f.OwnRivalId);
			if (rival != null) return rival;
			var guild = GuildOf(u);
			if (guild != null && FeatureType(f.FeatureId) == "gc") return RivalById(GcProgressOf(guild, f.FeatureId).RivalId);
			return null;
		}

		private string FeatureType(int featureId)
		{
			var feature = MasterRow("feature", "id", featureId);
			return feature == null ? "" : (string)feature["type"];
		}

		private static Dictionary<string, object> RivalRow(FeatureRivalState r)
		{
			if (r == null) return null;
			return new Dictionary<string, object> {
				{ "unit_id", r.UnitId }, { "unit_level", r.UnitLevel }, { "rival_id", r.RivalId }, { "health", r.Health },
				{ "defeated_health", r.DefeatedHealth }, { "start_date", QuestRows.Date(r.StartDate) }, { "time_limit_sec", r.TimeLimitSec },
				{ "encounter_stage_ids", r.EncounterStageIds }, { "id", r.Id }, { "uid", r.Uid }, { "guild_id", r.GuildId },
				{ "is_rescuable", r.IsRescuable }, { "last_mod_date", QuestRows.Date(r.LastModDate) } };
		}

		/// <summary>The feature's EP thresholds and their rewards, lowest first.</summary>
		private List<Dictionary<string, object>> FeatureRewardRows(int featureId)
		{
			return MasterRows("feature_reward", "feature_id", featureId).OrderBy(r => QuestRows.Int(r, "ep")).ToList();
		}

		/// <summary>The user's rank by EP among those taking part (-1 without EP).</summary>
		private int FeatureRank(UserState u, UserFeatureState f)
		{
			if (f.TotalEp <= 0) return -1;
			return 1 + users.Values.Count(o => o != u && o.Features.ContainsKey(f.FeatureId) && o.Features[f.FeatureId].TotalEp > f.TotalEp);
		}

		/// <summary>The user's part in a feature as the client's UserFeature reads it.</summary>
		private Dictionary<string, object> UserFeatureRow(UserState u, UserFeatureState f)
		{
			var thresholds = FeatureRewardRows(f.FeatureId);
			var next = thresholds.FirstOrDefault(r => QuestRows.Int(r, "ep") > f.TotalEp);
			int previous = thresholds.Where(r => QuestRows.Int(r, "ep") <= f.TotalEp).Select(r => QuestRows.Int(r, "ep")).DefaultIfEmpty(0).Max();
			int nextEp = next == null ? 0 : QuestRows.Int(next, "ep");
			var guild = GuildOf(u);
			var member = guild == null ? null : guild.Joined.First(m => m.Uid == u.Uid);
			string type = FeatureType(f.FeatureId);
			var defeated = RivalById(f.DefeatedRivalId);
			var row = new Dictionary<string, object> {
				{ "feature_id", f.FeatureId }, { "total_ep", f.TotalEp }, { "today_ep", f.TodayEp }, { "rank", FeatureRank(u, f) },
				{ "next_reward_ep", next == null ? 0 : nextEp - f.TotalEp },
				{ "next_reward_ep_rate", next == null ? 1.0 : (double)(f.TotalEp - previous) / (nextEp - previous) },
				{ "next_rewards", next == null ? new List<Dictionary<string, object>>() : new List<Dictionary<string, object>> { RewardRowOf(next) } },
				{ "is_read_news", f.IsReadNews }, { "rival", RivalRow(CurrentRival(u, f)) },
				{ "rescue_gvg_rival_id", f.RescueRivalId }, { "rescue_count", RescueCount(u, f) },
				{ "pop_rival_count", f.PopRivalCount }, { "pop_rival_id", 0 },
				{ "use_rival_pop_type", guild == null ? null : guild.UseRivalPopType }, { "guild_member_type", member == null ? null : member.Type },
				{ "round", type == "gvg" ? GvgRoundRow(f.FeatureId) : null },
				{ "match", type == "gvg" && guild != null ? GvgMatchRow(guild, f.FeatureId) : null },
				{ "feature_gvg_rival_pops", null },
				{ "floor", type == "gc" && guild != null ? GcFloorRow(f.FeatureId, GcProgressOf(guild, f.FeatureId)) : null },
				{ "defeated_rival", RivalRow(defeated) } };
			return row;
		}

		private static Dictionary<string, object> RewardRowOf(Dictionary<string, object> rewardRow)
		{
			var r = (Dictionary<string, object>)rewardRow["reward"];
			return new Dictionary<string, object> { { "type", QuestRows.Int(r, "type") }, { "id", QuestRows.Long(r, "id") }, { "count", QuestRows.Int(r, "count") } };
		}

		/// <summary>How many others help the user's own rival (GvG rescues).</summary>
		private int RescueCount(UserState u, UserFeatureState f)
		{
			var own = RivalById(f.OwnRivalId);
			if (own == null) return 0;
			return users.Values.Count(o => o != u && o.Features.ContainsKey(f.FeatureId) && o.Features[f.FeatureId].RescueRivalId == own.Id);
		}

		/// <summary>Today's GvG round: the whole day, with a next one while the quest lasts past today.</summary>
		private Dictionary<string, object> GvgRoundRow(int featureId)
		{
			var quest = MasterRow("quest", "feature_id", featureId);
			string end = quest.GetValueOrDefault("end_date") as string;
			bool hasNext = string.IsNullOrEmpty(end) || DateTime.Parse(end) >= DateTime.Today.AddDays(1);
			return new Dictionary<string, object> {
				{ "date", QuestRows.Date(DateTime.Today) }, { "start_date", QuestRows.Date(DateTime.Today) },
				{ "end_date", QuestRows.Date(DateTime.Today.AddDays(1).AddSeconds(-1)) }, { "has_next", hasNext } };
		}

		/// <summary>A guild's strength in a GvG: its members' EP, their leaders and its abilities in force.</summary>
		private Dictionary<string, object> GvgGuildRow(GuildState g, int featureId, int rank)
		{
			var members = g.Joined.Select(m => users[m.Uid]).ToList();
			var parts = members.Where(m => m.Features.ContainsKey(featureId)).Select(m => m.Features[featureId]).ToList();
			var last = parts.Select(p => p.LastEpDate).DefaultIfEmpty(DateTime.MinValue).Max();
			return new Dictionary<string, object> {
				{ "name", g.Name }, { "series_icon_id", g.SeriesIconId }, { "rank", rank }, { "ep", parts.Sum(p => p.TotalEp) },
				{ "active_unit_ids", members.Select(LeaderUnitIdOf).Where(id => id != 0).ToList() },
				{ "buff_num", g.Abilities.Count(a => a.Expiry > DateTime.Now) }, { "last_add_ep_date", QuestRows.Date(last) } };
		}

		/// <summary>
		/// The guild's GvG match: its strength against the next guild (by id) taking part, ranked by EP;
		/// without another guild there is no opponent and no match.
		/// </summary>
		private Dictionary<string, object> GvgMatchRow(GuildState g, int featureId)
		{
			var ranked = guilds.OrderByDescending(o => o.Joined.Sum(m => users[m.Uid].Features.ContainsKey(featureId) ? users[m.Uid].Features[featureId].TotalEp : 0)).ToList();
			var target = guilds.Where(o => o != g).OrderBy(o => o.Id).FirstOrDefault();
			var none = new List<object>();
			return new Dictionary<string, object> {
				{ "status", target == null ? "none" : "match" },
				{ "details", new Dictionary<string, object> {
					{ "own", GvgGuildRow(g, featureId, ranked.IndexOf(g) + 1) },
					{ "target", target == null ? null : GvgGuildRow(target, featureId, ranked.IndexOf(target) + 1) },
					{ "rewards_win", none }, { "rewards_lose", none }, { "logs", none },
					{ "rewards_add_win_individual", none }, { "rewards_add_win_guild_1", none }, { "rewards_add_win_guild_2", none },
					{ "rewards_add_lose_individual", none }, { "rewards_add_lose_guild_1", none }, { "rewards_add_lose_guild_2", none } } } };
		}

		private string FeatureGvgPortal(Call c)
		{
			var f = FeatureCall(c, "gvg");
			if (f == null) return FeatureRefusal(c, "gvg");
			var guild = GuildOf(c.User);
			var post = guild.Board.OrderByDescending(p => p.Id).FirstOrDefault();
			return Ok(new Dictionary<string, object> {
				{ "user_feature", UserFeatureRow(c.User, f) },
				{ "guild_board", post == null ? null : new Dictionary<string, object> {
					{ "id", post.Id }, { "uid", post.Uid }, { "message", post.Message }, { "ins_date", QuestRows.Date(post.InsDate) } } },
				{ "guild_abilities", GuildAbilitiesOf(c.User) }, { "prev_match_status", "none" } });
		}

		/// <summary>feature/gvgRescueRequest: the user asks the guild for help against the user's own live rival.</summary>
		private string FeatureGvgRescueRequest(Call c)
		{
			var f = FeatureCall(c, "gvg");
			if (f == null) return FeatureRefusal(c, "gvg");
			var own = RivalById(f.OwnRivalId);
			if (own == null || own.IsOver) return c.Error(400, "no rival to ask help against", "Return");
			if (own.IsRescuable) return c.Error(400, "help is asked already", "Return");
			own.IsRescuable = true;
			own.LastModDate = DateTime.Now;
			return Ok();
		}

		/// <summary>feature/gvgRescueList: the live rivals the user's guild mates ask help against.</summary>
		private string FeatureGvgRescueList(Call c)
		{
			var f = FeatureCall(c, "gvg");
			if (f == null) return FeatureRefusal(c, "gvg");
			var guild = GuildOf(c.User);
			var asking = featureRivals.Values.Where(r => r.FeatureId == f.FeatureId && r.GuildId == guild.Id && r.Uid != c.User.Uid && r.IsRescuable && !r.IsOver).ToList();
			return Ok(new Dictionary<string, object> {
				{ "list", asking.Select(r => new Dictionary<string, object> {
					{ "nickname", users[r.Uid].Nickname }, { "is_contribution", r.Damage.ContainsKey(c.User.Uid) }, { "rival", RivalRow(r) } }).ToList() },
				{ "rival_ids", asking.Where(r => r.Damage.ContainsKey(c.User.Uid)).Select(r => r.Id).ToList() } });
		}

		/// <summary>feature/gvgRescueStart (help a guild mate's rival) and feature/gvgRescueCancel (back to the user's own).</summary>
		private string FeatureGvgRescueSelect(Call c, bool start)
		{
			var f = FeatureCall(c, "gvg");
			if (f == null) return FeatureRefusal(c, "gvg");
			if (start)
			{
				var rival = RivalById(c.GetInt("rival_id"));
				var guild = GuildOf(c.User);
				if (rival == null || rival.FeatureId != f.FeatureId || rival.GuildId != guild.Id || rival.Uid == c.User.Uid || !rival.IsRescuable)
					return c.Error(400, "no such rival asking help", "Return");
				if (rival.IsOver) return c.Error(400, "the rival is over", "Return");
				f.RescueRivalId = rival.Id;
			}
			else f.RescueRivalId = 0;
			return Ok(new Dictionary<string, object> { { "rival", RivalRow(CurrentRival(c.User, f)) } });
		}

		/// <summary>
		/// feature/gvgDone: the user is done with a rival that is over; a defeated one pays its
		/// defeat_rewards to each who damaged it (all_rewards), and a new rival may then appear.
		/// </summary>
		private string FeatureGvgDone(Call c)
		{
			var u = c.User;
			var f = FeatureCall(c, "gvg");
			if (f == null) return FeatureRefusal(c, "gvg");
			var rival = RivalById(c.GetInt("rival_id"));
			if (rival == null || (rival.Id != f.OwnRivalId && rival.Id != f.RescueRivalId)) return c.Error(400, "no such rival", "Return");
			if (!rival.IsOver) return c.Error(400, "the rival is not over", "Return");
			if (rival.Id == f.OwnRivalId) f.OwnRivalId = 0;
			if (rival.Id == f.RescueRivalId) f.RescueRivalId = 0;
			object allRewards = null;
			if (rival.IsDefeat && rival.Damage.ContainsKey(u.Uid))
			{
				f.DefeatedRivalId = rival.Id;
				var given = new Given();
				var row = FeatureRivalRow(rival.FeatureId);
				foreach (var reward in QuestRows.Rows(row, "defeat_rewards")) Give(u, QuestRows.Int(reward, "type"), QuestRows.Long(reward, "id"), QuestRows.Int(reward, "count"), given);
				allRewards = given.ToReply(true);
			}
			return Ok(new Dictionary<string, object> {
				{ "user_feature", UserFeatureRow(u, f) }, { "all_rewards", allRewards }, { "own_rewards", null },
				{ "rank1_rewards", null }, { "rank2_rewards", null } });
		}

		private Dictionary<string, object> FeatureRivalRow(int featureId)
		{
			return MasterRow("feature_rival", "feature_id", featureId);
		}

		/// <summary>A new rival of the feature's feature_rival row, met from now.</summary>
		private FeatureRivalState NewRival(int featureId, long uid, int guildId)
		{
			var row = FeatureRivalRow(featureId);
			if (row == null) return null;
			var rival = new FeatureRivalState {
				Id = nextFeatureRivalId++, FeatureId = featureId, RivalId = QuestRows.Int(row, "rival_id"), UnitId = QuestRows.Long(row, "unit_id"),
				UnitLevel = QuestRows.Int(row, "unit_level"), Health = QuestRows.Int(row, "health"), StartDate = DateTime.Now,
				TimeLimitSec = QuestRows.Int(row, "time_limit_sec"), Uid = uid, GuildId = guildId, LastModDate = DateTime.Now };
			var stages = row.GetValueOrDefault("encounter_stage_ids") as List<object>;
			if (stages != null) rival.EncounterStageIds.AddRange(stages.Select(Convert.ToInt32));
			featureRivals[rival.Id] = rival;
			return rival;
		}

		// ---- GC floors ----

		private GcProgress GcProgressOf(GuildState guild, int featureId)
		{
			GcProgress p;
			var key = Tuple.Create(guild.Id, featureId);
			if (!gcProgress.TryGetValue(key, out p)) gcProgress[key] = p = new GcProgress();
			return p;
		}

		private List<Dictionary<string, object>> GcFloors(int featureId)
		{
			return MasterRows("gc_floor", "feature_id", featureId).OrderBy(r => QuestRows.Int(r, "floor_id")).ToList();
		}

		/// <summary>The guild's floor as the client's GcFloor reads it.</summary>
		private Dictionary<string, object> GcFloorRow(int featureId, GcProgress p)
		{
			var floor = GcFloors(featureId)[p.FloorIndex];
			return new Dictionary<string, object> {
				{ "floor_id", QuestRows.Int(floor, "floor_id") }, { "name", floor["name"] }, { "round", p.Round },
				{ "stages", QuestRows.Rows(floor, "stages").Select(s => new Dictionary<string, object> { { "stage_id", QuestRows.Int(s, "stage_id") }, { "type", s["type"] } }).ToList() },
				{ "status", p.Status }, { "rewards", RewardRows(floor, "rewards") } };
		}

		private List<Dictionary<string, object>> SupplyRows(GuildState guild, int featureId)
		{
			var p = GcProgressOf(guild, featureId);
			return MasterRows("gc_supply_item", "feature_id", featureId).OrderBy(r => QuestRows.Int(r, "no")).Select(r =>
			{
				int supplied;
				p.Supplied.TryGetValue(QuestRows.Int(r, "no"), out supplied);
				return new Dictionary<string, object> {
					{ "no", QuestRows.Int(r, "no") }, { "item_id", QuestRows.Int(r, "item_id") }, { "req_num", QuestRows.Int(r, "req_num") }, { "supplied_num", supplied } };
			}).ToList();
		}

		/// <summary>
		/// feature/gcSupply: the user gives items the open floor wants (no more than it still wants or
		/// the user holds); once every supply is full the floor turns to fight and its rival comes out.
		/// </summary>
		private string FeatureGcSupply(Call c)
		{
			var u = c.User;
			var f = FeatureCall(c, "gc");
			if (f == null) return FeatureRefusal(c, "gc");
			var guild = GuildOf(u);
			var p = GcProgressOf(guild, f.FeatureId);
			if (p.Status != 1) return c.Error(400, "the floor wants no supplies now", "Return");
			var row = MasterRows("gc_supply_item", "feature_id", f.FeatureId).FirstOrDefault(r => QuestRows.Int(r, "no") == c.GetInt("no"));
			if (row == null) return c.Error(400, "no such supply", "Return");
			int no = QuestRows.Int(row, "no"), itemId = QuestRows.Int(row, "item_id"), num = c.GetInt("num"), supplied;
			if (num <= 0) return c.Error(400, "nothing to supply", "Return");
			if (ItemCountOf(u, itemId) < num) return c.Error(400, "not enough items", "Return");
			p.Supplied.TryGetValue(no, out supplied);
			int given = Math.Min(num, Math.Max(0, QuestRows.Int(row, "req_num") - supplied));
			if (given > 0)
			{
				TakeItemFrom(u, itemId, given);
				p.Supplied[no] = supplied + given;
			}
			bool full = MasterRows("gc_supply_item", "feature_id", f.FeatureId).All(r =>
			{
				int s;
				p.Supplied.TryGetValue(QuestRows.Int(r, "no"), out s);
				return s >= QuestRows.Int(r, "req_num");
			});
			if (full)
			{
				p.Status = 2;
				var rival = NewRival(f.FeatureId, 0, guild.Id);
				p.RivalId = rival == null ? 0 : rival.Id;
				Write("feature: guild " + guild.Id + " floor " + (p.FloorIndex + 1) + " supplied; its rival is out");
			}
			return Ok(new Dictionary<string, object> {
				{ "user_feature", UserFeatureRow(u, f) }, { "supply_items", SupplyRows(guild, f.FeatureId) }, { "supplied_count", given } });
		}

		/// <summary>A defeated floor rival closes the floor: it is logged, its rewards go to the guild's members, and the next floor opens.</summary>
		private void GcFloorCleared(GuildState guild, int featureId, GcProgress p, FeatureRivalState rival)
		{
			var floors = GcFloors(featureId);
			var floor = floors[p.FloorIndex];
			p.Logs.Insert(0, new Dictionary<string, object> {
				{ "floor_id", QuestRows.Int(floor, "floor_id") }, { "floor_name", floor["name"] }, { "round", p.Round }, { "close_date", QuestRows.Date(DateTime.Now) } });
			foreach (var member in guild.Joined.Select(m => users[m.Uid]))
			{
				var given = new Given();
				foreach (var reward in QuestRows.Rows(floor, "rewards")) Give(member, QuestRows.Int(reward, "type"), QuestRows.Long(reward, "id"), QuestRows.Int(reward, "count"), given);
				var part = UserFeatureOf(member, featureId);
				part.UnconfirmedRivalId = rival.Id;
				part.DefeatedRivalId = rival.Id;
			}
			p.FloorIndex++;
			if (p.FloorIndex >= floors.Count)
			{
				p.FloorIndex = 0;
				p.Round++;
			}
			p.Status = 1;
			p.Supplied.Clear();
			p.RivalId = 0;
			Write("feature: guild " + guild.Id + " cleared a floor; floor " + (p.FloorIndex + 1) + " round " + p.Round + " opens");
		}

		// ---- battles ----

		/// <summary>
		/// Why the user may not start a battle on a feature stage (battle/start asks first): a guild
		/// feature without a guild, or a GC stage off the guild's floor (UserStage.CanPlayableStage); null when allowed.
		/// </summary>
		internal string FeatureBattleRefusal(UserState u, Dictionary<string, object> stage)
		{
			var feature = StageFeature(QuestRows.Int(stage, "id"));
			if (feature == null) return null;
			var quest = MasterRow("quest", "feature_id", QuestRows.Int(feature, "id"));
			if (!QuestInSession(quest)) return "the feature is over";
			string type = (string)feature["type"];
			var guild = GuildOf(u);
			if (IsGuildFeatureType(type) && guild == null) return "not in a guild";
			if (type == "gc")
			{
				var p = GcProgressOf(guild, QuestRows.Int(feature, "id"));
				var floorStage = QuestRows.Rows(GcFloors(QuestRows.Int(feature, "id"))[p.FloorIndex], "stages").FirstOrDefault(s => QuestRows.Int(s, "stage_id") == QuestRows.Int(stage, "id"));
				if (floorStage == null || p.Status == 3 || ((string)floorStage["type"] == "rival" && p.Status != 2)) return "the stage is not on the floor";
			}
			return null;
		}

		/// <summary>
		/// A feature stage's win: EP from feature_stage (and the rival's defeat_ep), the damage done to
		/// the rival met on one of its encounter stages (the round's rival defeated: rival_round_damage,
		/// no more than it has left), the feature_reward thresholds passed, and a new rival where none
		/// is live (raid, GvG). The reply's feature, feature_rewards and feature_result.
		/// </summary>
		private void FeatureBattleWin(Call c, BattleRun run, Dictionary<string, object> reply)
		{
			var feature = StageFeature(run.StageId);
			if (feature == null) return;
			var u = c.User;
			int featureId = QuestRows.Int(feature, "id");
			string type = (string)feature["type"];
			var f = UserFeatureOf(u, featureId);
			var guild = GuildOf(u);
			int startEp = f.TotalEp;
			int gainEp = QuestRows.Int(MasterRow("feature_stage", "stage_id", run.StageId), "ep");

			var rival = CurrentRival(u, f);
			if (rival != null && !rival.IsOver && rival.EncounterStageIds.Contains(run.StageId) && RivalDefeatedIn(c, run))
			{
				int damage = Math.Min(Math.Max(0, c.GetInt("rival_round_damage")), rival.Health - rival.DefeatedHealth);
				int held;
				rival.Damage.TryGetValue(u.Uid, out held);
				rival.Damage[u.Uid] = held + damage;
				rival.DefeatedHealth += damage;
				rival.LastModDate = DateTime.Now;
				if (rival.IsDefeat)
				{
					gainEp += QuestRows.Int(FeatureRivalRow(featureId), "defeat_ep");
					f.DefeatedRivalId = rival.Id;
					Write("feature: user " + u.Uid + " defeated rival " + rival.Id + " of feature " + featureId);
					if (type == "gc") GcFloorCleared(guild, featureId, GcProgressOf(guild, featureId), rival);
				}
			}
			else if (type != "gc" && (rival == null || (rival.IsOver && rival.Id == f.OwnRivalId && type != "gvg")))
			{
				// A rival comes out after a win where none is live (a GvG rival is done with through gvgDone first).
				var met = NewRival(featureId, u.Uid, guild == null ? 0 : guild.Id);
				if (met != null)
				{
					f.OwnRivalId = met.Id;
					f.PopRivalCount++;
				}
			}

			f.TotalEp += gainEp;
			f.TodayEp += gainEp;
			if (gainEp > 0) f.LastEpDate = DateTime.Now;
			var thresholds = FeatureRewardRows(featureId);
			var passed = thresholds.Where(r => QuestRows.Int(r, "ep") > startEp && QuestRows.Int(r, "ep") <= f.TotalEp).ToList();
			var given = new Given();
			foreach (var row in passed)
			{
				var reward = (Dictionary<string, object>)row["reward"];
				Give(u, QuestRows.Int(reward, "type"), QuestRows.Long(reward, "id"), QuestRows.Int(reward, "count"), given);
			}
			// ep_list: where the gauge starts (the threshold below the EP before), then each threshold passed.
			var epList = new List<int> { thresholds.Select(r => QuestRows.Int(r, "ep")).Where(ep => ep <= startEp).DefaultIfEmpty(0).Max() };
			epList.AddRange(passed.Select(r => QuestRows.Int(r, "ep")));
			reply["feature"] = UserFeatureRow(u, f);
			// The win's rival is the one fought in this battle (the battle's start carried it); one met by this win shows from the next answer on.
			((Dictionary<string, object>)reply["feature"])["rival"] = RivalRow(rival);
			reply["feature_rewards"] = given.ToReply(true);
			reply["feature_result"] = new Dictionary<string, object> {
				{ "gain_ep", gainEp }, { "ep_list", epList },
				{ "next_rewards", thresholds.Where(r => QuestRows.Int(r, "ep") > f.TotalEp).Take(2).Select(r => new Dictionary<string, object> {
					{ "ep", QuestRows.Int(r, "ep") }, { "reward", RewardRowOf(r) } }).ToList() } };
		}

		/// <summary>Whether a rival unit of the battle's rounds is among the enemies defeated (the rounds passed and the last one).</summary>
		private bool RivalDefeatedIn(Call c, BattleRun run)
		{
			var rivalUnits = RoundsOf(MasterRow("battle", "id", run.BattleId)).SelectMany(r => QuestRows.Rows(r, "round_units"))
				.Where(r => QuestRows.Int(r, "type") == 3 || QuestRows.Int(r, "type") == 5).Select(r => QuestRows.Long(r, "id")).ToList();
			return run.Defeated.Concat(FormList(c, "ru_ids")).Any(rivalUnits.Contains);
		}
	}
}
