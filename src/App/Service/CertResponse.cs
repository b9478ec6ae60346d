namespace App.Service
{
	/// <summary>
	/// Reply of cert/index: the API credentials the server hands out for a platform session. The
	/// OAuth token pair signs later requests, and api_session_id goes back in the _ss cookie.
	/// owner_uid is 0 while the account has no user yet (a guest).
	/// </summary>
	public class CertResponse : CommonResponse
	{
		public long owner_uid;
		public string guid;
		public bool is_guest;
		public string oauth_token;
		public string oauth_token_secret;
		public string api_session_id;
		public string store_url;
	}
}
