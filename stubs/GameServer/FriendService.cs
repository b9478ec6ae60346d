// Game-server stand-in, friend service: follows, followers and recommended users (pages of the client's
// Friend rows, with each user's relation to the asker), search by id, follow and unfollow (follow_num),
// over the users this server holds. A follow past the level's max_follow_friend is refused.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
	public partial class UserState
	{
		/// <summary>The users this user follows, in the order followed.</summary>
		public List<long> Follows = new List<long>();
		/// <summary>When the user last loaded (user/load).</summary>
		public DateTime LastLogin;
	}

	public partial class GameServer
	{
		/// <summary>Rows a page of follows or followers holds.</summary>
		private const int FriendPageSize = 20;
		/// <summary>Users the recommended list holds at most.</summary>
		private const int FriendRecommendNum = 10;

		private void RegisterFriend()
		{
			onLoadUser.Add((u, reply) => u.LastLogin = DateTime.Now);
			On("friend/follows", c =>
			{
				var list = c.User.Follows.Select(uid => users[uid]).ToList();
				if (c.Get("order") != "ASC") list.Reverse();
				return FriendPage(c, list);
			});
			On("friend/followers", c => FriendPage(c, users.Values.Where(other => other.Follows.Contains(c.User.Uid)).ToList()));
			On("friend/recommend", c =>
			{
				var u = c.User;
				var list = users.Values
					.Where(other => other.Uid != u.Uid && other.Status == "open" && !u.Follows.Contains(other.Uid))
					.OrderBy(other => Math.Abs(other.Level - u.Level)).ThenByDescending(other => other.LastLogin)
					.Take(FriendRecommendNum).Select(other => FriendOf(u, other)).ToList();
				return Ok(new Dictionary<string, object> { { "list", list }, { "last_page", 1 }, { "total", list.Count } });
			});
			foreach (var path in new[] { "friend/follow", "friend/unfollow", "friend/search" })
				On(path, FriendChange);
			// A user's leader rider (the favourite one when set), shown from the friend lists.
			On("friend/unitstatus", c =>
			{
				UserState other;
				if (!users.TryGetValue(c.GetLong("target_uid"), out other)) return c.Error(400, "no such user", "Return");
				var deck = ProfileDeck(other, other.ActiveDeck);
				int riderId = other.FavoriteId != 0 ? other.FavoriteId : deck == null ? 0 : ProfileInt(deck, "leader_id");
				var rider = other.Units.FirstOrDefault(r => ProfileInt(r, "id") == riderId);
				if (rider == null) return c.Error(400, "no leader rider", "Return");
				return Ok(new Dictionary<string, object> { { "leader_unit", rider } });
			});
		}

		/// <summary>One page (the form's page, from 1) of the users, as Friend rows.</summary>
		private string FriendPage(Call c, List<UserState> list)
		{
			int page = Math.Max(1, c.GetInt("page"));
			var rows = list.Skip((page - 1) * FriendPageSize).Take(FriendPageSize).Select(other => FriendOf(c.User, other)).ToList();
			int lastPage = Math.Max(1, (list.Count + FriendPageSize - 1) / FriendPageSize);
			return Ok(new Dictionary<string, object> { { "list", rows }, { "last_page", lastPage }, { "total", list.Count } });
		}

		private string FriendChange(Call c)
		{
			var user = c.User;
			long target = c.GetLong("target_uid");
			UserState other;
			if (!users.TryGetValue(target, out other) || target == user.Uid) return c.Error(400, "no such user", "Return");
			if (c.Path == "friend/search")
				return Ok(new Dictionary<string, object> { { "user", FriendOf(user, other) } });
			if (c.Path == "friend/follow")
			{
				var level = Masters["level"].First(r => Convert.ToInt32(r["level"]) == user.Level);
				if (!user.Follows.Contains(target) && user.Follows.Count >= Convert.ToInt32(level["max_follow_friend"]))
					return c.Error(400, "follow limit", "Return");
				if (!user.Follows.Contains(target)) user.Follows.Add(target);
			}
			else user.Follows.Remove(target);
			return Ok(new Dictionary<string, object> { { "follow_num", user.Follows.Count } });
		}

		/// <summary>Another user as the client's Friend row, with the relation seen from the asker.</summary>
		private Dictionary<string, object> FriendOf(UserState asker, UserState u)
		{
			bool follow = asker.Follows.Contains(u.Uid), follower = u.Follows.Contains(asker.Uid);
			string relation = follow && follower ? "mutual" : follow ? "follow" : follower ? "follower" : "other";
			var profile = ProfileOf(u);
			return new Dictionary<string, object> {
				{ "uid", u.Uid }, { "level", u.Level }, { "nickname", u.Nickname }, { "comment", u.Comment },
				{ "leader_unit_id", profile["leader_unit_id"] }, { "favorite_unit_id", profile["favorite_unit_id"] },
				{ "icon_id", u.IconId }, { "last_login_date", u.LastLogin.ToString("yyyy-MM-dd HH:mm:ss") }, { "relation", relation } };
		}
	}
}
