/*
 * Reports whether the device counts as jailbroken; the first read sets the answer to false and
 * marks it checked, and later reads log and return that cached value.
 */
using UnityEngine;

namespace App.Core
{
	public static class JailBreakCheck
	{
		private static bool isJailBrokenChecked = false;
		private static bool isJailBroken;

		public static bool IsJailBroken
		{
			get
			{
				if (isJailBrokenChecked)
				{
					Debug.Log("[JailBreakCheck] IsJailBrokenFromCache: " + isJailBroken);
					return isJailBroken;
				}

				isJailBroken = false;
				Debug.Log("[JailBreakCheck] IsJailBroken: " + isJailBroken);
				isJailBrokenChecked = true;
				return isJailBroken;
			}
		}
	}
}
