namespace Sollevik
{
	/// <summary>
	/// Platform currency amounts: the paid part and the free (bonus) part.
	/// </summary>
	public class Currency : Model
	{
		public Currency ()
		{
		}

		[JsonFx.JsonName("paid_quantity")]
		public int PaidQuantity { get; set; }

		[JsonFx.JsonName("free_quantity")]
		public int FreeQuantity { get; set; }
	}
}
