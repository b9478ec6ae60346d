// Stand-in for the SmartBeat crash-report SDK (SmartBeat.SmartBeat): no report is sent; it keeps
// the user id, the extra data and the breadcrumbs it is given.
using System.Collections.Generic;

namespace SmartBeat
{
	public static class SmartBeat
	{
		public static string UserId { get; private set; }
		public static readonly Dictionary<string, string> ExtraData = new Dictionary<string, string>();
		public static readonly List<string> Breadcrumbs = new List<string>();

		public static void setUserId(string userId)
		{
			UserId = userId;
		}

		public static void addExtraData(string key, string value)
		{
			ExtraData[key] = value;
		}

		public static void leaveBreadcrumb(string breadcrumb)
		{
			Breadcrumbs.Add(breadcrumb);
		}
	}
}
