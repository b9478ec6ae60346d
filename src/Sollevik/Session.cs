namespace Sollevik
{
	/// <summary>
	/// A signed-in platform session: its id (handed to the game server's cert), the account guid,
	/// the application it belongs to, and a password reset token when the platform issued one.
	/// </summary>
	public class Session : Model
	{
		public Session ()
		{
		}

		[JsonFx.JsonName("session_id")]
		public string SessionId { get; set; }

		[JsonFx.JsonName("guid")]
		public string Guid { get; set; }

		[JsonFx.JsonName("app_id")]
		public string AppId { get; set; }

		[JsonFx.JsonName("reset_token")]
		public string ResetToken { get; set; }
	}
}
