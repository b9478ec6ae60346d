using UnityEngine;
using System;
using System.Collections;


namespace Resource
{

    /// <summary>
    /// ADV Resource Access.
    /// </summary>
    public class AdvDownloadService : AssetDownloadService
    {
        /// <summary>
        /// 背景登録パス名ベース.
        /// </summary>
        private const string BackgroundBundleNameBase = "Adv/Background/{0}";

        /// <summary>
        /// キャラクター座標登録パス名ベース.
        /// </summary>
        private const string CharacterBundleNameBase = "Adv/Character/{0}";

        /// <summary>
        /// オブジェクト登録パス名ベース.
        /// </summary>
        private const string ObjectBundleNameBase = "Adv/Object/{0}";

        /// <summary>
        /// テクスチャリソース名（テクスチャ）フォーマット.
        /// </summary>
        private const string AlternativeResourceNameFormat = "{0}.png";

        /// <summary>
        /// テクスチャリソース名（背景テクスチャ）フォーマット.
        /// </summary>
        private const string BackGroundResourceNameFormat = "{0}_CP.png";

        /// <summary>
        /// 公開アクセス定義.
        /// </summary>
        private const AccessType TargetAccessType = AccessType.Private;

        /// <summary>
        /// Background(Texture)を取得.
        /// </summary>
        /// <returns>The texture2 d.</returns>
        /// <param name="assetName">Asset name.</param>
        /// <param name="onSuccess">On success.</param>
        /// <param name="onFail">On fail.</param>
        public IEnumerator GetBg(string assetName, Action<Texture> onSuccess = null, Action<string> onFail = null)
        {
            var bundleName = AssetDownloadService.CreateBundleName(
                string.Format(BackgroundBundleNameBase, assetName),
                TargetAccessType,
                DownloadType.None);

            string resourceName = string.Format(BackGroundResourceNameFormat, assetName);

            // A null owner is passed, unlike the services that pass the ResourceManager.
            yield return App.Core.Coroutine.BeginCoroutine(
                DownloadAndGet(bundleName, resourceName, onSuccess, onFail),
                null);
        }

        /// <summary>
        /// Chara (Texture)を取得.
        /// </summary>
        /// <returns>The character texture.</returns>
        /// <param name="assetName">Asset name.</param>
        /// <param name="onSuccess">On success.</param>
        /// <param name="onFail">On fail.</param>
        public IEnumerator GetCharaTexture(string assetName, Action<Texture> onSuccess = null, Action<string> onFail = null)
        {
            var bundleName = AssetDownloadService.CreateBundleName(
                string.Format(CharacterBundleNameBase, assetName),
                TargetAccessType,
                DownloadType.None);

            string resourceName = string.Format(AlternativeResourceNameFormat, assetName);

            yield return App.Core.Coroutine.BeginCoroutine(
                DownloadAndGet(bundleName, resourceName, onSuccess, onFail),
                null);
        }

        /// <summary>
        /// Object(Texture)を取得.
        /// </summary>
        /// <returns>The character texture.</returns>
        /// <param name="assetName">Asset name.</param>
        /// <param name="onSuccess">On success.</param>
        /// <param name="onFail">On fail.</param>
        public IEnumerator GetObject(string assetName, Action<Texture> onSuccess = null, Action<string> onFail = null)
        {
            var bundleName = AssetDownloadService.CreateBundleName(
                string.Format(ObjectBundleNameBase, assetName),
                TargetAccessType,
                DownloadType.None);

            string resourceName = string.Format(AlternativeResourceNameFormat, assetName);

            yield return App.Core.Coroutine.BeginCoroutine(
                DownloadAndGet(bundleName, resourceName, onSuccess, onFail),
                null);
        }
    }
}
