// Game-server stand-in, present service: the user's present box (present/list, present/receiveOne,
// present/receiveAll). The services put rewards in it with AddPresent (the login bonus, achievements...),
// and a new user finds master.json's new_user_present rows in it; receiving one delivers it to the
// user's state and answers the client's ResponseReceivable.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
	/// <summary>A present waiting in the box: a reward (the client's Receivable.Type, id, count) and why it came.</summary>
	public class PresentState
	{
		public int Id;
		public int RewardType;
		public long TargetId;
		public int Count;
		public string Message;
		public DateTime Inserted;
		public DateTime Expiry;
	}

	public partial class UserState
	{
		public List<PresentState> Presents = new List<PresentState>();
		public int LastPresentId;
	}

	public partial class GameServer
	{
		/// <summary>The client's Receivable.Type values.</summary>
		internal const int PresentRewardItem = 1, PresentRewardUnit = 2, PresentRewardIcon = 4, PresentRewardCash = 6, PresentRewardCoin = 7, PresentRewardFriendPoint = 9, PresentRewardAp = 10,
			PresentRewardMedal = 12, PresentRewardBgm = 13, PresentRewardToBeSoldUnit = 14;
		/// <summary>The client's Item.ResourceType values the present tabs read.</summary>
		private const int PresentRankUp = 8, PresentLevelUp = 9, PresentSkillUp = 10, PresentSkillLimitBreak = 12, PresentApMedicine = 28;
		/// <summary>Days a present stays in the box.</summary>
		private const int PresentDays = 30;

		/// <summary>
		/// How each reward type reaches the user: checks the user's caps (null when it can be received, else
		/// why not) and delivers into the user's state and the reply. Services owning other types add theirs.
		/// </summary>
		private readonly Dictionary<int, Func<UserState, long, int, string>> presentRefusals = new Dictionary<int, Func<UserState, long, int, string>>();
		private readonly Dictionary<int, Action<UserState, long, int, PresentReceipt>> presentDeliveries = new Dictionary<int, Action<UserState, long, int, PresentReceipt>>();

		/// <summary>What a receive delivered, in the fields of the client's ResponseReceivable.</summary>
		internal class PresentReceipt
		{
			public List<Dictionary<string, object>> Rewards = new List<Dictionary<string, object>>();
			public List<Dictionary<string, object>> Items = new List<Dictionary<string, object>>();
			public List<Dictionary<string, object>> Icons = new List<Dictionary<string, object>>();
			public List<Dictionary<string, object>> Bgms = new List<Dictionary<string, object>>();
			public int Cash, Coin, FriendPoint, Medal;
			public bool Ap;
		}

		private void RegisterPresent()
		{
			On("present/list", c => Ok(new Dictionary<string, object> { { "list", PresentsOf(c.User).Select(PresentRow).ToList() } }));
			On("present/receiveOne", PresentReceiveOne);
			On("present/receiveAll", PresentReceiveAll);

			presentRefusals[PresentRewardItem] = (u, id, n) =>
			{
				var item = u.Items.FirstOrDefault(i => i.ItemId == id);
				return item != null && item.Count + n > PresentConstant("user_item_max") ? "item max" : null;
			};
			presentDeliveries[PresentRewardItem] = (u, id, n, r) =>
			{
				var item = u.Items.FirstOrDefault(i => i.ItemId == id);
				if (item == null) u.Items.Add(item = new ItemState { ItemId = (int)id });
				item.Count += n;
				r.Items.Add(new Dictionary<string, object> { { "id", u.Items.IndexOf(item) + 1 }, { "item_id", (int)id }, { "count", n }, { "has_master_expiry", 0 } });
			};
			presentRefusals[PresentRewardCash] = (u, id, n) => u.Cash + n > PresentConstant("user_cash_max") ? "cash max" : null;
			presentDeliveries[PresentRewardCash] = (u, id, n, r) => { u.Cash += n; r.Cash += n; };
			presentRefusals[PresentRewardCoin] = (u, id, n) => u.FreeCoin + u.PayCoin + n > PresentConstant("user_coin_max") ? "coin max" : null;
			presentDeliveries[PresentRewardCoin] = (u, id, n, r) => { u.FreeCoin += n; u.Coin = u.FreeCoin + u.PayCoin; r.Coin += n; };
			presentRefusals[PresentRewardFriendPoint] = (u, id, n) => u.FriendPoint + n > PresentConstant("user_friendpoint_max") ? "friend point max" : null;
			presentDeliveries[PresentRewardFriendPoint] = (u, id, n, r) => { u.FriendPoint += n; r.FriendPoint += n; };
			presentRefusals[PresentRewardMedal] = (u, id, n) => u.Medal + n > PresentConstant("user_medal_max") ? "medal max" : null;
			presentDeliveries[PresentRewardMedal] = (u, id, n, r) => { u.Medal += n; r.Medal += n; };
			presentDeliveries[PresentRewardAp] = (u, id, n, r) => { RecoverAp(u); u.Ap += n; r.Ap = true; };
			// A new user's box holds new_user_present's presents (the medals the shop's BGM costs).
			onNewUser.Add(u =>
			{
				foreach (var row in Masters["new_user_present"])
					AddPresent(u, Convert.ToInt32(row["type"]), Convert.ToInt64(row["id"]), Convert.ToInt32(row["count"]), (string)row["message"]);
			});
		}

		/// <summary>Puts a reward in the user's present box and tells the user by a broadcast.</summary>
		internal void AddPresent(UserState u, int type, long id, int count, string message)
		{
			var now = DateTime.Now;
			u.Presents.Add(new PresentState {
				Id = ++u.LastPresentId, RewardType = type, TargetId = id, Count = count, Message = message,
				Inserted = now, Expiry = now.AddDays(PresentDays) });
			AddBroadcast(u, BroadcastPresent, "Present: " + message);
		}

		/// <summary>The presents not expired, newest first.</summary>
		private List<PresentState> PresentsOf(UserState u)
		{
			u.Presents.RemoveAll(p => p.Expiry < DateTime.Now);
			return u.Presents.OrderByDescending(p => p.Id).ToList();
		}

		private static Dictionary<string, object> PresentRow(PresentState p)
		{
			return new Dictionary<string, object> {
				{ "id", p.Id }, { "name", p.Message }, { "reward_type", p.RewardType }, { "target_id", p.TargetId }, { "count", p.Count },
				{ "message", p.Message }, { "expiry_date", p.Expiry.ToString("yyyy-MM-dd HH:mm:ss") },
				{ "ins_date", p.Inserted.ToString("yyyy-MM-dd HH:mm:ss") }, { "last_mod_date", p.Inserted.ToString("yyyy-MM-dd HH:mm:ss") } };
		}

		private int PresentConstant(string key)
		{
			return Convert.ToInt32(Masters["constant"].First(r => (string)r["key"] == key)["value"]);
		}

		/// <summary>Why the user cannot receive the present now, or null.</summary>
		private string PresentRefusal(UserState u, PresentState p)
		{
			if (!presentDeliveries.ContainsKey(p.RewardType)) return "this present cannot be received";
			Func<UserState, long, int, string> refusal;
			return presentRefusals.TryGetValue(p.RewardType, out refusal) ? refusal(u, p.TargetId, p.Count) : null;
		}

		private void PresentDeliver(UserState u, PresentState p, PresentReceipt receipt)
		{
			presentDeliveries[p.RewardType](u, p.TargetId, p.Count, receipt);
			receipt.Rewards.Add(new Dictionary<string, object> { { "type", p.RewardType }, { "id", p.TargetId }, { "count", p.Count }, { "title", p.Message } });
			u.Presents.Remove(p);
		}

		private string PresentReceiveOne(Call c)
		{
			var u = c.User;
			int presentId = c.GetInt("present_id");
			var present = PresentsOf(u).FirstOrDefault(p => p.Id == presentId);
			if (present == null) return c.Error(400, "no such present", "Return");
			string refusal = PresentRefusal(u, present);
			if (refusal != null) return c.Error(400, refusal, "Return");
			var receipt = new PresentReceipt();
			PresentDeliver(u, present, receipt);
			return PresentReply(u, receipt);
		}

		/// <summary>Receives every present of the tab that can be received in bulk (PresentPopup.ReceiveAll).</summary>
		private string PresentReceiveAll(Call c)
		{
			var u = c.User;
			int tab = c.GetInt("tab_type");
			var receipt = new PresentReceipt();
			foreach (var present in PresentsOf(u).Where(p => PresentInTab(p, tab) && p.RewardType != PresentRewardToBeSoldUnit))
				if (PresentRefusal(u, present) == null) PresentDeliver(u, present, receipt);
			return PresentReply(u, receipt);
		}

		private string PresentReply(UserState u, PresentReceipt r)
		{
			var response = new Dictionary<string, object> {
				{ "rewards", r.Rewards }, { "user_items", r.Items }, { "user_units", new object[0] }, { "user_emblems", new object[0] },
				{ "user_housing_items", new object[0] }, { "user_icons", r.Icons }, { "user_bgms", r.Bgms }, { "coin", r.Coin },
				{ "cash", r.Cash }, { "exp", 0 }, { "friend_point", r.FriendPoint }, { "medal", r.Medal } };
			var fields = new Dictionary<string, object> { { "response", response } };
			if (r.Ap)
			{
				fields["ap"] = u.Ap;
				fields["last_ap_date"] = u.LastApDate.ToString("yyyy-MM-dd HH:mm:ss");
			}
			return Ok(fields);
		}

		/// <summary>The present tabs (the client's Present.TabType and Present.IsMatch).</summary>
		private bool PresentInTab(PresentState p, int tab)
		{
			int resource = -1;
			if (p.RewardType == PresentRewardItem)
			{
				var item = Masters["item"].FirstOrDefault(r => Convert.ToInt64(r["id"]) == p.TargetId);
				if (item != null) resource = Convert.ToInt32(item["resource_type"]);
			}
			bool enhance = resource == PresentRankUp || resource == PresentLevelUp || resource == PresentSkillUp || resource == PresentSkillLimitBreak;
			switch (tab)
			{
				case 1: return p.RewardType == PresentRewardUnit;
				case 2: return enhance;
				case 3: return p.RewardType == PresentRewardItem && !enhance && resource != PresentApMedicine;
				case 4: return p.RewardType == PresentRewardAp || resource == PresentApMedicine;
				case 5: return p.RewardType != PresentRewardUnit && p.RewardType != PresentRewardItem && p.RewardType != PresentRewardAp;
			}
			return false;
		}
	}
}
