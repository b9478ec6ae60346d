// Game-server stand-in, account service: the platform account behind a session, user/inherit and
// user/reset. cert/index finds the account by the platform guid its session names (the platform SDK
// stand-in's session ids are "<guid>.<nonce>"), so an account that an inherit code moved to another
// device is found there with its user. user/reset lets the account's user go, so that the next
// cert/index hands out no user and the client creates a new one (the game starts over).
using System;
using System.Collections.Generic;

namespace GameServerStandIn
{
	public partial class GameServer
	{
		private readonly Dictionary<string, Account> accountsByGuid = new Dictionary<string, Account>();

		private void RegisterAccount()
		{
			On("user/inherit", c =>
			{
				// The account the device was moved to must hold a user to inherit.
				var target = FindAccount(c.Get("guid"));
				if (target == null || target.Uid == 0 || !users.ContainsKey(target.Uid))
					return c.Error(400, "no user to inherit for that account", "Return");
				Write("user/inherit: uid " + c.User.Uid + "'s device takes over uid " + target.Uid);
				return Ok();
			});
			On("user/reset", c =>
			{
				Write("user/reset: uid " + c.User.Uid + " let go by its account");
				c.Account.Uid = 0;
				c.Account.IsGuest = true;
				return Ok();
			});
		}

		/// <summary>The platform account guid a session id names ("guid.nonce"), or null.</summary>
		internal static string PlatformGuid(string sessionId)
		{
			int dot = sessionId.IndexOf('.');
			Guid guid;
			return dot > 0 && System.Guid.TryParse(sessionId.Substring(0, dot), out guid) ? guid.ToString() : null;
		}

		/// <summary>The account of a platform session: the one its guid already has, or a new one.</summary>
		private Account PlatformAccount(string bridge)
		{
			string guid = PlatformGuid(bridge) ?? System.Guid.NewGuid().ToString();
			Account a;
			if (!accountsByGuid.TryGetValue(guid, out a))
			{
				a = new Account { Guid = guid };
				accountsByGuid[guid] = a;
			}
			a.BridgeSessionId = bridge;
			return a;
		}

		/// <summary>The account of a platform guid, or null.</summary>
		public Account FindAccount(string guid)
		{
			lock (sync) { Account a; return guid != null && accountsByGuid.TryGetValue(guid, out a) ? a : null; }
		}
	}
}
