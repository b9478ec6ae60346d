// Game-server stand-in, profile service: what the player changes in the profile (user/changeNickname,
// user/changeComment, user/useicon, user/changefavorite), another user's profile (user/profile), the
// user's icons (the new user's, user/load's, as presents), BGMs as presents (the user's BGMs are the
// shop service's), a deck's BGM (deck/bgm) and item/delete. Each change is checked against the user's
// state and refused as the client's own rules would refuse it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
	public partial class UserState
	{
		/// <summary>The icons the user owns (icon id -> when it came).</summary>
		public Dictionary<int, DateTime> Icons = new Dictionary<int, DateTime>();
	}

	public partial class GameServer
	{
		/// <summary>The client's Item.ResourceType.Vip.</summary>
		private const int ProfileVip = 21;

		private void RegisterProfile()
		{
			onNewUser.Add(u =>
			{
				foreach (var row in Masters["new_user"])
				{
					int type = Convert.ToInt32(row["type"]), id = Convert.ToInt32(row["id"]);
					if (type == PresentRewardIcon) ProfileAddIcon(u, id);
				}
				if (u.IconId == 0 && u.Icons.Count > 0) u.IconId = u.Icons.Keys.Min();
			});
			onLoadUser.Add((u, reply) =>
			{
				reply["icons"] = u.Icons.Select(kv => ProfileIconRow(kv.Key, kv.Value)).ToList();
			});
			presentDeliveries[PresentRewardIcon] = (u, id, n, r) => { if (ProfileAddIcon(u, (int)id)) r.Icons.Add(ProfileIconRow((int)id, u.Icons[(int)id])); };
			presentDeliveries[PresentRewardBgm] = (u, id, n, r) => { if (ProfileAddBgm(u, (int)id)) r.Bgms.Add(new Dictionary<string, object> { { "bgm_id", (int)id } }); };

			On("user/changeNickname", c =>
			{
				string nickname = c.Get("nickname").Trim();
				if (nickname.Length == 0) return c.Error(400, "the nickname is blank", "Return");
				c.User.Nickname = nickname;
				return Ok();
			});
			On("user/changeComment", c =>
			{
				string comment = c.Get("comment");
				if (comment.Trim().Length == 0) return c.Error(400, "the comment is blank", "Return");
				c.User.Comment = comment;
				return Ok();
			});
			On("user/useicon", c =>
			{
				int iconId = c.GetInt("icon_id");
				if (!c.User.Icons.ContainsKey(iconId)) return c.Error(400, "not the user's icon", "Return");
				c.User.IconId = iconId;
				return Ok();
			});
			On("user/changefavorite", c =>
			{
				int favoriteId = c.GetInt("favorite_id");
				var rider = c.User.Units.FirstOrDefault(r => Convert.ToInt32(r["id"]) == favoriteId);
				if (favoriteId != 0 && rider == null) return c.Error(400, "not the user's rider", "Return");
				c.User.FavoriteId = favoriteId;
				// The favourite rider is protected (ProfileModule does the same to its copy).
				if (rider != null) rider["is_protected"] = 1;
				return Ok();
			});
			On("user/profile", c =>
			{
				UserState other;
				if (!users.TryGetValue(c.GetLong("target_uid"), out other)) return c.Error(400, "no such user", "Return");
				return Ok(new Dictionary<string, object> { { "profile", ProfileOf(other) } });
			});
			On("deck/bgm", ProfileDeckBgm);
			On("item/delete", c =>
			{
				int itemId = c.GetInt("item_id");
				var item = c.User.Items.FirstOrDefault(i => i.ItemId == itemId);
				if (item == null) return c.Error(400, "no such item", "Return");
				// Unit enhance and premium items cannot be deleted (ProfileItemMenuListNode).
				var master = Masters["item"].FirstOrDefault(r => ProfileInt(r, "id") == itemId);
				int resource = master == null ? 0 : ProfileInt(master, "resource_type");
				if (resource == PresentRankUp || resource == PresentLevelUp || resource == PresentSkillUp || resource == PresentSkillLimitBreak || resource == ProfileVip)
					return c.Error(400, "this item cannot be deleted", "Return");
				c.User.Items.Remove(item);
				return Ok();
			});
		}

		/// <summary>Gives the user an icon; false when the user had it.</summary>
		private static bool ProfileAddIcon(UserState u, int iconId)
		{
			if (u.Icons.ContainsKey(iconId)) return false;
			u.Icons[iconId] = DateTime.Now;
			return true;
		}

		/// <summary>Gives the user a BGM; false when the user had it.</summary>
		private static bool ProfileAddBgm(UserState u, int bgmId)
		{
			if (u.Bgms.Contains(bgmId)) return false;
			u.Bgms.Add(bgmId);
			return true;
		}

		private static Dictionary<string, object> ProfileIconRow(int iconId, DateTime since)
		{
			return new Dictionary<string, object> { { "icon_id", iconId }, { "ins_date", since.ToString("yyyy-MM-dd HH:mm:ss") } };
		}

		private static int ProfileInt(Dictionary<string, object> row, string key)
		{
			object v;
			return row.TryGetValue(key, out v) && v != null ? Convert.ToInt32(v) : 0;
		}

		private static Dictionary<string, object> ProfileDeck(UserState u, int deckId)
		{
			return u.Decks.FirstOrDefault(d => ProfileInt(d, "deck_id") == deckId);
		}

		/// <summary>The riders a deck holds, in slot order.</summary>
		private static List<Dictionary<string, object>> ProfileDeckRiders(UserState u, Dictionary<string, object> deck)
		{
			var riders = new List<Dictionary<string, object>>();
			object ids;
			if (deck == null || !deck.TryGetValue("rider_ids", out ids) || !(ids is IEnumerable)) return riders;
			foreach (var id in (IEnumerable)ids)
			{
				var rider = u.Units.FirstOrDefault(r => ProfileInt(r, "id") == Convert.ToInt32(id));
				if (rider != null) riders.Add(rider);
			}
			return riders;
		}

		/// <summary>Another user's profile (the client's UserProfile): the user, the active deck's riders, leader and favourite.</summary>
		private Dictionary<string, object> ProfileOf(UserState other)
		{
			var deck = ProfileDeck(other, other.ActiveDeck);
			var riders = ProfileDeckRiders(other, deck);
			var leader = deck == null ? null : other.Units.FirstOrDefault(r => ProfileInt(r, "id") == ProfileInt(deck, "leader_id"));
			var favorite = other.Units.FirstOrDefault(r => ProfileInt(r, "id") == other.FavoriteId);
			return new Dictionary<string, object> {
				{ "user", new Dictionary<string, object> {
					{ "uid", other.Uid }, { "disp_uid", other.Uid }, { "nickname", other.Nickname }, { "comment", other.Comment },
					{ "level", other.Level }, { "exp", other.Exp }, { "icon_id", other.IconId }, { "favorite_id", other.FavoriteId },
					{ "last_login_date", other.LastLogin.ToString("yyyy-MM-dd HH:mm:ss") } } },
				{ "leader_unit_id", leader == null ? 0L : Convert.ToInt64(leader["unit_id"]) },
				{ "favorite_unit_id", favorite == null ? 0L : Convert.ToInt64(favorite["unit_id"]) },
				{ "riders", riders }, { "guild_name", GuildNameOf(other) } };
		}

		/// <summary>
		/// deck/bgm: the deck and the BGM must be the user's, and the BGM usable with the deck's riders
		/// (Deck.CanUseBgm: a default BGM, a BGM a rider's unit carries, or one of a rider's series).
		/// </summary>
		private string ProfileDeckBgm(Call c)
		{
			var u = c.User;
			var deck = ProfileDeck(u, c.GetInt("deck_id"));
			if (deck == null) return c.Error(400, "no such deck", "Return");
			int bgmId = c.GetInt("bgm_id");
			var bgm = Masters["bgm"].FirstOrDefault(r => ProfileInt(r, "id") == bgmId);
			if (bgm == null || !u.Bgms.Contains(bgmId)) return c.Error(400, "not the user's bgm", "Return");
			Func<Dictionary<string, object>, Dictionary<string, object>> unitOf = r => Masters["unit"].FirstOrDefault(m => Convert.ToInt64(m["id"]) == Convert.ToInt64(r["unit_id"]));
			var units = ProfileDeckRiders(u, deck).Select(unitOf).Where(m => m != null).ToList();
			bool usable;
			if (ProfileInt(bgm, "is_default") == 1) usable = true;
			else if (Masters["unit"].Any(m => ProfileInt(m, "bgm_id") == bgmId))
			{
				// An EX BGM: a rider's unit carries it, or a rider of rarity 7 or more shares a combo
				// category with an owned unit that carries it.
				var carriers = u.Units.Select(unitOf).Where(m => m != null && ProfileInt(m, "bgm_id") == bgmId).ToList();
				usable = units.Any(m => ProfileInt(m, "bgm_id") == bgmId)
					|| units.Any(m => ProfileInt(m, "rarity") >= 7 && carriers.Any(x => ProfileInt(x, "combo_category") == ProfileInt(m, "combo_category")));
			}
			else usable = units.Any(m => ProfileInt(m, "series_id") == ProfileInt(bgm, "series_id"));
			if (!usable) return c.Error(400, "the deck cannot use this bgm", "Return");
			deck["bgm_id"] = bgmId;
			return Ok();
		}
	}
}
