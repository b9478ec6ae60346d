/*
 * Loads and saves the app-wide settings as an encrypted JSON text resource. Load reads the
 * "setting" TextAsset, passes its text to Cryptographer.Decrypt and deserializes it with JsonFx.
 * Save serializes, encrypts with the same key literal as AppKey, and writes to the file GetPath
 * names, so Load can read back what Save wrote.
 */
using JsonFx;
using System.IO;
using UnityEngine;

namespace App.Core
{
	public class AppConfig
	{
		private const string PathRoot = "/AppConfig/Resources/";

		private const string FileName = "setting";

		private const string Extension = ".txt";

		public const string AppKey = "YOUR_APP_KEY_PLACEHOLDER";

		private bool isDomainSSL;

		public const string DebugIsDomainSSLKey = "IsDomainSSL";

		public ConfigLevel buildLevel;

		public string appId = "sample";

		public string consumerKey = string.Empty;

		public string consumerSecret = string.Empty;

		public float syncIntervalSec = 180f;

		/// <summary>
		/// Names the JSON key "isDomainSSL" so the private backing field is written and read
		/// through this property.
		/// </summary>
		[JsonName("isDomainSSL")]
		public bool IsDomainSSL
		{
			get
			{
				return isDomainSSL;
			}
			set
			{
				isDomainSSL = value;
			}
		}

		public static AppConfig Load()
		{
			TextAsset textAsset = Resources.Load<TextAsset>("setting");
			// With no resource, the field defaults above apply, for example a syncIntervalSec of
			// 180.
			if (textAsset == null)
			{
				return new AppConfig();
			}
			AppConfig result = null;
			string text = Cryptographer.Decrypt("YOUR_APP_KEY_PLACEHOLDER", textAsset.text);
			// A null Decrypt result leaves result null, so callers can get null here instead of a
			// default instance.
			if (text != null)
			{
				result = JsonReader.Deserialize<AppConfig>(text);
			}
			return result;
		}

		public bool IsValidLevel()
		{
			// Only the Local level in a debug build fails; any other level, or Local in a
			// non-debug build, passes.
			if (buildLevel == ConfigLevel.Local && Debug.isDebugBuild)
			{
				Debug.LogError("Invalid Build Level!! Check for build setting And LevelConfig.");
				return false;
			}
			return true;
		}

		public static void Save(AppConfig setting)
		{
			// Save does nothing while the player is running, so it writes only from edit mode.
			if (Application.isPlaying)
			{
				return;
			}
			StreamWriter streamWriter = new StreamWriter(GetPath());
			string text = JsonWriter.Serialize(setting);
			streamWriter.WriteLine(Cryptographer.Encrypt("YOUR_APP_KEY_PLACEHOLDER", text));
			streamWriter.Close();
			// After each save, removes any PlayerPrefs entry stored under the DebugIsDomainSSLKey
			// name.
			PlayerPrefs.DeleteKey("IsDomainSSL");
			PlayerPrefs.Flush();
		}

		public static string GetPath()
		{
			// FileInfo's string form is the path it was built from, so this gives
			// Application.dataPath plus /AppConfig/Resources/setting.txt, the file Load asks
			// Resources for as "setting".
			string text = new FileInfo(Application.dataPath) + "/AppConfig/Resources/";
			return text + "setting" + ".txt";
		}
	}
}
