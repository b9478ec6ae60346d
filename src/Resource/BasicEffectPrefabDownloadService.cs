using UnityEngine;
using System;
using System.Collections;

namespace Resource
{
    /// <summary>
    /// ゲーム共通エフェクトEffectPrefab Resource Access.
    /// 遷移時にBasic領域にロードされるタイプ.
    /// </summary>
    public class BasicEffectPrefabDownloadService : AssetDownloadService
    {
        /// <summary>
        /// 公開アクセス定義.
        /// </summary>
        private const DownloadType TargetDownloadType = DownloadType.Basic;

        /// <summary>
        /// バンドルベース名.
        /// </summary>
        private const string TargetBundleName = "effect/{0}";


        /// <summary>
        /// リソース名形式.
        /// </summary>
        private const string ResoucePathFormat = "{0}.prefab";

        /// <summary>
        /// エフェクトPrefabを取得.
        /// </summary>
        /// <param name="prefabBundleName">Prefab bundle name.</param>
        /// <param name="effectPrefabName">Effect prefab name.</param>
        /// <param name="onSuccess">On success.</param>
        /// <param name="onFail">On fail.</param>
        public IEnumerator Get(string prefabBundleName, string effectPrefabName, Action<GameObject> onSuccess = null, Action<string> onFail = null)
        {
            var bundleName = AssetDownloadService.CreateBundleName(
                string.Format(TargetBundleName, prefabBundleName),
                AccessType.Public,
                TargetDownloadType);

            yield return App.Core.Coroutine.BeginCoroutine(
                DownloadAndGet<GameObject>(bundleName, string.Format(ResoucePathFormat, effectPrefabName), onSuccess, onFail),
                Singleton<ResourceManager>.Instance);
        }
    }
}
