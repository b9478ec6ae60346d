namespace Sollevik
{
	/// <summary>
	/// A post to Facebook: message, link and picture.
	/// </summary>
	public class PostFacebook
	{
		public PostFacebook ()
		{
		}

		[JsonFx.JsonName("message")]
		public string Message { get; set; }

		[JsonFx.JsonName("link")]
		public string Link { get; set; }

		[JsonFx.JsonName("picture")]
		public string Picture { get; set; }
	}
}
