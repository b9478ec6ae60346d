using UnityEngine;
using System;
using System.Collections;

namespace Resource
{
    /// <summary>
    /// AnimationClip Resource Access.
    /// </summary>
    public class AnimationClipDownloadService : AssetDownloadService
    {
        /// <summary>
        /// AnimationClipバンドルベース名.
        /// </summary>
        private const string TargetModelBundleName = "Effect/AnimationClips";

        /// <summary>
        /// リソース名形式.
        /// </summary>
        private const string resourceFormat = "{0}.anim";

        /// <summary>
        /// 公開アクセス定義.
        /// </summary>
        private const AccessType TargetAccessType = AccessType.Public;

        /// <summary>
        /// 公開アクセス定義.
        /// </summary>
        private const DownloadType TargetDownloadType = DownloadType.Add;

        /// <summary>
        /// AnimationClipを取得.
        /// </summary>
        /// <param name="animeName">Anime name.</param>
        /// <param name="onSuccess">On success.</param>
        /// <param name="onFail">On fail.</param>
        public IEnumerator Get(string animeName, Action<AnimationClip> onSuccess = null, Action<string> onFail = null)
        {
            var bundleName = AssetDownloadService.CreateBundleName(
                TargetModelBundleName,
                TargetAccessType,
                TargetDownloadType);

            string resoucePath = string.Format(resourceFormat, animeName);

            yield return DownloadAndGet(bundleName, resoucePath, onSuccess, onFail);
        }
    }
}
