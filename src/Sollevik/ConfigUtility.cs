using UnityEngine;
using JsonFx;

namespace Sollevik
{
	/// <summary>
	/// Reads the SDK settings (application id, store, region, keys) from the SollevikConfig text
	/// asset in Resources, and derives the web API settings from them. A build without the asset
	/// gets the defaults of SdkConfig.
	/// </summary>
	public static class ConfigUtility
	{
		public const string SdkConfigResource = "SollevikConfig";
		public const string SdkRevision = "1.20.4";

		private static SdkConfig sdk;

		public static SdkConfig GetSdk()
		{
			if (sdk == null)
			{
				TextAsset asset = Resources.Load<TextAsset>(SdkConfigResource);
				if (asset != null && !string.IsNullOrEmpty(asset.text))
				{
					sdk = JsonReader.Deserialize<SdkConfig>(asset.text);
				}
				if (sdk == null)
				{
					sdk = new SdkConfig();
				}
			}
			// Callers get a copy, so a change they make does not alter the loaded settings.
			return (SdkConfig)sdk.Clone();
		}

		public static WebConfig GetWeb()
		{
			SdkConfig config = GetSdk();
			return new WebConfig {
				Region = config.Region ?? string.Empty,
				Platform = Application.platform == RuntimePlatform.IPhonePlayer ? "ios" : "android",
				Store = config.Store,
				SdkRevision = SdkRevision,
			};
		}
	}
}
