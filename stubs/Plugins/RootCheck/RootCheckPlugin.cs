// Stand-in for the native side of the root-check plug-in (Java class jp.sollevik.plugin.rootcheck.RootCheck),
// reached through AndroidJavaClass while Application.platform is Android. It does the check such
// plug-ins do, on this machine: a device counts as rooted when an su binary or Superuser app stands at
// one of the known Android paths. The answer goes back as the plug-in sends it, "true" or "false" to
// the named object's method (UnitySendMessage).
using System.IO;
using UnityEngine;

namespace Plugins.RootCheck
{
	[JavaClassStandIn("jp.sollevik.plugin.rootcheck.RootCheck")]
	public static class RootCheckPlugin
	{
		static readonly string[] SuPaths = {
			"/system/app/Superuser.apk", "/sbin/su", "/system/bin/su", "/system/xbin/su", "/data/local/xbin/su",
			"/data/local/bin/su", "/system/sd/xbin/su", "/system/bin/failsafe/su", "/data/local/su", "/su/bin/su" };

		public static void isRooted(string gameObjectName, AndroidJavaObject context)
		{
			bool rooted = false;
			foreach (var p in SuPaths)
				if (File.Exists(p)) rooted = true;
			var go = GameObject.Find(gameObjectName);
			if (go != null) go.SendMessage("OnRootCheckFinished", rooted ? "true" : "false");
		}
	}
}
