/*
 * Reports whether the device is rooted or jailbroken and encodes that as an integer code, which
 * the request headers carry as X-Device-Status.
 */
using App.Core;

namespace App.Util
{
	public class DeviceChecker
	{
		protected enum Status
		{
			Normal		= 0,
			Jailbreak	= 1,	//脱獄、jailbreak
			Rooted		= 2,	//ルート、root化
		}

		public DeviceChecker()
		{

		}

		/// <summary>
		/// 危険な端末か否か
		/// </summary>
		/// <returns></returns>
		public static bool IsUnsafe()
		{
			return Singleton<RootCheck>.Instance.IsRooted || JailBreakCheck.IsJailBroken;
		}

		/// <summary>
		/// 危険な端末のコードを返す
		/// </summary>
		/// <returns></returns>
		public static int GetUnsafeDeviceCode()
		{
			Status status = Status.Normal;

			// Root takes priority, so a device that is both rooted and jailbroken reports 2.
			if (Singleton<RootCheck>.Instance.IsRooted)
			{
				status = Status.Rooted;
			}
			else if (JailBreakCheck.IsJailBroken)
			{
				status = Status.Jailbreak;
			}

			return (int)status;
		}
	}
}
