// Game-server stand-in, shop service: the exchange shop (shop/list, shop/purchase, from the shop table
// and the stock bought), shop/extendMaxUnitNum, shop/mark, and the coin store's server checks
// (shop/canPurchaseCoin, shop/addCoin, from the paycoin table that user/load's paycoins list).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
	/// <summary>What has been bought of one shop item (the client's ShopStock).</summary>
	public class ShopStockState
	{
		public int PurchaseNum;
		public DateTime SoldOutDate;
	}

	public partial class UserState
	{
		/// <summary>The BGMs the user holds (bgm ids), besides the default ones.</summary>
		public readonly List<int> Bgms = new List<int>();
		/// <summary>What the user has bought of each shop item, by shop id.</summary>
		public readonly Dictionary<int, ShopStockState> ShopStocks = new Dictionary<int, ShopStockState>();
	}

	public partial class GameServer
	{
		/// <summary>shop_type and price_type (App.Model.UserShop).</summary>
		private const int ShopTypeStartdash = 2, ShopTypeChoice = 3;
		private const int PriceTypeCoin = 1, PriceTypePayCoin = 2, PriceTypeFriendPoint = 3, PriceTypeMedal = 4;

		/// <summary>What all users have bought of each shop item, by shop id.</summary>
		private readonly Dictionary<int, ShopStockState> shopStocksAll = new Dictionary<int, ShopStockState>();

		private void RegisterShop()
		{
			On("shop/list", ShopList);
			On("shop/purchase", ShopPurchase);
			On("shop/extendMaxUnitNum", ShopExtendMaxUnit);
			On("shop/canPurchaseCoin", c =>
			{
				// The server's check before the store is asked; nothing is bought or given yet.
				string refusal = PaycoinRefusal(c.Get("product_id"));
				return refusal != null ? c.Error(400, refusal, "Return") : Ok(new Dictionary<string, object> { { "purchase_result", new object[0] } });
			});
			// Coins are paid for in the store; this server is told of no payment (the store's receipts stay
			// on the device), so it has none to credit.
			On("shop/addCoin", c => c.Error(400, "no payment recorded for this product", "Return"));
			On("shop/mark", c => Ok());
			// A new user holds the BGMs new_user gives.
			onNewUser.Add(u => u.Bgms.AddRange(GashaRows("new_user").Where(r => GashaInt(r, "type") == RewardBgm).Select(r => GashaInt(r, "id"))));
			onLoadUser.Add((u, reply) =>
			{
				reply["paycoins"] = GashaRows("paycoin").Select(PaycoinOf).ToList();
				reply["bgms"] = u.Bgms.Select(id => new Dictionary<string, object> { { "bgm_id", id } }).ToList();
			});
		}

		private string ShopList(Call c)
		{
			var u = c.User;
			bool guild = c.Get("is_guild_shop") == "1";
			var list = GashaRows("shop").Where(r => (GashaInt(r, "is_guild_shop") == 1) == guild).Select(row =>
			{
				var shown = new Dictionary<string, object>(row);
				shown["shop_stock_all"] = ShopStockOf(shopStocksAll, row, "restock_days");
				shown["shop_stock_user"] = ShopStockOf(u.ShopStocks, row, "user_restock_days");
				return shown;
			}).ToList();
			return Ok(new Dictionary<string, object> { { "shop_list", list }, { "guild_abilities", GuildAbilitiesOf(u) } });
		}

		private string ShopPurchase(Call c)
		{
			var u = c.User;
			var row = GashaRows("shop").FirstOrDefault(r => GashaInt(r, "id") == c.GetInt("shop_id"));
			if (row == null) return c.Error(400, "no such shop item", "Return");
			if (GashaInt(row, "shop_type") == ShopTypeStartdash && !ShopInStartdash(u)) return c.Error(400, "the start dash is over", "Return");
			// A choice item gives the unit chosen, one offered for start dash now.
			Dictionary<string, object> chosen = null;
			if (GashaInt(row, "shop_type") == ShopTypeChoice)
			{
				chosen = GashaRows("unit").FirstOrDefault(r => Convert.ToInt64(r["id"]) == c.GetLong("unit_id"));
				var since = chosen == null ? null : GashaField(chosen, "for_startdash_date") as string;
				if (string.IsNullOrEmpty(since) || DateTime.Parse(since) > DateTime.Now) return c.Error(400, "that unit is not offered", "Return");
				if (u.Units.Count >= u.MaxUnit) return c.Error(400, "no room for more riders", "Return");
			}
			var all = ShopStockOf(shopStocksAll, row, "restock_days");
			var mine = ShopStockOf(u.ShopStocks, row, "user_restock_days");
			if (ShopSoldOut(row, "stock", all) || ShopSoldOut(row, "user_stock", mine)) return c.Error(400, "sold out", "Return");
			var rewards = GashaRewardList(row, "rewards");
			if (rewards.Count > 0 && rewards.All(r => GashaInt(r, "type") == RewardBgm && u.Bgms.Contains(GashaInt(r, "id"))))
				return c.Error(400, "that BGM is held already", "Return");

			if (rewards.Any(r => GashaInt(r, "type") == 11) && GuildOf(u) == null) return c.Error(400, "not in a guild", "Return");
			int price = GashaInt(row, "price");
			switch (GashaInt(row, "price_type"))
			{
				case PriceTypeCoin:
				case PriceTypePayCoin:
					if (!TakeCoins(u, price, GashaInt(row, "price_type") == PriceTypePayCoin)) return c.Error(400, "not enough coins", "Return");
					break;
				case PriceTypeFriendPoint:
					if (u.FriendPoint < price) return c.Error(400, "not enough friend points", "Return");
					u.FriendPoint -= price;
					break;
				case PriceTypeMedal:
					if (u.Medal < price) return c.Error(400, "not enough medals", "Return");
					u.Medal -= price;
					break;
				default:
					return c.Error(400, "no such price type", "Return");
			}
			ShopBought(row, "stock", "restock_days", shopStocksAll);
			ShopBought(row, "user_stock", "user_restock_days", u.ShopStocks);

			var given = new Given();
			foreach (var reward in rewards) Give(u, GashaInt(reward, "type"), Convert.ToInt64(reward["id"]), GashaInt(reward, "count"), given);
			if (chosen != null) Give(u, RewardUnit, Convert.ToInt64(chosen["id"]), 1, given);
			// The client sets these totals, then receives the rows (so the receivable adds no currency).
			return Ok(new Dictionary<string, object> {
				{ "coin", u.FreeCoin + u.PayCoin }, { "free_coin", u.FreeCoin }, { "pay_coin", u.PayCoin },
				{ "friend_point", u.FriendPoint }, { "medal", u.Medal }, { "response", given.ToReply(false) } });
		}

		/// <summary>shop/extendMaxUnitNum: shop_extend_unit_num more rider slots for shop_extend_unit_coin coins, up to the level's max_extend_unit_num.</summary>
		private string ShopExtendMaxUnit(Call c)
		{
			var u = c.User;
			var level = GashaRows("level").FirstOrDefault(r => GashaInt(r, "level") == u.Level);
			if (level == null || u.MaxUnit >= GashaInt(level, "max_extend_unit_num")) return c.Error(400, "no more slots", "Return");
			if (!TakeCoins(u, ShopConstant("shop_extend_unit_coin"), false)) return c.Error(400, "not enough coins", "Return");
			u.MaxUnit += ShopConstant("shop_extend_unit_num");
			return Ok(new Dictionary<string, object> { { "response", new Dictionary<string, object> {
				{ "coin", u.FreeCoin + u.PayCoin }, { "free_coin", u.FreeCoin }, { "pay_coin", u.PayCoin }, { "max_unit", u.MaxUnit } } } });
		}

		private int ShopConstant(string key)
		{
			var row = GashaRows("constant").First(r => (string)r["key"] == key);
			return int.Parse((string)row["value"]);
		}

		/// <summary>In the start dash: within user_startdash_days days of the user's open date (User.IsInStartdash).</summary>
		private bool ShopInStartdash(UserState u)
		{
			return (DateTime.Now - u.OpenDate).TotalDays <= ShopConstant("user_startdash_days");
		}

		/// <summary>
		/// The stock bought of a shop item, as the list shows it (ShopStock); a sold-out stock whose
		/// restock days have passed since it sold out is full again.
		/// </summary>
		private static Dictionary<string, object> ShopStockOf(Dictionary<int, ShopStockState> stocks, Dictionary<string, object> row, string restockField)
		{
			ShopStockState stock;
			if (!stocks.TryGetValue(GashaInt(row, "id"), out stock)) stocks[GashaInt(row, "id")] = stock = new ShopStockState();
			int days = GashaInt(row, restockField);
			if (stock.SoldOutDate != DateTime.MinValue && days > 0 && DateTime.Now >= stock.SoldOutDate.AddDays(days))
			{
				stock.PurchaseNum = 0;
				stock.SoldOutDate = DateTime.MinValue;
			}
			return new Dictionary<string, object> { { "purchase_num", stock.PurchaseNum }, { "sold_out_date", GashaDate(stock.SoldOutDate) } };
		}

		/// <summary>A limit of 0 or more (a negative one is no limit) reached.</summary>
		private static bool ShopSoldOut(Dictionary<string, object> row, string limitField, Dictionary<string, object> stock)
		{
			int limit = GashaInt(row, limitField);
			return limit >= 0 && GashaInt(stock, "purchase_num") >= limit;
		}

		private static void ShopBought(Dictionary<string, object> row, string limitField, string restockField, Dictionary<int, ShopStockState> stocks)
		{
			var stock = stocks[GashaInt(row, "id")];
			stock.PurchaseNum++;
			if (GashaInt(row, limitField) >= 0 && stock.PurchaseNum >= GashaInt(row, limitField)) stock.SoldOutDate = DateTime.Now;
		}

		/// <summary>
		/// A coin store product as user/load's paycoins lists it (UserPaycoin): its paycoin row, bought
		/// never (this server is told of no payment).
		/// </summary>
		private static Dictionary<string, object> PaycoinOf(Dictionary<string, object> row)
		{
			var shown = new Dictionary<string, object>(row);
			shown["purchase_count"] = 0;
			shown["last_purchase_date"] = GashaDate(DateTime.MinValue);
			return shown;
		}

		/// <summary>
		/// Why the user may not buy the product now (null: may): not a product, off sale, or locked
		/// behind another product, never bought here (UserPaycoin.CanPurchase).
		/// </summary>
		private string PaycoinRefusal(string productId)
		{
			var row = GashaRows("paycoin").FirstOrDefault(r => (string)r["product_id"] == productId);
			if (row == null) return "no such product";
			var now = DateTime.Now;
			if (now < DateTime.Parse((string)row["start_date"]) || now > DateTime.Parse((string)row["end_date"])) return "not on sale now";
			var terms = (string)row["terms_type"];
			if ((terms == "period" || terms == "repeat") && !string.IsNullOrEmpty(GashaField(row, "unlock_product_id") as string)) return "locked";
			return null;
		}
	}
}
