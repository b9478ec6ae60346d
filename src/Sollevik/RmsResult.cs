namespace Sollevik
{
	/// <summary>
	/// Reply of a realtime messaging call: the channel and whether the call went through.
	/// </summary>
	public class RmsResult : Model
	{
		public RmsResult ()
		{
		}

		[JsonFx.JsonName("channel")]
		public string Channel { get; set; }

		[JsonFx.JsonName("result")]
		public bool Result { get; set; }
	}
}
