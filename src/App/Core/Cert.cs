using App.Service;

namespace App.Core
{
	/// <summary>
	/// The API credentials of this run, as the cert/index reply (AuthApp step) gave them. The OAuth
	/// pair signs requests, ApiSessionId goes in the _ss cookie. OwnerUid is 0 while the account has
	/// no user yet.
	/// </summary>
	public static class Cert
	{
		public static long OwnerUid { get; private set; }
		public static string Guid { get; private set; }
		public static bool IsGuest { get; private set; }
		public static string OauthToken { get; private set; }
		public static string OauthTokenSecret { get; private set; }
		public static string ApiSessionId { get; private set; }
		public static string StoreUrl { get; private set; }

		public static void SetCertInfo(CertResponse cert)
		{
			OwnerUid = cert.owner_uid;
			Guid = cert.guid;
			IsGuest = cert.is_guest;
			OauthToken = cert.oauth_token;
			OauthTokenSecret = cert.oauth_token_secret;
			ApiSessionId = cert.api_session_id;
			StoreUrl = cert.store_url;
		}

		/// <summary>
		/// A guest becomes the owner of the user just created. A uid of 0 or less is refused.
		/// </summary>
		public static bool GuestUpgrade(long uid)
		{
			if (uid <= 0)
			{
				return false;
			}
			OwnerUid = uid;
			IsGuest = false;
			return true;
		}
	}
}
