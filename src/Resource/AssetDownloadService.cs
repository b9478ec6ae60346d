/*
 * Downloads asset bundles through AssetBundleManager and loads assets out of them, handing results
 * back through callbacks or CoroutineResponse holders. Download is the core step: it starts a load
 * operation, waits until it is done, may run the shared CommonAssetBundleDownloadRoutine, checks
 * for errors and records the bundle name on success. DownloadAndGet, DownloadAndGetWithSubAsset,
 * DownloadAndGetAll and DownloadOnly call it first. They then pull one asset, a named sub asset or
 * every asset, either from the real bundle or from the simulation operation when
 * SimulateAssetBundleInEditor is set. Loaded GameObjects have their shaders looked up again by
 * name, and download and load times go to TimeReportManager until GameManager.IsReachMypage is
 * set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using App;
using App.Core;
using Coroutine = App.Core.Coroutine;

namespace Resource
{
    public class AssetDownloadService : DownloadService
    {
        /// <summary>
        /// Root prefixes that GetAssetPath puts in front of the bundle name and resource path; the
        /// artwork root is chosen for bundles matching artbaseBundleNames.
        /// </summary>
        public const string AssetBundleBasePath = "assets/resources/ab";
        public const string AssetBundleArtBasePath = "assets/artwork/resources/ab";

		#region Common AssetBundle Download & Load
		/// <summary>
		/// Static, so one handler serves every instance; Download runs it on a finished operation
		/// only when auto error handling is on and the call is not a retry.
		/// </summary>
		public static Func<IDownloadOperation, IEnumerator> CommonAssetBundleDownloadRoutine;
        /// <summary>アートワークバンドルの setting に登録されているパス先頭</summary>
        protected List<string> artbaseBundleNames = new List<string> {
            "private/background", /* 背景 */
            "private/character", /* 敵キャラクター */
            "private/carrier", /* 輸送機 */
            "public/add/effect/animationclips", /* エフェクトアニメーション */
            "public/add/effect/effectobject", /* エフェクトオブジェクト */
            "public/add/effect/effectprefab", /* エフェクトプレハブ */
            "public/add/gashabanner", /* ガチャバナー */
            "public/basic/effect", /* 一部の common にあるエフェクト */
        };
        /// <summary>アセットダウンロードした配列</summary>
        protected List<string> downloadAssetNames = new List<string>();

        /// <summary>
        /// Builds the full in-bundle path and lowercases it. Example: "private/character/e01" with
        /// "Body.prefab" matches the "private/character" prefix and gives
        /// "assets/artwork/resources/ab/private/character/e01/body.prefab". Matching is a plain
        /// StartsWith, so "private/characterx" would also pick the artwork root.
        /// </summary>
        protected string GetAssetPath(string bundleName, string resourcePath)
        {
            var basepath = artbaseBundleNames.Any(s => bundleName.StartsWith(s)) ? AssetBundleArtBasePath : AssetBundleBasePath;
            var path = string.Join("/", basepath, bundleName, resourcePath).ToLower();
            return path;
        }

        /// <summary>
        /// 読み込み時間レポートキー生成
        /// </summary>
        string GenerateLoadReportKey(string bundleName)
        {
            return "Load_" + bundleName;
        }

        /// <summary>
        /// ダウンロードして指定した名前のリソースを取得する
        /// ダウンロード時のみエラーハンドリングを行う
        /// </summary>
        public IEnumerator DownloadAndGet<T>(string bundleName, string resourcePath, Action<T> onSuccess, Action<string> onFail, bool useErrorHandling = true) where T : UnityEngine.Object
        {
            // Load key covers bundle and resource, e.g. "Load_ui/icon/sprite", separate from the
            // "Download_" key that Download times for the same bundle.
            var reportKey = GenerateLoadReportKey(bundleName + "/" + resourcePath);
            SetupTimeReport(reportKey);

            // DL処理
            var response = new CoroutineResponse<IDownloadOperation>();
            // Download reports failure only through this callback, so an empty message means it
            // did not call onFail.
            var downloadErrorMsg = string.Empty;
            // No onSuccess and isMultiple false; the finished operation is read back from
            // response.
            yield return Coroutine.BeginCoroutine(Download(bundleName, resourcePath,
            null, new Action<string>((s) => downloadErrorMsg = s),
            response, false, useErrorHandling), Singleton<ResourceManager>.Instance);

            if(!string.IsNullOrEmpty(downloadErrorMsg)) {
                FinishTimeReport(reportKey, 0);
                onFail?.Invoke(downloadErrorMsg);
                yield break;
            }

            T obj = null;
            // Asset取得処理
            if(!AssetBundleManager.SimulateAssetBundleInEditor) {

                // Outside the simulation the bundle itself must be present; a null operation or
                // bundle fails with the name of ErrorCode.AssetBundleLoadFailed as the message.
                if(response.Value == null || response.Value.GetResult<AssetBundle>() == null) {
                    FinishTimeReport(reportKey, 0);
                    onFail?.Invoke(ErrorCode.AssetBundleLoadFailed.ToString());
                    yield break;
                }

                string path = GetAssetPath(bundleName, resourcePath);
                var reqResoponse = new CoroutineResponse<T>();
                // Loads asynchronously by the full lowercased path from GetAssetPath.
                yield return Coroutine.BeginCoroutine(GetResultByOperationAsync(response.Value, path, reqResoponse), Singleton<ResourceManager>.Instance);
                obj = reqResoponse.Value;
            } else {
                // The simulation operation holds the asset directly, so no path is built.
                obj = GetResultBySimulateOperation<T>(response.Value);
            }

            // Null here means the asset was not found or was not a T; every failure exit finishes
            // the load report with a count of 0.
            if(obj == null) {
                var errMsg = string.Format("[DownloadAndGet] Unknown Load Error AssetBundleName:{0} Resource:{1}", bundleName, resourcePath);
                Debug.LogError(errMsg);
                FinishTimeReport(reportKey, 0);
                onFail?.Invoke(errMsg);
                yield break;
            }

            // Runs before onSuccess, so callers receive a GameObject whose shaders were already
            // looked up again.
            ReplaceShader<T>(obj);

            FinishTimeReport(reportKey, 1);
            onSuccess?.Invoke(obj);
        }

        /// <summary>
        /// ダウンロードして指定した名前の sub Assets リソースを取得する
        /// ダウンロード時のみエラーハンドリングを行う
        /// </summary>
        public IEnumerator DownloadAndGetWithSubAsset<T>(string bundleName, string resourcePath, string subAssetName, Action<T> onSuccess, Action<string> onFail, bool useErrorHandling = true) where T : UnityEngine.Object
        {
            var reportKey = GenerateLoadReportKey(bundleName + "/" + resourcePath);
            SetupTimeReport(reportKey);

            // DL処理
            var response = new CoroutineResponse<IDownloadOperation>();
            var downloadErrorMsg = string.Empty;
            // Same flow as DownloadAndGet, but isMultiple is passed as true.
            yield return Coroutine.BeginCoroutine(Download(bundleName, resourcePath,
            null, new Action<string>((s) => downloadErrorMsg = s),
            response, true, useErrorHandling), Singleton<ResourceManager>.Instance);
            if(!string.IsNullOrEmpty(downloadErrorMsg)) {
                FinishTimeReport(reportKey, 0);
                onFail?.Invoke(downloadErrorMsg);
                yield break;
            }

            T[] objects = null;
            // Asset取得処理
            if(!AssetBundleManager.SimulateAssetBundleInEditor) {

                string path = GetAssetPath(bundleName, resourcePath);
                var reqResoponse = new CoroutineResponse<T[]>();
                // Uses the synchronous sub asset loader; the asynchronous variant is marked
                // obsolete.
                yield return Coroutine.BeginCoroutine(GetResultByOperationWithSubAsset(response.Value, path, reqResoponse), Singleton<ResourceManager>.Instance);
                objects = reqResoponse.Value;
            } else {
                objects = GetResultsBySimulateOperation<T>(response.Value);
            }

            // Takes the first sub asset whose name equals subAssetName exactly; a null or empty
            // array gives null. Example: sub assets "icon_0" and "icon_1" with subAssetName
            // "icon_1" return the second.
            var result = objects != null && objects.Length > 0 ? objects.FirstOrDefault(o => o != null && o.name == subAssetName) : null;
            ReplaceShader<T>(result);

            // A found asset reaches only onSuccess; onFail is called only when none was found.
            if(result != null) {
                // The file count reported is the number of sub assets loaded, not 1.
                FinishTimeReport(reportKey, objects.Length);
                onSuccess?.Invoke(result);
            } else {
                var errMsg = string.Format("[DownloadAndGetWithSubAsset] Unknown Load Error AssetBundleName:{0} Resource:{1} SubAssetName:{2}", bundleName, resourcePath, subAssetName);
                Debug.LogError(errMsg);
                FinishTimeReport(reportKey, 0);
                onFail?.Invoke(errMsg);
            }
        }

        /// <summary>
        /// 指定した名前のアセットが保持する全てのリソースを取得する
        /// </summary>
        public IEnumerator DownloadAndGetAll<T>(string bundleName, Action<T[]> onSuccess, Action<string> onFail, bool useErrorHandling = true) where T : UnityEngine.Object
        {
            // Only the bundle name forms the key, and Download gets an empty resource path.
            var reportKey = GenerateLoadReportKey(bundleName);
            SetupTimeReport(reportKey);

            // DL処理
            var response = new CoroutineResponse<IDownloadOperation>();
            var downloadErrorMsg = string.Empty;
            yield return Coroutine.BeginCoroutine(Download(bundleName, string.Empty,
            null, new Action<string>((s) => downloadErrorMsg = s),
            response, false, useErrorHandling), Singleton<ResourceManager>.Instance);
            if(!string.IsNullOrEmpty(downloadErrorMsg)) {
                FinishTimeReport(reportKey, 0);
                onFail?.Invoke(downloadErrorMsg);
                yield break;
            }

            UnityEngine.Object[] objects = null;
            // Asset取得処理
            if(!AssetBundleManager.SimulateAssetBundleInEditor) {

                var reqResoponse = new CoroutineResponse<T[]>();
                yield return Coroutine.BeginCoroutine(GetAllResultByOperationAsync(response.Value, reqResoponse), Singleton<ResourceManager>.Instance);
                objects = reqResoponse.Value;
            } else {
                objects = GetResultsBySimulateOperation<T>(response.Value);
            }

            // Each loaded object goes through ReplaceShader; anything that is not a GameObject is
            // left as is.
            foreach(var o in objects) {
                ReplaceShader(o);
            }
            if(objects != null) {
                var results = new List<T>();
                foreach(var o in objects) {
                    // Both sources return arrays of T, so this cast restores the element type that
                    // the UnityEngine.Object[] variable hides.
                    var obj = (T)o;
                    results.Add(obj);
                }
                FinishTimeReport(reportKey, results.Count);
                onSuccess?.Invoke(results.ToArray());
            } else if(onFail != null) {
                var errMsg = string.Format("[DownloadAndGetAll] Unknown Load Error AssetBundleName:{0}", bundleName);
                Debug.LogError(errMsg);
                FinishTimeReport(reportKey, 0);
                onFail.Invoke(errMsg);
            }
        }

        /// <summary>
        /// リソースに指定されているシェーダーの差し替えを行う
        /// GameObjectのみを対象とする
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        void ReplaceShader<T>(T obj)
        {
            // A null obj or any T that is not a GameObject gives null here, and nothing is
            // changed.
            var go = obj as GameObject;
            if(go != null) {
                // Passing true includes inactive children.
                var renderers = go.GetComponentsInChildren<Renderer>(true);
                foreach(var r in renderers) {
                    if(r.sharedMaterial != null && r.sharedMaterial.shader != null) {
                        // Finds a shader with the same name among those available at runtime and
                        // puts it into the shared material, so every renderer using that material
                        // sees the change; if none is found the bundled shader stays.
                        var shader = UnityEngine.Shader.Find(r.sharedMaterial.shader.name);
                        if(shader != null) r.sharedMaterial.shader = shader;
                    }
                }
                // Only the root GameObject's component is checked; each entry of its TableMaterial
                // gets the same name lookup.
                var spriteStudio = go.GetComponent<Script_SpriteStudio_Root>();
                if(spriteStudio != null) {
                    for(int i = 0; i < spriteStudio.TableMaterial.Length; i++) {
                        var shader = UnityEngine.Shader.Find(spriteStudio.TableMaterial[i].shader.name);
                        if(shader != null) spriteStudio.TableMaterial[i].shader = shader;
                    }
                }
            }
        }

        /// <summary>
        /// AB Request でダウンロードを発行後のレスポンスを処理する
        /// </summary>
        public IEnumerator Download(string bundleName, string resourcePath,
        Action<IDownloadOperation> onSuccess = null, Action<string> onFail = null,
        CoroutineResponse<IDownloadOperation> result = null,
        bool isMultiple = false,
        bool useAutoErrorHanling = true,
        bool isRetry = false)
        {
            // Times the download under "Download_" plus the bundle name.
            var reportKey = GenerateDownloadReportKey(bundleName);
            SetupTimeReport(reportKey);

            // Only retries ask whether the bundle is the manifest bundle; other calls always pass
            // false to LoadAssetAsync.
            bool isManifestDownload = (isRetry) ? AssetBundleManager.IsManifestBundle(bundleName) : false;
            var op = AssetBundleManager.LoadAssetAsync(bundleName, resourcePath, isMultiple, isManifestDownload);
            // A null operation fails at once with a fixed message, and result is left untouched,
            // so its Value stays as it was.
            if(op == null) {
                FinishTimeReport(reportKey, 0);
                onFail?.Invoke("operation is null.");
                yield break;
            }

            // 終わるまで待つ
            var col = new WaitUntil(() => op.IsDone());
            yield return col;

            // result is filled before any error check, so callers get the operation even when it
            // failed.
            if(result != null) {
                result.Value = op;
            }

            // 終わったらエラー判定処理
            if(useAutoErrorHanling && !isRetry && CommonAssetBundleDownloadRoutine != null) {
                yield return Coroutine.BeginCoroutine(CommonAssetBundleDownloadRoutine.Invoke(op));
            } else if(isRetry) {
                FinishTimeReport(reportKey, op, false);
                yield break;
            }

            // Error exits log the error text with the bundle name, pass the same text to onFail,
            // and do not record the bundle.
            if(op.IsError()) {
                FinishTimeReport(reportKey, 0);
                Debug.LogError(op.GetError().ToString() + "\n" + bundleName);
                onFail?.Invoke(op.GetError().ToString());
                yield break;
            }

            // 成功したらコールバック
            onSuccess?.Invoke(op);
            FinishTimeReport(reportKey, op);
            // Every successful download is appended, so a bundle downloaded twice appears twice.
            downloadAssetNames.Add(bundleName);
        }

        #region Time Report

        /// <summary>
        /// レポート開始登録
        /// マイページ表示以降は記録しない
        /// </summary>
        /// <param name="prefix"></param>
        void SetupTimeReport(string reportKey, string prefix = "")
        {
            // Once IsReachMypage is set, nothing more is recorded.
            if (Singleton<GameManager>.Instance.IsReachMypage) return;
            Singleton<App.Util.TimeReportManager>.Instance.Record(reportKey);
        }

        /// <summary>レポート終了通知</summary>
        void FinishTimeReport(string reportKey, int fileNum = 0)
        {
            if (Singleton<GameManager>.Instance.IsReachMypage) return;
            Singleton<App.Util.TimeReportManager>.Instance.Finish(reportKey);
        }
        /// <summary>
        /// Computes fileNum as the number of assets in the loaded bundle and passes it on. It stays
        /// 0 in the editor simulation, when isSuccess is false, or when the bundle is null.
        /// </summary>
        void FinishTimeReport(string reportKey, IDownloadOperation op, bool isSuccess = true)
        {
            // Checked first, so the bundle is not queried once reports have stopped.
            if (Singleton<GameManager>.Instance.IsReachMypage) return;
            int fileNum = 0;
            // SimulateAssetBundleInEditor は static な AssetBundle にロードしていないので件数取れず
            if(!AssetBundleManager.SimulateAssetBundleInEditor && isSuccess) {
                var bundle = op.GetResult<AssetBundle>();
                string[] assetNames = bundle != null ? bundle.GetAllAssetNames() : null;
                fileNum = assetNames != null ? assetNames.Count() : 0;
            }
            FinishTimeReport(reportKey, fileNum);
        }

        /// <summary>
        /// ダウンロード時間レポートキー生成
        /// </summary>
        string GenerateDownloadReportKey(string bundleName)
        {
            return "Download_" + bundleName;
        }

        #endregion
        /// <summary>
        /// ダウンロード成功文のみ実行する処理
        /// </summary>
        public IEnumerator DownloadOnly(string bundleName, Action onSuccess = null, Action<string> onFail = null, bool useErrorHandling = true, bool isUnload = false)
        {
            bool isSuccess = false;
            // Download's onSuccess fires only after a finish without error, so isSuccess marks a
            // real success; onFail goes straight through to Download.
            yield return Coroutine.BeginCoroutine(Download(bundleName, string.Empty, (_) => isSuccess = true, onFail, null, false, useErrorHandling), null);
            if(isSuccess) {
                if(onSuccess != null) {
                    onSuccess.Invoke();
                }
                // Unloading happens only after a success and after onSuccess has run.
                if(isUnload) {
                    AssetBundleManager.UnloadAssetBundle(bundleName);
                }
            }
        }
        #endregion

        /// <summary>
        /// AssetBundle 名を作る
        /// </summary>
        /// <param name="name"></param>
        /// <param name="accessType"></param>
        /// <param name="downloadType"></param>
        /// <returns></returns>
        public static string CreateBundleName(string name, AccessType accessType, DownloadType downloadType = DownloadType.None)
        {
            // Example: name "Icon" with AccessType.Public and DownloadType.None gives "Public",
            // "Basic", "Icon", joined as "public/basic/icon". Other access types add no second
            // segment, so downloadType is ignored for them.
            List<string> nameList = new List<string>();

            // public/private の判別
            nameList.Add(accessType.ToString());

            // public のみ 追加 or 差分 を判別
            if(accessType == AccessType.Public) {
                DownloadType t = (downloadType != DownloadType.None) ? downloadType : DownloadType.Basic;
                nameList.Add(t.ToString());
            }

            // 名前を加えて小文字に統一
            nameList.Add(name);
            // Lowercasing covers the whole name, enum names included.
            return string.Join("/", nameList.ToArray()).ToLower();
        }

        /// <summary>
        /// Synchronous load wrapped as a coroutine that finishes in one step; op must hold a
        /// non-null bundle, since none is checked.
        /// </summary>
        protected IEnumerator GetResultByOperation<T>(IDownloadOperation op, string path, CoroutineResponse<T> res) where T : UnityEngine.Object
        {
            var bundle = op.GetResult<AssetBundle>();
            var result = bundle.LoadAsset<T>(path);
            res.Value = result;
            yield break;
        }
        /// <summary>
        /// Waits for the async load and stores req.asset cast with as, which gives null when the
        /// asset is not a T.
        /// </summary>
        protected IEnumerator GetResultByOperationAsync<T>(IDownloadOperation op, string path, CoroutineResponse<T> res) where T : UnityEngine.Object
        {
            var bundle = op.GetResult<AssetBundle>();
            var req = bundle.LoadAssetAsync<T>(path);
            var col = new WaitUntil(() => req.isDone);
            yield return col;
            res.Value = req.asset as T;
        }
        /// <summary>
        /// Loads every T in the bundle and copies the returned objects into a new T array.
        /// </summary>
        protected IEnumerator GetAllResultByOperationAsync<T>(IDownloadOperation op, CoroutineResponse<T[]> res) where T : UnityEngine.Object
        {
            var bundle = op.GetResult<AssetBundle>();
            var req = bundle.LoadAllAssetsAsync<T>();
            var col = new WaitUntil(() => req.isDone);
            yield return col;

            var list = new List<T>();
            foreach(var obj in req.allAssets) {
                var o = (T)obj;
                list.Add(o);
            }
            res.Value = list.ToArray();
        }

        /// <summary>
        /// Gives the same result as GetResultByOperationWithSubAsset but waits one frame at a time
        /// on an async request.
        /// </summary>
        [Obsolete("クラッシュする不具合があるのでGetResultByOperationWithSubAssetを使うようにして下さい")]
        protected IEnumerator GetResultByOperationWithSubAssetAsync<T>(IDownloadOperation op, string path, CoroutineResponse<T[]> res) where T : UnityEngine.Object
        {
            var bundle = op.GetResult<AssetBundle>();
            var req = bundle.LoadAssetWithSubAssetsAsync<T>(path);
            while(!req.isDone) {
                yield return 0;
            }

            var list = new List<T>();
            foreach(var obj in req.allAssets) {
                var o = (T)obj;
                list.Add(o);
            }
            res.Value = list.ToArray();
        }
        /// <summary>
        /// Loads the main asset and its sub assets synchronously, copies them into a new array and
        /// finishes in one step.
        /// </summary>
        protected IEnumerator GetResultByOperationWithSubAsset<T>(IDownloadOperation op, string path, CoroutineResponse<T[]> res) where T : UnityEngine.Object
        {
            var bundle = op.GetResult<AssetBundle>();
            T[] result = bundle.LoadAssetWithSubAssets<T>(path);
            var list = new List<T>();
            foreach(var obj in result) {
                list.Add(obj);
            }
            res.Value = list.ToArray();
            yield break;
        }

        /// <summary>
        /// Meant for SimulateAssetBundleInEditor, where the operation is expected to be an
        /// AssetBundleLoadAssetOperationSimulation; with any other type the as-cast gives null.
        /// </summary>
        protected T GetResultBySimulateOperation<T>(IDownloadOperation op) where T : UnityEngine.Object
        {
            var bundleSimulation = (op as AssetBundleLoadAssetOperationSimulation);
            return bundleSimulation.GetAsset<T>();
        }

        /// <summary>
        /// Same cast as above; the assets from GetAssets are copied into an array.
        /// </summary>
        protected T[] GetResultsBySimulateOperation<T>(IDownloadOperation op) where T : UnityEngine.Object
        {
            var bundleSimulation = (op as AssetBundleLoadAssetOperationSimulation);
            return bundleSimulation.GetAssets<T>().ToArray();
        }
    }
}
