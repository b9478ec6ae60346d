namespace Sollevik
{
	/// <summary>
	/// Wallet balance: the currency the account holds.
	/// </summary>
	public class Balance : Model
	{
		public Balance ()
		{
		}

		[JsonFx.JsonName("currency")]
		public Currency Currency { get; set; }
	}
}
