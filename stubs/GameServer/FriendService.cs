// Game-server stand-in, friend service: follows, followers, recommended, search, follow and unfollow.
using System.Collections.Generic;

namespace GameServerStandIn
{
	public partial class UserState
	{
		public HashSet<long> Follows = new HashSet<long>();
	}

	public partial class GameServer
	{
		private void RegisterFriend()
		{
			foreach (var path in new[] { "friend/follows", "friend/followers", "friend/recommend" })
				On(path, FriendList);
			foreach (var path in new[] { "friend/follow", "friend/unfollow", "friend/search" })
				On(path, FriendChange);
		}

		private string FriendList(Call c)
		{
			var user = c.User;
			var list = new List<Dictionary<string, object>>();
			if (c.Path == "friend/follows")
				foreach (var uid in user.Follows) list.Add(FriendOf(users[uid], "follow"));
			else if (c.Path == "friend/followers")
				foreach (var other in users.Values) if (other.Follows.Contains(user.Uid)) list.Add(FriendOf(other, "follower"));
			return Ok(new Dictionary<string, object> { { "list", list }, { "last_page", 1 }, { "total", list.Count } });
		}

		private string FriendChange(Call c)
		{
			var user = c.User;
			long target = c.GetLong("target_uid");
			UserState other;
			if (!users.TryGetValue(target, out other) || target == user.Uid) return c.Error(400, "no such user", "Return");
			if (c.Path == "friend/search")
				return Ok(new Dictionary<string, object> { { "user", FriendOf(other, user.Follows.Contains(target) ? "follow" : "other") } });
			if (c.Path == "friend/follow") user.Follows.Add(target); else user.Follows.Remove(target);
			return Ok(new Dictionary<string, object> { { "follow_num", user.Follows.Count } });
		}

		private static Dictionary<string, object> FriendOf(UserState u, string relation)
		{
			return new Dictionary<string, object> {
				{ "uid", u.Uid }, { "level", u.Level }, { "nickname", u.Nickname }, { "comment", u.Comment },
				{ "icon_id", u.IconId }, { "last_login_date", Now() }, { "relation", relation } };
		}
	}
}
