/*
 * Loads an effect prefab by name from a public Add-type bundle. The bundle directory comes from
 * PathManager.ConvertEffectPrefabToDirName, so many prefabs can share one bundle while each is
 * fetched as "<name>.prefab". The load runs on the ResourceManager singleton.
 */
using UnityEngine;
using System;
using System.Collections;
using App;

namespace Resource
{
    /// <summary>
    /// エフェクトPrefab Resource Access.
    /// </summary>
    public class EffectPrefabDownloadService : AssetDownloadService
    {
        /// <summary>
        /// 公開アクセス定義.
        /// </summary>
        private const DownloadType TargetDownloadType = DownloadType.Add;

        /// <summary>
        /// バンドルベース名.
        /// </summary>
        protected string TargetBundleName
        {
            // A protected property rather than a constant, so a subclass can hide it with its own
            // bundle path format.
            get
            {
                // The {0} takes the directory name made from the prefab name, not the prefab name
                // itself.
                return "effect/effectprefab/{0}";
            }
        }

        /// <summary>
        /// リソース名形式.
        /// </summary>
        private const string ResoucePathFormat = "{0}.prefab";

        /// <summary>
        /// エフェクトPrefabを取得.
        /// </summary>
        /// <param name="effectPrefabName">Effect prefab name.</param>
        /// <param name="onSuccess">On success.</param>
        /// <param name="onFail">On fail.</param>
        public IEnumerator Get(string effectPrefabName, Action<GameObject> onSuccess = null, Action<string> onFail = null)
        {
            // The prefab name picks the bundle through the PathManager conversion, and the same
            // name, unconverted, picks the resource inside it.
            var bundleName = AssetDownloadService.CreateBundleName(
                string.Format(TargetBundleName, PathManager.ConvertEffectPrefabToDirName(effectPrefabName)),
                AccessType.Public,
                TargetDownloadType);

            // Hosted on the ResourceManager instance and awaited by the caller.
            yield return App.Core.Coroutine.BeginCoroutine(
                DownloadAndGet<GameObject>(bundleName, string.Format(ResoucePathFormat, effectPrefabName), onSuccess, onFail),
                Singleton<ResourceManager>.Instance);
        }
    }
}
