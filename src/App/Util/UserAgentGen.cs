/*
 * Builds and caches the HTTP User-Agent string and the device fields it uses. Each value is
 * computed on first read and then reused for the rest of the process. The OS version comes from
 * matching SystemInfo.operatingSystem against an Android pattern, and the platform and model name
 * come from Platform.
 */
using App.Core;
using System.Text.RegularExpressions;
using UnityEngine;

namespace App.Util
{
	/// <summary>
	/// User Agent を生成する為のクラス
	/// </summary>
	public class UserAgentGen
	{
		#region プロパティ.
		/// <summary>
		/// 端末のOS.
		/// </summary>
		private static string DeviceOs_;

		/// <summary>
		/// 端末のOSバージョン.
		/// </summary>
		private static string DeviceVersion_;

		/// <summary>
		/// 端末のモデル名.
		/// </summary>
		private static string DeviceModel_;

		/// <summary>
		/// 端末のベースモデル名.
		/// </summary>
		private static string BasicDeviceModel_;

		/// <summary>
		/// Evaluate result of android
		/// </summary>
		private static Match AndroidMatchResult_;
		#endregion

		#region プロパティ(Getter)
		/// <summary>
		/// 端末のOS.
		/// </summary>
		public static string DeviceOs
		{
			get
			{
				if (DeviceOs_ == null)
				{
					DeviceOs_ = Platform.GetPlatform();
				}

				return DeviceOs_;
			}
		}

		/// <summary>
		/// 端末のOSバージョン.
		/// </summary>
		public static string DeviceVersion
		{
			get
			{
				if (DeviceVersion_ == null)
				{
					if (AndroidMatchResult.Success)
					{
						// For input such as "Android OS 9 / API-28 (PKQ1/123)", group 1 is "9".
						DeviceVersion_ = AndroidMatchResult.Groups[1].Value;
					}
					else
					{
						// Without a match the version becomes ".." and stays cached, so later
						// reads skip the regex.
						DeviceVersion_ = "..";
					}
				}

				return DeviceVersion_;
			}
		}

		/// <summary>
		/// 端末のモデル名.
		/// </summary>
		public static string DeviceModel
		{
			get
			{
				if (DeviceModel_ == null)
				{
					DeviceModel_ = Platform.GetModelName();
				}

				return DeviceModel_;
			}
		}

		/// <summary>
		/// 端末のベースモデル名.
		/// </summary>
		public static string BasicDeviceModel
		{
			get
			{
				if (BasicDeviceModel_ == null)
				{
					BasicDeviceModel_ = DeviceModel;
				}

				return BasicDeviceModel_;
			}
		}

		/// <summary>
		/// Evaluate result of android
		/// </summary>
		private static Match AndroidMatchResult
		{
			get
			{
				if (AndroidMatchResult_ == null)
				{
					AndroidMatchResult_ = Regex.Match(SystemInfo.operatingSystem, @"^Android(?: OS)? (\d+(?:.\d+)*) / API-(?:\d+) \((.*)/.*\)$");
				}
				// The match result is cached even when it fails, but the failure is logged again
				// on every read of this property.
				if (!AndroidMatchResult_.Success)
				{
					Debug.LogError("It doesn't match to Android regex: " + SystemInfo.operatingSystem);
				}

				return AndroidMatchResult_;
			}
		}
		#endregion

		/// <summary>
		/// ユーザーエージェント生成
		/// </summary>
		public static string UserAgent
		{
			get
			{
				if (userAgent_ != null)
				{
					return userAgent_;
				}

				// HTTPのユーザーエージェント生成
				var ver = "Android " + DeviceVersion;
				var model = DeviceModel + "Build";
				var config = Core.Core.Config;
				// The result has the form appId/appVersion (Android version; modelBuild), with the
				// model name and "Build" joined directly.
				userAgent_ = config.appId + "/" + Util.Versions.App + " ("+ver + "; "+model+")";
				return userAgent_;
			}
		}

		/// <summary>
		/// ユーザーエージェント
		/// </summary>
		static string userAgent_ = null;
	}

}
