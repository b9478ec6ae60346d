/*
 * Sends action-log events through the IActionLogService obtained from Sollevik.Service. LogEvent
 * merges a fixed set of default parameters with the caller's parameters, letting the caller's
 * values win. It then sets the user id from Cert.Guid and forwards the event. ActionLogParameter
 * holds the parameter key names and static getters that read values from the platform service,
 * UserAgentGen, AppTime and UserData.OwnUser. The default-parameter getters read OwnUser, so it
 * has to be populated before LogEvent is called.
 */
using UnityEngine;
using Sollevik;
using System.Collections.Generic;
using App.Core;

namespace App.Util 
{
	/// <summary>
	/// アクションログ
	/// </summary>
	public class ActionLog 
	{
		#region Log

		public static void LogBoot() 
		{
			IActionLogService service = Sollevik.Service.GetService<IActionLogService>();
			// The user id is set before every log call rather than once at startup.
			service.SetUserId(ActionLogParameter.GetUid());
			service.LogBoot();
		}

		public static void LogEvent(string logType, Dictionary<string, string> inputLogParams) 
		{
			// An empty type or a null dictionary is logged as an error and dropped without
			// contacting the log service.
			if (string.IsNullOrEmpty (logType) || inputLogParams == null) {
				Debug.LogError ("Log type or params is invalid");
				return;
			}

			// 一部パラメーターの設定
			var defaultLogParams = new Dictionary<string, string> ();
			// Only five defaults are filled; keys such as country, store and device_model are not
			// added here.
			defaultLogParams.Add (ActionLogParameter.AppUid, ActionLogParameter.GetAppUid());
			defaultLogParams.Add (ActionLogParameter.Device, ActionLogParameter.GetDeviceOS ());
			defaultLogParams.Add (ActionLogParameter.DeviceType, ActionLogParameter.GetDeviceType ());
			defaultLogParams.Add (ActionLogParameter.InstallTs, ActionLogParameter.GetInstallTs());			
			defaultLogParams.Add (ActionLogParameter.Level, ActionLogParameter.GetLevel());

			// INPUT パラメータで上書き/追加
			foreach (KeyValuePair<string, string> logParam in inputLogParams) {
				if (defaultLogParams.ContainsKey (logParam.Key)) {
					defaultLogParams [logParam.Key] = logParam.Value;
				} else {
					defaultLogParams.Add (logParam.Key, logParam.Value);
				}
			}

			IActionLogService service = Sollevik.Service.GetService<IActionLogService>();
			// Set again here, so each event carries the current Cert.Guid.
			service.SetUserId(ActionLogParameter.GetUid());
			service.LogEvent(logType, defaultLogParams);
		}
		#endregion

	}

	/// <summary>
	/// アクションログのパラメータ
	/// </summary>
	public class ActionLogParameter
	{
		public const string Uid = "uid";
		public const string Platform = "pf";
		public const string LogDateTime = "ins_date";
		public const string LogType = "type";
		public const string Country = "country";
		public const string Store = "store";
		public const string Device = "device";
		public const string DeviceType = "device_type";
		public const string DeviceOS = "device_os";
		public const string DeviceVersion = "device_version";
		public const string DeviceModel = "device_model";
		public const string AppId = "app_id";
		public const string AppUid = "app_uid";
		public const string Level = "level";
		public const string InstallTs = "install_ts";

		/// <summary>
		/// Returned unchanged by GetPlatform.
		/// </summary>
		private const string NativePlatform = "sollevik";
		private const string DeviceTypeName = "sp";

		#region Parameter
		/// <summary>
		/// UID取得
		/// </summary>
		public static string GetUid()
		{
			return Cert.Guid;
		}

		/// <summary>
		/// プラットフォーム取得 
		/// </summary>
		public static string GetPlatform()
		{
			return NativePlatform;
		}

		/// <summary>
		/// ログ出力時間
		/// </summary>
		public static string GetLogDateTime()
		{
			// Formatted from AppTime.Now with the fixed pattern yyyy/MM/dd HH:mm:ss.
			return AppTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
		}

		/// <summary>
		/// 国情報取得
		/// </summary>
		public static string GetCountry()
		{
			IPlatform platform = Sollevik.Service.GetService<IPlatform>();
			// Each call looks up the platform service again; nothing is cached.
			return platform.GetCountry();
		}

		/// <summary>
		/// ストア情報取得
		/// </summary>
		public static string GetStore()
		{
			IPlatform platform = Sollevik.Service.GetService<IPlatform>();
			return platform.GetStore();
		}

		/// <summary>
		/// デバイスタイプ取得
		/// </summary>
		public static string GetDeviceType()
		{
			return DeviceTypeName;
		}

		/// <summary>
		/// デバイスOS取得
		/// </summary>
		public static string GetDeviceOS()
		{
			// 仕様書の額面通り、小文字
			return UserAgentGen.DeviceOs.ToLower();
		}



		/// <summary>
		/// OSバージョン取得
		/// </summary>
		public static string GetDeviceVersion()
		{
			string version = UserAgentGen.DeviceVersion;
			// A version of only "." or ".." is treated as unknown and becomes an empty string.
			if ("..".Equals(version) || ".".Equals(version)) {
				// unity of MAC
				return string.Empty;
			}
			return UserAgentGen.DeviceVersion;
		}

		/// <summary>
		/// デバイスモデル取得
		/// </summary>
		public static string GetDeviceModel()
		{
			return UserAgentGen.BasicDeviceModel;
		}

		/// <summary>
		/// アプリID取得
		/// </summary>
		public static string GetAppId()
		{
			IPlatform platform = Sollevik.Service.GetService<IPlatform>();
			Session session = platform.GetSession();
			// Without a session the app id is an empty string rather than null.
			if (session != null) {
				return session.AppId;
			}
			return string.Empty;
		}

		/// <summary>
		/// アプリUID取得
		/// </summary>
		public static string GetAppUid()
		{
			// Reads OwnUser directly, so it must be loaded before any log is sent.
			return UserData.OwnUser.uid.ToString();
		}

		/// <summary>
		/// ユーザーレベル取得
		/// </summary>
		public static string GetLevel()
		{
			return UserData.OwnUser.level.ToString();
		}

		/// <summary>
		/// ユーザー登録日時取得
		/// </summary>
		public static string GetInstallTs()
		{
			// ins_ts is sent as its ToString form, with no date formatting.
			return UserData.OwnUser.ins_ts.ToString();
		}
		#endregion
	}
}
