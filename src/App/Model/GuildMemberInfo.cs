/*
 * Holds one guild member's role, membership status and profile data. String constants define the
 * roles and statuses, and predicates compare against them.
 */
using System;

namespace App.Model
{
	public class GuildMemberInfo : ModelBase
	{
		public const string TypeMaster = "master";
		public const string TypeSubmaster = "submaster";
		public const string TypeNormal = "normal";
		public const string TypeInit = "init";

		public const string StatusJoin = "join";
		public const string StatusApply = "apply";

		public int uid;
		public int guild_id;
		public string type;
		public string status;
		public string name;
		public int level;
		public int icon_id;
		public long leader_unit_id;
		public long favorite_unit_id;
		public DateTime last_login_date;

		/// <summary>
		/// Copies every field from the argument into this instance. A null argument leaves it
		/// unchanged.
		/// </summary>
		public void Copy(GuildMemberInfo dst)
		{
			if (dst == null) { return; }	// コピー先がなければ何もしない
			this.uid = dst.uid;
			this.guild_id = dst.guild_id;
			this.type = dst.type;
			this.status = dst.status;
			this.name = dst.name;
			this.level = dst.level;
			this.icon_id = dst.icon_id;
			this.leader_unit_id = dst.leader_unit_id;
			this.favorite_unit_id = dst.favorite_unit_id;
			this.last_login_date = dst.last_login_date;
		}

		/// <summary>
		/// TypeInit and unknown types count as neither administrator nor normal.
		/// </summary>
		public bool IsAdministrator() { return IsMaster() || IsSubmaster(); }

		public bool IsMaster() { return this.type == TypeMaster; }

		public bool IsSubmaster() { return this.type == TypeSubmaster; }

		public bool IsNormal() { return this.type == TypeNormal; }

		public bool IsJoin() { return this.status == StatusJoin; }

		public bool IsApply() { return this.status == StatusApply; }

		/// <summary>
		/// Shares UserProfile's days, hours or less-than-an-hour wording.
		/// </summary>
		public string LastLoginText { get { return UserProfile.GetLastLoginText(last_login_date); } }

		/// <summary>
		/// Prefers the favorite unit when its id is positive and otherwise falls back to the leader
		/// unit, the same choice UserProfile.FavoriteRider makes.
		/// </summary>
		public long GetUnitId() { return favorite_unit_id > 0 ? favorite_unit_id : leader_unit_id; }

		/// <summary>
		/// Returns true only for a pending application to the guild with the given id. A joined
		/// member of that guild returns false.
		/// </summary>
		public bool IsGuildAppy(int id)
		{
			// idが異なる
			if (this.guild_id != id) { return false; }

			// 参加申請中でなければfalse
			return this.IsApply();
		}
	}
}
