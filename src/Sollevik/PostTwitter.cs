namespace Sollevik
{
	/// <summary>
	/// A post to Twitter: status text and an optional image.
	/// </summary>
	public class PostTwitter
	{
		public PostTwitter ()
		{
		}

		[JsonFx.JsonName("status")]
		public string Status { get; set; }

		[JsonFx.JsonName("image")]
		public string Image { get; set; }
	}
}
