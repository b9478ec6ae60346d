/*
 * Loads a carrier prefab from a private bundle named after the carrier. The load runs as a
 * coroutine on the ResourceManager singleton, and the caller waits on it.
 */
using UnityEngine;
using System;
using System.Collections;


namespace Resource
{

    /// <summary>
    /// Carrier Resource Access.
    /// </summary>
    public class CarrierDownloadService : AssetDownloadService
    {
        /// <summary>
        /// バンドルベース名.
        /// </summary>
        private const string TargetBundleName = "carrier/{0}";

        /// <summary>
        /// リソース名形式.
        /// </summary>
        private const string resourceFormat = "{0}.prefab";


        /// <summary>
        /// For name "abc" this loads "abc.prefab" from the bundle built from "carrier/abc".
        /// </summary>
        public IEnumerator Get(string name, Action<GameObject> onSuccess, Action<string> onFail)
        {
            // Private access with the None download type.
            var bundleName = AssetDownloadService.CreateBundleName(
                string.Format(TargetBundleName, name),
                AccessType.Private,
                DownloadType.None);

            string resoucePath = string.Format(resourceFormat, name);

            // Hosted on the ResourceManager instance, so the load keeps running even if the
            // caller's own host stops.
            yield return App.Core.Coroutine.BeginCoroutine(
                DownloadAndGet<GameObject>(bundleName, resoucePath, onSuccess, onFail),
                Singleton<ResourceManager>.Instance);
        }
    }
}
