// Game-server stand-in, gasha service: gasha/list (the summons held now, from the pay, premium, free,
// box and other gasha tables), gasha/purchase (a draw from the summon's lineup or box contents,
// charged and delivered on the server) and gasha/choice (the rider a choice draw offered).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
	public partial class UserState
	{
		/// <summary>When the user last made a pay gasha's paid-coin-only draw (MinValue: never).</summary>
		public DateTime LastGashaPayOnlyDate;
		/// <summary>Draws made, by "type:id:mode" (the list's count_one, count_lump, count_ticket).</summary>
		public readonly Dictionary<string, int> GashaCounts = new Dictionary<string, int>();
		/// <summary>The id of the choice a draw offered, which gasha/choice takes (0: none open).</summary>
		public long GashaChoiceId;
	}

	public partial class GameServer
	{
		/// <summary>The gasha/purchase "type" values (GashaType names, lowercased) and their master tables.</summary>
		private static readonly Dictionary<string, string> GashaTablesByType = new Dictionary<string, string> {
			{ "pay", "pay_gasha" }, { "premium", "premium_gasha" }, { "free", "free_gasha" }, { "box", "box_gasha" }, { "other", "other_gasha" } };

		/// <summary>The most draws a free gasha's lump draw makes (FreeGashaSelectPopup.MaxLumpNum).</summary>
		private const int FreeGashaMaxLump = 10;

		/// <summary>Reward types (App.Receivable.Type).</summary>
		private const int RewardItem = 1, RewardUnit = 2, RewardCoin = 7, RewardFriendPoint = 9, RewardMedal = 12, RewardBgm = 13;

		private readonly Random gashaRandom = new Random();

		private void RegisterGasha()
		{
			On("gasha/list", GashaList);
			On("gasha/purchase", GashaPurchase);
			On("gasha/choice", GashaChoose);
			onLoadUser.Add((u, reply) => ((Dictionary<string, object>)reply["user"])["last_gasha_pay_only_date"] = GashaDate(u.LastGashaPayOnlyDate));
			// A new user's friend points (new_user): the free summon is drawn with them.
			onNewUser.Add(u => u.FriendPoint += GashaRows("new_user").Where(r => GashaInt(r, "type") == RewardFriendPoint).Sum(r => GashaInt(r, "count")));
		}

		private string GashaList(Call c)
		{
			var reply = new Dictionary<string, object>();
			foreach (var kv in GashaTablesByType)
				reply[kv.Key + "_gasha_list"] = GashaRows(kv.Value).Where(GashaHeld).Select(r => GashaListRow(c.User, kv.Key, r)).ToList();
			reply["last_gasha_pay_date"] = GashaDate(c.User.LastGashaPayOnlyDate);
			return Ok(reply);
		}

		/// <summary>A summon as the list shows it: its master row, and for pay and premium summons the user's draws so far.</summary>
		private static Dictionary<string, object> GashaListRow(UserState u, string type, Dictionary<string, object> row)
		{
			var shown = new Dictionary<string, object>(row);
			if (type == "pay" || type == "premium")
				foreach (var mode in new[] { "one", "lump", "ticket" })
				{
					int n;
					u.GashaCounts.TryGetValue(type + ":" + row["id"] + ":" + mode, out n);
					shown["count_" + mode] = n;
				}
			return shown;
		}

		private string GashaPurchase(Call c)
		{
			var u = c.User;
			string type = c.Get("type"), mode = c.Get("mode");
			string table;
			Dictionary<string, object> row = null;
			if (type != "other" && GashaTablesByType.TryGetValue(type, out table))
				row = GashaRows(table).FirstOrDefault(r => Convert.ToInt64(r["id"]) == c.GetLong("id"));
			if (row == null || !GashaHeld(row)) return c.Error(400, "this gasha is not held now", "Return");
			if (type == "box") return GashaBoxDraw(c, row);

			// The cost is checked before anything is taken; a refused draw changes nothing.
			int draws = mode == "lump" && type == "pay" ? GashaInt(row, "lump_num") + GashaInt(row, "add_lump_num")
				: mode == "lump" && type == "free" ? Math.Min(FreeGashaMaxLump, u.FriendPoint / Math.Max(1, GashaInt(row, "price"))) : 1;
			// The riders drawn must fit the user's rider slots (the client receives none past max_unit).
			if (u.Units.Count + draws > u.MaxUnit) return c.Error(400, "no room for more riders", "Return");
			Dictionary<string, object> bonus = null;
			var option = GashaField(row, "option") as Dictionary<string, object>;
			if (mode == "ticket")
			{
				int ticketId = GashaInt(row, "ticket_id");
				if (ticketId == 0 || ItemCountOf(u, ticketId) < 1) return c.Error(400, "no ticket for this gasha", "Return");
				TakeItemFrom(u, ticketId, 1);
				if (option != null) bonus = GashaField(option, "rewards_ticket") as Dictionary<string, object>;
			}
			else if (type == "pay")
			{
				if (GashaInt(row, "is_ticket_only") == 1) return c.Error(400, "this gasha takes tickets only", "Return");
				if (mode == "lump")
				{
					if (GashaInt(row, "lump_num") <= 1) return c.Error(400, "this gasha has no lump draw", "Return");
					int cost = Math.Max(0, GashaInt(row, "lump_price") - (option == null ? 0 : GashaInt(option, "discount_lump")));
					if (!TakeCoins(u, cost, false)) return c.Error(400, "not enough coins", "Return");
					if (option != null) bonus = GashaField(option, "rewards_lump") as Dictionary<string, object>;
				}
				else
				{
					if (c.Get("is_pay_only") == "1")
					{
						// Once an app day, at the premium price, paid coins only (PayGasha.CanPayOnly).
						if (GashaInt(row, "premium_price") <= 0 || GashaSameAppDay(u.LastGashaPayOnlyDate))
							return c.Error(400, "the paid-coin draw is not open", "Return");
						if (!TakeCoins(u, GashaInt(row, "premium_price"), true)) return c.Error(400, "not enough paid coins", "Return");
						u.LastGashaPayOnlyDate = DateTime.Now;
					}
					else if (!TakeCoins(u, Math.Max(0, GashaInt(row, "price") - (option == null ? 0 : GashaInt(option, "discount_one"))), false))
						return c.Error(400, "not enough coins", "Return");
					if (option != null) bonus = GashaField(option, "rewards_one") as Dictionary<string, object>;
				}
			}
			else if (type == "premium")
			{
				if (!TakeCoins(u, GashaInt(row, "price"), GashaInt(row, "pay_coin_only") == 1)) return c.Error(400, "not enough coins", "Return");
				bonus = GashaField(row, "rewards") as Dictionary<string, object>;
			}
			else
			{
				// A free gasha costs friend points; its lump draw makes as many draws as they pay for, at most 10, at least 2.
				int price = GashaInt(row, "price");
				if ((mode == "lump" && draws < 2) || u.FriendPoint < draws * price) return c.Error(400, "not enough friend points", "Return");
				u.FriendPoint -= draws * price;
			}
			string countKey = type + ":" + row["id"] + ":" + (mode == "lump" || mode == "ticket" ? mode : "one");
			int count;
			u.GashaCounts.TryGetValue(countKey, out count);
			u.GashaCounts[countKey] = count + 1;

			// The riders drawn from the lineup, then those the summon's rewards give: a lot reward's,
			// and last the fixed rewards' (fixed_rider_num counts those at the end).
			var lineup = GashaRows("gasha_lineup").Where(r => Convert.ToInt64(r["id"]) == GashaInt(row, "gasha_lineup_id")).ToList();
			var units = new Given();
			for (int i = 0; i < draws; i++)
			{
				var unitId = Convert.ToInt64(GashaPick(lineup)["unit_id"]);
				Give(u, RewardUnit, unitId, 1, units);
			}
			var options = new Given();
			int fixedNum = 0;
			if (bonus != null)
			{
				var lot = GashaRewardList(bonus, "lot_rewards");
				if (lot.Count > 0)
				{
					var reward = lot[gashaRandom.Next(lot.Count)];
					Give(u, GashaInt(reward, "type"), Convert.ToInt64(reward["id"]), GashaInt(reward, "count"), GashaInt(reward, "type") == RewardUnit ? units : options);
				}
				foreach (var reward in GashaRewardList(bonus, "fixed_rewards"))
				{
					bool unit = GashaInt(reward, "type") == RewardUnit;
					if (unit) fixedNum += GashaInt(reward, "count");
					Give(u, GashaInt(reward, "type"), Convert.ToInt64(reward["id"]), GashaInt(reward, "count"), unit ? units : options);
				}
			}

			var reply = GashaReply(u, units.Units, fixedNum, 0);
			reply["unit_response"] = units.ToReply(true);
			reply["option_response"] = options.Rewards.Count > 0 ? options.ToReply(true) : null;
			int choiceId = GashaInt(row, "choice_id");
			if (choiceId != 0)
			{
				u.GashaChoiceId = choiceId;
				reply["choice"] = new Dictionary<string, object> { { "id", choiceId }, { "lineup_ids", GashaChoiceRows(choiceId).Select(r => new Dictionary<string, object> {
					{ "lineup_id", r["lineup_id"] }, { "unit_id", r["unit_id"] }, { "level", r["level"] } }).ToList() } };
			}
			return Ok(reply);
		}

		/// <summary>
		/// A box draw: one box opened with one key of the kind asked for, or, as a lump, as many as the
		/// boxes, the keys and the summon's lump_num allow (at least 2); each opening gives one row of
		/// the box's contents for that key, drawn by weight. A box or key id of 0 needs none.
		/// </summary>
		private string GashaBoxDraw(Call c, Dictionary<string, object> row)
		{
			var u = c.User;
			string key = c.Get("box");
			int keyId = key == "gold" || key == "silver" || key == "bronze" ? GashaInt(row, key + "_key_id") : -1;
			var contents = GashaRows("box_gasha_content").Where(r => GashaInt(r, "box_gasha_id") == GashaInt(row, "id") && (string)r["key"] == key).ToList();
			if (keyId < 0 || contents.Count == 0) return c.Error(400, "no such key for this box", "Return");
			int boxId = GashaInt(row, "box_id");
			int boxes = boxId == 0 ? int.MaxValue : ItemCountOf(u, boxId);
			int keys = keyId == 0 ? int.MaxValue : ItemCountOf(u, keyId);
			int lot = 1;
			if (c.Get("mode") == "lump")
			{
				if (GashaInt(row, "lump_num") <= 1 || boxes < 2 || keys < 2) return c.Error(400, "not enough boxes or keys", "Return");
				lot = Math.Min(GashaInt(row, "lump_num"), Math.Min(boxes, keys));
			}
			else if (boxes < 1 || keys < 1) return c.Error(400, "not enough boxes or keys", "Return");
			var picked = Enumerable.Range(0, lot).Select(i => GashaPick(contents)).ToList();
			if (u.Units.Count + picked.Where(r => GashaInt(r, "type") == RewardUnit).Sum(r => GashaInt(r, "count")) > u.MaxUnit)
				return c.Error(400, "no room for more riders", "Return");
			if (boxId != 0) TakeItemFrom(u, boxId, lot);
			if (keyId != 0) TakeItemFrom(u, keyId, lot);

			var given = new Given();
			foreach (var content in picked) Give(u, GashaInt(content, "type"), Convert.ToInt64(content["id"]), GashaInt(content, "count"), given);
			var reply = GashaReply(u, new List<Dictionary<string, object>>(), 0, lot);
			reply["unit_response"] = null;
			reply["option_response"] = null;
			reply["box_response"] = given.ToReply(true);
			return Ok(reply);
		}

		/// <summary>gasha/choice: the rider chosen from the choice the last draw offered.</summary>
		private string GashaChoose(Call c)
		{
			var u = c.User;
			long choiceId = c.GetLong("choice_id");
			var chosen = GashaChoiceRows(choiceId).FirstOrDefault(r => GashaInt(r, "lineup_id") == c.GetInt("lineup_id"));
			if (choiceId == 0 || choiceId != u.GashaChoiceId || chosen == null) return c.Error(400, "no such choice open", "Return");
			u.GashaChoiceId = 0;
			var given = new Given();
			Give(u, RewardUnit, Convert.ToInt64(chosen["unit_id"]), 1, given);
			return Ok(new Dictionary<string, object> { { "unit_response", given.ToReply(true) }, { "result_rider", given.Units[0] } });
		}

		/// <summary>The reply fields every draw carries: the riders drawn, the user's coins and friend points after it, the boxes opened.</summary>
		private static Dictionary<string, object> GashaReply(UserState u, List<Dictionary<string, object>> riders, int fixedNum, int lotNum)
		{
			return new Dictionary<string, object> {
				{ "result_riders", riders }, { "fixed_rider_num", fixedNum }, { "coin", u.FreeCoin + u.PayCoin },
				{ "free_coin", u.FreeCoin }, { "pay_coin", u.PayCoin }, { "friend_point", u.FriendPoint }, { "lot_num", lotNum } };
		}

		private List<Dictionary<string, object>> GashaRows(string table)
		{
			List<Dictionary<string, object>> rows;
			return Masters.TryGetValue(table, out rows) ? rows : new List<Dictionary<string, object>>();
		}

		private IEnumerable<Dictionary<string, object>> GashaChoiceRows(long choiceId)
		{
			return GashaRows("gasha_choice").Where(r => Convert.ToInt64(r["id"]) == choiceId);
		}

		/// <summary>A row drawn by its "weight".</summary>
		private Dictionary<string, object> GashaPick(List<Dictionary<string, object>> rows)
		{
			int total = rows.Sum(r => GashaInt(r, "weight"));
			int n = gashaRandom.Next(total);
			foreach (var r in rows)
			{
				n -= GashaInt(r, "weight");
				if (n < 0) return r;
			}
			return rows[rows.Count - 1];
		}

		/// <summary>Held now: within its dates, on its day of the week (9: every day) and within its daily hours (none given: all day).</summary>
		private bool GashaHeld(Dictionary<string, object> row)
		{
			var now = DateTime.Now;
			var start = GashaField(row, "start_date") as string;
			var end = GashaField(row, "end_date") as string;
			if (!string.IsNullOrEmpty(start) && now < DateTime.Parse(start)) return false;
			if (!string.IsNullOrEmpty(end) && now > DateTime.Parse(end)) return false;
			int day = row.ContainsKey("day_of_week") ? GashaInt(row, "day_of_week") : 9;
			if (day != 9 && day != (int)GashaAppDay(now).DayOfWeek) return false;
			var from = GashaField(row, "start_time") as string;
			var to = GashaField(row, "end_time") as string;
			if (string.IsNullOrEmpty(from) || string.IsNullOrEmpty(to)) return true;
			TimeSpan s = TimeSpan.Parse(from), e = TimeSpan.Parse(to), t = now.TimeOfDay;
			return s <= e ? s <= t && t <= e : t >= s || t <= e;
		}

		/// <summary>The game day a time falls in: days change at the constant next_day_hour_threshold (AppTime.AppDay).</summary>
		private DateTime GashaAppDay(DateTime time)
		{
			var threshold = GashaRows("constant").FirstOrDefault(r => (string)r["key"] == "next_day_hour_threshold");
			return time.AddHours(-(threshold == null ? 0 : int.Parse((string)threshold["value"]))).Date;
		}

		private bool GashaSameAppDay(DateTime time)
		{
			return time != DateTime.MinValue && GashaAppDay(time) == GashaAppDay(DateTime.Now);
		}

		/// <summary>A date as the client reads it; never (MinValue) is sent as the epoch.</summary>
		private static string GashaDate(DateTime time)
		{
			return (time == DateTime.MinValue ? new DateTime(1970, 1, 1) : time).ToString("yyyy-MM-dd HH:mm:ss");
		}

		private static object GashaField(Dictionary<string, object> row, string field)
		{
			object v;
			return row.TryGetValue(field, out v) ? v : null;
		}

		private static int GashaInt(Dictionary<string, object> row, string field)
		{
			var v = GashaField(row, field);
			return v == null ? 0 : Convert.ToInt32(v);
		}

		private static List<Dictionary<string, object>> GashaRewardList(Dictionary<string, object> rewards, string field)
		{
			var list = GashaField(rewards, field) as List<object>;
			return list == null ? new List<Dictionary<string, object>>() : list.Cast<Dictionary<string, object>>().ToList();
		}

		/// <summary>
		/// What a reply gives, as the client's ResponseReceivable: the rewards (Reward rows), the rows the
		/// client adds (user_items with the count added, user_units, user_bgms) and the currencies added.
		/// </summary>
		private class Given
		{
			public readonly List<Dictionary<string, object>> Rewards = new List<Dictionary<string, object>>();
			public readonly List<Dictionary<string, object>> Items = new List<Dictionary<string, object>>();
			public readonly List<Dictionary<string, object>> Units = new List<Dictionary<string, object>>();
			public readonly List<Dictionary<string, object>> Bgms = new List<Dictionary<string, object>>();
			public int Coin, FriendPoint, Medal;

			/// <summary>
			/// The receivable; without the currencies where the reply's totals carry them and the client
			/// sets those totals before it receives (a shop purchase).
			/// </summary>
			public Dictionary<string, object> ToReply(bool withCurrencies)
			{
				return new Dictionary<string, object> {
					{ "rewards", Rewards }, { "user_items", Items }, { "user_units", Units }, { "user_emblems", new object[0] },
					{ "user_housing_items", new object[0] }, { "user_icons", new object[0] }, { "user_bgms", Bgms },
					{ "coin", withCurrencies ? Coin : 0 }, { "cash", 0 }, { "exp", 0 },
					{ "friend_point", withCurrencies ? FriendPoint : 0 }, { "medal", withCurrencies ? Medal : 0 } };
			}
		}

		/// <summary>Gives the user a reward (App.Receivable.Type, id, count) and notes it in given.</summary>
		private void Give(UserState u, int type, long id, int count, Given given)
		{
			given.Rewards.Add(new Dictionary<string, object> { { "type", type }, { "id", id }, { "count", count } });
			switch (type)
			{
				case RewardItem:
					AddItemTo(u, (int)id, count);
					given.Items.Add(new Dictionary<string, object> { { "item_id", (int)id }, { "count", count }, { "has_master_expiry", 0 } });
					break;
				case RewardUnit:
					for (int i = 0; i < count; i++) given.Units.Add(AddUnit(u, id));
					break;
				case RewardCoin:
					u.FreeCoin += count;
					u.Coin = u.FreeCoin + u.PayCoin;
					given.Coin += count;
					break;
				case RewardFriendPoint:
					u.FriendPoint += count;
					given.FriendPoint += count;
					break;
				case RewardMedal:
					u.Medal += count;
					given.Medal += count;
					break;
				case RewardBgm:
					// A BGM is held once.
					if (!u.Bgms.Contains((int)id))
					{
						u.Bgms.Add((int)id);
						given.Bgms.Add(new Dictionary<string, object> { { "bgm_id", (int)id } });
					}
					break;
				case 11:
					GiveGuildAbility(u, (int)id, count);
					break;
				default:
					throw new InvalidOperationException("reward type " + type + " is not given here");
			}
		}

		/// <summary>Takes coins, free ones first as the client's User.SubCoin does, or paid ones only; false (nothing taken) when too few.</summary>
		private static bool TakeCoins(UserState u, int cost, bool payCoinOnly)
		{
			if (payCoinOnly ? u.PayCoin < cost : u.FreeCoin + u.PayCoin < cost) return false;
			int free = payCoinOnly ? 0 : Math.Min(u.FreeCoin, cost);
			u.FreeCoin -= free;
			u.PayCoin -= cost - free;
			u.Coin = u.FreeCoin + u.PayCoin;
			return true;
		}

		private static int ItemCountOf(UserState u, int itemId)
		{
			var item = u.Items.FirstOrDefault(i => i.ItemId == itemId);
			return item == null ? 0 : item.Count;
		}

		private static void AddItemTo(UserState u, int itemId, int count)
		{
			var item = u.Items.FirstOrDefault(i => i.ItemId == itemId);
			if (item == null) u.Items.Add(new ItemState { ItemId = itemId, Count = count });
			else item.Count += count;
		}

		private static void TakeItemFrom(UserState u, int itemId, int count)
		{
			u.Items.First(i => i.ItemId == itemId).Count -= count;
		}
	}
}
