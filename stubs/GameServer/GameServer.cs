// Stand-in for the game's API server (not the real server): a plain HTTP server on 127.0.0.1 that
// answers the API paths the client calls (App.Service.*), from its own in-memory state: accounts
// it signs in, the users it creates and the items they hold. Replies are JSON with the field names
// the client's Response types read; errors come as a non-200 status with an
// {"error":{"error_code","message","error_action"}} body, the way App.Service.HttpResponse parses them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;

namespace GameServerStandIn
{
	/// <summary>One signed-in device account: the platform session it came with and the API session it got.</summary>
	public class Account
	{
		public string BridgeSessionId;
		public string Guid;
		public string ApiSessionId;
		public string OauthToken;
		public string OauthTokenSecret;
		public long Uid;
		public bool IsGuest = true;
	}

	public class ItemState
	{
		public int ItemId;
		public int Count;
	}

	public class UserState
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
		public HashSet<long> Follows = new HashSet<long>();
	}

	/// <summary>A request as the server received it (kept for logs and tests).</summary>
	public class ReceivedRequest
	{
		public string Method;
		public string Path;
		public Dictionary<string, string> Form;
		public Dictionary<string, string> Headers;
		public int Status;
	}

	public class GameServer : IDisposable
	{
		private HttpListener listener;
		private Thread thread;
		private readonly object sync = new object();

		private readonly Dictionary<string, Account> accountsByBridge = new Dictionary<string, Account>();
		private readonly Dictionary<string, Account> accountsByApiSession = new Dictionary<string, Account>();
		private readonly Dictionary<long, UserState> users = new Dictionary<long, UserState>();
		private readonly List<ReceivedRequest> requests = new List<ReceivedRequest>();
		private long nextUid = 100001;
		private int tokenSerial;

		public int Port { get; private set; }
		/// <summary>host:port, the value the client's LevelConfig.Domain takes.</summary>
		public string Domain { get { return "127.0.0.1:" + Port; } }

		public bool Maintenance;
		public int MasterVersion = 1;
		public int MasterServerVersion = 1;
		public int AbVersion = 1;
		public int Revision = 1;

		/// <summary>Master tables by name, answered by master/loadall/&lt;table&gt;.</summary>
		public readonly Dictionary<string, List<Dictionary<string, object>>> Masters = new Dictionary<string, List<Dictionary<string, object>>>();

		/// <summary>Items every new user starts with (item_id, count).</summary>
		public readonly List<ItemState> StartItems = new List<ItemState> { new ItemState { ItemId = 1, Count = 5 }, new ItemState { ItemId = 2, Count = 3 } };

		public event Action<string> Log;

		public GameServer(int port = 0)
		{
			Port = port;
			SeedMasters();
		}

		public IReadOnlyList<ReceivedRequest> Requests { get { lock (sync) { return requests.ToList(); } } }

		public UserState FindUser(long uid)
		{
			lock (sync) { UserState u; return users.TryGetValue(uid, out u) ? u : null; }
		}

		public IReadOnlyList<UserState> Users { get { lock (sync) { return users.Values.ToList(); } } }

		public void Start()
		{
			if (Port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				Port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
			listener.Start();
			thread = new Thread(Loop) { IsBackground = true, Name = "GameServer" };
			thread.Start();
			Write("game server listening on http://" + Domain + "/");
		}

		public void Stop()
		{
			if (listener == null) return;
			try { listener.Stop(); listener.Close(); } catch { }
			listener = null;
		}

		public void Dispose() { Stop(); }

		private void Write(string line)
		{
			var log = Log;
			if (log != null) log(line);
		}

		private void Loop()
		{
			var l = listener;
			while (l != null && l.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = l.GetContext(); }
				catch { break; }
				try { Handle(ctx); }
				catch (Exception e)
				{
					Write("server error: " + e);
					try { Reply(ctx, 500, ErrorBody("500", "server error", "Title")); } catch { }
				}
			}
		}

		private static string Now() { return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); }

		private void Handle(HttpListenerContext ctx)
		{
			var req = ctx.Request;
			string path = req.Url.AbsolutePath.Trim('/');
			// A release build puts the app version first: /v1_0_0/user/load.
			var parts = path.Split('/');
			if (parts.Length > 1 && parts[0].Length > 1 && parts[0][0] == 'v' && char.IsDigit(parts[0][1]))
				path = string.Join("/", parts.Skip(1));

			var form = new Dictionary<string, string>();
			foreach (var q in new[] { req.Url.Query.TrimStart('?'), ReadBody(req) })
			{
				var nv = HttpUtility.ParseQueryString(q ?? string.Empty);
				foreach (string k in nv.AllKeys) if (k != null) form[k] = nv[k];
			}
			var headers = new Dictionary<string, string>();
			foreach (string k in req.Headers.AllKeys) headers[k] = req.Headers[k];

			int status;
			string body;
			lock (sync)
			{
				body = Route(path, form, headers, out status);
				requests.Add(new ReceivedRequest { Method = req.HttpMethod, Path = path, Form = form, Headers = headers, Status = status });
			}
			Write(string.Format("{0} /{1} -> {2}", req.HttpMethod, path, status));
			Reply(ctx, status, body);
		}

		private static string ReadBody(HttpListenerRequest req)
		{
			if (!req.HasEntityBody) return string.Empty;
			using (var r = new StreamReader(req.InputStream, Encoding.UTF8)) return r.ReadToEnd();
		}

		private static void Reply(HttpListenerContext ctx, int status, string body)
		{
			var bytes = Encoding.UTF8.GetBytes(body);
			ctx.Response.StatusCode = status;
			ctx.Response.ContentType = "application/json; charset=utf-8";
			ctx.Response.ContentLength64 = bytes.Length;
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
			ctx.Response.OutputStream.Close();
		}

		private static string Json(object o) { return JsonSerializer.Serialize(o); }

		private static string ErrorBody(string code, string message, string action)
		{
			return Json(new Dictionary<string, object> {
				{ "error", new Dictionary<string, object> { { "error_code", code }, { "message", message }, { "error_action", action } } },
				{ "server_time", Now() } });
		}

		/// <summary>The common reply fields plus the given ones.</summary>
		private static string Ok(Dictionary<string, object> fields = null)
		{
			var d = new Dictionary<string, object> { { "server_time", Now() } };
			if (fields != null) foreach (var kv in fields) d[kv.Key] = kv.Value;
			return Json(d);
		}

		private Account SessionAccount(Dictionary<string, string> headers)
		{
			string cookie;
			if (!headers.TryGetValue("Cookie", out cookie) || cookie == null) return null;
			foreach (var part in cookie.Split(';'))
			{
				var kv = part.Trim().Split(new[] { '=' }, 2);
				if (kv.Length == 2 && kv[0] == "_ss")
				{
					Account a;
					return accountsByApiSession.TryGetValue(kv[1], out a) ? a : null;
				}
			}
			return null;
		}

		private string NewToken(string prefix)
		{
			tokenSerial++;
			return prefix + tokenSerial.ToString("D4") + Guid.NewGuid().ToString("N").Substring(0, 12);
		}

		private string Route(string path, Dictionary<string, string> form, Dictionary<string, string> headers, out int status)
		{
			status = 200;
			if (path == "maintenance/check")
				return Ok(new Dictionary<string, object> { { "d", Maintenance } });
			if (Maintenance)
			{
				status = 503;
				return ErrorBody("503", "maintenance", "Title");
			}
			if (path == "cert/index") return Cert(form, out status);
			if (path == "servertime/index") return Ok();
			if (path.StartsWith("master/loadall/"))
			{
				List<Dictionary<string, object>> rows;
				Masters.TryGetValue(path.Substring("master/loadall/".Length), out rows);
				return Ok(new Dictionary<string, object> { { "response", rows ?? new List<Dictionary<string, object>>() } });
			}

			// Everything else needs the API session cert/index handed out.
			var account = SessionAccount(headers);
			if (account == null)
			{
				status = 401;
				return ErrorBody("401", "session expired", "Title");
			}
			if (path == "boot/check")
				return Ok(new Dictionary<string, object> {
					{ "master_version", MasterVersion }, { "master_server_version", MasterServerVersion },
					{ "ab_version", AbVersion }, { "revision", Revision } });
			if (path == "user/create") return CreateUser(account);

			UserState user;
			if (account.Uid == 0 || !users.TryGetValue(account.Uid, out user))
			{
				status = 404;
				return ErrorBody("404", "user not found", "Title");
			}
			switch (path)
			{
				case "user/load": return LoadUser(user);
				case "user/changeNickname": user.Nickname = Get(form, "nickname"); return Ok();
				case "user/changeComment": user.Comment = Get(form, "comment"); return Ok();
				case "user/useicon": user.IconId = GetInt(form, "icon_id"); return Ok();
				case "user/changefavorite": user.FavoriteId = GetInt(form, "favorite_id"); return Ok();
				case "user/open": user.Status = "open"; return Ok();
				case "user/profile":
				{
					long target;
					UserState other;
					if (!long.TryParse(Get(form, "target_uid"), out target) || !users.TryGetValue(target, out other))
					{
						status = 400;
						return ErrorBody("400", "no such user", "Return");
					}
					return Ok(new Dictionary<string, object> { { "profile", FriendOf(other, "other") } });
				}
				case "user/coinrefresh":
					user.Coin = user.FreeCoin + user.PayCoin;
					return Ok(new Dictionary<string, object> { { "coin", user.Coin }, { "pay_coin", user.PayCoin }, { "free_coin", user.FreeCoin } });
				case "item/delete":
				{
					int itemId = GetInt(form, "item_id");
					var item = user.Items.FirstOrDefault(i => i.ItemId == itemId);
					if (item == null)
					{
						status = 400;
						return ErrorBody("400", "no such item", "Return");
					}
					user.Items.Remove(item);
					return Ok();
				}
				case "whatsnew/index":
					return Ok(new Dictionary<string, object> {
						{ "whats_new", WhatsNew(user) }, { "has_present", false }, { "has_report", false },
						{ "broadcast", new object[0] } });
				case "shop/canPurchaseCoin":
				case "shop/addCoin":
					// Coin is sold only through the store; this server holds no paid receipt, so it
					// hands out nothing here: the purchase result stays empty.
					return Ok(new Dictionary<string, object> { { "purchase_result", new object[0] } });
				case "shop/list":
					return Ok(new Dictionary<string, object> { { "shop_list", new object[0] }, { "guild_abilities", new object[0] } });
				case "housing/list":
				{
					long target;
					if (!long.TryParse(Get(form, "uid"), out target) || !users.ContainsKey(target))
					{
						status = 400;
						return ErrorBody("400", "no such user", "Return");
					}
					return Ok(new Dictionary<string, object> { { "uid", target }, { "list", new object[0] } });
				}
				case "book/list":
				case "achievement/list":
				case "feature/news":
					return Ok(new Dictionary<string, object> { { "list", new object[0] } });
				case "friend/follows":
				case "friend/followers":
				case "friend/recommend":
				{
					var list = new List<Dictionary<string, object>>();
					if (path == "friend/follows")
						foreach (var uid in user.Follows) list.Add(FriendOf(users[uid], "follow"));
					else if (path == "friend/followers")
						foreach (var other in users.Values) if (other.Follows.Contains(user.Uid)) list.Add(FriendOf(other, "follower"));
					return Ok(new Dictionary<string, object> { { "list", list }, { "last_page", 1 }, { "total", list.Count } });
				}
				case "friend/follow":
				case "friend/unfollow":
				case "friend/search":
				{
					long target;
					UserState other;
					if (!long.TryParse(Get(form, "target_uid"), out target) || !users.TryGetValue(target, out other) || target == user.Uid)
					{
						status = 400;
						return ErrorBody("400", "no such user", "Return");
					}
					if (path == "friend/search")
						return Ok(new Dictionary<string, object> { { "user", FriendOf(other, user.Follows.Contains(target) ? "follow" : "other") } });
					if (path == "friend/follow") user.Follows.Add(target); else user.Follows.Remove(target);
					return Ok(new Dictionary<string, object> { { "follow_num", user.Follows.Count } });
				}
			}
			string[] lists;
			if (EmptyLists.TryGetValue(path, out lists))
				return Ok(lists.ToDictionary(f => f, f => (object)new object[0]));
			if (KnownPaths.Contains(path)) return Ok();
			status = 404;
			return ErrorBody("404", "no such api: " + path, "Return");
		}

		private static string Get(Dictionary<string, string> form, string key)
		{
			string v;
			return form.TryGetValue(key, out v) ? v : string.Empty;
		}

		private static int GetInt(Dictionary<string, string> form, string key)
		{
			int n;
			return int.TryParse(Get(form, key), out n) ? n : 0;
		}

		private string Cert(Dictionary<string, string> form, out int status)
		{
			status = 200;
			string bridge = Get(form, "session_id");
			if (string.IsNullOrEmpty(bridge))
			{
				status = 400;
				return ErrorBody("400", "session_id missing", "Title");
			}
			string ss = Get(form, "_ss");
			// "delete_<old>" drops the old API session before a new one is handed out.
			if (ss.StartsWith("delete_")) accountsByApiSession.Remove(ss.Substring("delete_".Length));

			Account a;
			if (!accountsByBridge.TryGetValue(bridge, out a))
			{
				a = new Account { BridgeSessionId = bridge, Guid = Guid.NewGuid().ToString() };
				accountsByBridge[bridge] = a;
			}
			if (a.ApiSessionId != null && (ss.StartsWith("delete_") || !accountsByApiSession.ContainsKey(a.ApiSessionId)))
				a.ApiSessionId = null;
			if (a.ApiSessionId == null)
			{
				a.ApiSessionId = NewToken("ss");
				a.OauthToken = NewToken("tk");
				a.OauthTokenSecret = NewToken("sc");
				accountsByApiSession[a.ApiSessionId] = a;
			}
			return Ok(new Dictionary<string, object> {
				{ "owner_uid", a.Uid }, { "guid", a.Guid }, { "is_guest", a.IsGuest },
				{ "oauth_token", a.OauthToken }, { "oauth_token_secret", a.OauthTokenSecret },
				{ "api_session_id", a.ApiSessionId } });
		}

		private string CreateUser(Account a)
		{
			if (a.Uid == 0)
			{
				var u = new UserState { Uid = nextUid++, Guid = a.Guid, OpenDate = DateTime.Now, Ap = 10, MaxUnit = 100 };
				foreach (var i in StartItems) u.Items.Add(new ItemState { ItemId = i.ItemId, Count = i.Count });
				users[u.Uid] = u;
				a.Uid = u.Uid;
				a.IsGuest = false;
			}
			return Ok(new Dictionary<string, object> { { "result", true }, { "uid", a.Uid } });
		}

		private static Dictionary<string, object> FriendOf(UserState u, string relation)
		{
			return new Dictionary<string, object> {
				{ "uid", u.Uid }, { "level", u.Level }, { "nickname", u.Nickname }, { "comment", u.Comment },
				{ "icon_id", u.IconId }, { "last_login_date", Now() }, { "relation", relation } };
		}

		private static Dictionary<string, object> WhatsNew(UserState u)
		{
			return new Dictionary<string, object> {
				{ "has_present", false }, { "has_friend_report", false }, { "has_complete_patrol", false },
				{ "has_review", false }, { "has_guild_alert", false }, { "has_new_guild_board_message", false },
				{ "login_bonus", new object[0] } };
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
				{ "active_deck", 1 }, { "term_accepted", true }, { "termbbs_accepted", true },
				{ "option", new Dictionary<string, object> { { "push_system", 1 }, { "push_ap", 1 }, { "push_patrol", 1 }, { "push_friend", 1 }, { "push_guild_rival_pop", 1 }, { "bgm", 5 }, { "se", 5 } } },
				{ "tutorial", new Dictionary<string, object> { { "done_navigation_ids", u.DoneNavigationIds }, { "step", u.TutorialStep }, { "default_name", "Player" + u.Uid } } },
				{ "purchased_coin", u.PayCoin > 0 }, { "guild_id", 0 } };
			var items = u.Items.Select((i, n) => new Dictionary<string, object> {
				{ "id", n + 1 }, { "item_id", i.ItemId }, { "count", i.Count }, { "has_master_expiry", 0 } }).ToList();
			return Ok(new Dictionary<string, object> {
				{ "user", user }, { "units", new object[0] }, { "decks", new object[0] }, { "emblems", new object[0] },
				{ "items", items }, { "icons", new object[0] }, { "bgms", new object[0] }, { "areas", new object[0] },
				{ "stages", new object[0] }, { "features", new object[0] }, { "paycoins", new object[0] },
				{ "shop_ids_for_popup", new int[0] }, { "item_create_histories", new object[0] },
				{ "emblem_create_histories", new object[0] }, { "whats_new", WhatsNew(u) }, { "last_news_id", 0 },
				{ "important_news_ids", new object[0] } });
		}

		private void SeedMasters()
		{
			int id = 0;
			Func<string, string, int, Dictionary<string, object>> constant = (key, value, type) => new Dictionary<string, object> {
				{ "id", ++id }, { "key", key }, { "value", value }, { "type", type }, { "priority", 0 }, { "status", "open" } };
			Masters["constant"] = new List<Dictionary<string, object>> {
				constant("user_coin_max", "999999", 2), constant("user_cash_max", "999999999", 2),
				constant("user_friendpoint_max", "999999", 2), constant("user_medal_max", "999999", 2),
				constant("user_item_max", "9999", 2), constant("user_recovery_sec_ap", "300", 2) };
			Masters["item"] = new List<Dictionary<string, object>> {
				new Dictionary<string, object> { { "id", 1 }, { "icon_id", 1 }, { "name", "item 1" }, { "description", "" }, { "resource_type", 1 } },
				new Dictionary<string, object> { { "id", 2 }, { "icon_id", 2 }, { "name", "item 2" }, { "description", "" }, { "resource_type", 1 } } };
		}

		/// <summary>The list fields each of those replies' Response type reads; they come empty.</summary>
		private static readonly Dictionary<string, string[]> EmptyLists = new Dictionary<string, string[]> {
			{ "battle/list", new[] { "battles", "missions" } },
			{ "battle/rewardlist", new[] { "stage_reward" } },
			{ "battle/start", new[] { "missions", "supports", "favorite_series_ids", "guild_buf_ability_ids" } },
			{ "battle/win", new[] { "missions" } },
			{ "emblem/create", new[] { "user_emblems" } },
			{ "gasha/list", new[] { "free_gasha_list", "pay_gasha_list", "premium_gasha_list", "box_gasha_list", "other_gasha_list" } },
			{ "gasha/purchase", new[] { "result_riders" } },
			{ "guild/apply", new[] { "guild_abilities" } },
			{ "guild/create", new[] { "guild_abilities" } },
			{ "guild/getScouts", new[] { "list" } },
			{ "guild/info", new[] { "guild_abilities" } },
			{ "guild/mb/list", new[] { "list" } },
			{ "guild/mb/next", new[] { "list" } },
			{ "guild/mb/post", new[] { "list" } },
			{ "guild/members", new[] { "list" } },
			{ "guild/recommandlist", new[] { "guild_list" } },
			{ "guild/scoutConfirm", new[] { "guild_abilities" } },
			{ "guild/search", new[] { "guild_list" } },
			{ "patrol/list", new[] { "list" } },
			{ "present/list", new[] { "list" } },
			{ "unit/evolve", new[] { "decks" } },
		};

		/// <summary>Paths the client calls whose reply carries only the common fields here.</summary>
		private static readonly HashSet<string> KnownPaths = new HashSet<string> {
			"actlog/multi", "adv/done", "adv/get", "battle/continue", "battle/endtransaction", "battle/list",
			"battle/lose", "battle/rewardlist", "battle/roundnext", "battle/start", "battle/validate", "battle/win",
			"deck/bgm", "deck/edit", "dliver/levelup", "dliver/setGrowthTree", "emblem/create", "emblem/enhance",
			"emblem/equip", "emblem/unequip", "gasha/choice", "gasha/list", "gasha/purchase", "guild/apply",
			"guild/confirm", "guild/create", "guild/edit", "guild/expel", "guild/getScouts", "guild/info",
			"guild/leave", "guild/mb/delete", "guild/mb/list", "guild/mb/next", "guild/mb/post", "guild/members",
			"guild/permission", "guild/recommandlist", "guild/reject", "guild/scoutConfirm", "guild/search",
			"guild/useRivalPopType", "guild/userScout", "item/create", "item/recoverap", "option/update",
			"patrol/cancel", "patrol/complete", "patrol/list", "patrol/shortcut", "patrol/start",
			"present/receiveAll", "present/receiveOne", "quest/feature", "review/decline", "review/increase",
			"review/reward", "review/show", "shop/extendMaxUnitNum", "shop/mark", "shop/purchase", "shop/recoverap",
			"skill/commitEvolve", "skill/execEvolve", "term/accept", "term/bbsaccept", "unit/enhance",
			"unit/evolve", "unit/lock", "unit/sell", "user/inherit", "user/reset",
			"friend/thank", "friend/thanksall", "friend/unitstatus", "friend/report",
			"feature/gvgPortal", "feature/gvgLoad", "feature/gcLoad", "feature/gcSupplyList", "feature/gcSupply",
			"feature/gcFloorInfo", "feature/gcContributions", "feature/gvgRescueRequest", "feature/gvgRescueList",
			"feature/gvgRescueStart", "feature/gvgRescueCancel", "feature/gvgRescueContributions", "feature/gvgDone" };
	}

	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 0;
			using (var server = new GameServer(port))
			{
				server.Log += Console.WriteLine;
				server.Start();
				Console.WriteLine("domain: " + server.Domain + "  (Ctrl+C to stop)");
				var done = new ManualResetEvent(false);
				Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
				done.WaitOne();
			}
		}
	}
}
