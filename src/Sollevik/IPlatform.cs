using System;

namespace Sollevik
{
	/// <summary>
	/// Device permissions; NONE is 0 and the rest follow in order.
	/// </summary>
	public enum Permission
	{
		NONE = 0,
		READ_PHONE_STATE,
		READ_CONTACTS,
		WRITE_CONTACTS,
		WRITE_EXTERNAL_STORAGE,
		READ_EXTERNAL_STORAGE,
		CAMERA,
		/// <summary>
		/// GetGuid returns a new id meant to identify the device.
		/// </summary>
		PERSISTENT_ACTIVITY,
		WAKE_LOCK,
	}

	/// <summary>
	/// プラットフォーム
	/// </summary>
	public interface IPlatform
	{
		/// <summary>
		/// C++SDKのInitializeを呼ぶ
		/// </summary>
		void Init();

		/// <summary>
		/// セッション取得
		/// </summary>
		/// <returns>セッション</returns>
		Session GetSession();

		/// <summary>
		/// 端末を識別するための新規IDを取得
		/// </summary>
		/// <returns>端末を識別する新規ID</returns>
		string GetGuid();

		/// <summary>
		/// Language
		/// </summary>
		/// <returns></returns>
		string GetLanguage();

		/// <summary>
		/// Store
		/// </summary>
		/// <returns></returns>
		string GetStore();

		/// <summary>
		/// AppVersion
		/// </summary>
		/// <returns></returns>
		string GetAppVersion();

		/// <summary>
		/// Country
		/// </summary>
		/// <returns></returns>
		string GetCountry();

		/// <summary>
		/// hasPermission checks several permissions and returns all results; requestPermission
		/// reports one result per callback.
		/// </summary>
		void hasPermission( Permission[] permission, Action<PermissionRequest[]> onResult );
		void requestPermission( Permission[] permissions, Action<PermissionRequest> onResult );
	}
}
