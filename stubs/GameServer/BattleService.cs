// Game-server stand-in, battle service: battle/list, rewardlist, start, roundnext, endtransaction,
// validate, win, lose and continue, from the battle, round, mission, stage_reward and reward_set
// tables and the user's state. The start charges AP and hands out the battle's first round under a
// battle token; each roundnext takes the enemies defeated in the round just played and hands out the
// next; the win judges the battle's missions and gives exp, cash and the stage's, drops' and
// missions' rewards; a continue costs battle_continue_coin coins. A request sent with a retry key
// (tkey) is answered again unchanged when resent, until battle/endtransaction closes the key.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
	/// <summary>A battle the user has started and not yet won, lost or given up.</summary>
	public class BattleRun
	{
		public string Token;
		public int UserBattleId;
		public int BattleId;
		public int StageId;
		public int DeckId;
		/// <summary>Rounds passed through battle/roundnext.</summary>
		public int RoundsCleared;
		/// <summary>Round unit ids of the enemies defeated, and of those that dropped their reward, in the rounds passed.</summary>
		public List<long> Defeated = new List<long>();
		public List<long> Dropped = new List<long>();
		public int ContinueCount;
		/// <summary>Replies of the requests sent with a retry key, by key, until the key is closed.</summary>
		public Dictionary<string, string> Keyed = new Dictionary<string, string>();
	}

	public partial class UserState
	{
		/// <summary>The battle in progress, or null.</summary>
		public BattleRun Battle;
		public int BattleCount;
		/// <summary>Best rank won per battle id (no entry: never won).</summary>
		public Dictionary<int, int> BattleRanks = new Dictionary<int, int>();
		/// <summary>Missions cleared, as (battle id, sequence).</summary>
		public HashSet<(int, int)> ClearedMissions = new HashSet<(int, int)>();
		/// <summary>The in-game money battles pay (the client's User.cash).</summary>
		public int Cash;
	}

	public partial class GameServer
	{
		private void RegisterBattle()
		{
			onLoadUser.Add((u, reply) => ((Dictionary<string, object>)reply["user"])["cash"] = u.Cash);
			On("battle/list", BattleList);
			On("battle/rewardlist", c => Ok(new Dictionary<string, object> {
				{ "stage_reward", MasterRows("stage_reward", "stage_id", c.GetInt("stage_id")) } }));
			On("battle/start", BattleStart);
			On("battle/roundnext", BattleRoundNext);
			On("battle/endtransaction", BattleEndTransaction);
			On("battle/validate", c =>
			{
				var run = c.User.Battle;
				bool valid = run != null && run.Token == c.Get("battle_token") && run.BattleId == c.GetInt("battle_id");
				return Ok(new Dictionary<string, object> { { "is_valid", valid } });
			});
			On("battle/win", BattleWin);
			On("battle/lose", BattleLose);
			On("battle/continue", BattleContinue);
		}

		/// <summary>The stage's battles with the user's best rank, and the missions of its first difficulty.</summary>
		private string BattleList(Call c)
		{
			var u = c.User;
			var stage = MasterRow("stage", "id", c.GetInt("stage_id"));
			if (stage == null || !StageOpen(u, stage) || !AreaOpen(u, MasterRow("area", "id", QuestRows.Int(stage, "area_id"))))
				return c.Error(400, "stage is not open", "Return");
			var battles = MasterRows("battle", "stage_id", QuestRows.Int(stage, "id")).OrderBy(b => QuestRows.Int(b, "difficult_level")).ToList();
			var missions = battles.Count == 0 ? new List<Dictionary<string, object>>() : MissionRows(u, QuestRows.Int(battles[0], "id"));
			return Ok(new Dictionary<string, object> { { "battles", battles.Select(b => BattleRow(u, b)).ToList() }, { "missions", missions } });
		}

		private Dictionary<string, object> BattleRow(UserState u, Dictionary<string, object> battle)
		{
			int id = QuestRows.Int(battle, "id"), rank;
			u.BattleRanks.TryGetValue(id, out rank);
			return new Dictionary<string, object> {
				{ "id", id }, { "difficult_level", QuestRows.Int(battle, "difficult_level") },
				{ "lose_condition", QuestRows.Int(battle, "lose_condition") }, { "time_limit", QuestRows.Int(battle, "time_limit") },
				{ "ap_cost", QuestRows.Int(battle, "ap_cost") }, { "continue_limit", QuestRows.Int(battle, "continue_limit") },
				{ "max_rank", rank } };
		}

		private List<Dictionary<string, object>> MissionRows(UserState u, int battleId)
		{
			return MasterRows("mission", "battle_id", battleId).OrderBy(m => QuestRows.Int(m, "sequence")).Select(m => new Dictionary<string, object> {
				{ "sequence", QuestRows.Int(m, "sequence") }, { "title", m["title"] }, { "description", m["description"] },
				{ "condition_type", QuestRows.Int(m, "condition_type") }, { "condition_value", QuestRows.Int(m, "condition_value") },
				{ "reward_id", QuestRows.Long(m, "reward_id") },
				{ "cleared", u.ClearedMissions.Contains((battleId, QuestRows.Int(m, "sequence"))) } }).ToList();
		}

		/// <summary>The battle's rounds in play order.</summary>
		private List<Dictionary<string, object>> RoundsOf(Dictionary<string, object> battle)
		{
			object ids;
			battle.TryGetValue("round_ids", out ids);
			return ((ids as List<object>) ?? new List<object>()).Select(id => MasterRow("round", "id", Convert.ToInt64(id))).ToList();
		}

		/// <summary>A round as the client's Round reads it: the master row with its battle id.</summary>
		private static Dictionary<string, object> RoundRow(Dictionary<string, object> round, int battleId)
		{
			var row = new Dictionary<string, object>(round);
			row["battle_id"] = battleId;
			return row;
		}

		private string BattleStart(Call c)
		{
			var u = c.User;
			string key = c.Get("tkey"), again;
			if (u.Battle != null && key != "" && u.Battle.Keyed.TryGetValue(key, out again)) return again;

			var battle = MasterRow("battle", "id", c.GetInt("battle_id"));
			if (battle == null) return c.Error(400, "no such battle", "Return");
			var stage = MasterRow("stage", "id", QuestRows.Int(battle, "stage_id"));
			if (stage == null || !StageOpen(u, stage) || !AreaOpen(u, MasterRow("area", "id", QuestRows.Int(stage, "area_id"))))
				return c.Error(400, "stage is not open", "Return");
			if (FeatureBattleRefusal(u, stage) != null) return c.Error(400, FeatureBattleRefusal(u, stage), "Return");
			var record = u.StageRecordOf(QuestRows.Int(stage, "id"));
			ResetStageLimit(record, stage);
			int challengeLimit = QuestRows.Int(stage, "challenge_limit"), clearLimit = QuestRows.Int(stage, "clear_limit");
			if ((challengeLimit > 0 && record.ChallengeNum >= challengeLimit) || (clearLimit > 0 && record.ClearNum >= clearLimit))
				return c.Error(400, "stage limit reached", "Return");

			// The deck must be the user's, not out on patrol, and led (BattleManager.TryStartBattle).
			int deckId = c.GetInt("deck_id");
			var deck = u.Decks.FirstOrDefault(d => QuestRows.Int(d, "deck_id") == deckId);
			if (deck == null) return c.Error(400, "no such deck", "Return");
			if (QuestRows.Int(deck, "searching") != 0 || QuestRows.Int(deck, "leader_id") <= 0) return c.Error(400, "deck cannot sortie", "Return");

			var rounds = RoundsOf(battle);
			if (rounds.Count == 0 || rounds.Any(r => r == null)) return c.Error(400, "battle has no rounds", "Return");
			if (!ChargeAp(u, QuestRows.Int(battle, "ap_cost"))) return c.Error(400, "not enough ap", "Return");
			if (challengeLimit > 0)
			{
				record.ChallengeNum++;
				record.LastLimitDate = DateTime.Now;
			}

			int battleId = QuestRows.Int(battle, "id");
			var run = new BattleRun { Token = NewToken("bt"), UserBattleId = ++u.BattleCount, BattleId = battleId, StageId = record.StageId, DeckId = deckId };
			string reply = Ok(BattleReply(onBattleStart, c, run, new Dictionary<string, object> {
				{ "user_ap", u.Ap }, { "last_ap_date", QuestRows.Date(u.LastApDate) }, { "battle_token", run.Token },
				{ "user_battle_id", run.UserBattleId }, { "missions", MissionRows(u, battleId) },
				{ "round", RoundRow(rounds[0], battleId) }, { "round_count", rounds.Count }, { "supports", new object[0] },
				{ "feature", null }, { "guild_series_id", 0 }, { "favorite_series_ids", new int[0] }, { "guild_buf_ability_ids", new long[0] } }));
			if (key != "") run.Keyed[key] = reply;
			u.Battle = run;
			return reply;
		}

		/// <summary>The user's battle in progress that the request's token and battle id name, or null.</summary>
		private static BattleRun RunOf(Call c)
		{
			var run = c.User.Battle;
			return run != null && run.Token == c.Get("battle_token") && run.BattleId == c.GetInt("battle_id") ? run : null;
		}

		/// <summary>The values of a form list sent as name[000], name[001]... in order.</summary>
		private static List<long> FormList(Call c, string name)
		{
			return c.Form.Where(kv => kv.Key.StartsWith(name + "[")).OrderBy(kv => kv.Key, StringComparer.Ordinal)
				.Select(kv => { long n; long.TryParse(kv.Value, out n); return n; }).ToList();
		}

		/// <summary>
		/// The enemies defeated in a round, and those of them that dropped their reward, as the
		/// request lists them; null when one is not an enemy of that round or drops nothing.
		/// </summary>
		private static Tuple<List<long>, List<long>> RoundDefeats(Call c, Dictionary<string, object> round)
		{
			var units = QuestRows.Rows(round, "round_units").ToDictionary(r => QuestRows.Long(r, "id"));
			var defeated = FormList(c, "ru_ids");
			var dropped = FormList(c, "r_ru_ids");
			if (defeated.Any(id => !units.ContainsKey(id))) return null;
			if (dropped.Any(id => !defeated.Contains(id) || !(units[id].GetValueOrDefault("reward") is Dictionary<string, object>))) return null;
			return Tuple.Create(defeated, dropped);
		}

		private string BattleRoundNext(Call c)
		{
			var run = RunOf(c);
			if (run == null) return c.Error(400, "no such battle in progress", "Return");
			string key = c.Get("tkey"), again;
			if (key != "" && run.Keyed.TryGetValue(key, out again)) return again;
			var rounds = RoundsOf(MasterRow("battle", "id", run.BattleId));
			int offset = c.GetInt("round_offset");
			if (offset != run.RoundsCleared + 1 || offset >= rounds.Count) return c.Error(400, "no such round", "Return");
			var defeats = RoundDefeats(c, rounds[offset - 1]);
			if (defeats == null) return c.Error(400, "not an enemy of the round", "Return");
			run.Defeated.AddRange(defeats.Item1);
			run.Dropped.AddRange(defeats.Item2);
			run.RoundsCleared = offset;
			string reply = Ok(new Dictionary<string, object> { { "round", RoundRow(rounds[offset], run.BattleId) } });
			if (key != "") run.Keyed[key] = reply;
			return reply;
		}

		/// <summary>Closes a retry key once the client has saved the reply it got with it.</summary>
		private string BattleEndTransaction(Call c)
		{
			var run = c.User.Battle;
			if (run == null || run.BattleId != c.GetInt("battle_id") || !run.Keyed.Remove(c.Get("tkey")))
				return c.Error(400, "no such transaction", "Return");
			return Ok();
		}

		/// <summary>Whether a play meets a mission (Mission.ConditionType 1 to 4; the others are not met here).</summary>
		private static bool MissionMet(Call c, Dictionary<string, object> mission, int defeated)
		{
			int value = QuestRows.Int(mission, "condition_value");
			int remaining = c.GetInt("carry_remaining_hp"), damage = c.GetInt("carry_damage");
			switch (QuestRows.Int(mission, "condition_type"))
			{
				case 1: return c.GetInt("withdrawal_count") == 0 && defeated >= value;
				case 2: return remaining * 100L >= (long)value * (remaining + damage);
				case 3: return c.GetInt("clear_time") <= value * 60;
				case 4: return defeated >= value;
				default: return false;
			}
		}

		private string BattleWin(Call c)
		{
			var u = c.User;
			var run = RunOf(c);
			if (run == null) return c.Error(400, "no such battle in progress", "Return");
			var battle = MasterRow("battle", "id", run.BattleId);
			var rounds = RoundsOf(battle);
			if (run.RoundsCleared != rounds.Count - 1) return c.Error(400, "rounds not played", "Return");
			var defeats = RoundDefeats(c, rounds[rounds.Count - 1]);
			if (defeats == null) return c.Error(400, "not an enemy of the round", "Return");
			var defeated = run.Defeated.Concat(defeats.Item1).ToList();
			var dropped = run.Dropped.Concat(defeats.Item2).ToList();
			var units = rounds.SelectMany(r => QuestRows.Rows(r, "round_units")).GroupBy(r => QuestRows.Long(r, "id")).ToDictionary(g => g.Key, g => g.First());
			var stage = MasterRow("stage", "id", run.StageId);
			int areaId = QuestRows.Int(stage, "area_id"), difficulty = QuestRows.Int(battle, "difficult_level");

			// Missions met in this play; those met for the first time give their reward set.
			var missionRewards = new List<Dictionary<string, object>>();
			int met = 0;
			foreach (var mission in MasterRows("mission", "battle_id", run.BattleId))
			{
				if (!MissionMet(c, mission, defeated.Count)) continue;
				met++;
				if (u.ClearedMissions.Add((run.BattleId, QuestRows.Int(mission, "sequence"))))
					missionRewards.AddRange(QuestRows.Rows(MasterRow("reward_set", "id", QuestRows.Long(mission, "reward_id")), "rewards"));
			}
			int rank = 1 + met, best;
			bool firstClear = !u.BattleRanks.TryGetValue(run.BattleId, out best);
			u.BattleRanks[run.BattleId] = Math.Max(best, rank);

			bool areaWasClear = AreaCleared(u, areaId);
			var record = u.StageRecordOf(run.StageId);
			record.Cleared = true;
			record.ClearNum++;
			if (QuestRows.Int(stage, "clear_limit") > 0) record.LastLimitDate = DateTime.Now;

			var stageReward = MasterRows("stage_reward", "stage_id", run.StageId).FirstOrDefault(r => QuestRows.Int(r, "difficult") == difficulty);
			var dropRewards = dropped.Select(id => (Dictionary<string, object>)units[id]["reward"]).ToList();
			int gainExp = defeated.Sum(id => QuestRows.Int(units[id], "gain_exp"));
			int gainCash = defeated.Sum(id => QuestRows.Int(units[id], "gain_cash"));
			u.Cash += gainCash;
			GainExp(u, gainExp);
			u.Battle = null;

			return Ok(BattleReply(onBattleWin, c, run, new Dictionary<string, object> {
				{ "disp_gain_exp", gainExp }, { "disp_gain_cash", gainCash }, { "gain_exp", gainExp }, { "gain_cash", gainCash },
				{ "battle_rank", rank }, { "user_area", UserAreaRow(u, areaId) }, { "user_stage", UserStageRow(u, run.StageId) },
				{ "battle", BattleRow(u, battle) }, { "missions", MissionRows(u, run.BattleId) },
				{ "feature", null }, { "feature_hunt", null }, { "is_defense", false },
				{ "area_clear_rewards", GiveRewards(u, new List<Dictionary<string, object>>()) },
				{ "first_clear_rewards", GiveRewards(u, firstClear ? QuestRows.Rows(stageReward, "first_reward") : new List<Dictionary<string, object>>()) },
				{ "regular_clear_rewards", GiveRewards(u, QuestRows.Rows(stageReward, "regular_reward")) },
				{ "defeat_rewards", GiveRewards(u, dropRewards) }, { "mission_rewards", GiveRewards(u, missionRewards) },
				{ "feature_rewards", GiveRewards(u, new List<Dictionary<string, object>>()) }, { "feature_result", null },
				{ "has_new_guild_board_message", false } }));
		}

		/// <summary>
		/// Gives rewards (items, cash, coins) and answers what the client's ResponseReceivable reads:
		/// the rewards, the item rows to add and the amounts.
		/// </summary>
		private Dictionary<string, object> GiveRewards(UserState u, List<Dictionary<string, object>> rewards)
		{
			var items = new List<Dictionary<string, object>>();
			int coin = 0, cash = 0;
			foreach (var reward in rewards)
			{
				int id = QuestRows.Int(reward, "id"), count = QuestRows.Int(reward, "count");
				switch (QuestRows.Int(reward, "type"))
				{
					case 1:
						var held = u.Items.FirstOrDefault(i => i.ItemId == id);
						if (held == null) u.Items.Add(held = new ItemState { ItemId = id });
						held.Count += count;
						items.Add(new Dictionary<string, object> { { "id", u.Items.IndexOf(held) + 1 }, { "item_id", id }, { "count", count }, { "has_master_expiry", 0 } });
						break;
					case 6: cash += count; break;
					case 7: coin += count; break;
					default: throw new NotSupportedException("reward type " + QuestRows.Int(reward, "type"));
				}
			}
			u.Cash += cash;
			u.FreeCoin += coin;
			u.Coin = u.FreeCoin + u.PayCoin;
			return new Dictionary<string, object> {
				{ "rewards", rewards.Select(r => new Dictionary<string, object> { { "type", QuestRows.Int(r, "type") }, { "id", QuestRows.Long(r, "id") }, { "count", QuestRows.Int(r, "count") } }).ToList() },
				{ "user_items", items }, { "user_units", new object[0] }, { "user_emblems", new object[0] },
				{ "user_housing_items", new object[0] }, { "user_icons", new object[0] }, { "user_bgms", new object[0] },
				{ "coin", coin }, { "cash", cash }, { "exp", 0 }, { "friend_point", 0 }, { "medal", 0 } };
		}

		/// <summary>
		/// Adds exp up to the level cap (the lesser of user_level_cap and the level table's top); a
		/// level-up fills AP to the new maximum (User.TryLevelup).
		/// </summary>
		private void GainExp(UserState u, int exp)
		{
			int maxLevel = Math.Min(ConstantInt("user_level_cap", 0), Masters["level"].Max(l => QuestRows.Int(l, "level")));
			if (exp <= 0 || u.Level >= maxLevel) return;
			u.Exp += exp;
			var reached = Masters["level"].Where(l => QuestRows.Int(l, "level") <= maxLevel && QuestRows.Int(l, "exp") <= u.Exp)
				.OrderByDescending(l => QuestRows.Int(l, "level")).FirstOrDefault();
			if (reached == null || QuestRows.Int(reached, "level") <= u.Level) return;
			RecoverAp(u);
			u.Level = QuestRows.Int(reached, "level");
			if (u.Ap < MaxAp(u)) u.Ap = MaxAp(u);
			if (u.Level >= maxLevel) u.Exp = QuestRows.Int(reached, "exp");
		}

		private string BattleLose(Call c)
		{
			var run = RunOf(c);
			if (run == null) return c.Error(400, "no such battle in progress", "Return");
			c.User.Battle = null;
			return Ok(new Dictionary<string, object> { { "feature", null }, { "is_defense", false }, { "has_new_guild_board_message", false } });
		}

		/// <summary>A continue costs battle_continue_coin coins, within the battle's continue_limit (negative: no limit).</summary>
		private string BattleContinue(Call c)
		{
			var u = c.User;
			var run = RunOf(c);
			if (run == null) return c.Error(400, "no such battle in progress", "Return");
			string key = c.Get("tkey"), again;
			if (key != "" && run.Keyed.TryGetValue(key, out again)) return again;
			int limit = QuestRows.Int(MasterRow("battle", "id", run.BattleId), "continue_limit");
			if (limit >= 0 && run.ContinueCount >= limit) return c.Error(400, "no continues left", "Return");
			if (!ChargeCoins(u, ConstantInt("battle_continue_coin", 0))) return c.Error(400, "not enough coins", "Return");
			run.ContinueCount++;
			string reply = Ok(new Dictionary<string, object> { { "coin", u.FreeCoin + u.PayCoin }, { "free_coin", u.FreeCoin }, { "pay_coin", u.PayCoin } });
			if (key != "") run.Keyed[key] = reply;
			return reply;
		}
	}
}
