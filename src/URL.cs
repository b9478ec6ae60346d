/*
 * Builds request URLs, adding an app-version path segment only in production builds.
 */
using App.Util;

public class URL
{
	public URL()
	{
	}

	public static string GenerateUrl(string path, string domain, string protocol = "https", bool needAuth = true)
	{
		// vつけるかどうか
		var url = string.Empty;
		if (App.Core.ConfigLevel.Production == App.Core.Core.Config.buildLevel)
		{
			// An app version of 1.2.3 gives the segment v1_2_3.
			url = string.Format("{0}://{1}/v{2}/{3}", protocol, domain, Versions.App.Replace(".", "_"), path);
		}
		else
		{
			url = string.Format("{0}://{1}/{2}", protocol, domain, path);
		}

		return url;
	}
}
