/*
 * Reads the app version from the level config and the master, master-server, AB and revision
 * numbers from PlayerPrefs. It writes those numbers back when a boot check reports different
 * values. It also caches an access key derived from the AB number, and a change to that number
 * clears the cache so the next GetAbAccessKey call derives it again.
 */
using App.Core;
using App.Service;
using UnityEngine;

namespace App.Util
{
	/// <summary>
	/// バージョンを管理するクラス
	/// </summary>
	public class Versions
	{
		#region ProtectedConst.
		/// <summary>
		/// Prefsのキー Master
		/// </summary>
		protected const string PREF_KEY_MASTER = "version_master";

		/// <summary>
		/// Prefsのキー MasterServer
		/// </summary>
		protected const string PREF_KEY_MASTER_SERVER = "version_master_server";

		/// <summary>
		/// Prefsのキー AB
		/// </summary>
		protected const string PREF_KEY_AB = "version_ab";
		
		/// <summary>
		/// Prefsのキー Revision
		/// </summary>
		protected const string PREF_KEY_REVISION = "revision";

		#endregion

		#region StaticProperty.
		/// <summary>
		/// アプリバージョン.
		/// </summary>
		public static string App
		{
			get
			{
				return Core.Core.LevelConfig.appVersion;
			}
		}

		/// <summary>
		/// Master バージョン
		/// </summary>
		public static int Master
		{
			get
			{
				// PlayerPrefs.GetInt returns 0 for a missing key, so an unset version reads as 0.
				return PlayerPrefs.GetInt(PREF_KEY_MASTER);
			}
		}

		/// <summary>
		/// MasterServer バージョン
		/// </summary>
		public static int MasterServer
		{
			get
			{
				return PlayerPrefs.GetInt(PREF_KEY_MASTER_SERVER);
			}
		}

		/// <summary>
		/// AB バージョン
		/// </summary>
		public static int AB
		{
			get
			{
				return PlayerPrefs.GetInt(PREF_KEY_AB);
			}
		}

		/// <summary>
		/// Revision
		/// </summary>
		public static int Revision
		{
			get
			{
				return PlayerPrefs.GetInt(PREF_KEY_REVISION);
			}
		}
		#endregion

		#region StaticFunction.

		/// <summary>
		/// abアクセスキー取得
		/// </summary>
		/// <returns></returns>
		public static string GetAbAccessKey()
		{
			// A zero or negative AB number, including the 0 read for a missing key, gives an empty
			// key and nothing is cached.
			if (Versions.AB <= 0)
			{
				Debug.LogErrorFormat("AB version is not set or negative value : {0}", Versions.AB);
				return string.Empty;
			}
			if (string.IsNullOrEmpty(Versions.abAccessKey))
			{
				// The key is derived once per AB number and reused until
				// TryUpdateABVersionIfDiffOrEmpty clears it.
				Versions.abAccessKey = new KeyGenerator().GetAccessKey((uint)Versions.AB);
			}

			return Versions.abAccessKey;
		}
		#endregion

		#region StaticValue.

		/// <summary>
		/// 現在の ABアクセスキー
		/// </summary>
		private static string abAccessKey = string.Empty;

		/// <summary>
		/// [表示用]バージョン取得
		/// </summary>
		public static string DispAppVer = string.Empty;
		#endregion

		#region StaticFunction.

		/// <summary>
		/// PrefsにキーごとのVersionを設定する
		/// </summary>
		/// <param name="prefKey"></param>
		/// <param name="newVer"></param>
		/// <param name="isSave"></param>
		protected static bool TryUpdateVersionIfDiffOrEmpty(string prefKey, int newVer, bool isSave = true)
		{
			// Writes when the key is missing even if newVer is 0, so a stored 0 differs from no
			// value; returns true only when something was written.
			if (!PlayerPrefs.HasKey(prefKey) || (PlayerPrefs.GetInt(prefKey) != newVer))
			{
				PlayerPrefs.SetInt(prefKey, newVer);
				if (isSave)
				{
					// Flush writes PlayerPrefs to disk at once instead of waiting for the
					// application to quit.
					PlayerPrefs.Flush();
				}

				return true;
			}

			return false;
		}
		#endregion

		/// <summary>
		/// バージョンが合っているかの確認をし、違った場合バージョン情報を上書きする
		/// </summary>
		public static void TryUpdate(ResponseBootCheck rbc, bool isUpdatePrefs = true)
		{
			// Each call passes isSave true, so every changed key is flushed on its own, and the
			// flush below runs again when isUpdatePrefs is set. The master-server key is not
			// updated here.
			TryUpdateMasterVersionIfDiffOrEmpty(rbc.master_version, true);
			TryUpdateABVersionIfDiffOrEmpty(rbc.ab_version, true);
			TryUpdateRevisionIfDiffOrEmpty(rbc.revision, true);

			if (isUpdatePrefs)
			{
				PlayerPrefs.Flush();
			}
		}

		#region VersionComparison

		/// <summary>
		/// マスタを読み込んでいるかどうか
		/// </summary>
		public static bool TryUpdateMasterVersionIfDiffOrEmpty(int newVer, bool isSave = true)
		{
			return Versions.TryUpdateVersionIfDiffOrEmpty(Versions.PREF_KEY_MASTER, newVer, isSave);
		}

		/// <summary>
		/// ロジック用マスタを読み込んでいるかどうか
		/// </summary>
		public static bool TryUpdateMasterServerVersionIfDiffOrEmpty(int newVer, bool isSave = true)
		{
			return Versions.TryUpdateVersionIfDiffOrEmpty(Versions.PREF_KEY_MASTER_SERVER, newVer, isSave);
		}

		/// <summary>
		/// ABとマニフェストを読み込んでいるかどうか
		/// </summary>
		public static bool TryUpdateABVersionIfDiffOrEmpty(int newVer, bool isSave = true)
		{
			// ABのVersion情報は、この処理内でのみ変更が入るので一時変数をクリア
			if (Versions.TryUpdateVersionIfDiffOrEmpty(Versions.PREF_KEY_AB, newVer, isSave))
			{
				// Cleared only when the stored AB number actually changes, e.g. from 5 to 6; an
				// update that repeats 5 keeps the cached key.
				Versions.abAccessKey = string.Empty;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Revisionバージョンあってるかどうか
		/// </summary>
		public static bool TryUpdateRevisionIfDiffOrEmpty(int newVer, bool isSave = true)
		{
			return Versions.TryUpdateVersionIfDiffOrEmpty(Versions.PREF_KEY_REVISION, newVer, isSave);
		}
		#endregion
	}

}
