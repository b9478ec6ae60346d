// Stand-in for the native side of the local-notification plug-in (Java class
// jp.sollevik.localnotifyplugin.UniLocalNotify), reached through AndroidJavaObject while
// Application.platform is Android: the device's list of scheduled notifications. The device's user has
// allowed notifications; nothing is shown.
using System.Collections.Generic;
using UnityEngine;

namespace Plugins.LocalNotify
{
	[JavaClassStandIn("jp.sollevik.localnotifyplugin.UniLocalNotify")]
	public static class UniLocalNotify
	{
		/// <summary>Scheduled notifications by id: the body and when it fires.</summary>
		public static readonly Dictionary<int, KeyValuePair<string, System.DateTime>> Scheduled = new Dictionary<int, KeyValuePair<string, System.DateTime>>();

		public static bool IsUserAccept() { return true; }

		public static void SendNotification(long fireWaitSecond, int id, string title, string subtitle, string body, string channel)
		{
			Scheduled[id] = new KeyValuePair<string, System.DateTime>(body, System.DateTime.Now.AddSeconds(fireWaitSecond));
		}

		public static void ClearNotification(int id) { Scheduled.Remove(id); }
	}
}
