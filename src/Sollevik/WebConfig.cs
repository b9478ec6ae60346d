/*
 * Holds client configuration strings. Platform, Store, SdkRevision and Uiid map to JSON keys,
 * while Region has no JsonName attribute.
 */
using System;

namespace Sollevik
{
	public class WebConfig
	{
		public WebConfig ()
		{
		}

		/* property */
		public String Region { get; set; }
		[JsonFx.JsonName("platform")]
		public String Platform { get; set; }
		[JsonFx.JsonName("store")]
		public String Store { get; set; }
		[JsonFx.JsonName("sdkRevision")]
		public String SdkRevision { get; set; }
		[JsonFx.JsonName("uiid")]
		public String Uiid { get; set; }
	}
}
