/*
 * Fetches sprites and textures from image asset bundles kept under an images/ prefix. Callers name
 * a bundle either by an ImageBundleType, which CreateBundleData or CreateFeatureBundleData turn
 * into a bundle name plus access and download settings, or by passing those three values directly.
 * Every getter ends in GetRoutine or GetAtlasRoutine. These wrap the bundle name in images/{0},
 * pass it through CreateBundleName, append .png to the asset name, and call the base
 * DownloadAndGet or DownloadAndGetWithSubAsset. Results and errors come back only through the
 * onSuccess and onFail callbacks.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Resource
{
    /// <summary>
    /// ローカルに持ってないテクスチャとかを取ってくるサービス.
    /// </summary>
    public class ImageDownloadService : AssetDownloadService
    {
        /// <summary>
        /// Carries bundle name, access type and download type together, so typed and feature-based
        /// lookups can feed the same routines.
        /// </summary>
        public class ImageBundleData {

            public string bundleName;
            public AccessType accessType;
            public DownloadType downloadType;

            public ImageBundleData( string bundleName, AccessType accessType, DownloadType downloadType )
            {
                this.bundleName = bundleName;
                this.accessType = accessType;
                this.downloadType = downloadType;
            }

        }

        /// <summary>
        /// Every bundle name, typed or explicit, is placed under images/ here, so callers pass
        /// names without that prefix; passing images/Global would request images/images/Global.
        /// </summary>
        private const string TargetBundleFormatBase = "images/{0}";

        /// <summary>
        /// The .png suffix is appended to the asset name, so callers pass names without an
        /// extension.
        /// </summary>
        private const string ResourcePathFormat = "{0}.png";

        /// <summary>
        /// アトラススプライトを取得します.
        /// </summary>
        /// <returns>The atlas sprite.</returns>
        /// <param name="bundleType">Bundle type.</param>
        /// <param name="atlasName">Atlas name.</param>
        /// <param name="spriteName">Sprite name.</param>
        /// <param name="onSuccess">On success.</param>
        /// <param name="onFail">On fail.</param>
        public IEnumerator GetAtlasSprite( ImageBundleType bundleType,
                                           string atlasName,
                                           string spriteName,
                                           Action<Sprite> onSuccess,
                                           Action<string> onFail = null,
                                           bool useErrorHandling = true )
        {
            // The atlas name becomes the asset loaded from the bundle and spriteName selects the
            // sub-asset inside it; atlas Common with sprite btn loads Common.png and picks btn
            // from it.
            var bundleData = CreateBundleData( bundleType );

			yield return this.GetAtlasRoutine<Sprite>(
                bundleData.bundleName,
                atlasName,
                spriteName,
                bundleData.accessType,
                bundleData.downloadType,
                onSuccess,
                onFail,
                useErrorHandling);
        }

        /// <summary>
        /// イメージを取得します.
        /// </summary>
        /// <returns>The sprite.</returns>
        /// <param name="bundleData">Bundle data.</param>
        /// <param name="spriteName">Sprite name.</param>
        /// <param name="onSuccess">On success.</param>
        /// <param name="onFail">On fail.</param>
        public IEnumerator GetImage<T>( ImageBundleData bundleData,
                                         string spriteName,
                                         Action<T> onSuccess,
                                         Action<string> onFail,
                                         bool useErrorHandling = true )where T : UnityEngine.Object
        {
			// Generic over T, so the same bundle data can load a Sprite, a Texture2D or any other
			// UnityEngine.Object.
			yield return this.GetRoutine<T>(
                bundleData.bundleName,
                spriteName,
                bundleData.accessType,
                bundleData.downloadType,
                onSuccess,
                onFail,
                useErrorHandling);
        }

        /// <summary>
        /// スプライトを取得します.
        /// </summary>
        /// <returns>The sprite.</returns>
        /// <param name="bundleType">Bundle type.</param>
        /// <param name="spriteName">Sprite name.</param>
        /// <param name="onSuccess">On success.</param>
        /// <param name="onFail">On fail.</param>
        public IEnumerator GetSprite( ImageBundleType bundleType,
                                      string spriteName,
                                      Action<Sprite> onSuccess,
                                      Action<string> onFail, bool useErrorHandling = true )
        {
            // For ImageBundleType.Global and sprite banner, this resolves to bundle images/Global
            // with Public access and Basic download, and asset banner.png.
            var bundleData = CreateBundleData( bundleType );
			yield return this.GetRoutine<Sprite>(
                bundleData.bundleName,
                spriteName,
                bundleData.accessType,
                bundleData.downloadType,
                onSuccess,
                onFail,
                useErrorHandling);
        }

        /// <summary>
        /// スプライトを取得します.
        /// </summary>
        /// <returns>The sprite.</returns>
        /// <param name="bundleName">Bundle type.</param>
        /// <param name="spriteName">Sprite name.</param>
        /// <param name="onSuccess">On success.</param>
        /// <param name="onFail">On fail.</param>
        public IEnumerator GetSprite( string bundleName,
                                      string spriteName,
                                      AccessType accessType,
                                      DownloadType downloadType,
                                      Action<Sprite> onSuccess,
                                      Action<string> onFail, bool useErrorHandling = true )
        {
			// The bundleName given here is relative, so Global becomes images/Global inside
			// GetRoutine.
			yield return this.GetRoutine<Sprite>(
                bundleName,
                spriteName,
                accessType,
                downloadType,
                onSuccess,
                onFail,
                useErrorHandling);
        }

        /// <summary>
        /// テクスチャを取得します.
        /// </summary>
        /// <returns>The texture.</returns>
        /// <param name="bundleType">Bundle type.</param>
        /// <param name="spriteName">Sprite name.</param>
        /// <param name="onSuccess">On success.</param>
        /// <param name="onFail">On fail.</param>
        public IEnumerator GetTexture2D( ImageBundleType bundleType,
                                         string spriteName,
									 Action<UnityEngine.Texture2D> onSuccess,
                                         Action<string> onFail, bool useErrorHandling = true )
        {
            // Resolves the bundle the same way as the typed GetSprite, but loads the asset as a
            // Texture2D.
            var bundleData = CreateBundleData( bundleType );
			yield return this.GetRoutine<Texture2D>(
                bundleData.bundleName,
                spriteName,
                bundleData.accessType,
                bundleData.downloadType,
                onSuccess,
                onFail,
                useErrorHandling);
        }

        /// <summary>
        /// テクスチャを取得します.
        /// </summary>
        /// <returns>The texture.</returns>
        /// <param name="bundleName">Bundle type.</param>
        /// <param name="spriteName">Sprite name.</param>
        /// <param name="onSuccess">On success.</param>
        /// <param name="onFail">On fail.</param>
        public IEnumerator GetTexture2D( string bundleName,
                                         string spriteName,
                                         AccessType accessType,
                                         DownloadType downloadType,
										 Action<Texture2D> onSuccess,
                                         Action<string> onFail, bool useErrorHandling = true )
        {
			// Like the explicit GetSprite, the bundle name is relative and the image name is given
			// without .png.
			yield return this.GetRoutine<Texture2D>(
                bundleName,
                spriteName,
                accessType,
                downloadType,
                onSuccess,
                onFail,
                useErrorHandling);
        }

        /// <summary>
        /// ダウンロードルーチン.
        /// </summary>
        /// <returns>The iterator.</returns>
        /// <param name="bundleName">Bundle name.</param>
        /// <param name="imageName">Image name.</param>
        /// <param name="accessType">Access type.</param>
        /// <param name="onSuccess">On success.</param>
        /// <param name="onFail">On fail.</param>
        public IEnumerator GetRoutine<T>(string bundleName,
                                        string imageName,
                                        AccessType accessType,
                                        DownloadType downloadType,
									 Action<T> onSuccess,
                                        Action<string> onFail, bool useErrorHandling = true ) where T : UnityEngine.Object
        {
            // バンドル名を作成
            var bundleFullName = AssetDownloadService.CreateBundleName(
                    string.Format(TargetBundleFormatBase, bundleName), accessType, downloadType);

            // リソース名を作成
            var resourcePath = string.Format(ResourcePathFormat, imageName);

            // DL実行
            yield return this.DownloadAndGet( bundleFullName, resourcePath, onSuccess, onFail, useErrorHandling );
        }

        /// <summary>
        /// Gets the atlas routine.
        /// </summary>
        /// <returns>The atlas routine.</returns>
        /// <param name="bundleName">Bundle name.</param>
        /// <param name="imageName">Image name.</param>
        /// <param name="subAssetName">Sub asset name.</param>
        /// <param name="accessType">Access type.</param>
        /// <param name="onSuccess">On success.</param>
        /// <param name="onFail">On fail.</param>
        public IEnumerator GetAtlasRoutine<T>(string bundleName,
                                    string imageName,
                                    string subAssetName,
                                    AccessType accessType,
				                    DownloadType downloadType,
                                    Action<T> onSuccess,
                                    Action<string> onFail, bool useErrorHandling ) where T : UnityEngine.Object
        {
            // バンドル名を作成
            var bundleFullName = AssetDownloadService.CreateBundleName(
                    string.Format(TargetBundleFormatBase, bundleName), accessType, downloadType);

            // リソース名を作成
            var resourcePath = string.Format(ResourcePathFormat, imageName);

            // DL実行
            yield return this.DownloadAndGetWithSubAsset( bundleFullName, resourcePath, subAssetName, onSuccess, onFail, useErrorHandling );
        }



        /// <summary>
        /// バンドル情報の作成.
        /// </summary>
        /// <returns>The bundle data.</returns>
        /// <param name="bundleType">Bundle type.</param>
        public ImageBundleData CreateBundleData( ImageBundleType bundleType )
        {
            // The enum member name itself becomes the bundle name, so renaming a member changes
            // which bundle is requested.
            switch (bundleType) {
                case ImageBundleType.Global:
                    return new ImageBundleData(
                        bundleType.ToString(),
                        AccessType.Public,
                        DownloadType.Basic );
                // Dliver is the only listed type with Private access and DownloadType.None;
                // Global, QuestSelect and SeriesLogo all use Public access with Basic download.
                case ImageBundleType.Dliver:
                    return new ImageBundleData(
                        bundleType.ToString(),
                        AccessType.Private,
                        DownloadType.None );
                case ImageBundleType.QuestSelect:
                    return new ImageBundleData(
                        bundleType.ToString(),
                        AccessType.Public,
                        DownloadType.Basic );
                case ImageBundleType.SeriesLogo:
                    return new ImageBundleData(
                        bundleType.ToString(),
                        AccessType.Public,
                        DownloadType.Basic );
            }
            // Any other type, Feature included, yields null; feature bundles are built by
            // CreateFeatureBundleData instead.
            return null;
        }

        /// <summary>
        /// 属性情報の作成.
        /// </summary>
        /// <returns>The bundle data.</returns>
        /// <param name="featureId">Feature id.</param>
        public ImageBundleData CreateFeatureBundleData( int featureId )
        {
            // The feature id forms a sub-path, so feature 7 gives Feature/7 and, after GetRoutine,
            // bundle images/Feature/7 with Public access and Basic download.
            return new ImageBundleData(
                string.Format("{0}/{1}", ImageBundleType.Feature.ToString(), featureId),
                AccessType.Public,
                DownloadType.Basic );
        }
    }
}
