namespace Sollevik
{
	/// <summary>
	/// Which of the four terms the account has agreed to.
	/// </summary>
	public class Terms : Model
	{
		public Terms ()
		{
		}

		[JsonFx.JsonName("usepolicy")]
		public bool UsePolicy { get; set; }

		[JsonFx.JsonName("tradelaw")]
		public bool TradeLaw { get; set; }

		[JsonFx.JsonName("currency")]
		public bool Currency { get; set; }

		[JsonFx.JsonName("privacypolicy")]
		public bool PrivacyPolicy { get; set; }
	}
}
