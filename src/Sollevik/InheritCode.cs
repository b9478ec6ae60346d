namespace Sollevik
{
	/// <summary>
	/// A transfer (inherit) code for moving the account to another device, and whether it can
	/// still be used.
	/// </summary>
	public class InheritCode : Model
	{
		public InheritCode ()
		{
		}

		[JsonFx.JsonName("code")]
		public string Code { get; set; }

		[JsonFx.JsonName("available")]
		public bool Available { get; set; }

		[JsonFx.JsonName("expired_at")]
		public string ExpiredAt { get; set; }
	}
}
