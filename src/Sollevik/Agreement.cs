namespace Sollevik
{
	/// <summary>
	/// One agreement text (use policy, trade law, privacy policy, currency terms): its version and
	/// where it is shown.
	/// </summary>
	public class Agreement : Model
	{
		public Agreement ()
		{
		}

		[JsonFx.JsonName("type")]
		public string Type { get; set; }

		[JsonFx.JsonName("version")]
		public string Version { get; set; }

		[JsonFx.JsonName("url")]
		public string Url { get; set; }
	}
}
