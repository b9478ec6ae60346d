/*
 * Gives derived downloaders a coroutine that loads a single asset of type T from an asset bundle
 * and reports the result through optional callbacks.
 */
using System.Collections;
using UnityEngine;

// アセットのダウンロード基本クラス

namespace App
{
    public class BaseAssetDownloader<T> : MonoBehaviour
      where T : UnityEngine.Object
    {
        // ダウンロード成功Callback
        public delegate void DownloadSuccessDelegate(T asset, object userObj);
        // ダウンロード失敗Callback
        public delegate void DownloadFailureDelegate(string errorMessage, object userObj);

        /// <summary>
        /// Polls the operation once per frame until it finishes, takes the result as an AssetBundle
        /// and loads assetName from it as T.
        /// </summary>
        protected IEnumerator SubDownload(string assetBundleRelativePath, string assetName, bool useCache, DownloadSuccessDelegate loadSuccess, DownloadFailureDelegate loadFailure, object userObj)
        {
            T asset = null;

            IDownloadOperation op = AssetBundleManager.LoadAssetAsync(assetBundleRelativePath, assetName, false, false);
            while (!op.IsDone())
            {
                yield return null;
            }
            var bundle = op.GetResult<AssetBundle>();
            asset = bundle != null ? bundle.LoadAsset<T>(assetName) : null;

            // A missing bundle and a missing asset both end up here. The message names T and the
            // bundle path, and userObj is passed back to the callback unchanged.
            if (asset == null)
            {
                if(loadFailure != null)
                    loadFailure(string.Format("asset({0}) Load Error: {1}", typeof(T), assetBundleRelativePath), userObj);
                yield break;
            }

            if(loadSuccess != null)
                loadSuccess(asset, userObj);
        }
    }
}
