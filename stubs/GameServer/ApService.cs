// Game-server stand-in, AP service: the user's AP, which recovers one point each
// user_recovery_sec_ap seconds up to the level's max_action_point; shop/recoverap (coins) and
// item/recoverap (an AP medicine) recover it, battle/start charges it (ChargeAp).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
	public partial class UserState
	{
		/// <summary>When AP last rose by recovery (or, at full AP, when it was last spent).</summary>
		public DateTime LastApDate = DateTime.Now;
	}

	public partial class GameServer
	{
		/// <summary>AP medicine: the item master's resource_type (Item.ResourceType.ApMedicine).</summary>
		private const int ApMedicineResourceType = 28;

		private void RegisterAp()
		{
			onLoadUser.Add((u, reply) =>
			{
				RecoverAp(u);
				var user = (Dictionary<string, object>)reply["user"];
				user["ap"] = u.Ap;
				user["last_ap_date"] = QuestRows.Date(u.LastApDate);
			});
			On("shop/recoverap", ShopRecoverAp);
			On("item/recoverap", ItemRecoverAp);
		}

		/// <summary>The level's max_action_point (User.GetMaxAPBase).</summary>
		internal int MaxAp(UserState u)
		{
			return QuestRows.Int(MasterRow("level", "level", u.Level), "max_action_point");
		}

		/// <summary>The most AP recovery may bring the user to: max AP × user_ap_limit_n (User.GetLimitAp).</summary>
		internal int LimitAp(UserState u)
		{
			return MaxAp(u) * ConstantInt("user_ap_limit_n", 1);
		}

		/// <summary>
		/// Adds the points recovered since LastApDate, never past max AP; LastApDate moves on by whole
		/// recovery periods only (User.TryRecoverApAuto).
		/// </summary>
		internal void RecoverAp(UserState u)
		{
			int max = MaxAp(u), period = ConstantInt("user_recovery_sec_ap", 0);
			if (u.Ap >= max || period <= 0) return;
			int points = (int)((DateTime.Now - u.LastApDate).TotalSeconds / period);
			if (points <= 0) return;
			u.Ap = Math.Min(u.Ap + points, max);
			u.LastApDate = u.LastApDate.AddSeconds(points * period);
		}

		/// <summary>Spends AP; at full AP the recovery clock starts now. False when there is too little.</summary>
		internal bool ChargeAp(UserState u, int cost)
		{
			RecoverAp(u);
			if (u.Ap < cost) return false;
			if (u.Ap >= MaxAp(u)) u.LastApDate = DateTime.Now;
			u.Ap -= cost;
			return true;
		}

		/// <summary>Adds recovered AP up to the limit; the recovery clock starts now when AP was full.</summary>
		private void AddAp(UserState u, int points)
		{
			if (u.Ap >= MaxAp(u)) u.LastApDate = DateTime.Now;
			u.Ap = Math.Min(u.Ap + points, LimitAp(u));
		}

		/// <summary>Spends coins, free coins first. False when the user has too few.</summary>
		internal bool ChargeCoins(UserState u, int coins)
		{
			if (u.FreeCoin + u.PayCoin < coins) return false;
			int free = Math.Min(u.FreeCoin, coins);
			u.FreeCoin -= free;
			u.PayCoin -= coins - free;
			u.Coin = u.FreeCoin + u.PayCoin;
			return true;
		}

		/// <summary>Coins buy a full max AP, while AP is under the limit (APRecoverConfirmPopup lets the stone through until then).</summary>
		private string ShopRecoverAp(Call c)
		{
			var u = c.User;
			RecoverAp(u);
			if (u.Ap >= LimitAp(u)) return c.Error(400, "ap is at its limit", "Return");
			if (!ChargeCoins(u, ConstantInt("shop_recover_ap_coin", 0))) return c.Error(400, "not enough coins", "Return");
			AddAp(u, MaxAp(u));
			return Ok(new Dictionary<string, object> {
				{ "ap", u.Ap }, { "last_ap_date", QuestRows.Date(u.LastApDate) },
				{ "coin", u.FreeCoin + u.PayCoin }, { "free_coin", u.FreeCoin }, { "pay_coin", u.PayCoin } });
		}

		/// <summary>One AP medicine adds its value in AP, while AP is under max (the popup allows medicine only then).</summary>
		private string ItemRecoverAp(Call c)
		{
			var u = c.User;
			int itemId = c.GetInt("item_id");
			var master = MasterRow("item", "id", itemId);
			if (master == null || QuestRows.Int(master, "resource_type") != ApMedicineResourceType) return c.Error(400, "not an ap medicine", "Return");
			var held = u.Items.FirstOrDefault(i => i.ItemId == itemId);
			if (held == null || held.Count < 1) return c.Error(400, "no such item", "Return");
			RecoverAp(u);
			if (u.Ap >= MaxAp(u)) return c.Error(400, "ap is full", "Return");
			held.Count--;
			AddAp(u, QuestRows.Int(master, "value"));
			return Ok(new Dictionary<string, object> { { "ap", u.Ap }, { "last_ap_date", QuestRows.Date(u.LastApDate) } });
		}
	}
}
