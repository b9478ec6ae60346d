namespace Sollevik
{
	/// <summary>
	/// Receipt of a purchase or wallet change: the order and the currency it moved.
	/// </summary>
	public class CurrencyInfo : Model
	{
		public CurrencyInfo ()
		{
		}

		[JsonFx.JsonName("order_id")]
		public string OrderId { get; set; }

		[JsonFx.JsonName("product_id")]
		public string ProductId { get; set; }

		[JsonFx.JsonName("currency")]
		public Currency Currency { get; set; }
	}
}
