/*
 * Loads, caches, reference-counts and unloads Unity asset bundles through static state, with one
 * persistent GameObject carrying this component so that its Update does the per-frame work.
 * Initialize must finish first: it fetches a platform manifest and a "Master" manifest, which
 * later loads use for hashes, variant names and dependency lists. Load calls start WWW downloads
 * in downloadingWWWs and queue operations in inProgressOperations. Update moves finished downloads
 * into loadedAssetBundles, or their errors into downloadingErrors, and then ticks the operations.
 * Unloading decrements reference counts and releases the dependency references recorded at first
 * load, and the size methods total uncached downloads into a short string.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

/// AssetBundleManager
public class AssetBundleManager : MonoBehaviour 
{
	#region fields, properties

	/// <summary>
	/// Prefix joined to every bundle name except "master" when building URLs; Initialize fills it
	/// from PathManager.
	/// </summary>
	private static string baseDownloadingURL = string.Empty;
	/// <summary>
	/// Priority order of variant suffixes; RemapVariantName picks the match with the lowest index
	/// here.
	/// </summary>
	private static string[] variants = new string[] { };
	private static AssetBundleManifest assetBundleManifest = null;
	/// <summary>
	/// Manifest consulted only for the bundle named exactly "master"; all other names use
	/// assetBundleManifest.
	/// </summary>
	private static AssetBundleManifest masterAssetBundleManifest = null;
	/// <summary>
	/// Finished bundles keyed by their remapped name; each entry carries the referencedCount that
	/// unloading decrements.
	/// </summary>
	private static Dictionary<string, LoadedAssetBundle> loadedAssetBundles = new Dictionary<string, LoadedAssetBundle>();
	/// <summary>
	/// Downloads still in flight; a key here makes later requests for the same name start no second
	/// download.
	/// </summary>
	private static Dictionary<string, UnityEngine.WWW> downloadingWWWs = new Dictionary<string, UnityEngine.WWW>();
	/// <summary>
	/// First error per bundle name, kept until ClearDownloadError or ClearAllDownloadError; while
	/// present, GetLoadedAssetBundle returns null for that bundle and for any bundle that depends
	/// on it.
	/// </summary>
	private static Dictionary<string, string> downloadingErrors = new Dictionary<string, string>();
	/// <summary>
	/// Operations ticked by Update each frame and dropped once their Update returns false.
	/// </summary>
	private static List<IDownloadOperation> inProgressOperations = new List<IDownloadOperation>();
	/// <summary>
	/// Parent bundle name mapped to its remapped dependency names, recorded on the parent's first
	/// load and removed when the parent is unloaded.
	/// </summary>
	private static Dictionary<string, string[]> dependencies = new Dictionary<string, string[]>();
	/// <summary>
	/// Parsed bundle list from the server JSON, reused by LoadAssetBundleMaster when useCache is
	/// true.
	/// </summary>
	static AssetBundleMaster assetBundleMaster = null;

    public static bool SimulateAssetBundleInEditor = false;
	/// <summary>
	/// Gate for Update; Stop and Resume toggle it, and Initialize turns it on.
	/// </summary>
	public static bool IsWorking { get; protected set; }
	public static GameObject Go { get; set; }
	public static bool IsInitialized { get; private set; }

	/// <summary>
	/// Reads the timeout from the constant table, falling back to 180 seconds when no row exists
	/// for the key.
	/// </summary>
	public static float TimeoutSecond
	{
		get
		{
			App.Model.Constant row = App.Data.Constant.GetOneByKey("download_timeout_second");
			if (row != null) {
				return row.GetFloat();
			} else {
				return 180f;
			}
		}
	}

	static string ManifetBundleName { get { return PathManager.GetSelectedPlatform(); } }	///< ここを書き換え，トップのアセットバンドルの名前をつけます
	static string MasterManifetBundleName { get { return ManifetBundleName + "Master"; } }

	public static string BaseDownloadingURL { get { return AssetBundleManager.baseDownloadingURL; } set { AssetBundleManager.baseDownloadingURL = value; } }
	
	public static string[] Variants { get { return AssetBundleManager.variants; } set { AssetBundleManager.variants = value; } }
	
	public static AssetBundleManifest AssetBundleManifestObject { set { AssetBundleManager.assetBundleManifest = value; } }
	
	#endregion
	
	#region public, protected method

	public static string[] GetAllAssetBundleNames()
	{
		if (AssetBundleManager.assetBundleManifest == null) return new string[] { };
		
		return AssetBundleManager.assetBundleManifest.GetAllAssetBundles();
	}

	/// <summary>
	/// Returns a bundle only when it and every dependency recorded for it are loaded and none has
	/// an error; error stays null unless an error entry was found.
	/// </summary>
	public static LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName, out string error)
	{
		if (downloadingErrors.TryGetValue(assetBundleName, out error)) return null;
		
		LoadedAssetBundle bundle = null;
		loadedAssetBundles.TryGetValue(assetBundleName, out bundle);
		if (bundle == null) return null;
		
		string[] dependencies = null;
		// With no dependency record the bundle counts as ready on its own.
		if (!AssetBundleManager.dependencies.TryGetValue(assetBundleName, out dependencies)) return bundle;
		
		foreach (var dependency in dependencies)
		{
			// The dependency's error is passed out through error, so callers see why the parent is
			// unavailable.
			if (downloadingErrors.TryGetValue(dependency, out error)) return null;
			
			LoadedAssetBundle dependentBundle;
			loadedAssetBundles.TryGetValue(dependency, out dependentBundle);
			if (dependentBundle == null) return null;
		}
		
		return bundle;
	}

	public static bool IsManifestBundle(string bundleName)
	{
		return bundleName == ManifetBundleName || bundleName == MasterManifetBundleName;
	}

	/// <summary>
	/// Isinitializedをリセットする
	/// </summary>
	public static void ResetInitialized()
	{
		IsInitialized = false;
	}

	public static System.Collections.IEnumerator Initialize()
	{
		if (AssetBundleManager.IsInitialized) yield break;
		
		AssetBundleManager.IsWorking = true;
		// Set before any load call, since LoadAssetBundle builds URLs from this value.
		AssetBundleManager.BaseDownloadingURL = PathManager.GetBaseDownloadingURL();

		if(AssetBundleManager.Go == null)
		{
			// The new object carries this component, so its Update starts polling downloads and
			// operations; DontDestroyOnLoad keeps it across scene changes.
			AssetBundleManager.Go = new GameObject("AssetBundleManager", typeof(AssetBundleManager));
			DontDestroyOnLoad(AssetBundleManager.Go);
		}
		
		// Bundle loads go through Unity's Caching, so nothing starts until the cache reports
		// ready.
		yield return new WaitUntil(() => { var ret = true; return Caching.ready == ret; });	///< Caching.readyのIlleagalCastがおきた？

		// init
		#region マニフェスト名取得
		var manifestBundleName = AssetBundleManager.ManifetBundleName;
		// Manifest bundles load with the manifest flag set: no variant remap, a plain WWW instead
		// of a hash-checked cached download, and no dependency lookup, since no manifest exists
		// yet.
		AssetBundleManager.LoadAssetBundle(manifestBundleName, AssetBundleManager.baseDownloadingURL, true);
		AssetBundleLoadOperationOne op1 = new AssetBundleLoadOperationOne (manifestBundleName);
		AssetBundleManager.inProgressOperations.Add(op1);

		var masterManifestBandleName = AssetBundleManager.MasterManifetBundleName;
		AssetBundleManager.LoadAssetBundle(masterManifestBandleName, PathManager.GetMasterDownloadingURL(), true);
		AssetBundleLoadOperationOne op2 = new AssetBundleLoadOperationOne (masterManifestBandleName);
		AssetBundleManager.inProgressOperations.Add(op2);
		#endregion
		// Wait
		#region ロードされるまで待つ
		while (!op1.IsDone() || !op2.IsDone())
        {
            yield return new WaitForEndOfFrame();
        }
		#endregion
		// Download
		yield return Resource.AssetDownloadService.CommonAssetBundleDownloadRoutine(op1);
		// Returning on error leaves IsInitialized false, so a later call to Initialize tries
		// again.
		if (op1.IsError()) yield break;

		yield return Resource.AssetDownloadService.CommonAssetBundleDownloadRoutine(op2);
		if (op2.IsError()) yield break;

		var bundle1 = op1.GetResult<UnityEngine.AssetBundle> ();
		// The manifest object is stored under the fixed asset name "AssetBundleManifest" inside
		// each manifest bundle.
		AssetBundleManager.assetBundleManifest = bundle1.LoadAsset<AssetBundleManifest> ("AssetBundleManifest");

		var bundle2 = op2.GetResult<UnityEngine.AssetBundle> ();
		AssetBundleManager.masterAssetBundleManifest = bundle2.LoadAsset<AssetBundleManifest> ("AssetBundleManifest");

		// The manifest objects have been extracted, so their bundles are released through the
		// normal reference-count path.
		AssetBundleManager.UnloadAssetBundle (manifestBundleName);
		AssetBundleManager.UnloadAssetBundle (masterManifestBandleName);

		AssetBundleManager.IsInitialized = true;
	}

	/// <summary>
	/// Destroying Go stops Update from running, so downloads and operations stall until a new Go is
	/// created.
	/// </summary>
	public static void GameObjectDestroy()
	{
		GameObject.Destroy(AssetBundleManager.Go);
		AssetBundleManager.Go = null;
	}

	/// <summary>
	/// キャッシュを見て、キャッシュがあったらTrueを返す
	/// Master対応
	/// </summary>
	/// <param name="assetBundleName"></param>
	/// <returns></returns>
	public static bool IsCached(string assetBundleName)
	{
		// Asks Unity's cache whether the version matching the manifest hash for this name is
		// stored under base URL plus name.
		string url = GetDownloadUrl(assetBundleName) + assetBundleName;
		var abm = GetProperAssetBundleManifest (assetBundleName);
		return Caching.IsVersionCached(url, abm.GetAssetBundleHash(assetBundleName));
	}

	/// <summary>
	/// ダウンロードのベースURLを取得する
	/// </summary>
	/// <param name="assetBundleName">アセットバンドル名</param>
	/// <returns></returns>
	protected static string GetDownloadUrl(string assetBundleName)
	{
		// Only the exact name "master" uses the master URL; every other name uses
		// baseDownloadingURL.
		return (assetBundleName == "master") ? PathManager.GetMasterDownloadingURL() : baseDownloadingURL;
	}

	/// <summary>
	/// ロード
	/// </summary>
	/// <param name="assetBundleName">Asset bundle name.</param>
	/// <param name="loadManifest">デバッグ用．アセットバンドルを直接ロードする</param>
	protected static void LoadAssetBundle(string assetBundleName, bool loadManifest = false)
	{
		LoadAssetBundle(assetBundleName, GetDownloadUrl(assetBundleName), loadManifest);
	}

	/// <summary>
	/// ロードの裏側
	/// </summary>
	/// <param name="assetBundleName"></param>
	/// <param name="baseUrl"></param>
	/// <param name="isLoadingAssetBundleManifest"></param>
	protected static void LoadAssetBundle(string assetBundleName, string baseUrl, bool isLoadingAssetBundleManifest = false)
	{
		// Manifest loads skip remapping because the variant list itself comes from a loaded
		// manifest.
		if (!isLoadingAssetBundleManifest) assetBundleName = RemapVariantName(assetBundleName);
		
		bool isAlreadyProcessed = LoadAssetBundleInternal(assetBundleName, baseUrl, isLoadingAssetBundleManifest);
		
		// Dependencies are requested only when this call started a new download; repeat requests
		// for a loaded bundle just add a reference to it.
		if (!isAlreadyProcessed && !isLoadingAssetBundleManifest) LoadDependencies(assetBundleName);
	}

	/// <summary>
	/// アセットバンドルの名前を取得
	/// </summary>
	/// <param name="assetBundleName"></param>
	/// <returns></returns>
	protected static string RemapVariantName(string assetBundleName)
	{
		// Example: variants {"hd","sd"} and bundles "chara.hd","chara.sd"; asking for "chara.sd"
		// matches prefix "chara", "hd" sits at index 0 and beats "sd" at 1, so "chara.hd" is
		// returned.
		var bundlesWithVariant = GetProperAssetBundleManifest(assetBundleName).GetAllAssetBundlesWithVariant();
		
		// A name not listed among the manifest's variant bundles is returned unchanged.
		if (System.Array.IndexOf(bundlesWithVariant, assetBundleName) < 0) return assetBundleName;
		
		string[] split = assetBundleName.Split('.');
		
		int bestFit = int.MaxValue;
		int bestFitIndex = -1;
		
		for (int i = 0; i < bundlesWithVariant.Length; i++)
		{
			string[] curSplit = bundlesWithVariant[i].Split('.');
			if (curSplit[0] != split[0]) continue;
			
			int found = System.Array.IndexOf(variants, curSplit[1]);
			if (found != -1 && found < bestFit)
			{
				bestFit = found;
				bestFitIndex = i;
			}
		}
		
		if (bestFitIndex != -1) return bundlesWithVariant[bestFitIndex];
		
		return assetBundleName;
	}

	/// <summary>
	/// アセットバンドルのロード
	/// </summary>
	/// <param name="assetBundleName"></param>
	/// <param name="baseUrl"></param>
	/// <param name="isLoadingAssetBundleManifest"></param>
	/// <returns></returns>
	protected static bool LoadAssetBundleInternal(string assetBundleName, string baseUrl, bool isLoadingAssetBundleManifest)
	{
		// Returns true when nothing new starts: a loaded bundle gains one reference, while an
		// in-flight download returns true without any count change.
		LoadedAssetBundle bundle = null;
		loadedAssetBundles.TryGetValue(assetBundleName, out bundle);
		if (bundle != null)
		{
			bundle.referencedCount++;
			return true;
		}
		
		if (AssetBundleManager.downloadingWWWs.ContainsKey(assetBundleName)) return true;
		
		UnityEngine.WWW download = null;
		// The revision-tagged URL is used only for the request; the dictionary key stays the bare
		// bundle name.
		var url = Singleton<NetManager>.Instance.GerUrlWithRevision(baseUrl + assetBundleName);
		
		if (isLoadingAssetBundleManifest) download = new UnityEngine.WWW(url);
		else 
		{
			var manifest = GetProperAssetBundleManifest(assetBundleName);
			// LoadFromCacheOrDownload reuses a cached copy whose version matches the manifest
			// hash; a CRC of 0 skips the CRC check.
			download = UnityEngine.WWW.LoadFromCacheOrDownload (url, manifest.GetAssetBundleHash (assetBundleName), 0);
		}
		
		AssetBundleManager.downloadingWWWs.Add(assetBundleName, download);
		
		return false;
	}

	/// <summary>
	/// 適切なアセットバンドルマニフェストを取得する
	/// </summary>
	/// <param name="assetBundleName"></param>
	/// <returns></returns>
	protected static AssetBundleManifest GetProperAssetBundleManifest(string assetBundleName) {
		return (assetBundleName == "master") ? masterAssetBundleManifest : assetBundleManifest;
	}

	/// <summary>
	/// ローカルを見て，見つからなかったらサーバーから取得する
	/// </summary>
	/// <param name="assetBundleName"></param>
	protected static void LoadDependencies(string assetBundleName)
	{
		// Does nothing until both manifests are set, so no dependencies are loaded while
		// Initialize is still running.
		if (AssetBundleManager.assetBundleManifest == null || AssetBundleManager.masterAssetBundleManifest == null) { return; }
		
		string[] dependencies = GetProperAssetBundleManifest(assetBundleName).GetAllDependencies(assetBundleName);
		
		if (dependencies.Length == 0) return;
		
		// Dependency names are remapped in place so they match the keys LoadAssetBundleInternal
		// stores.
		for (int i = 0; i < dependencies.Length; i++) dependencies[i] = RemapVariantName(dependencies[i]);
		
		// Runs only on the parent's first load (LoadAssetBundle), so each dependency holds one
		// reference for the parent; UnloadAssetBundle releases it once the parent is unloaded.
		if (!AssetBundleManager.dependencies.ContainsKey(assetBundleName)) AssetBundleManager.dependencies.Add(assetBundleName, dependencies);
		// Dependencies use the parent's base URL, while LoadAssetBundleInternal picks each
		// dependency's manifest by its own name.
		var baseUrl = GetDownloadUrl(assetBundleName);
		for (int i = 0; i < dependencies.Length; i++) AssetBundleManager.LoadAssetBundleInternal(dependencies[i], baseUrl, false);
	}

	/// <summary>
	/// アセットバンドルをアンロードする
	/// </summary>
	/// <param name="assetBundleName">名前</param>
	public static void UnloadAssetBundle(string assetBundleName)
	{
		// Dependency references are released only once the parent has left loadedAssetBundles,
		// that is, when its count reached zero.
		UnloadAssetBundleInternal(assetBundleName);
		if (!AssetBundleManager.loadedAssetBundles.ContainsKey(assetBundleName)) UnloadDependencies(assetBundleName);
	}

	/// <summary>
	/// 全てのアセットバンドルをアンロードする
	/// </summary>
	public static void UnloadAssetBundleAll()
	{
		// Unload(true) also destroys objects loaded from each bundle; in-flight downloads and
		// recorded errors are left untouched.
		if ((null == AssetBundleManager.loadedAssetBundles) || (0 >= AssetBundleManager.loadedAssetBundles.Count)) return;
		
		foreach (var bundle in AssetBundleManager.loadedAssetBundles) bundle.Value.assetBundle.Unload(true);
		
		AssetBundleManager.loadedAssetBundles.Clear();
		AssetBundleManager.dependencies.Clear();
	}

	/// <summary>
	/// 依存しているアセットバンドルのアンロード
	/// </summary>
	/// <param name="assetBundleName"></param>
	protected static void UnloadDependencies(string assetBundleName)
	{
		string[] dependencies = null;
		// Without a record there is nothing to release, which covers bundles that never loaded
		// dependencies.
		if (!AssetBundleManager.dependencies.TryGetValue(assetBundleName, out dependencies)) return;
		
		foreach (var dependency in dependencies) UnloadAssetBundleInternal(dependency);
		AssetBundleManager.dependencies.Remove(assetBundleName);
	}

	/// <summary>
	/// アセットバンドルのアンロード
	/// </summary>
	/// <param name="assetBundleName"></param>
	protected static void UnloadAssetBundleInternal(string assetBundleName) {
		string error;
		// Lookup goes through GetLoadedAssetBundle, so a bundle with an errored or missing
		// dependency is not decremented here.
		var bundle = GetLoadedAssetBundle(assetBundleName, out error);
		if (bundle == null) return;

		// Unload(false) frees the bundle but keeps objects already loaded from it.
		if (--bundle.referencedCount == 0)
		{
			bundle.assetBundle.Unload(false);
			AssetBundleManager.loadedAssetBundles.Remove(assetBundleName);
		}
	}

	/// <summary>
	/// Update
	/// </summary>
	void Update()
	{
		// While stopped, neither downloads nor operations advance.
		if (!AssetBundleManager.IsWorking) return;

		this.UpdateWWW();

		if (AssetBundleManager.inProgressOperations.Count > 0)
		{
			// The index advances only when the operation stays, since RemoveAt shifts the later
			// entries down.
			for (int i = 0; i < AssetBundleManager.inProgressOperations.Count; )
			{
				if (!AssetBundleManager.inProgressOperations[i].Update()) AssetBundleManager.inProgressOperations.RemoveAt(i);
				else i++;
			}
		}
	}

	
	/// <summary>
	/// WWWの状態をUpdateする
	/// </summary>
	void UpdateWWW()
	{
		if (downloadingWWWs.Count <= 0) return;
		
		// Keys are collected and removed after the loop because changing a Dictionary during
		// foreach throws.
		List<string> removed = new List<string>();

		foreach(var item in AssetBundleManager.downloadingWWWs)
		{
			UnityEngine.WWW download = item.Value;
			
			// Errors are checked before isDone, so a failed download is recorded once, keeping its
			// first message, and never added as loaded.
			if (download.error != null)
			{
				if (!AssetBundleManager.downloadingErrors.ContainsKey(item.Key)) 
					AssetBundleManager.downloadingErrors.Add(item.Key, download.error);
				removed.Add(item.Key);
				continue;
			}
			
			if (!download.isDone) continue;

			// A finished download is wrapped so its reference count can be tracked.
			AssetBundleManager.loadedAssetBundles.Add(item.Key, new LoadedAssetBundle(download.assetBundle));
			removed.Add(item.Key);
		}

		if(removed.Count > 0) {
			foreach(string assetBundleName in removed) {
				UnityEngine.WWW www = AssetBundleManager.downloadingWWWs[assetBundleName];
				AssetBundleManager.downloadingWWWs.Remove(assetBundleName);
				// The WWW is disposed only after its assetBundle has been taken above.
				www.Dispose();
			}
			removed.Clear();
		}
	}
	
	/// <summary>
	/// アセットバンドルをロードする
	/// </summary>
	/// <param name="assetBundleName">取得したいアセットの名前</param>
	public static IDownloadOperation LoadAssetBundleAsync(string assetBundleName)
	{
		// In simulation mode nothing downloads; the returned operation wraps an empty Object.
		if (AssetBundleManager.SimulateAssetBundleInEditor)
		{
			return new AssetBundleLoadAssetOperationSimulation (new Object ());
		}
		else
		{
			AssetBundleManager.LoadAssetBundle(assetBundleName);
			AssetBundleLoadOnlyOperationFull operation = new AssetBundleLoadOnlyOperationFull(assetBundleName);
			AssetBundleManager.inProgressOperations.Add(operation);

			return operation;
		}
	}

	/// <summary>
	/// アセット名を指定してﾛｰﾄﾞ
	/// </summary>
	/// <remarks>
	/// ロードしたAssetオブジェクトの取り出しは
	/// IDownloadOperation operation = LoadAssetAsync(...);
	///	yield return StartCoroutine(operation);
	///	UnityEngine.Object result = operation.GetAsset();	///	Asset情報を取り出す場合
	///	UnityEngine.Object result = operation.GetAsset<UnityEngine.UI.Image>();	///	直接Imageを取り出したい場合は，<UnityEngine.UI.Image>として型を指定する
	/// **で行います**
	/// </remarks>
	/// <param name="assetBundleName">取得したいアセットの名前</param>
	/// <param name="assetName">取得したいアセットの名前</param>
	/// <param name="isMultipleAsset">複数アセットバンドルをロードする場合はTrue</param>
	/// <param name="loadManifest">デバッグ用．アセットバンドルを直接読み込む</param>
	/// <returns>Asset取得用のオブジェクト</returns>
	public static IDownloadOperation LoadAssetAsync(string assetBundleName, string assetName, bool isMultipleAsset = false, bool loadManifest = false)
	{
		IDownloadOperation operation = null;

		// Passing loadManifest as true loads the bundle like a manifest: no remap, no hash-checked
		// cache and no dependencies.
		AssetBundleManager.LoadAssetBundle(assetBundleName, loadManifest);

		operation = new AssetBundleLoadOperationOne(assetBundleName);
				
		AssetBundleManager.inProgressOperations.Add(operation);

		return operation;
	}

	/// <summary>
	/// アセットバンドルからｼｰﾝﾛｰﾄﾞ
	/// </summary>
	/// <remarks>
	/// ロードしたUnityEnvineシーンのロードは
	/// IDownloadOperation operation = LoadLevelAsync(...);
	///	yield return StartCoroutine(operation);
	///	で行います
	/// </remarks>
	/// <param name="assetBundleName">取得したいアセットの名前</param>
	/// <param name="levelName">取得したいアセットの名前</param>
	/// <param name="isAdditive">True:加算ロード,Flase:シーン遷移</param>
	/// <returns>Asset取得用のオブジェクト</returns>
	public static IDownloadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
	{
		// The bundle and its dependencies are queued before the level operation is added, so
		// Update advances the operation while they download.
		LoadAssetBundle(assetBundleName);
		
		IDownloadOperation operation = new AssetBundleLoadLevelOperation(assetBundleName, levelName, isAdditive);
		AssetBundleManager.inProgressOperations.Add(operation);
		
		return operation;
	}

	/// <summary>
	/// 停止
	/// </summary>
	public static void Stop()
	{
		AssetBundleManager.IsWorking = false;
	}

	/// <summary>
	/// 再開
	/// </summary>
	public static void Resume()
	{
		AssetBundleManager.IsWorking = true;
	}

	/// <summary>
	/// クリア
	/// </summary>
	public static void Clear()
    {
		// Only in-flight downloads and pending operations are dropped; loaded bundles, dependency
		// records and errors remain.
		foreach(var item in AssetBundleManager.downloadingWWWs)
        {
			UnityEngine.WWW value = item.Value;
			value.Dispose();
		}

		AssetBundleManager.downloadingWWWs.Clear();
		AssetBundleManager.inProgressOperations.Clear();
	}

	/// <summary>
	/// ダウンロード時のエラーを削除する
	/// </summary>
	public static void ClearDownloadError(string assetBundleName) {
		if(AssetBundleManager.downloadingErrors.ContainsKey(assetBundleName)) {
			AssetBundleManager.downloadingErrors.Remove(assetBundleName);
		}
	}

	/// <summary>
	/// ダウンロード時のエラーを全削除する
	/// </summary>
	public static void ClearAllDownloadError() {
		AssetBundleManager.downloadingErrors.Clear();
	}

	/// <summary>
	/// アセットバンドルマスターをダウンロードします
	/// </summary>
	/// <param name="useCache">キャッシュフラグ</param>
	public static System.Collections.IEnumerator LoadAssetBundleMaster(bool useCache)
	{
		// The list is fetched when the cache is not wanted or none is held yet; a failed request
		// leaves the previous list as it was.
		if (!useCache || assetBundleMaster == null) 
		{
			string url = Singleton<NetManager>.Instance.GerUrlWithRevision(baseDownloadingURL + "AssetBundleList.json");
			UnityEngine.WWW www = new UnityEngine.WWW(url);
			yield return www;
			if (string.IsNullOrEmpty(www.error))
			{
				var json = www.text;
				AssetBundleManager.assetBundleMaster = JsonFx.JsonReader.Deserialize<AssetBundleMaster>(json);
			}
		}

		yield break;
	}

	/// <summary>
	/// アセットダウンロードのサイズを取得する
	/// </summary>
	/// <param name="assetBundleNames">アセットバンドル名リスト</param>
	public static System.Collections.IEnumerator GetAssetBundleSize(List<string> assetBundleNames, List<string> adxAssetNames, System.Action<string> callback)
	{
		// Total in bytes of everything not yet cached, given to callback as the string from
		// getSizeStr.
		long size = 0;

		if (assetBundleNames.Count > 0)
        {
			yield return LoadAssetBundleMaster(true);

			if (AssetBundleManager.assetBundleMaster != null) 
            {
				foreach (var uiName in assetBundleNames) 
				{
					foreach (var list in AssetBundleManager.assetBundleMaster.AssetBundleList) 
                    {
						// Matching is by substring: each name counts the first list entry whose
						// url contains it, so "ui" would match "ui_home" if it came first.
						if (list.url.Contains (uiName)) 
						{
							if (!AssetBundleManager.IsCached (uiName))	///> DLしていないものだけサイズを計算する
							{
								size += list.size;
							}
							break;
						}
					}
				}
			}
		}

		if (adxAssetNames.Count > 0)
		{
			App.AdxAssetLoader adxAssetLoader = Singleton<ResourceManager>.Instance.AdxAssetLoader;
			var crc = adxAssetLoader.GetCrcCheckList();
			var adxSize = adxAssetLoader.GetSizeList();
			foreach (var adxAssetName in adxAssetNames)
			{
				// ADX names must equal a key of the CRC list exactly; their sizes are read from
				// the size list under the same key.
				foreach (var key in crc.Keys)
				{
					if (key.Equals(adxAssetName))
					{
						if (!App.AdxAssetLoader.IsCached(key))	///> DLしていないものだけサイズを計算する
						{
							size += adxSize[key];
						}
						break;
					}
				}
			}
		}

		callback (getSizeStr (size));
		yield break;
	}


	/// <summary>
	/// アセットダウンロードのサイズを取得する
	/// </summary>
	/// <param name="callback"></param>
	public static System.Collections.IEnumerator GetAssetBundleSize(System.Action<string> callback)
	{
		long size = 0;

		yield return LoadAssetBundleMaster(true);

		if (AssetBundleManager.assetBundleMaster != null) {
			foreach (var list in AssetBundleManager.assetBundleMaster.AssetBundleList) {
				// Unlike the per-name version, every list entry is counted, and each entry's url
				// is passed to IsCached as the bundle name.
				if (!AssetBundleManager.IsCached(list.url)) {
					size += list.size;
				}
			}
		}
		App.AdxAssetLoader adxAssetLoader = Singleton<ResourceManager>.Instance.AdxAssetLoader;
		var crc = adxAssetLoader.GetCrcCheckList();
		var adxSize = adxAssetLoader.GetSizeList();
		// Every ADX asset in the CRC list counts when it is not cached.
		foreach (var key in crc.Keys)
		{
			if (!App.AdxAssetLoader.IsCached(key))
			{
				size += adxSize[key];
			}
		}

		callback.Invoke (getSizeStr (size));
		yield break;
	}

	/// <summary>
	/// データサイズを文字列にして返す
	/// </summary>
	/// <param name="size"></param>
	/// <returns></returns>
	static string getSizeStr(long size) {
		// keta counts decimal digits; decimals drop as digits grow. Example: 1234567 has 7 digits,
		// giving MB with f2, so 1.23MB; 12345678 gives f1, so 12.3MB. Sizes below 1000, including
		// 0, return an empty string.
		int keta = 1;
		for (long i = size; i >= 10; i /= 10) keta++;
		float f = size;
		string str = string.Empty;
		if (keta >= 10) {
			string sfi = "f" + Mathf.Max (0, 2-(keta - 10));
			f /= 1000000000f;
			str = f.ToString (sfi) + "GB";
		}
		else if (keta >= 7) {
			string sfi = "f" + Mathf.Max (0, 2-(keta - 7));
			f /= 1000000f;
			str = f.ToString (sfi) + "MB";
		}
		else if (keta >= 4) {
			string sfi = "f" + Mathf.Max (0, 2-(keta - 4));
			f /= 1000;
			str = f.ToString (sfi) + "kB";
		}
		else {
			str = string.Empty;
		}
		return str;
	}

	#endregion
}
