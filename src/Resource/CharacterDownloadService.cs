/*
 * Loads per-character assets from one asset bundle per resource unit id: the model prefab, the
 * deck image and the icon image. The public getters pass a ResourceType to GetRoutine, which
 * derives the bundle name with GetBundleName and the asset name with GetBaseAssetName, then calls
 * the base DownloadAndGet. DownloadModel and CheckDownloadedAsset reuse GetBundleName to fetch or
 * test the bundle without loading any asset from it.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Resource
{
    /// <summary>
    /// キャラクター用のダウンロードサービス.
    /// </summary>
    public class CharacterDownloadService : AssetDownloadService
    {
        /// <summary>
        /// The unit id fills the placeholder, so id 1001 gives character/1001 before
        /// CreateBundleName applies the access and download settings.
        /// </summary>
        private const string TargetModelBundleName = "character/{0}";

        private const AccessType TargetAccessType = AccessType.Private;

        /// <summary>
        /// Image names use the same id, so unit 1001 reads deck_1001.png and icon_1001.png from its
        /// bundle.
        /// </summary>
        private const string DeckImageNameBase = "deck_{0}.png";

        private const string IconImageNameBase = "icon_{0}.png";

        private const string ModelObjectNameBase = "{0}.prefab";

        /// <summary>
        /// リソースの種類.
        /// </summary>
        private enum ResourceType
        {
            Model,
            DeckImage,
            IconImage
        }

        /// <summary>
        /// リソースを取得します.
        /// </summary>
        /// <returns>The resource.</returns>
        /// <param name="resourceUnitId">Resource unit identifier.</param>
        /// <param name="onSuccess">On success.</param>
        /// <param name="onFail">On fail.</param>
        public IEnumerator GetModel(long resourceUnitId,
                                    Action<GameObject> onSuccess = null,
                                    Action<string> onFail = null, bool useErrorHandling = true )
        {
            yield return this.GetRoutine<GameObject>(
                resourceUnitId,
                ResourceType.Model,
                onSuccess,
                onFail,
                useErrorHandling);
        }

        public IEnumerator DownloadModel( long unitId,
                                          Action onSuccess = null,
                                          Action<string> onFail = null, bool useErrorHandling = true )
        {
            var assetBundleName = GetBundleName(unitId);

            // Only the bundle is downloaded and no asset is loaded, which is why onSuccess takes
            // no argument.
            yield return DownloadOnly(assetBundleName, onSuccess,onFail, useErrorHandling, false );
        }

        public IEnumerator GetDeckImage(long resourceUnitId,
                                        Action<Sprite> onSuccess = null,
                                        Action<string> onFail = null, bool useErrorHandling = true )
        {
            yield return this.GetRoutine<Sprite>(
                resourceUnitId,
                ResourceType.DeckImage,
                onSuccess,
                onFail,
                useErrorHandling);
        }

        public IEnumerator GetIconImage(long resourceUnitId,
                                        Action<Sprite> onSuccess = null,
                                        Action<string> onFail = null, bool useErrorHandling = true )
        {
            yield return this.GetRoutine<Sprite>(
                resourceUnitId,
                ResourceType.IconImage,
                onSuccess,
                onFail,
                useErrorHandling);
        }

        public bool CheckDownloadedAsset( long assetId )
        {
            var assetBundleName = GetBundleName(assetId);
            // Only the bundle's cache state is checked, not whether any single asset inside it has
            // been loaded.
            return AssetBundleManager.IsCached( assetBundleName);
        }

        private IEnumerator GetRoutine<T>(long resourceUnitId,
                                          ResourceType type,
                                          Action<T> onSuccess = null,
                                          Action<string> onFail = null, bool useErrorHandling = true ) where T : UnityEngine.Object
        {
            // bundlename
            var bandleName = GetBundleName(resourceUnitId);
            // Model, deck and icon share one bundle per unit and differ only in the asset name
            // formatted here.
            var name = string.Format(GetBaseAssetName(type), resourceUnitId);

            // ダウンロード実行何らかのエラーが起こった場合はnullが返る
            yield return this.DownloadAndGet<T>(bandleName, name, onSuccess, onFail, useErrorHandling);
        }

        public static string GetBundleName( long resourceUnitId )
        {
            // This method fixes Private access and DownloadType.None for every character bundle,
            // so getters, DownloadModel and CheckDownloadedAsset all resolve the same name for a
            // given id.
            return AssetDownloadService.CreateBundleName(
                string.Format(
                    TargetModelBundleName,
                    resourceUnitId),
                AccessType.Private,
                DownloadType.None );
        }

        private string GetBaseAssetName( ResourceType type )
        {
            // A type with no case falls back to the bare id as asset name, e.g. 1001 with no
            // extension.
            string ret = "{0}";

            switch( type ) {
                case ResourceType.Model:
                    ret = ModelObjectNameBase;
                    break;
                case ResourceType.DeckImage:
                    ret = DeckImageNameBase;
                    break;
                case ResourceType.IconImage:
                    ret = IconImageNameBase;
                    break;
                default:
                    break;
            }
            return ret;
        }
    }
}
