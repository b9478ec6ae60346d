namespace Sollevik
{
	/// <summary>
	/// How the platform web view is laid out: margins around it and whether it draws its own
	/// close button.
	/// </summary>
	public class WebViewConfiguration
	{
		public WebViewConfiguration ()
		{
		}

		[JsonFx.JsonName("top")]
		public int Top { get; set; }

		[JsonFx.JsonName("left")]
		public int Left { get; set; }

		[JsonFx.JsonName("bottom")]
		public int Bottom { get; set; }

		[JsonFx.JsonName("right")]
		public int Right { get; set; }

		[JsonFx.JsonName("show_close_button")]
		public bool ShowCloseButton { get; set; }
	}
}
