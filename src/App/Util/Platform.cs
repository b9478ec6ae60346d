using UnityEngine;
using static App.Data;

namespace App.Util {
	public class Platform
	{
		public enum PfName {IOS,Android,Unknown};
		static public PfName GetPlatformName()
		{
            #if UNITY_ANDROID
            return PfName.Android ;
            #else
            return PfName.IOS ;
            #endif
		}

        static public string GetPlatform()
		{
			return GetPlatformName().ToString().ToLower();
		}

		static public bool IsIOS()
		{
			return (GetPlatformName ()==PfName.IOS);
		}

		static public bool IsAndroid()
		{
			return (GetPlatformName ()==PfName.Android);
		}

		static public string GetModelName()
		{
			var modelName = string.Empty;
			modelName = SystemInfo.deviceModel;
			return modelName;
		}

		static public string GetOsVersion()
		{
			return SystemInfo.operatingSystem;
		}

		static public string GetStoreUrl()
		{
			if (IsIOS())
			{
				return Constant.GetStringValue("store_url_ios", string.Empty);
			}
			if (IsAndroid())
			{
				return Constant.GetStringValue("store_url_android", string.Empty);
			}
			return string.Empty;
		}
	}
}
