/*
 * Loads a battle background prefab from a private bundle named after the background. The load runs
 * inside the caller's coroutine.
 */
using UnityEngine;
using System;
using System.Collections;


namespace Resource
{

    /// <summary>
    /// BattleBgDownloadService Resource Access.
    /// </summary>
    public class BattleBgDownloadService : AssetDownloadService
    {
        /// <summary>
        /// バンドルベース名.
        /// </summary>
        private const string TargetBundleName = "background/{0}";

        /// <summary>
        /// リソース名形式.
        /// </summary>
        private const string resourcePath = "{0}.prefab";

        /// <summary>
        /// 公開アクセス定義.
        /// </summary>
        private const AccessType TargetAccessType = AccessType.Private;

        /// <summary>
        /// For name "abc" this loads "abc.prefab" from the bundle built from "background/abc".
        /// </summary>
        public IEnumerator Get(string name, Action<GameObject> onSuccess, Action<string> onFail)
        {
            // Private access with the None download type, unlike the public Add-type services.
            var bundleName = AssetDownloadService.CreateBundleName(
                string.Format(TargetBundleName, name),
                TargetAccessType,
                DownloadType.None);

            // Yielded directly rather than started on another host, so it runs as part of the
            // caller's coroutine.
            yield return DownloadAndGet(bundleName, string.Format(resourcePath, name), onSuccess, onFail);
        }
    }
}
