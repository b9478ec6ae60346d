/*
 * Represents one guild board post. A uid of 0 marks an activity entry; any other uid is the
 * owner's post or another member's.
 */
using System;

namespace App.Model
{
	public class GuildBoard : ModelBase
	{
		public int id;
		public int uid;
		public string message;
		public DateTime ins_date;

		// リーダーとユーザーのみ送られる項目
		public string nickname;
		public int level;
		public int icon_id;

		public bool IsOwner() { return uid == UserData.OwnUser.uid; }

		/// <summary>
		/// Excludes both the user's own posts and activity entries.
		/// </summary>
		public bool IsOther() { return !IsOwner() && !IsActivity(); }

		public bool IsActivity() { return uid == 0; }
	}
}
