namespace Sollevik
{
	/// <summary>
	/// The device token registered for remote notifications.
	/// </summary>
	public class PushToken : Model
	{
		public PushToken ()
		{
		}

		[JsonFx.JsonName("token")]
		public string Token { get; set; }
	}
}
