// Stand-in for the native side of the Sollevik platform SDK (the Android library the game's
// Sollevik services call): a plain local sign-in service, inherit codes and reset tokens. The
// device's account is kept in a file of the SDK's own in the app's data folder (not in the game's
// PlayerPrefs, which the game wipes after an account transfer); the platform's side (codes issued,
// reset tokens pending) is kept in this process. A session id names its account ("<guid>.<nonce>"),
// the way the game server learns a session's account from the platform. Replies go back through the
// SDK's handler objects the way the native library sends them (handler method + JSON). Billing is in
// SollevikBilling.cs.
using System;
using System.Collections.Generic;
using System.IO;
using JsonFx;
using UnityEngine;

namespace Sollevik
{
	/// <summary>State of the native SDK stand-in and the way it replies to the handlers.</summary>
	public static class SollevikNative
	{
		public const string DeviceFileName = "sollevik_device.txt";
		public const string AppId = "standin";

		/// <summary>
		/// The SDK's settings, which the build carries as the text asset Resources/SollevikConfig
		/// (ConfigUtility reads it): the application, its store and the URL scheme of its web pages' messages.
		/// </summary>
		public const string ConfigJson = "{\"applicationId\":\"" + AppId + "\",\"store\":\"googleplay\",\"urlScheme\":\"standin://\"}";

		/// <summary>The session of the last sign-in, null before one.</summary>
		public static Session CurrentSession;

		/// <summary>Inherit codes issued: code to (account guid, password).</summary>
		public static readonly Dictionary<string, KeyValuePair<string, string>> InheritCodes = new Dictionary<string, KeyValuePair<string, string>>();

		/// <summary>Reset tokens the platform holds for an account (guid to token), handed out with its sessions until used.</summary>
		public static readonly Dictionary<string, string> ResetTokens = new Dictionary<string, string>();

		/// <summary>Forgets the platform's state and this device's account.</summary>
		public static void Reset()
		{
			CurrentSession = null;
			InheritCodes.Clear();
			ResetTokens.Clear();
			PurchaseAndroidService.ClearPaid();
			if (File.Exists(DeviceFile())) File.Delete(DeviceFile());
		}

		/// <summary>The platform issues a reset token for the account (as its support would); its next sign-in carries it.</summary>
		public static string IssueResetToken(string guid)
		{
			string token = Guid.NewGuid().ToString("N");
			ResetTokens[guid] = token;
			return token;
		}

		static string DeviceFile()
		{
			return Path.Combine(Application.persistentDataPath, DeviceFileName);
		}

		/// <summary>A new session id of the account: it names the account's guid.</summary>
		public static string NewSessionId(string guid)
		{
			return guid + "." + Guid.NewGuid().ToString("N");
		}

		/// <summary>Keeps the device's account and session in the SDK's file.</summary>
		public static void StoreDevice(string guid, string sessionId)
		{
			File.WriteAllLines(DeviceFile(), new[] { guid, sessionId });
		}

		/// <summary>Signs the device in: its stored account, or a new guest account on first use.</summary>
		public static Session SignInDevice()
		{
			string[] stored = File.Exists(DeviceFile()) ? File.ReadAllLines(DeviceFile()) : new string[0];
			string guid = stored.Length == 2 ? stored[0] : string.Empty;
			string sessionId = stored.Length == 2 ? stored[1] : string.Empty;
			if (string.IsNullOrEmpty(guid) || string.IsNullOrEmpty(sessionId))
			{
				guid = Guid.NewGuid().ToString();
				sessionId = NewSessionId(guid);
				StoreDevice(guid, sessionId);
			}
			string resetToken;
			ResetTokens.TryGetValue(guid, out resetToken);
			CurrentSession = new Session { SessionId = sessionId, Guid = guid, AppId = AppId, ResetToken = resetToken };
			return CurrentSession;
		}

		/// <summary>Hands a reply to the named SDK handler, as the native library does.</summary>
		public static void Send<THandler>(Action<THandler> reply) where THandler : Component
		{
			GameObject go = GameObject.Find(typeof(THandler).Name);
			THandler handler = go != null ? go.GetComponent<THandler>() : null;
			if (handler == null)
			{
				Debug.LogError("[Sollevik native] no handler " + typeof(THandler).Name);
				return;
			}
			reply(handler);
		}

		public static string Json(object model)
		{
			return JsonWriter.Serialize(model);
		}

		public static string ErrorJson(int code, string message)
		{
			return Json(new Error(code, message));
		}
	}

	public class PlatformAndroidService : IPlatform
	{
		private bool initialized;

		public void Init()
		{
			initialized = true;
		}

		public Session GetSession()
		{
			return SollevikNative.CurrentSession;
		}

		public string GetGuid()
		{
			return Guid.NewGuid().ToString();
		}

		public string GetLanguage() { return "ja"; }

		public string GetStore() { return "googleplay"; }

		public string GetAppVersion() { return Application.version; }

		public string GetCountry() { return "JP"; }

		/// <summary>The stand-in device grants every permission.</summary>
		public void hasPermission(Permission[] permission, Action<PermissionRequest[]> onResult)
		{
			PermissionHandler.didHasPermissionEvent += onResult;
			var results = new PermissionRequest[permission.Length];
			for (int i = 0; i < permission.Length; i++) results[i] = new PermissionRequest(permission[i], true);
			SollevikNative.Send<PermissionHandler>(h => h.DidHasPermission(SollevikNative.Json(results)));
		}

		public void requestPermission(Permission[] permissions, Action<PermissionRequest> onResult)
		{
			PermissionHandler.didRequestPermissionEvent += onResult;
			foreach (var p in permissions)
			{
				SollevikNative.Send<PermissionHandler>(h => h.DidRequestPermission(SollevikNative.Json(new PermissionRequest(p, true))));
			}
			SollevikNative.Send<PermissionHandler>(h => h.DidFinishRequestPermission(string.Empty));
		}
	}

	public class AuthorizationAndroidService : IAuthorizationService
	{
		private static void Listen(Action<Session> onSuccess, Action onCancel, Action<Error> onError)
		{
			AuthorizationHandler.didAuthorizeEvent += onSuccess;
			AuthorizationHandler.didCancelEvent += onCancel;
			AuthorizationHandler.didFailEvent += onError;
		}

		private static void Fail(int code, string message)
		{
			SollevikNative.Send<AuthorizationHandler>(h => h.DidFail(SollevikNative.ErrorJson(code, message)));
		}

		public void AuthorizeWithDevice(string lang, Action<Session> onSuccess, Action onCancel, Action<Error> onError)
		{
			Listen(onSuccess, onCancel, onError);
			Session session = SollevikNative.SignInDevice();
			SollevikNative.Send<AuthorizationHandler>(h => h.DidAuthorize(SollevikNative.Json(session)));
		}

		public void AuthorizeWithAccount(string lang, Action<Session> onSuccess, Action onCancel, Action<Error> onError)
		{
			Listen(onSuccess, onCancel, onError);
			Fail(Error.NOT_AUTHENTICATED, "account sign-in is not available");
		}

		public void AuthorizeWithCode(string code, string password, string lang, Action<Session> onSuccess, Action onCancel, Action<Error> onError)
		{
			AuthorizeWithCode(code, password, false, lang, onSuccess, onCancel, onError);
		}

		/// <summary>
		/// A code issued on the platform, with its password, moves the device to the account that
		/// issued it (an exclusive transfer uses the code up).
		/// </summary>
		public void AuthorizeWithCode(string code, string password, bool isExclusive, string lang, Action<Session> onSuccess, Action onCancel, Action<Error> onError)
		{
			Listen(onSuccess, onCancel, onError);
			KeyValuePair<string, string> entry;
			if (code == null || !SollevikNative.InheritCodes.TryGetValue(code, out entry) || entry.Value != password)
			{
				Fail(Error.INVALID_CREDENTIALS, "invalid code or password");
				return;
			}
			if (isExclusive) SollevikNative.InheritCodes.Remove(code);
			SollevikNative.StoreDevice(entry.Key, SollevikNative.NewSessionId(entry.Key));
			Session session = SollevikNative.SignInDevice();
			SollevikNative.Send<AuthorizationHandler>(h => h.DidAuthorize(SollevikNative.Json(session)));
		}

		/// <summary>The reset token the platform holds for the device's account is used up; the account is signed in anew.</summary>
		public void Reset(string resetToken, Action<Session> onSuccess, Action onCancel, Action<Error> onError)
		{
			Listen(onSuccess, onCancel, onError);
			Session current = SollevikNative.CurrentSession;
			string pending;
			if (current == null || !SollevikNative.ResetTokens.TryGetValue(current.Guid, out pending) || pending != resetToken)
			{
				Fail(Error.INVALID_ACCOUNT_RECOVERY_TOKEN, "invalid reset token");
				return;
			}
			SollevikNative.ResetTokens.Remove(current.Guid);
			SollevikNative.StoreDevice(current.Guid, SollevikNative.NewSessionId(current.Guid));
			Session session = SollevikNative.SignInDevice();
			SollevikNative.Send<AuthorizationHandler>(h => h.DidAuthorize(SollevikNative.Json(session)));
		}

		public void LoginByFacebook(string lang, Action<Session> onSuccess, Action onCancel, Action<Error> onError)
		{
			Listen(onSuccess, onCancel, onError);
			Fail(Error.INVALID_SNS_CREDENTIAL, "facebook sign-in is not available");
		}

		public void LoginByTwitter(string lang, Action<Session> onSuccess, Action onCancel, Action<Error> onError)
		{
			Listen(onSuccess, onCancel, onError);
			Fail(Error.INVALID_SNS_CREDENTIAL, "twitter sign-in is not available");
		}

		public void LoginByMailAddress(string lang, Action<Session> onSuccess, Action onCancel, Action<Error> onError)
		{
			Listen(onSuccess, onCancel, onError);
			Fail(Error.NOT_AUTHENTICATED, "mail sign-in is not available");
		}

		/// <summary>There is no settings page; it closes at once.</summary>
		public void AccountSetting(Action onSuccess, Action onCancel, Action<Error> onError)
		{
			AuthorizationHandler.didCloseAccountSettingEvent += onSuccess;
			AuthorizationHandler.didCancelEvent += onCancel;
			AuthorizationHandler.didFailEvent += onError;
			SollevikNative.Send<AuthorizationHandler>(h => h.DidCloseAccountSetting(string.Empty));
		}
	}

	public class AgeVerificationAndroidService : IAgeVerificationService
	{
		private static string Key()
		{
			Session session = SollevikNative.CurrentSession;
			return "sollevik.birthmonth." + (session != null ? session.Guid : string.Empty);
		}

		public void Verify(Action<AgeVerification> onVerified, Action onNotVerified, Action<Error> onError)
		{
			AgeVerificationHandler.didVerifyEvent += onVerified;
			AgeVerificationHandler.didNotVerifyEvent += onNotVerified;
			AgeVerificationHandler.didFailEvent += onError;
			string birthmonth = PlayerPrefs.GetString(Key(), string.Empty);
			if (string.IsNullOrEmpty(birthmonth))
			{
				SollevikNative.Send<AgeVerificationHandler>(h => h.DidNotVerify(string.Empty));
				return;
			}
			var model = new AgeVerification { Birthmonth = birthmonth };
			SollevikNative.Send<AgeVerificationHandler>(h => h.DidVerify(SollevikNative.Json(model)));
		}

		public void Register(string birthmonth, Action<AgeVerification> onSuccess, Action<Error> onError)
		{
			AgeVerificationHandler.didRegisterEvent += onSuccess;
			AgeVerificationHandler.didFailEvent += onError;
			PlayerPrefs.SetString(Key(), birthmonth);
			PlayerPrefs.Save();
			var model = new AgeVerification { Birthmonth = birthmonth };
			SollevikNative.Send<AgeVerificationHandler>(h => h.DidRegister(SollevikNative.Json(model)));
		}
	}

	/// <summary>Action log: written to the log, nothing is sent.</summary>
	public class ActionLogAndroidService : IActionLogService
	{
		private string userId;

		public SendableStatus Sendable { get { return SendableStatus.Yes; } }

		public void SetUserId(string userId) { this.userId = userId; }

		public void LogBoot() { Debug.Log("[Sollevik actlog] boot user=" + userId); }

		public void LogTap(string src, string dst) { Debug.Log("[Sollevik actlog] tap " + src + " -> " + dst); }

		public void LogEvent(string type, Dictionary<string, string> parameters)
		{
			var parts = new List<string>();
			if (parameters != null) foreach (var kv in parameters) parts.Add(kv.Key + "=" + kv.Value);
			Debug.Log("[Sollevik actlog] " + type + " " + string.Join(" ", parts.ToArray()));
		}
	}

	public class InheritCodeAndroidService : IInheritCodeService
	{
		public void CreateWithPassword(string password, Action<InheritCode> onSuccess, Action<Error> onError)
		{
			InheritCodeHandler.didCreateWithPasswordEvent += onSuccess;
			InheritCodeHandler.didFailEvent += onError;
			Session session = SollevikNative.CurrentSession;
			if (session == null)
			{
				SollevikNative.Send<InheritCodeHandler>(h => h.DidFail(SollevikNative.ErrorJson(Error.NOT_AUTHENTICATED, "not signed in")));
				return;
			}
			string code = Guid.NewGuid().ToString("N").Substring(0, 10).ToUpperInvariant();
			SollevikNative.InheritCodes[code] = new KeyValuePair<string, string>(session.Guid, password);
			var model = new InheritCode { Code = code, Available = true };
			SollevikNative.Send<InheritCodeHandler>(h => h.DidCreateWithPassword(SollevikNative.Json(model)));
		}

		public void UpdatePassword(string inhertCode, string password, Action<InheritCode> onSuccess, Action<Error> onError)
		{
			InheritCodeHandler.didResetPasswordEvent += onSuccess;
			InheritCodeHandler.didFailEvent += onError;
			KeyValuePair<string, string> entry;
			if (inhertCode == null || !SollevikNative.InheritCodes.TryGetValue(inhertCode, out entry))
			{
				SollevikNative.Send<InheritCodeHandler>(h => h.DidFail(SollevikNative.ErrorJson(Error.NOT_FOUND, "no such code")));
				return;
			}
			SollevikNative.InheritCodes[inhertCode] = new KeyValuePair<string, string>(entry.Key, password);
			var model = new InheritCode { Code = inhertCode, Available = true };
			SollevikNative.Send<InheritCodeHandler>(h => h.DidResetPassword(SollevikNative.Json(model)));
		}
	}
}
