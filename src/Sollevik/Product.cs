namespace Sollevik
{
	/// <summary>
	/// A store product: id, name, the currency amount it grants, and its price as the store shows
	/// it (price text and locale) and as a number (Payment).
	/// </summary>
	public class Product : Model
	{
		public Product ()
		{
		}

		[JsonFx.JsonName("product_id")]
		public string ProductId { get; set; }

		[JsonFx.JsonName("name")]
		public string Name { get; set; }

		[JsonFx.JsonName("type")]
		public string Type { get; set; }

		[JsonFx.JsonName("currency")]
		public int Currency { get; set; }

		[JsonFx.JsonName("payment")]
		public float Payment { get; set; }

		[JsonFx.JsonName("price")]
		public string price { get; set; }

		[JsonFx.JsonName("price_locale")]
		public string priceLocale { get; set; }
	}
}
