// Game-server stand-in, user service: user/create, user/load, user/open and user/coinrefresh (the
// profile's user/* changes are in ProfileService.cs).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
	public class ItemState
	{
		public int ItemId;
		public int Count;
	}

	/// <summary>A user the server keeps; each service file adds the fields it keeps in a part of its own.</summary>
	public partial class UserState
	{
		public long Uid;
		public string Guid;
		public string Nickname = "";
		public string Comment = "";
		public int Level = 1;
		public int Exp;
		public int Coin;
		public int FreeCoin;
		public int PayCoin;
		public int FriendPoint;
		public int Medal;
		public int Ap;
		public int MaxUnit;
		public int IconId;
		public int FavoriteId;
		public string Status = "tmp";
		public int TutorialStep;
		public List<int> DoneNavigationIds = new List<int>();
		public DateTime OpenDate;
		public List<ItemState> Items = new List<ItemState>();
		/// <summary>
		/// The user's riders, decks and emblems, each a row with the field names of the client's model
		/// (UserRider, Deck, UserEmblem), so that every service reads and changes the same rows.
		/// </summary>
		public List<Dictionary<string, object>> Units = new List<Dictionary<string, object>>();
		public List<Dictionary<string, object>> Decks = new List<Dictionary<string, object>>();
		public List<Dictionary<string, object>> Emblems = new List<Dictionary<string, object>>();
	}

	public partial class GameServer
	{
		private long nextUid = 100001;

		/// <summary>What each service gives a new user (its start state), added in its Register method.</summary>
		private readonly List<Action<UserState>> onNewUser = new List<Action<UserState>>();
		/// <summary>What each service adds to user/load's reply (the reply, and its "user" block within it).</summary>
		private readonly List<Action<UserState, Dictionary<string, object>>> onLoadUser = new List<Action<UserState, Dictionary<string, object>>>();

		/// <summary>Items every new user starts with (item_id, count).</summary>
		public readonly List<ItemState> StartItems = new List<ItemState> { new ItemState { ItemId = 1, Count = 5 }, new ItemState { ItemId = 2, Count = 3 } };

		private void RegisterUser()
		{
			OnWithoutUser("user/create", c => CreateUser(c.Account));
			On("user/load", c => LoadUser(c.User));
			On("user/open", OpenUser);
			On("user/coinrefresh", c =>
			{
				var u = c.User;
				u.Coin = u.FreeCoin + u.PayCoin;
				return Ok(new Dictionary<string, object> { { "coin", u.Coin }, { "pay_coin", u.PayCoin }, { "free_coin", u.FreeCoin } });
			});
		}

		private string CreateUser(Account a)
		{
			if (a.Uid == 0)
			{
				var u = new UserState { Uid = nextUid++, Guid = a.Guid, OpenDate = DateTime.Now, Ap = 10, MaxUnit = 100 };
				foreach (var i in StartItems) u.Items.Add(new ItemState { ItemId = i.ItemId, Count = i.Count });
				foreach (var give in onNewUser) give(u);
				users[u.Uid] = u;
				a.Uid = u.Uid;
				a.IsGuest = false;
			}
			return Ok(new Dictionary<string, object> { { "result", true }, { "uid", a.Uid } });
		}

		private string LoadUser(UserState u)
		{
			string date = u.OpenDate.ToString("yyyy-MM-dd HH:mm:ss");
			var user = new Dictionary<string, object> {
				{ "uid", u.Uid }, { "guid", u.Guid }, { "disp_uid", u.Uid }, { "exp", u.Exp }, { "level", u.Level },
				{ "friend_point", u.FriendPoint }, { "medal", u.Medal }, { "coin", u.FreeCoin + u.PayCoin },
				{ "free_coin", u.FreeCoin }, { "pay_coin", u.PayCoin }, { "cash", 0 }, { "ap", u.Ap },
				{ "last_ap_date", date }, { "rp", 0 }, { "last_rp_date", date }, { "max_unit", u.MaxUnit },
				{ "nickname", u.Nickname }, { "comment", u.Comment }, { "favorite_id", u.FavoriteId },
				{ "icon_id", u.IconId }, { "status", u.Status }, { "login_num", 1 }, { "continue_login_num", 1 },
				{ "last_login_date", Now() }, { "open_date", date }, { "platform", "android" },
				{ "last_gasha_pay_only_date", "2000-01-01 00:00:00" }, { "last_stage_id", 0 }, { "last_stage_difficult", 0 },
				{ "max_deck_cost", Masters["level"].First(l => Convert.ToInt32(l["level"]) == u.Level)["max_deck_cost"] },
				{ "follow_num", u.Follows.Count },
				{ "active_deck", 1 }, { "term_accepted", u.TermAccepted }, { "termbbs_accepted", u.TermBbsAccepted },
				{ "tutorial", TutorialBlock(u) },
				{ "purchased_coin", u.PayCoin > 0 }, { "guild_id", 0 } };
			var items = u.Items.Select((i, n) => new Dictionary<string, object> {
				{ "id", n + 1 }, { "item_id", i.ItemId }, { "count", i.Count }, { "has_master_expiry", 0 } }).ToList();
			var reply = new Dictionary<string, object> {
				{ "user", user }, { "units", new object[0] }, { "decks", new object[0] }, { "emblems", new object[0] },
				{ "items", items }, { "icons", new object[0] }, { "bgms", new object[0] }, { "areas", new object[0] },
				{ "stages", new object[0] }, { "features", new object[0] }, { "paycoins", new object[0] },
				{ "shop_ids_for_popup", new int[0] }, { "item_create_histories", new object[0] },
				{ "emblem_create_histories", new object[0] }, { "whats_new", WhatsNew(u) }, { "last_news_id", 0 },
				{ "important_news_ids", new object[0] } };
			foreach (var add in onLoadUser) add(u, reply);
			return Ok(reply);
		}
	}
}
