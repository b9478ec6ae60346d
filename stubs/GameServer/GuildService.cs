// Game-server stand-in, guild service: guilds made by the users (guild/create), their information,
// search and recommendations, applications and scouts (apply, confirm, reject, userScout, getScouts,
// scoutConfirm), members and their ranks (members, permission, expel, leave, edit, useRivalPopType),
// the guild board (guild/mb/*) and the guild's abilities; the user's guild_id in user/load, and the
// guild alert and new board message flags in whats_new.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
	/// <summary>A user's place in a guild: a member (join) or one who has applied (apply).</summary>
	public class GuildMember
	{
		public long Uid;
		/// <summary>master, submaster, normal; init while applying (GuildMemberInfo.Type*).</summary>
		public string Type;
		/// <summary>join or apply.</summary>
		public string Status;
		public DateTime Date;
	}

	/// <summary>A message on the guild board; uid 0 is the guild's own activity line.</summary>
	public class GuildPost
	{
		public int Id;
		public long Uid;
		public string Message;
		public DateTime InsDate;
	}

	/// <summary>A guild ability in force until its expiry, and who last added to it.</summary>
	public class GuildAbilityState
	{
		public int AbilityId;
		public DateTime Expiry;
		public string LastAddNickname;
	}

	public class GuildState
	{
		public int Id;
		public string Name;
		/// <summary>The guild_condition row of its activity style, and the level it asks of those who join.</summary>
		public int StyleId;
		public int Level;
		public string Comment;
		public int SeriesIconId;
		/// <summary>Who may call out a rival for the whole guild: master, submaster or normal (GuildInfo.use_rival_pop_type).</summary>
		public string UseRivalPopType = "master";
		public DateTime LastActivityDate;
		public readonly List<GuildMember> Members = new List<GuildMember>();
		public readonly List<GuildPost> Board = new List<GuildPost>();
		/// <summary>Users the guild has scouted and who have not answered.</summary>
		public readonly List<long> Scouted = new List<long>();
		public readonly List<GuildAbilityState> Abilities = new List<GuildAbilityState>();

		public IEnumerable<GuildMember> Joined { get { return Members.Where(m => m.Status == "join"); } }
	}

	public partial class UserState
	{
		/// <summary>The last guild board post the user has been sent.</summary>
		public int GuildBoardReadId;
		public DateTime LastLoginDate;
	}

	public partial class GameServer
	{
		private readonly List<GuildState> guilds = new List<GuildState>();
		private int nextGuildId = 1, nextGuildPostId = 1;
		private const int GuildNameMax = 10, GuildCommentMax = 60, GuildBoardMessageMax = 48, GuildPageSize = 20;

		/// <summary>The guilds the users have made.</summary>
		public IReadOnlyList<GuildState> Guilds { get { lock (sync) { return guilds.ToList(); } } }

		private void RegisterGuild()
		{
			onLoadUser.Add((u, reply) =>
			{
				u.LastLoginDate = DateTime.Now;
				var guild = GuildOf(u);
				((Dictionary<string, object>)reply["user"])["guild_id"] = guild == null ? 0 : guild.Id;
			});
			onWhatsNew.Add((u, block) =>
			{
				var guild = GuildOf(u);
				// An administrator is told of applications waiting; one outside a guild, of scouts.
				block["has_guild_alert"] = guild == null ? guilds.Any(g => g.Scouted.Contains(u.Uid))
					: IsGuildAdministrator(guild, u.Uid) && guild.Members.Any(m => m.Status == "apply");
				block["has_new_guild_board_message"] = HasNewGuildBoardMessage(u);
			});
			onBattleWin.Add((c, run, reply) => reply["has_new_guild_board_message"] = HasNewGuildBoardMessage(c.User));
			On("guild/info", c => GuildInfoReply(c.User));
			On("guild/create", GuildCreate);
			On("guild/recommandlist", c => Ok(new Dictionary<string, object> {
				{ "guild_list", guilds.Where(g => GuildOf(c.User) != g && g.Joined.Count() < GuildMemberMax()).Select(GuildRow).ToList() } }));
			On("guild/search", GuildSearch);
			On("guild/apply", GuildApply);
			On("guild/scoutConfirm", GuildScoutConfirm);
			On("guild/leave", GuildLeave);
			On("guild/members", GuildMembers);
			On("guild/edit", GuildEdit);
			On("guild/confirm", c => GuildAnswerApplication(c, true));
			On("guild/reject", c => GuildAnswerApplication(c, false));
			On("guild/expel", GuildExpel);
			On("guild/permission", GuildPermission);
			On("guild/useRivalPopType", GuildUseRivalPopType);
			On("guild/userScout", GuildUserScout);
			On("guild/getScouts", c =>
			{
				var scouting = guilds.Where(g => g.Scouted.Contains(c.User.Uid)).ToList();
				return GuildPage(c, scouting.Select(GuildRow).ToList());
			});
			On("guild/mb/list", c => GuildBoardReply(c, 0));
			On("guild/mb/next", c => GuildBoardReply(c, c.GetInt("last_id")));
			On("guild/mb/post", GuildBoardPost);
			On("guild/mb/delete", GuildBoardDelete);
		}

		/// <summary>The guild the user has joined, or null.</summary>
		internal GuildState GuildOf(UserState u)
		{
			return guilds.FirstOrDefault(g => g.Members.Any(m => m.Uid == u.Uid && m.Status == "join"));
		}

		/// <summary>The guild a user has joined or applied to, with the user's place in it.</summary>
		private GuildMember GuildMemberOf(long uid, out GuildState guild)
		{
			foreach (var g in guilds)
			{
				var member = g.Members.FirstOrDefault(m => m.Uid == uid);
				if (member != null && member.Status == "join") { guild = g; return member; }
			}
			foreach (var g in guilds)
			{
				var member = g.Members.FirstOrDefault(m => m.Uid == uid);
				if (member != null) { guild = g; return member; }
			}
			guild = null;
			return null;
		}

		/// <summary>Posts on the user's guild board by others since the user last read it.</summary>
		private bool HasNewGuildBoardMessage(UserState u)
		{
			var guild = GuildOf(u);
			return guild != null && guild.Board.Any(p => p.Id > u.GuildBoardReadId && p.Uid != u.Uid);
		}

		private int GuildMemberMax()
		{
			return ConstantInt("guild_member_max", 20);
		}

		private static bool IsGuildAdministrator(GuildState guild, long uid)
		{
			var member = guild.Joined.FirstOrDefault(m => m.Uid == uid);
			return member != null && (member.Type == "master" || member.Type == "submaster");
		}

		/// <summary>The guild as the client's GuildInfo reads it.</summary>
		private Dictionary<string, object> GuildRow(GuildState g)
		{
			return new Dictionary<string, object> {
				{ "id", g.Id }, { "name", g.Name }, { "condition_style_id", g.StyleId }, { "condition_level", g.Level },
				{ "series_icon_id", g.SeriesIconId }, { "member_count", g.Joined.Count() }, { "use_rival_pop_type", g.UseRivalPopType },
				{ "comment", g.Comment }, { "last_activity_date", QuestRows.Date(g.LastActivityDate) } };
		}

		/// <summary>A member or applicant as the client's GuildMemberInfo reads it.</summary>
		private Dictionary<string, object> GuildMemberRow(GuildState g, GuildMember m)
		{
			UserState u;
			users.TryGetValue(m.Uid, out u);
			return new Dictionary<string, object> {
				{ "uid", m.Uid }, { "guild_id", g.Id }, { "type", m.Type }, { "status", m.Status },
				{ "name", u == null ? "" : u.Nickname }, { "level", u == null ? 0 : u.Level }, { "icon_id", u == null ? 0 : u.IconId },
				{ "leader_unit_id", u == null ? 0 : LeaderUnitIdOf(u) }, { "favorite_unit_id", u == null ? 0 : UnitIdOfRider(u, u.FavoriteId) },
				{ "last_login_date", QuestRows.Date(u == null ? DateTime.MinValue : u.LastLoginDate) } };
		}

		/// <summary>The unit id of a rider the user holds (UserRider id), or 0.</summary>
		private static long UnitIdOfRider(UserState u, long riderId)
		{
			var rider = u.Units.FirstOrDefault(r => QuestRows.Long(r, "id") == riderId);
			return rider == null ? 0 : QuestRows.Long(rider, "unit_id");
		}

		/// <summary>The unit id of the leader of the user's first deck.</summary>
		private static long LeaderUnitIdOf(UserState u)
		{
			var deck = u.Decks.OrderBy(d => QuestRows.Int(d, "deck_id")).FirstOrDefault();
			return deck == null ? 0 : UnitIdOfRider(u, QuestRows.Long(deck, "leader_id"));
		}

		private List<Dictionary<string, object>> GuildAbilityRows(GuildState g)
		{
			if (g == null) return new List<Dictionary<string, object>>();
			return g.Abilities.Select(a => new Dictionary<string, object> {
				{ "ability_id", a.AbilityId }, { "expiry_date", QuestRows.Date(a.Expiry) }, { "last_add_nickname", a.LastAddNickname } }).ToList();
		}

		/// <summary>
		/// What guild/info, create, apply and scoutConfirm answer (ResponseGuildInfo): the user's
		/// place (joined, or applied), the guild joined, and its abilities. change_master is set for
		/// the administrator a guild left without a master would ask to take it over.
		/// </summary>
		private string GuildInfoReply(UserState u)
		{
			GuildState guild;
			var member = GuildMemberOf(u.Uid, out guild);
			var joined = member != null && member.Status == "join" ? guild : null;
			bool changeMaster = joined != null && !joined.Joined.Any(m => m.Type == "master") && GuildNextMaster(joined) == member;
			return Ok(new Dictionary<string, object> {
				{ "guild_member", member == null ? null : GuildMemberRow(guild, member) },
				{ "guild", joined == null ? null : GuildRow(joined) }, { "change_master", changeMaster },
				{ "guild_abilities", GuildAbilityRows(joined) } });
		}

		/// <summary>Who takes a guild over whose master left: the longest-standing submaster, else the longest-standing member.</summary>
		private static GuildMember GuildNextMaster(GuildState g)
		{
			return g.Joined.OrderBy(m => m.Type == "submaster" ? 0 : 1).ThenBy(m => m.Date).FirstOrDefault();
		}

		/// <summary>A line of the guild's own on its board (uid 0).</summary>
		private void GuildActivity(GuildState g, string message)
		{
			g.Board.Add(new GuildPost { Id = nextGuildPostId++, Uid = 0, Message = message, InsDate = DateTime.Now });
			g.LastActivityDate = DateTime.Now;
		}

		/// <summary>Why a name or comment is refused (GuildEstablishModule's checks), or null.</summary>
		private static string GuildTextRefusal(string text, int max, string what)
		{
			if (text.Trim().Length == 0) return "the guild " + what + " is blank";
			if (text.Length > max) return "the guild " + what + " is longer than " + max;
			return null;
		}

		private bool GuildStyleKnown(int styleId)
		{
			var row = MasterRow("guild_condition", "id", styleId);
			return row != null && QuestRows.Int(row, "type") == 1;
		}

		private string GuildCreate(Call c)
		{
			var u = c.User;
			if (GuildOf(u) != null) return c.Error(400, "already in a guild", "Return");
			string name = c.Get("name"), comment = c.Get("comment");
			string refusal = GuildTextRefusal(name, GuildNameMax, "name") ?? GuildTextRefusal(comment, GuildCommentMax, "comment");
			if (refusal != null) return c.Error(400, refusal, "Return");
			if (!GuildStyleKnown(c.GetInt("style_id"))) return c.Error(400, "no such activity style", "Return");
			var series = MasterRow("series", "id", c.GetInt("series_id"));
			if (series == null || QuestRows.Int(series, "icon_id") == 0) return c.Error(400, "no such series", "Return");
			int level = c.GetInt("level");
			if (level < 1 || level > Masters["level"].Max(l => QuestRows.Int(l, "level"))) return c.Error(400, "no such level", "Return");

			// An application elsewhere ends with the new guild.
			foreach (var g in guilds) g.Members.RemoveAll(m => m.Uid == u.Uid);
			var guild = new GuildState {
				Id = nextGuildId++, Name = name, StyleId = c.GetInt("style_id"), Level = level, Comment = comment,
				SeriesIconId = QuestRows.Int(series, "icon_id") };
			guild.Members.Add(new GuildMember { Uid = u.Uid, Type = "master", Status = "join", Date = DateTime.Now });
			guilds.Add(guild);
			GuildActivity(guild, u.Nickname + " founded " + name);
			Write("guild: user " + u.Uid + " founded guild " + guild.Id + " '" + name + "'");
			return GuildInfoReply(u);
		}

		private string GuildSearch(Call c)
		{
			string name = c.Get("name");
			var found = guilds.Where(g => (name == "" || g.Name.Contains(name))
				&& (!c.Form.ContainsKey("style_id") || g.StyleId == c.GetInt("style_id"))
				&& (!c.Form.ContainsKey("series_id") || g.SeriesIconId == QuestRows.Int(MasterRow("series", "id", c.GetInt("series_id")), "icon_id")));
			return Ok(new Dictionary<string, object> { { "guild_list", found.Select(GuildRow).ToList() } });
		}

		/// <summary>Joins a user to a guild (a free-join style, an accepted application or an answered scout).</summary>
		private void GuildJoin(GuildState guild, UserState u)
		{
			foreach (var g in guilds)
			{
				g.Members.RemoveAll(m => m.Uid == u.Uid);
				g.Scouted.Remove(u.Uid);
			}
			guild.Members.Add(new GuildMember { Uid = u.Uid, Type = "normal", Status = "join", Date = DateTime.Now });
			GuildActivity(guild, u.Nickname + " joined");
			Write("guild: user " + u.Uid + " joined guild " + guild.Id);
		}

		/// <summary>Why a user may not join a guild now (in one already, the guild full or the level short), or null.</summary>
		private string GuildJoinRefusal(GuildState guild, UserState u)
		{
			if (guild == null) return "no such guild";
			if (GuildOf(u) != null) return "already in a guild";
			if (guild.Joined.Count() >= GuildMemberMax()) return "the guild is full";
			if (u.Level < guild.Level) return "the guild asks for level " + guild.Level;
			return null;
		}

		/// <summary>guild/apply: a free-join style joins at once, any other files an application.</summary>
		private string GuildApply(Call c)
		{
			var u = c.User;
			var guild = guilds.FirstOrDefault(g => g.Id == c.GetInt("guild_id"));
			string refusal = GuildJoinRefusal(guild, u);
			if (refusal != null) return c.Error(400, refusal, "Return");
			if (QuestRows.Int(MasterRow("guild_condition", "id", guild.StyleId), "is_free_join") == 1)
			{
				GuildJoin(guild, u);
				return GuildInfoReply(u);
			}
			foreach (var g in guilds) g.Members.RemoveAll(m => m.Uid == u.Uid);
			guild.Members.Add(new GuildMember { Uid = u.Uid, Type = "init", Status = "apply", Date = DateTime.Now });
			return GuildInfoReply(u);
		}

		/// <summary>guild/scoutConfirm: the scouted user joins (25516: in a guild already; 25517: the scout is gone).</summary>
		private string GuildScoutConfirm(Call c)
		{
			var u = c.User;
			var guild = guilds.FirstOrDefault(g => g.Id == c.GetInt("guild_id"));
			if (GuildOf(u) != null) { c.Status = 400; return ErrorBody("25516", "already in a guild", "Return"); }
			if (guild == null || !guild.Scouted.Contains(u.Uid)) { c.Status = 400; return ErrorBody("25517", "no scout from that guild", "Return"); }
			string refusal = GuildJoinRefusal(guild, u);
			if (refusal != null) return c.Error(400, refusal, "Return");
			GuildJoin(guild, u);
			return GuildInfoReply(u);
		}

		/// <summary>guild/leave: the last member's leaving ends the guild; a master's leaves it to be taken over.</summary>
		private string GuildLeave(Call c)
		{
			var u = c.User;
			var guild = GuildOf(u);
			if (guild == null) return c.Error(400, "not in a guild", "Return");
			if (GuildFeatureInSession()) return c.Error(400, "no leaving during a guild feature", "Return");
			guild.Members.RemoveAll(m => m.Uid == u.Uid);
			if (!guild.Joined.Any()) guilds.Remove(guild);
			else GuildActivity(guild, u.Nickname + " left");
			Write("guild: user " + u.Uid + " left guild " + guild.Id);
			return Ok();
		}

		/// <summary>A guild feature quest in session (QuestData.IsGuildFeature): no one leaves or is expelled meanwhile.</summary>
		private bool GuildFeatureInSession()
		{
			return Masters["quest"].Any(q => QuestRows.Int(q, "feature_id") != 0 && QuestInSession(q)
				&& IsGuildFeatureType((string)MasterRow("feature", "id", QuestRows.Int(q, "feature_id"))["type"]));
		}

		private static bool IsGuildFeatureType(string type)
		{
			return type == "gvg" || type == "gc";
		}

		/// <summary>A quest's start and end dates hold now (Quest.IsInSession; no date is no bound).</summary>
		internal static bool QuestInSession(Dictionary<string, object> quest)
		{
			var now = DateTime.Now;
			string start = quest.GetValueOrDefault("start_date") as string, end = quest.GetValueOrDefault("end_date") as string;
			return (string.IsNullOrEmpty(start) || DateTime.Parse(start) <= now) && (string.IsNullOrEmpty(end) || now <= DateTime.Parse(end));
		}

		/// <summary>A page of a list as the client's paged replies carry it (list, total, last_page).</summary>
		private static string GuildPage(Call c, List<Dictionary<string, object>> all)
		{
			int page = Math.Max(1, c.GetInt("page"));
			return Ok(new Dictionary<string, object> {
				{ "list", all.Skip((page - 1) * GuildPageSize).Take(GuildPageSize).ToList() }, { "total", all.Count },
				{ "last_page", Math.Max(1, (all.Count + GuildPageSize - 1) / GuildPageSize) } });
		}

		/// <summary>guild/members: a guild's members (status join) or, for its administrators, its applicants (apply).</summary>
		private string GuildMembers(Call c)
		{
			var guild = guilds.FirstOrDefault(g => g.Id == c.GetInt("guild_id"));
			if (guild == null) return c.Error(400, "no such guild", "Return");
			string status = c.Get("status");
			if (status != "join" && status != "apply") return c.Error(400, "no such member status", "Return");
			if (status == "apply" && !IsGuildAdministrator(guild, c.User.Uid)) return c.Error(400, "not an administrator", "Return");
			var rows = guild.Members.Where(m => m.Status == status)
				.OrderBy(m => m.Type == "master" ? 0 : m.Type == "submaster" ? 1 : 2).ThenBy(m => m.Date)
				.Select(m => GuildMemberRow(guild, m)).ToList();
			return GuildPage(c, rows);
		}

		/// <summary>The guild whose administrator sends the call, or an error reply in refusal.</summary>
		private GuildState AdministeredGuild(Call c, out string refusal)
		{
			var guild = GuildOf(c.User);
			refusal = guild == null ? c.Error(400, "not in a guild", "Return")
				: !IsGuildAdministrator(guild, c.User.Uid) ? c.Error(400, "not an administrator", "Return") : null;
			return guild;
		}

		private string GuildEdit(Call c)
		{
			string refusal;
			var guild = AdministeredGuild(c, out refusal);
			if (refusal != null) return refusal;
			string comment = c.Get("comment");
			string textRefusal = GuildTextRefusal(comment, GuildCommentMax, "comment");
			if (textRefusal != null) return c.Error(400, textRefusal, "Return");
			if (!GuildStyleKnown(c.GetInt("style_id"))) return c.Error(400, "no such activity style", "Return");
			var series = MasterRow("series", "id", c.GetInt("series_id"));
			if (series == null || QuestRows.Int(series, "icon_id") == 0) return c.Error(400, "no such series", "Return");
			guild.StyleId = c.GetInt("style_id");
			guild.Level = Math.Max(1, c.GetInt("level"));
			guild.Comment = comment;
			guild.SeriesIconId = QuestRows.Int(series, "icon_id");
			return Ok();
		}

		/// <summary>guild/confirm and guild/reject: an administrator answers an application.</summary>
		private string GuildAnswerApplication(Call c, bool accept)
		{
			string refusal;
			var guild = AdministeredGuild(c, out refusal);
			if (refusal != null) return refusal;
			var applicant = guild.Members.FirstOrDefault(m => m.Uid == c.GetLong("uid") && m.Status == "apply");
			if (applicant == null) return c.Error(400, "no such application", "Return");
			if (!accept)
			{
				guild.Members.Remove(applicant);
				return Ok();
			}
			var u = users[applicant.Uid];
			if (guild.Joined.Count() >= GuildMemberMax()) return c.Error(400, "the guild is full", "Return");
			if (GuildOf(u) != null)
			{
				guild.Members.Remove(applicant);
				return c.Error(400, "already in a guild", "Return");
			}
			GuildJoin(guild, u);
			return Ok();
		}

		/// <summary>guild/expel: an administrator expels a member of lower rank.</summary>
		private string GuildExpel(Call c)
		{
			string refusal;
			var guild = AdministeredGuild(c, out refusal);
			if (refusal != null) return refusal;
			if (GuildFeatureInSession()) return c.Error(400, "no expelling during a guild feature", "Return");
			var me = guild.Joined.First(m => m.Uid == c.User.Uid);
			var member = guild.Joined.FirstOrDefault(m => m.Uid == c.GetLong("uid"));
			if (member == null || member == me) return c.Error(400, "no such member", "Return");
			if (member.Type == "master" || (member.Type == "submaster" && me.Type != "master")) return c.Error(400, "that member outranks you", "Return");
			guild.Members.Remove(member);
			GuildActivity(guild, (users[member.Uid].Nickname) + " left");
			return Ok();
		}

		/// <summary>
		/// guild/permission: the master names or dismisses submasters (submaster, normal); the member a
		/// guild without a master would ask takes it over by naming themself master.
		/// </summary>
		private string GuildPermission(Call c)
		{
			var u = c.User;
			var guild = GuildOf(u);
			if (guild == null) return c.Error(400, "not in a guild", "Return");
			var me = guild.Joined.First(m => m.Uid == u.Uid);
			var member = guild.Joined.FirstOrDefault(m => m.Uid == c.GetLong("uid"));
			if (member == null) return c.Error(400, "no such member", "Return");
			string type = c.Get("type");
			if (type == "master")
			{
				if (member != me || guild.Joined.Any(m => m.Type == "master") || GuildNextMaster(guild) != me) return c.Error(400, "the guild has its master", "Return");
			}
			else if (type == "submaster" || type == "normal")
			{
				if (me.Type != "master" || member == me) return c.Error(400, "not the master", "Return");
			}
			else return c.Error(400, "no such member type", "Return");
			member.Type = type;
			return Ok();
		}

		private string GuildUseRivalPopType(Call c)
		{
			var guild = GuildOf(c.User);
			if (guild == null || !guild.Joined.Any(m => m.Uid == c.User.Uid && m.Type == "master")) return c.Error(400, "not the master", "Return");
			string type = c.Get("type");
			if (type != "master" && type != "submaster" && type != "normal") return c.Error(400, "no such member type", "Return");
			guild.UseRivalPopType = type;
			return Ok();
		}

		/// <summary>guild/userScout: an administrator scouts a user who is in no guild.</summary>
		private string GuildUserScout(Call c)
		{
			string refusal;
			var guild = AdministeredGuild(c, out refusal);
			if (refusal != null) return refusal;
			UserState other;
			if (!users.TryGetValue(c.GetLong("uid"), out other) || other == c.User) return c.Error(400, "no such user", "Return");
			if (GuildOf(other) != null) return c.Error(400, "that user is in a guild", "Return");
			if (!guild.Scouted.Contains(other.Uid)) guild.Scouted.Add(other.Uid);
			Write("guild: guild " + guild.Id + " scouted user " + other.Uid);
			return Ok();
		}

		/// <summary>The posts after last_id, newest first (ResponseGuildMbList); is_deletable for administrators.</summary>
		private string GuildBoardReply(Call c, int lastId)
		{
			var u = c.User;
			var guild = GuildOf(u);
			if (guild == null) return c.Error(400, "not in a guild", "Return");
			var posts = guild.Board.Where(p => p.Id > lastId).OrderByDescending(p => p.Id).ToList();
			if (guild.Board.Count > 0) u.GuildBoardReadId = Math.Max(u.GuildBoardReadId, guild.Board.Max(p => p.Id));
			return Ok(new Dictionary<string, object> {
				{ "list", posts.Select(p =>
				{
					UserState writer;
					users.TryGetValue(p.Uid, out writer);
					return new Dictionary<string, object> {
						{ "id", p.Id }, { "uid", p.Uid }, { "message", p.Message }, { "ins_date", QuestRows.Date(p.InsDate) },
						{ "nickname", writer == null ? "" : writer.Nickname }, { "level", writer == null ? 0 : writer.Level },
						{ "icon_id", writer == null ? 0 : writer.IconId } };
				}).ToList() },
				{ "is_deletable", IsGuildAdministrator(guild, u.Uid) } });
		}

		private string GuildBoardPost(Call c)
		{
			var u = c.User;
			var guild = GuildOf(u);
			if (guild == null) return c.Error(400, "not in a guild", "Return");
			if (!u.TermBbsAccepted) return c.Error(400, "the board's terms are not accepted", "Return");
			string message = c.Get("message");
			if (message.Trim().Length == 0 || message.Length > GuildBoardMessageMax) return c.Error(400, "no message or one too long", "Return");
			guild.Board.Add(new GuildPost { Id = nextGuildPostId++, Uid = u.Uid, Message = message, InsDate = DateTime.Now });
			guild.LastActivityDate = DateTime.Now;
			return GuildBoardReply(c, c.GetInt("last_id"));
		}

		/// <summary>guild/mb/delete: an administrator takes a post off the board.</summary>
		private string GuildBoardDelete(Call c)
		{
			string refusal;
			var guild = AdministeredGuild(c, out refusal);
			if (refusal != null) return refusal;
			if (guild.Board.RemoveAll(p => p.Id == c.GetInt("id")) == 0) return c.Error(400, "no such post", "Return");
			return Ok();
		}

		/// <summary>
		/// A guild ability reward (Receivable type 11): the user's guild gets the ability, or its
		/// expiry put off, by a day for each one given.
		/// </summary>
		internal bool GiveGuildAbility(UserState u, int abilityId, int count)
		{
			var guild = GuildOf(u);
			if (guild == null || MasterRow("ability", "id", abilityId) == null) return false;
			var held = guild.Abilities.FirstOrDefault(a => a.AbilityId == abilityId);
			if (held == null) guild.Abilities.Add(held = new GuildAbilityState { AbilityId = abilityId, Expiry = DateTime.Now });
			if (held.Expiry < DateTime.Now) held.Expiry = DateTime.Now;
			held.Expiry = held.Expiry.AddDays(count);
			held.LastAddNickname = u.Nickname;
			return true;
		}

		/// <summary>The name of the user's guild ("" outside one), as a profile shows it.</summary>
		internal string GuildNameOf(UserState u)
		{
			var guild = GuildOf(u);
			return guild == null ? "" : guild.Name;
		}

		/// <summary>The abilities of the user's guild, as the guild shop lists them.</summary>
		internal List<Dictionary<string, object>> GuildAbilitiesOf(UserState u)
		{
			return GuildAbilityRows(GuildOf(u));
		}
	}
}
