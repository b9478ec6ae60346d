/*
 * Loads an asset bundle, or one asset from it, as a coroutine and hands the finished operation to
 * callbacks and to an optional response holder.
 */
using System;
using System.Collections;
using UnityEngine;

namespace App
{
    public class NewAssetDownloader
    {
        public IEnumerator Download(
            string bundleName,
            string assetPath = null,
            Action<IDownloadOperation> onSuccess = null,
            Action<string> onFail = null,
            CoroutineResponse<IDownloadOperation> response = null)
        {

            // An empty or null assetPath loads only the bundle; otherwise the named asset is
            // loaded from it.
            IDownloadOperation op = string.IsNullOrEmpty(assetPath) ?
                AssetBundleManager.LoadAssetBundleAsync(bundleName) :
                AssetBundleManager.LoadAssetAsync(bundleName, assetPath, false, false);

            while (!op.IsDone())
            {
                yield return 0;
            }

            // A successful load reaches only onSuccess; onFail is called only on error.
            if (!op.IsError())
            {
                if (onSuccess != null)
                {
                    onSuccess(op);
                }
            }
            else if (onFail != null)
            {
                onFail(string.Empty);
            }
            // The response receives the operation on both success and error, so callers must check
            // IsError themselves.
            if (response != null)
            {
                response.Value = op;
            }
        }
    }
}
