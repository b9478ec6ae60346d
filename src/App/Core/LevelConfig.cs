/*
 * Stores per-level settings, with one encrypted resource for each ConfigLevel named after the
 * level in lowercase. The parameterless Load first loads AppConfig to get buildLevel, then reads
 * that level's file. Load(level), GetPath and Save all take the name from GetFileName, so reading
 * and writing point at the same file.
 */
using JsonFx;
using System.IO;
using UnityEngine;

namespace App.Core
{
	public class LevelConfig
	{
		private const string FileExtension = ".txt";

		private const string PathRoot = "/AppConfig/Resources/";

		public const string DebugDomainCustomerKey = "DomainCustomer";

		private string domain = string.Empty;

		public bool useInGamePreview;

		public string appVersion = "1.0.0";

		public string resourceDomain = string.Empty;

		/// <summary>
		/// The JSON key "domain" lets the private field be written and read through this property.
		/// </summary>
		[JsonName("domain")]
		public string Domain
		{
			get
			{
				return domain;
			}
			set
			{
				domain = value;
			}
		}

		public static LevelConfig Load()
		{
			AppConfig appConfig = AppConfig.Load();
			// The level chosen depends entirely on the buildLevel stored in the setting resource.
			return Load(appConfig.buildLevel);
		}

		public static LevelConfig Load(ConfigLevel level)
		{
			TextAsset textAsset = Resources.Load<TextAsset>(GetFileName(level));
			if (textAsset == null)
			{
				// Returns defaults, such as appVersion "1.0.0" and empty domain strings.
				Debug.Log("File Not Exists. " + GetFileName(level));
				return new LevelConfig();
			}
			if (textAsset.text == null)
			{
				return new LevelConfig();
			}
			string encrypted = Cryptographer.Decrypt("YOUR_APP_KEY_PLACEHOLDER", textAsset.text);
			return JsonReader.Deserialize<LevelConfig>(encrypted);
		}

		public static string GetPath(ConfigLevel loadLevel)
		{
			string text = new FileInfo(Application.dataPath) + "/AppConfig/Resources/";
			return text + GetFileName(loadLevel) + ".txt";
		}

		public static string GetFileName(ConfigLevel loadLevel)
		{
			// For example, ConfigLevel.Local gives "local", so Load reads resource "local" and
			// GetPath ends in /AppConfig/Resources/local.txt.
			return loadLevel.ToString().ToLower();
		}

		public static void Save(ConfigLevel loadLevel, LevelConfig setting)
		{
			StreamWriter streamWriter = new StreamWriter(GetPath(loadLevel));
			string text = JsonWriter.Serialize(setting);
			streamWriter.WriteLine(Cryptographer.Encrypt("YOUR_APP_KEY_PLACEHOLDER", text));
			streamWriter.Close();
		}
	}
}
