/*
 * Builds the names for a banner background prefab and loads it. Both the bundle name and the
 * resource name come from the one name argument, and the load runs as a coroutine hosted on the
 * ResourceManager singleton, which the caller waits on.
 */
using UnityEngine;
using System;
using System.Collections;

namespace Resource
{
    /// <summary>
    /// ガシャバナー背景Resource Access.
    /// </summary>
    public class BannerBgDownloadService : AssetDownloadService
    {
        /// <summary>
        /// バンドルベース名.
        /// </summary>
        private const string TargetBundleName = "gashabanner/{0}";

        /// <summary>
        /// リソース名形式.
        /// </summary>
        private const string resourceFormat = "{0}.prefab";

        /// <summary>
        /// バナー背景Prefabを取得.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="onSuccess">On success.</param>
        /// <param name="onFail">On fail.</param>
        public IEnumerator Get(string name, Action<GameObject> onSuccess, Action<string> onFail)
        {
            // For name "abc" the bundle name is built from "gashabanner/abc" as a public bundle of
            // the Add download type.
            var bundleName = AssetDownloadService.CreateBundleName(
                string.Format(TargetBundleName, name),
                AccessType.Public,
                DownloadType.Add);

            // The resource inside that bundle is the prefab named after the same argument, e.g.
            // "abc.prefab".
            string resoucePath = string.Format(resourceFormat, name);

            // The load runs on the ResourceManager instance and not on the caller; yielding the
            // started coroutine makes the caller wait for it to end.
            yield return App.Core.Coroutine.BeginCoroutine(
                DownloadAndGet<GameObject>(bundleName, resoucePath, onSuccess, onFail),
                Singleton<ResourceManager>.Instance);
        }
    }
}
