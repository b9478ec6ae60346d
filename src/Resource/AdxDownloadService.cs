using UnityEngine;
using System;
using System.Collections;
using App;

namespace Resource
{
    /// <summary>
    /// Adxダウンロードサービス.
    /// </summary>
    public class AdxDownloadService : DownloadService
    {
        /// <summary>
        /// AdxをWebから取得してきて，キャッシュも保存し，再生データを返す.
        /// </summary>
        /// <returns>The and get.</returns>
        /// <param name="path">Path.</param>
        /// <param name="useCache">If set to <c>true</c> use cache.</param>
        /// <param name="onSuccess">On success.</param>
        /// <param name="onFail">On fail.</param>
        public IEnumerator DownloadAndGet(string path, bool useCache, Action<AdxPlayData> onSuccess, Action<string> onFail)
        {
            var loader = Singleton<ResourceManager>.Instance.AdxAssetLoader;
            yield return loader.SubDownload(path, useCache, onSuccess, onFail);
        }

        /// <summary>
        /// Download the specified path and useCache.
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="useCache">If set to <c>true</c> use cache.</param>
        public IEnumerator Download(string path, bool useCache)
        {
            var loader = Singleton<ResourceManager>.Instance.AdxAssetLoader;
            yield return loader.SubDownload(path, useCache, null, (err) => { Debug.LogError(err); });
        }
    }
}
