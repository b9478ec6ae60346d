// Stand-in for the game's API server (not the real server): a plain HTTP server on 127.0.0.1 that
// answers the API paths the client calls (App.Service.*), from its own in-memory state: accounts
// it signs in, the users it creates and what they hold. Replies are JSON with the field names
// the client's Response types read; errors come as a non-200 status with an
// {"error":{"error_code","message","error_action"}} body, the way App.Service.HttpResponse parses them.
// This file holds the listener, the sessions (cert/index) and the routing. Each service's paths are
// in a file of their own (UserService.cs, FriendService.cs...): a part of this class whose Register*
// method the constructor calls, adding its handlers with On(path, handler).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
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

	/// <summary>A request as the server received it (kept for logs and tests).</summary>
	public class ReceivedRequest
	{
		public string Method;
		public string Path;
		public Dictionary<string, string> Form;
		public Dictionary<string, string> Headers;
		public int Status;
	}

	/// <summary>A request being answered: its path, form, account and user, and the reply's status.</summary>
	public class Call
	{
		public string Path;
		public Dictionary<string, string> Form;
		public Account Account;
		public UserState User;
		public int Status = 200;

		public string Get(string key)
		{
			string v;
			return Form.TryGetValue(key, out v) && v != null ? v : string.Empty;
		}

		public int GetInt(string key)
		{
			int n;
			return int.TryParse(Get(key), out n) ? n : 0;
		}

		public long GetLong(string key)
		{
			long n;
			return long.TryParse(Get(key), out n) ? n : 0;
		}

		/// <summary>An error reply: the status, and the body HttpResponse parses (error_action names the client's ErrorActionType).</summary>
		public string Error(int status, string message, string action)
		{
			Status = status;
			return GameServer.ErrorBody(status.ToString(), message, action);
		}
	}

	public partial class GameServer : IDisposable
	{
		private HttpListener listener;
		private Thread thread;
		private readonly object sync = new object();

		private readonly Dictionary<string, Account> accountsByBridge = new Dictionary<string, Account>();
		private readonly Dictionary<string, Account> accountsByApiSession = new Dictionary<string, Account>();
		private readonly Dictionary<long, UserState> users = new Dictionary<long, UserState>();
		private readonly List<ReceivedRequest> requests = new List<ReceivedRequest>();
		private int tokenSerial;

		/// <summary>Handlers by path; those in withoutUser need a session but no user.</summary>
		private readonly Dictionary<string, Func<Call, string>> handlers = new Dictionary<string, Func<Call, string>>();
		private readonly HashSet<string> withoutUser = new HashSet<string>();

		public int Port { get; private set; }
		/// <summary>host:port, the value the client's LevelConfig.Domain takes.</summary>
		public string Domain { get { return "127.0.0.1:" + Port; } }

		public bool Maintenance;
		public int MasterVersion = 1;
		public int MasterServerVersion = 1;
		public int AbVersion = 1;
		public int Revision = 1;

		public event Action<string> Log;

		public GameServer(int port = 0)
		{
			Port = port;
			foreach (var m in typeof(GameServer).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (m.Name.StartsWith("Register") && m.GetParameters().Length == 0) m.Invoke(this, null);
		}

		/// <summary>Adds a handler for a path that needs the API session and its user.</summary>
		private void On(string path, Func<Call, string> handler) { handlers[path] = handler; }

		/// <summary>Adds a handler for a path that needs the API session only.</summary>
		private void OnWithoutUser(string path, Func<Call, string> handler) { handlers[path] = handler; withoutUser.Add(path); }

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
			StartDownloads();
		}

		public void Stop()
		{
			if (listener == null) return;
			StopDownloads();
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

		internal static string Now() { return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); }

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

		internal static string Json(object o) { return JsonSerializer.Serialize(o); }

		internal static string ErrorBody(string code, string message, string action)
		{
			return Json(new Dictionary<string, object> {
				{ "error", new Dictionary<string, object> { { "error_code", code }, { "message", message }, { "error_action", action } } },
				{ "server_time", Now() } });
		}

		/// <summary>The common reply fields plus the given ones.</summary>
		internal static string Ok(Dictionary<string, object> fields = null)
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
			return prefix + tokenSerial.ToString("D4") + System.Guid.NewGuid().ToString("N").Substring(0, 12);
		}

		private string Route(string path, Dictionary<string, string> form, Dictionary<string, string> headers, out int status)
		{
			status = 200;
			if (path == "maintenance/check")
				return Ok(new Dictionary<string, object> { { "d", Maintenance } });
			if (Maintenance)
			{
				// In the game a maintenance sends the user back to the title; there the sign-in is
				// retried until it ends.
				status = 503;
				return ErrorBody("503", "maintenance", path == "cert/index" ? "Retry" : "Title");
			}
			if (path == "cert/index") return Cert(form, out status);
			if (path == "servertime/index") return Ok();
			if (path.StartsWith("master/loadall/")) return LoadMaster(path.Substring("master/loadall/".Length));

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

			var call = new Call { Path = path, Form = form, Account = account };
			Func<Call, string> handler;
			bool found = handlers.TryGetValue(path, out handler);
			if (!found || !withoutUser.Contains(path))
			{
				UserState user;
				if (account.Uid == 0 || !users.TryGetValue(account.Uid, out user))
				{
					status = 404;
					return ErrorBody("404", "user not found", "Title");
				}
				call.User = user;
			}
			if (found)
			{
				string body = handler(call);
				status = call.Status;
				return body;
			}
			if (KnownPaths.Contains(path)) return Ok();
			status = 404;
			return ErrorBody("404", "no such api: " + path, "Return");
		}

		private string Cert(Dictionary<string, string> form, out int status)
		{
			status = 200;
			string bridge;
			form.TryGetValue("session_id", out bridge);
			if (string.IsNullOrEmpty(bridge))
			{
				status = 400;
				return ErrorBody("400", "session_id missing", "Title");
			}
			string ss;
			if (!form.TryGetValue("_ss", out ss) || ss == null) ss = string.Empty;
			// "delete_<old>" drops the old API session before a new one is handed out.
			if (ss.StartsWith("delete_")) accountsByApiSession.Remove(ss.Substring("delete_".Length));

			Account a;
			if (!accountsByBridge.TryGetValue(bridge, out a))
			{
				a = PlatformAccount(bridge);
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

		/// <summary>Paths the client calls whose reply carries only the common fields here.</summary>
		private static readonly HashSet<string> KnownPaths = new HashSet<string> {
			"actlog/multi", "item/create", "review/decline", "review/increase", "review/reward", "review/show",
			"friend/thank", "friend/thanksall", "friend/report" };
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
