/*
 * Holds float effect settings and moves them to and from the encrypted "effect" text resource. It
 * follows AppConfig's path: decrypt then deserialize on Load, serialize then encrypt on Save. If
 * the resource is missing or has no text, Load returns a new instance, so the field defaults below
 * are used.
 */
using JsonFx;
using System.IO;
using UnityEngine;

namespace App.Core
{
	public class EffectConfig
	{
		private const string FileName = "effect";

		private const string FileExtention = ".txt";

		private const string PathRoot = "/AppConfig/Resources/";

		public float titleWait = 2f;

		public float titleButtonWait = 2.5f;

		public float warningFadeinWait = 1.5f;

		public float warningFadeoutWait = 1.5f;

		public float warningFadeoutDelay = 2.5f;

		public float logoFadeinWait = 1.5f;

		public float logoFadeinDelay = 1f;

		public float logoFadeoutWait = 1.5f;

		public float logoFadeoutDelay = 1.5f;

		public float logoAfterWait = 1f;

		public float logo45thFadeinWait = 1.5f;

		public float logo45thFadeoutWait = 1.5f;

		public float broadcastAnimateBaseTime = 5f;

		public static string GetPath()
		{
			// Resolves to Application.dataPath plus /AppConfig/Resources/effect.txt, which matches
			// the "effect" name Load passes to Resources.
			string text = new FileInfo(Application.dataPath) + "/AppConfig/Resources/";
			return text + "effect" + ".txt";
		}

		public static EffectConfig Load()
		{
			TextAsset textAsset = Resources.Load<TextAsset>("effect");
			if (textAsset == null)
			{
				// Logs the editor path where the file is expected, then falls back to defaults; a
				// null text at the next check also falls back, but without a log.
				Debug.Log("File Not Exists. " + GetPath());
				return new EffectConfig();
			}
			if (textAsset.text == null)
			{
				return new EffectConfig();
			}
			string encrypted = Cryptographer.Decrypt("YOUR_APP_KEY_PLACEHOLDER", textAsset.text);
			return JsonReader.Deserialize<EffectConfig>(encrypted);
		}

		public static void Save(EffectConfig config)
		{
			// Unlike AppConfig.Save there is no Application.isPlaying check, so this writes
			// whenever it is called.
			StreamWriter streamWriter = new StreamWriter(GetPath());
			string text = JsonWriter.Serialize(config);
			streamWriter.WriteLine(Cryptographer.Encrypt("YOUR_APP_KEY_PLACEHOLDER", text));
			streamWriter.Close();
		}
	}
}
