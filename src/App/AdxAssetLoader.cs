/*
 * Downloads sound zip archives named in a tab-separated check list, verifies each zip's CRC32
 * against that list, extracts it under the persistent-data "Sounds" folder and saves an
 * AdxPlayData JSON "FileInfo.txt" beside the extracted files. DownloadCrcChekList fetches the
 * list, writes it to CheckList.txt and parses it into static CRC and size dictionaries shared by
 * every instance; IsCached and SubDownload parse the saved file instead when those dictionaries
 * are still null. SubDownload either reports a cached result whose recorded zip CRC still matches
 * the list and whose .acb file exists, or downloads, verifies and extracts, then reports through
 * the callbacks held in AdxAssetLoadData. Awake must run before any path is built, because it sets
 * the export root.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using App.Core;
using Communication.IO.Tools;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using JsonFx;
using UnityEngine;

namespace App
{
	public class AdxAssetLoader : MonoBehaviour
	{
		/// <summary>
		/// Static so the static IsCached can build paths too; it stays null until some instance's
		/// Awake has run.
		/// </summary>
		private static string exportPath = null;
		private void Awake()
		{
			exportPath = Application.persistentDataPath + "/Sounds";
		}

		public void ClearCacheFile()
		{

			// Paired with ResetInitialized so the next Initialize call downloads the check list
			// again instead of returning early.
			DirectoryUtil.DeleteDirectory(exportPath);

			ResetInitialized();
		}

		public void ResetInitialized()
		{
			IsInitialized = false;
		}

		/// <summary>
		/// Keyed by the zip path relative to the sound root, including ".zip"; values are the CRC
		/// text exactly as written in the list. Null until the list is downloaded or read from
		/// disk.
		/// </summary>
		private static IDictionary<string, string> crcCheckList;
		public IDictionary<string, string> GetCrcCheckList()
		{
			return crcCheckList;
		}

		/// <summary>
		/// Same keys as crcCheckList; values come from the list's third column, or 0 when a row has
		/// only two columns.
		/// </summary>
		private static IDictionary<string, long> sizeList;
		public IDictionary<string, long> GetSizeList()
		{
			return sizeList;
		}

		public bool DownloadCrcCheckListComplete { get; set; }
		public static bool IsInitialized { get; private set; }
		/// <summary>
		/// Returns at once after a successful run. Otherwise it downloads the list and sets
		/// IsInitialized only when CheckList.txt exists afterwards, which also holds for a copy
		/// left by an earlier run when this download failed.
		/// </summary>
		public IEnumerator Initialize()
		{
			if (IsInitialized)
			{
				yield break;
			}

			yield return DownloadCrcChekList();

			var checkListPath = PathManager.Combine(exportPath, "CheckList.txt");
			if (File.Exists(checkListPath)) {
				IsInitialized = true;
			}
		}

		private string ConvertLocalPath(string path)
		{
			var convertedPath = path;

			return convertedPath;
		}

		private bool IsEnableFile(string path)
		{
			// Skips macOS and Windows folder metadata and Unity .meta files; Contains matches
			// anywhere in the path, so every entry under a "__MACOSX" folder is skipped as well.
			if (path.Contains("__MACOSX") || path.Contains(".DS_Store") || path.Contains("Thumbs.db") || path.EndsWith(".meta")) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Each line is "path&lt;TAB&gt;crc[&lt;TAB&gt;size]"; lines with fewer than two columns or
		/// a blank first column are skipped. For "bgm/a.zip\t1A2B3C4D\t1024" the key is "bgm/a.zip"
		/// and the value "1A2B3C4D". A repeated path makes Dictionary.Add throw ArgumentException,
		/// and the key is used untrimmed.
		/// </summary>
		public static IDictionary<string, string> CreateCheckList(string data)
		{
			data = data.Replace ("\r\n", "\n"); // CRLF -> LF

			var lines = data.Split('\n');
			IDictionary<string, string> checkList = new Dictionary<string, string> ();
			foreach (var line in lines) {
				var cols = line.Split('\t');
				if (cols.Length >= 2 && cols[0].Trim() != string.Empty) {
					checkList.Add (cols[0], cols[1]);
				}
			}

			return checkList;
		}

		/// <summary>
		/// Reads the same rows as CreateCheckList; "bgm/a.zip\t1A2B3C4D\t1024" gives 1024, a
		/// two-column row gives 0. long.Parse throws FormatException when the third column is not a
		/// number.
		/// </summary>
		public static IDictionary<string, long> CreateSizeList(string data)
		{
			data = data.Replace("\r\n", "\n"); // CRLF -> LF

			var lines = data.Split('\n');
			IDictionary<string, long> sizeList = new Dictionary<string, long>();
			foreach (var line in lines)
			{
				// FilePath データサイズ圧縮状態
				var cols = line.Split('\t');
				if (cols.Length >= 2 && cols[0].Trim() != string.Empty)
				{
					if (cols.Length >= 3)
					{
						sizeList.Add(cols[0], long.Parse(cols[2]));
					}
					else
					{
						sizeList.Add(cols[0], 0);
					}
				}
			}

			return sizeList;
		}

		/// <summary>
		/// Returns false when the path is missing from the list. Otherwise it formats the CRC32 of
		/// the bytes as eight zero-padded hex digits and compares them ignoring case, so a code of
		/// 0x1A2B gives "00001A2B", which matches a list entry of "00001a2b".
		/// </summary>
		private bool CheckCrc(byte[] rawBytes, string checkPath, IDictionary<string, string> checkList)
		{
			if (!checkList.ContainsKey(checkPath)) {
				return false;
			}

			var crc = checkList[checkPath];

			var crcTool = new CRCTool();
			crcTool.Init(CRCTool.CRCCode.CRC32);
			var code = crcTool.crctablefast(rawBytes);
			var hex = string.Format("{0:X8}", code);
			if (crc.Equals(hex, StringComparison.OrdinalIgnoreCase)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Makes the same cache decision as SubDownload without touching the network. The argument
		/// includes ".zip": "bgm/title.zip" reads &lt;export root&gt;/bgm/title/FileInfo.txt. When
		/// that file exists, the check list must already be loaded or be present on disk.
		/// </summary>
		public static bool IsCached(string zipRelativePath) {
			var subDirName = PathManager.Combine(Path.GetDirectoryName(zipRelativePath), Path.GetFileNameWithoutExtension(zipRelativePath));
			var exportedPath = PathManager.Combine(exportPath, subDirName);
			var adxFileInfo = PathManager.Combine(exportedPath, "FileInfo.txt");

			var adxPlayData = new AdxPlayData();

			if (File.Exists(adxFileInfo))
			{
				using (StreamReader sr = new StreamReader(adxFileInfo))
				{
					adxPlayData = JsonReader.Deserialize<AdxPlayData>(sr.ReadToEnd());
				}

				// CheckList をキャッシュ化する
				var checkListPath = PathManager.Combine(exportPath, "CheckList.txt");
				var existedCurretCheckList = File.Exists(checkListPath);
				// The list is read from disk only once; after that, only DownloadCrcChekList
				// replaces it.
				if (existedCurretCheckList && crcCheckList == null)
				{
					crcCheckList = CreateCheckList(File.ReadAllText(checkListPath));
					sizeList = CreateSizeList(File.ReadAllText(checkListPath));
				}

				if (crcCheckList.ContainsKey(zipRelativePath))
				{
					var currentZipCrc = adxPlayData.ZipCrc;
					var zipCrc = crcCheckList[zipRelativePath];

					// ZipCrc is copied from the check list at extraction time, so a changed list
					// entry marks the cache as stale. The .acb file must also still exist.
					if (currentZipCrc.CompareTo(zipCrc) == 0 && File.Exists(adxPlayData.AcbFilePath()))
					{
						// 成功時は通信を止める
						return true;
					}
				}
			}

			return false;
		}

		protected string GetErrMsg(AdxAssetLoadData loadData, string title)
		{
			// The message is the title on its first line, followed by a line naming the requested
			// path without extension.
			var ret = title + "\n";
			ret += string.Format("[AdxZipRelativeWithoutExt:{0}]\n", loadData.AdxZipRelativeWithoutExt);

			return ret;
		}

		protected void DownloadAndLoadAdxAssetSuccessAction(AdxAssetLoadData loadData, AdxPlayData adxPlayData)
		{
			// Status is set before the callback runs, so the callback already sees Loaded.
			loadData.AdxPlayData = adxPlayData;
			loadData.Status = AssetLoadStatus.Loaded;
			if (loadData.DownloadAndLoadAdxAssetSuccessCallback != null)
			{
				loadData.DownloadAndLoadAdxAssetSuccessCallback(loadData.AdxPlayData);
			}
		}

		protected void DownloadAndLoadAdxAssetFailureAction(AdxAssetLoadData loadData, string title)
		{
			loadData.Status = AssetLoadStatus.LoadError;
			var message = GetErrMsg(loadData, title);
			loadData.ErrorMessage = message;
			if (loadData.DownloadAndLoadAdxAssetFailureCallback != null)
			{
				loadData.DownloadAndLoadAdxAssetFailureCallback(message);
			}
		}


		/// <summary>
		/// Coroutine form for callers that yield until the load finishes; the path is passed
		/// without ".zip", because SubDownload appends it.
		/// </summary>
		public IEnumerator SubDownload(string zipRelativePath, bool useCache, Action<AdxPlayData> loadSuccess, Action<string> loadFailure)
		{
			var adxAssetLoadData = this.CreateLoadData(zipRelativePath, useCache, loadSuccess, loadFailure);
			yield return SubDownload(adxAssetLoadData);
		}

		private string GetCrcCheckListUrl()
		{
			var checkListUrl = PathManager.GetSoundURL();
			checkListUrl = PathManager.Combine(checkListUrl, "CheckList.txt");
			// Gives "<sound base URL>/CheckList.txt" plus the revision query parameter.
			checkListUrl = Singleton<NetManager>.Instance.GerUrlWithRevision(checkListUrl);

			return checkListUrl;
		}

		/// <summary>
		/// On an empty or failed download, it reports failure only when load data is given and
		/// leaves the static lists as they were. Otherwise it saves the text first and then
		/// replaces both static lists with the parsed result.
		/// </summary>
		public IEnumerator DownloadCrcChekList(AdxAssetLoadData adxAssetLoadData = null)
		{
			// Stays empty when the request fails, because DownloadInnerRoutine skips the success
			// callback on error.
			string result = string.Empty;
			yield return StartCoroutine(DownloadInnerRoutine(this.GetCrcCheckListUrl(), www =>
			{
				result = www.text;
			}));

			if (string.IsNullOrEmpty(result))
			{
				if (adxAssetLoadData != null)
				{
					DownloadAndLoadAdxAssetFailureAction(adxAssetLoadData, "Check list download error.");
				}
				yield break;
			}

			var checkListPath = PathManager.Combine(exportPath, "CheckList.txt");

			var dirPath = Path.GetDirectoryName(checkListPath);
			if (!Directory.Exists(dirPath))
			{
				CreateExportDirectory(dirPath);
			}

			// File.CreateText overwrites any earlier CheckList.txt.
			using (var sw = File.CreateText(checkListPath))
			{
				sw.Write(result);
			}

			if (!File.Exists(checkListPath))
			{
				if (adxAssetLoadData != null)
				{
					DownloadAndLoadAdxAssetFailureAction(adxAssetLoadData, "Check list save error");
				}
				yield break;
			}

			// If parsing throws here (a repeated path or a non-numeric size), the new file is
			// already on disk but the in-memory lists still hold their earlier contents.
			crcCheckList = CreateCheckList(result);
			sizeList = CreateSizeList(result);
		}

		/// <summary>
		/// retry counts CRC-failure restarts of this whole routine, starting at 0.
		/// </summary>
		public IEnumerator SubDownload(AdxAssetLoadData adxAssetLoadData, int retry = 0)
		{
			// For "bgm/title" this gives the zip "bgm/title.zip", the cue name "title" and the
			// folder <export root>/bgm/title.
			var zipRelativePath = adxAssetLoadData.AdxZipRelativeWithoutExt + ".zip";
			var cueName = Path.GetFileNameWithoutExtension(zipRelativePath);

			var subDirName = PathManager.Combine(Path.GetDirectoryName(zipRelativePath), Path.GetFileNameWithoutExtension(zipRelativePath));
			var exportedPath = PathManager.Combine(exportPath, subDirName);
			var adxFileInfo = PathManager.Combine(exportedPath, "FileInfo.txt");

			var adxPlayData = new AdxPlayData();

			// UseCache makes this an offline lookup: it reports either the cached data or a "No
			// cache" failure, and no download is attempted.
			if (adxAssetLoadData.UseCache)
			{
				adxPlayData = this.TryGetWithCache(adxAssetLoadData, adxFileInfo);
				if (adxPlayData != null)
				{
					DownloadAndLoadAdxAssetSuccessAction(adxAssetLoadData, adxPlayData);
				}
				else
				{
					DownloadAndLoadAdxAssetFailureAction(adxAssetLoadData, "No cache");
				}

				yield break;
			}

			if (!Directory.Exists(exportedPath))
			{
				CreateExportDirectory(exportedPath);
			}

			// キャッシュ済ならそれを返す。
			var checkListPath = PathManager.Combine(exportPath, "CheckList.txt");
			var existedCurretCheckList = File.Exists(checkListPath);
			if (existedCurretCheckList && crcCheckList == null) {
				crcCheckList = CreateCheckList (File.ReadAllText (checkListPath));
				sizeList = CreateSizeList(File.ReadAllText(checkListPath));
			}

			// Only JSON errors are caught; a corrupt FileInfo.txt is removed and control falls
			// through to a fresh download.
			try
			{
				if (File.Exists(adxFileInfo))
				{
					using (StreamReader sr = new StreamReader(adxFileInfo))
					{
						adxPlayData = JsonReader.Deserialize<AdxPlayData>(sr.ReadToEnd());
					}

					// Needs crcCheckList to be loaded at this point, either earlier or from
					// CheckList.txt just above.
					if (crcCheckList.ContainsKey(zipRelativePath))
					{
						var currentZipCrc = adxPlayData.ZipCrc;
						var zipCrc = crcCheckList[zipRelativePath];

						if (currentZipCrc.CompareTo(zipCrc) == 0 && File.Exists(adxPlayData.AcbFilePath()))
						{
							// 成功時は通信を止める
							DownloadAndLoadAdxAssetSuccessAction(adxAssetLoadData, adxPlayData);

							yield break;
						}
					}
					else
					{
						//チェックリストに存在しなければファイルを削除し
						//ダウンロード完了ではなく、失敗で処理を返す
						DownloadAndLoadAdxAssetFailureAction(adxAssetLoadData, "not exist in checklist");
						// Removes the extracted folder of an asset that the list no longer names,
						// so it is not found as a cache again.
						Directory.Delete(exportedPath, true);
						yield break;
					}
				}
			}
			catch (JsonDeserializationException)
			{
				// adxPlayData keeps the empty instance created above, and the download below fills
				// it in.
				File.Delete(adxFileInfo);
			}

			var zipFileUrl = PathManager.GetSoundURL();
			zipFileUrl = PathManager.Combine(zipFileUrl, zipRelativePath);
			zipFileUrl = Singleton<NetManager>.Instance.GerUrlWithRevision(zipFileUrl);
			byte[] zipResult = null;
			yield return StartCoroutine(DownloadInnerRoutine(zipFileUrl, (WWW www) =>
			{
				zipResult = www.bytes;
			}));

			// The success callback runs only for requests without an error; the CRC check below
			// catches bad data.
			if (zipResult == null)
			{
				// エラーログを流して、通信終了
				DownloadAndLoadAdxAssetFailureAction(adxAssetLoadData, "Zip download error." + zipFileUrl);
				yield break;
			}

			// A path missing from the list also fails here. With DownloadRetryMax at 1, one
			// restarted run is started without being awaited, so this run ends at once and the
			// restart reports the outcome; a second mismatch reports "CRC Check error.".
			if (!CheckCrc(zipResult, zipRelativePath, crcCheckList))
			{
				if (retry < DownloadRetryMax)
				{
					retry++;
					StartCoroutine(SubDownload(adxAssetLoadData, retry));
				}
				else
				{
                    // エラーログを流して、通信終了
                    DownloadAndLoadAdxAssetFailureAction(adxAssetLoadData, "CRC Check error.");
				}
				yield break;
			}

			var extractErr = false;
			var extractNum = 0u;
			adxPlayData.TargetDir = exportedPath;
			adxPlayData.CueName = cueName;
			// Safe to index here, because CheckCrc returned true only for a path present in the
			// list.
			adxPlayData.ZipCrc = crcCheckList[zipRelativePath];

			// Entries are extracted into the parent of the asset folder, so they are expected to
			// begin with the zip's own name: for "bgm/title.zip", the entry "title/title.acb"
			// lands in <export root>/bgm/title/title.acb.
			var zipExportPath = Path.GetFullPath(PathManager.Combine(exportedPath, "../"));
			ZipFile zf = null;
			try {
				MemoryStream ms = new MemoryStream (zipResult, false);
				zf = new ZipFile (ms);
				foreach (ZipEntry zipEntry in zf) {
					// Counts every entry, including folders and skipped files, so "extract file
					// zero" is reported only for an archive with no entries.
					extractNum++;
					if (!zipEntry.IsFile) {
						continue;
					}

					var entryFileName = zipEntry.Name;

					if (!IsEnableFile(entryFileName)) {
						continue;
					}

					string fullZipToPath = Path.GetFullPath (Path.Combine (zipExportPath, entryFileName));
					// Skips entries that resolve outside the extraction root, such as names
					// containing "../".
					if (!IsInsideDirectory(zipExportPath, fullZipToPath)) {
						continue;
					}

					byte[] buffer = new byte[4096];	// 4K is optimum
					Stream zipStream = zf.GetInputStream (zipEntry);
					string directoryName = Path.GetDirectoryName (fullZipToPath);
					if (directoryName.Length > 0) {
						Directory.CreateDirectory (directoryName);
					}
					using (var writer = File.Create(fullZipToPath)) {
						StreamUtils.Copy (zipStream, writer, buffer);
					}

					// When several .acb or .awb entries exist, the last one extracted sets the
					// recorded names.
					if (entryFileName.EndsWith(".acb"))
					{
						adxPlayData.AcbFileName = Path.GetFileName(entryFileName);
						adxPlayData.CueSheetName = Path.GetFileNameWithoutExtension(entryFileName);
					}

					if (entryFileName.EndsWith(".awb"))
					{
						adxPlayData.AwbFileName = Path.GetFileName(entryFileName);
					}
				}
			} finally {
				if (zf != null) {
					zf.IsStreamOwner = true; // Makes close also shut the underlying stream
					zf.Close(); // Ensure we release resources
					zf = null;
				}
			}

			// Success requires <zip name>.acb directly inside the asset folder, whatever
			// AcbFileName was recorded.
			var checkFile = PathManager.Combine(exportedPath, Path.GetFileNameWithoutExtension(zipRelativePath) + ".acb");
			if (!File.Exists(checkFile))
			{
				extractErr = true;
			}

			// ファイル情報保存
			using (var sw = new StreamWriter(adxFileInfo))
			{
				// FileInfo.txt is written even when extraction failed; a later cache check still
				// requires the recorded .acb to exist.
				var json = JsonWriter.Serialize(adxPlayData);
				sw.Write(json);
			}

			// An extraction error takes precedence over the zero-entry case.
			if (extractErr)
			{
				DownloadAndLoadAdxAssetFailureAction(adxAssetLoadData, "extract err.");
			}
			else if (extractNum == 0)
			{
				DownloadAndLoadAdxAssetFailureAction(adxAssetLoadData, "extract file zero.");
			}
			else
			{
				DownloadAndLoadAdxAssetSuccessAction(adxAssetLoadData, adxPlayData);
			}
		}

		/// <summary>
		/// Allows at most two downloads of one zip per SubDownload request: the first try and one
		/// retry.
		/// </summary>
		private const int DownloadRetryMax = 1;

		public void Download(string zipRelativePath, bool useCache, Action<AdxPlayData> loadSuccess, Action<string> loadFailure)
		{
			var adxAssetLoadData = this.CreateLoadData(zipRelativePath, useCache, loadSuccess, loadFailure);
			// Fire-and-forget; results arrive only through the callbacks.
			StartCoroutine(SubDownload(adxAssetLoadData));
		}


		/// <summary>
		/// The path is stored as given and treated as lacking ".zip", which SubDownload appends.
		/// </summary>
		public AdxAssetLoadData CreateLoadData(string zipRelativePath, bool useCache, Action<AdxPlayData> loadSuccess, Action<string> loadFailure)
		{
			return new AdxAssetLoadData {
				AdxZipRelativeWithoutExt = zipRelativePath,
				UseCache = useCache,
				DownloadAndLoadAdxAssetSuccessCallback = loadSuccess,
				DownloadAndLoadAdxAssetFailureCallback = loadFailure
			};
		}

		public void Download(AdxAssetLoadData adxAssetLoadData)
		{
			StartCoroutine(SubDownload(adxAssetLoadData));
		}

		public void DownloadRiderSp(string zipFileName, bool useCache, Action<AdxPlayData> loadSuccess, Action<string> loadFailure)
		{
			// The relative path comes from AdxZipPathManager; the rest matches Download.
			var zipRelativePath = AdxZipPathManager.GetRiderSp(zipFileName);
			Download(zipRelativePath, useCache, loadSuccess, loadFailure);
		}

		public void DownloadRiderTrans(string zipFileName, bool useCache, Action<AdxPlayData> loadSuccess, Action<string> loadFailure)
		{
			var zipRelativePath = AdxZipPathManager.GetRiderTrans(zipFileName);
			Download(zipRelativePath, useCache, loadSuccess, loadFailure);
		}

		public string GetCheckListPath()
		{
			return PathManager.Combine (exportPath, "CheckList.txt");
		}

		// ローカルキャッシュが有効な場合のみAdxPlayDataを返す
		public AdxPlayData TryGetWithCache(AdxAssetLoadData adxAssetLoadData, string adxFileInfo)
		{
			// Returns null when FileInfo.txt is missing, when its .acb file is missing, or when
			// its JSON is corrupt (the file is then deleted). It does not compare the stored CRC
			// with the check list.
			AdxPlayData adxPlayData = null;

			if (File.Exists(adxFileInfo))
			{
				try {
					using (StreamReader sr = new StreamReader (adxFileInfo)) {
						adxPlayData = JsonReader.Deserialize<AdxPlayData> (sr.ReadToEnd ());
					}

					if (File.Exists(adxPlayData.AcbFilePath ()))
					{
						return adxPlayData;
					}
				}
				catch (JsonDeserializationException)
				{
					File.Delete(adxFileInfo);
                    return null;
				}
			}

			return null;
		}

		private static bool IsInsideDirectory(string baseDir, string path)
		{
			var fullBase = Path.GetFullPath(baseDir);
			// A trailing separator is added so that a sibling such as "/a/bc" is not accepted as
			// inside "/a/b".
			if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()) && !fullBase.EndsWith(Path.AltDirectorySeparatorChar.ToString())) {
				fullBase += Path.DirectorySeparatorChar;
			}
			return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.Ordinal);
		}

		private void CreateExportDirectory(string path) {
			try {
				// Failure is only recorded as a breadcrumb, and the caller continues; later writes
				// into that folder may then throw.
				Directory.CreateDirectory (path);
			} catch (Exception e) {
				SmartBeat.SmartBeat.leaveBreadcrumb ("Failure Directory.CreateDirectory : " + e.Message);
			}
		}


		public static Func<WWW, IEnumerator> CommonDownloadRoutine = null;
		/// <summary>
		/// Checks isDone once per frame. The WWW is disposed right after OnSuccess returns, so
		/// callbacks copy text or bytes out before then.
		/// </summary>
		private IEnumerator DownloadInnerRoutine(string url, Action<WWW> OnSuccess, Action<ErrorCode> OnFail = null)
		{
			using (var www = new WWW(url))
			{
				// A request that reports an error does not reach the success callback.
				yield return new WaitUntil(() => www.isDone);
				if (!string.IsNullOrEmpty(www.error))
				{
					yield break;
				}
				OnSuccess(www);
			}
		}
	}
}
