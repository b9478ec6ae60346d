/*
 * Builds resource URLs from the configured domain, version access keys and a platform folder name,
 * and derives effect folder names from underscore-separated asset names. All joins go through
 * Combine, which uses forward slashes.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Path管理クラス
/// </summary>
public class PathManager
{
	private const char assetDeliChar = '_';

	/// <summary>
	/// 指定されたパスを合成する.
	/// </summary>
	/// <param name="s1">リソースパス</param>
	/// <param name="s2">結合するパス</param>
	/// <returns>結合したパス</returns>
	public static string Combine(string s1, string s2)
	{
		if (string.IsNullOrEmpty(s1))
		{
			// An empty or null base returns the second part unchanged.
			return s2;
		}
		char[] trimChars = { '/', '\\' };
		// Only trailing slashes of the first part are trimmed: Combine("a/", "b") gives "a/b", but
		// Combine("a", "/b") gives "a//b".
		return s1.TrimEnd(trimChars) + '/' + s2;
	}

	/// <summary>
	/// リソースURLを取得する.
	/// </summary>
	/// <returns></returns>
	public static string GetResourceURL()
	{

		return "https://" + App.Core.Core.LevelConfig.resourceDomain;

	}



	/// <summary>
	/// リソースダウンロード用ベースURLを取得する.
	/// </summary>
	/// <returns>ダウンロード用ベースURL</returns>
	public static string GetBaseDownloadingURL ()
	{

		string url = Combine (GetResourceURL (), "asset");


		// リソースのバージョン情報をURLに加える
		url = Combine (url, App.Util.Versions.GetAbAccessKey ());

		// 選択したプラットフォームものバージョンをURLに加える
		url = Combine (url, GetSelectedPlatform () + "/");

		return url;
	}

	/// <summary>
	/// サウンド用ベースURLを取得する.
	/// </summary>
	/// <returns>ダウンロード用ベースURL</returns>
	public static string GetSoundURL ()
	{
		string url = GetResourceURL ();
		url = Combine (url, "asset");
		// リソースのバージョン情報をURLに加える
		url = Combine (url, App.Util.Versions.GetAbAccessKey ());
		// サウンドフォルダをURLに追加
		url = Combine (url, "Common");
		url = Combine (url, "Sounds");
		return url;
	}

	public static string GetBannerURL()
	{
		return Combine (GetResourceURL (), "banner");
	}

	/// <summary>
	/// ガシャバナー用ベースURLを取得する.
	/// </summary>
	/// <returns>ダウンロード用ベースURL</returns>
	public static string GetGashaBannerURL ()
	{
		return Combine (GetResourceURL (), "gasha/banner");
	}

	/// <summary>
	/// マスターデータダウンロード用ベースURLを取得する.
	/// </summary>
	/// <returns>ダウンロード用ベースURL</returns>
	public static string GetMasterDownloadingURL()
	{
		// Unlike the asset URLs, the key here comes from KeyGenerator with the master data
		// version, and the folder is "<platform>Master/".
		string url = Combine(GetResourceURL(), "masterasset");

		// リソースのバージョン情報をURLに加える
		url = Combine(url, new KeyGenerator().GetAccessKey((uint)App.Util.Versions.Master));

		// 選択したプラットフォームものバージョンをURLに加える
		url = Combine(url, GetSelectedPlatform() + "Master/");

		return url;
	}

	/// <summary>
	/// 現在選択しているプラットフォームの識別子を取得する.
	/// </summary>
	/// <returns>プラットフォーム識別子</returns>
	public static string GetSelectedPlatform()
	{
        var platform = string.Empty;
		platform = GetPlatformFolderForAssetBundles(Application.platform);
        return platform;
	}

	private static string GetPlatformFolderForAssetBundles(RuntimePlatform platform)
    {
		switch (platform)
        {
			case RuntimePlatform.Android:
				return "Android";
			case RuntimePlatform.IPhonePlayer:
				return "iOS";
			case RuntimePlatform.WindowsWebPlayer:
			case RuntimePlatform.OSXWebPlayer:
				return "WebPlayer";
			case RuntimePlatform.WindowsPlayer:
				return "Windows";
			case RuntimePlatform.OSXPlayer:
				return "OSX";
			default:
				// Any other runtime platform gives null, and callers that append "/" then get just
				// "/".
				return null;
		}
	}

	/// <summary>
	/// EffectObjectのディレクトリの名前を算出。
	/// "BT_52001"などのフォーマットが前提
	/// </summary>
	/// <param name="effectObjectName">EffectObjectの名前</param>
	/// <returns>EffectObjectのディレクトリ名。</returns>
	public static string ConvertEffectObjectToDirName(string effectObjectName)
	{
		var split = effectObjectName.Split(assetDeliChar);
		// Drops the last underscore segment: "BT_52001" gives "BT", and a name without '_' is
		// returned unchanged.
		return split.Length > 1 ? string.Join(assetDeliChar.ToString(), split.Take(split.Length - 1).ToArray()) : effectObjectName;
	}

	/// <summary>
	/// Effectのディレクトリの名前を算出。
	/// "BT_52001_1"のフォーマットが前提
	/// </summary>
	/// <param name="effectPrefabName">効果のPrefabの名前</param>
	/// <returns>Effectのディレクトリの名前</returns>
	public static string ConvertEffectPrefabToDirName(string effectPrefabName)
	{
		var split = effectPrefabName.Split(assetDeliChar);
		var lastSequenceNumberIndex = -1;
		// Scans from the end for the last segment made only of digits; "BT_52001_1_fx" gives
		// "BT_52001_1", and a name with no numeric segment is returned unchanged.
		for (var i = split.Length - 1; i >= 0; i--)
		{
			var splitted = split[i];
			if (!Regex.IsMatch(splitted, "^\\d{1,}$")) continue;
			lastSequenceNumberIndex = i;
			break;
		}
		return lastSequenceNumberIndex != -1 ? string.Join(assetDeliChar.ToString(), split.Take(lastSequenceNumberIndex + 1).ToArray()) : effectPrefabName;
	}
}
