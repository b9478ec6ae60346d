using UnityEngine;
using System;
using System.Collections;


namespace Resource
{
    /// <summary>
    /// Sprite Studio Resource Access.
    /// </summary>
    public class SpriteStudioDownloadService : AssetDownloadService
    {
        /// <summary>
        /// Sprite Studioプロジェクトパスベース名.
        /// </summary>
        private const string TargetModelBundleName = "ss/{0}";

        /// <summary>
        /// 公開アクセス定義.
        /// </summary>
        private const AccessType TargetAccessType = AccessType.Public;

        /// <summary>
        /// 公開アクセス定義.
        /// </summary>
        private const DownloadType TargetDownloadType = DownloadType.Basic;

        /// <summary>
        /// Spriteデータを取得し，指定プロジェクト名のアニメーションを再生するデータを返す.
        /// </summary>
        /// <returns>The and play anime.</returns>
        /// <param name="projectName">Project name.</param>
        /// <param name="animeName">Anime name.</param>
        /// <param name="onSuccess">On success.</param>
        /// <param name="onFail">On fail.</param>
        public IEnumerator Get(string projectName, string animeName, Action<GameObject> onSuccess = null, Action<string> onFail = null)
        {
            var bundleName = GetAssetBundleName(projectName);
            // The prefab is loaded from the "prefab/" folder inside the project bundle.
            yield return DownloadAndGet(bundleName, string.Format("prefab/{0}.prefab", animeName), onSuccess, onFail);
        }

        /// <summary>
        /// Public so callers can get the bundle name, for example for cache checks, without loading
        /// the prefab.
        /// </summary>
        public string GetAssetBundleName(string projectName)
        {
            var bundleName = AssetDownloadService.CreateBundleName(
                string.Format(TargetModelBundleName, projectName),
                TargetAccessType,
                TargetDownloadType);
            return bundleName;
        }

    }
}
