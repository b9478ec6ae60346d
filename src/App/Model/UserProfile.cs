/*
 * Holds a user's profile, with localized id, last-login and guild texts. GuildMemberInfo also uses
 * GetLastLoginText.
 */
using System;
using App.Util;

namespace App.Model
{
	public class UserProfile : ModelBase
	{
		public User user;
		public long leader_unit_id;
		public long favorite_unit_id;
		public UserRider[] riders;  // ユニット一覧
		public string guild_name;    // 対象ユーザーの所属しているギルド名（所属していなければ空文字）

		public string IdText { get { return string.Format(Singleton<LocaleTextManager>.Instance.GetText("PROFILE_ID"), user.disp_uid); } }

		public string LastLoginText { get { return GetLastLoginText(user.last_login_date); } }
		public static string GetLastLoginText(DateTime date)
		{
			// Shows days if at least one day has passed, else hours if at least one hour has
			// passed, else a fixed less-than-an-hour text. Example: 1 day 3 hours ago shows 1 day,
			// and 45 minutes ago shows the fixed text.
			var timeSpan = AppTime.Now.Subtract(date);
			if (timeSpan.Days >= 1)
			{
				return string.Format(Singleton<LocaleTextManager>.Instance.GetText("PROFILE_LAST_LOGIN_MORE_THAN_DAYS"), timeSpan.Days);
			}
			else if (timeSpan.Hours >= 1)
			{
				return string.Format(Singleton<LocaleTextManager>.Instance.GetText("PROFILE_LAST_LOGIN_LESS_THAN_24HOURS"), timeSpan.Hours);
			}
			else
			{
				return Singleton<LocaleTextManager>.Instance.GetText("PROFILE_LAST_LOGIN_LESS_THAN_HOUR");
			}
		}
		
		public string GuildNameText { get { return IsJoinGuild ? guild_name : Singleton<LocaleTextManager>.Instance.GetText("NONE"); } }

		/// <summary>
		/// Treats a null or empty guild_name as no guild, in which case GuildNameText shows the
		/// localized NONE text.
		/// </summary>
		public bool IsJoinGuild { get { return !string.IsNullOrEmpty(guild_name); } }

		public UserRider FavoriteRider { 
			get {
				// The favorite wins when its id is positive; otherwise the leader is used. The
				// returned rider has only unit_id set, and the result is null when neither id is
				// positive.
				long id = favorite_unit_id > 0 ? favorite_unit_id : leader_unit_id;
				if (id > 0)
				{
					return new UserRider() { unit_id = id };
				}
				return null;
			} 
		}
	}
}
