using System.Collections.Generic;
using App.Model;

namespace App.Service
{
	/// <summary>
	/// The notice flags the server sends with user/load and whatsnew/index: what is waiting for the
	/// player (presents, reports, finished patrols, review request, guild notices) and the login
	/// bonuses granted since the last call.
	/// </summary>
	public class WhatsNew
	{
		public bool has_present;
		public bool has_friend_report;
		public bool has_complete_patrol;
		public bool has_review;
		public bool has_guild_alert;
		public bool has_new_guild_board_message;
		public List<LoginBonus> login_bonus;

		/// <summary>
		/// Copies the flags into UserData, adds the new login bonuses and tells the listeners.
		/// </summary>
		public void SetUpUserData()
		{
			UserData.HasPresent = has_present;
			UserData.HasFriendReport = has_friend_report;
			UserData.HasCompletePatrol = has_complete_patrol;
			UserData.HasReview = has_review;
			UserData.HasGuildAlert = has_guild_alert;
			UserData.HasNewGuildBoardMessage = has_new_guild_board_message;
			if (login_bonus != null)
			{
				UserData.AddLoginBonusRange(login_bonus);
			}
			UserData.NotifyChangeWhatsNew();
		}
	}
}
