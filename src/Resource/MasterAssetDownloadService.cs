/*
 * Downloads the "master" asset bundle and keeps its ScriptableObjects in a static dictionary keyed
 * by runtime type. Get maps a model type to its asset class by name and returns that asset's
 * array. GetAll must complete before Get can find anything; until then the dictionary is null and
 * Get returns null.
 */
using App.Core;
using App.Model.MasterAssets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Resource
{
    public class MasterAssetDownloadService : AssetDownloadService
    {
        const string ForceLoadKey = "DebugIsDownloadMaseterAsset";

        /// <summary>
        /// Reads a stored flag that defaults to false; the setter discards any value assigned.
        /// </summary>
        public static bool ForceEnabledLoadMasterAssetCache { get { return PlayerPrefs.GetBool(ForceLoadKey, false); } set { } }

        protected static Dictionary<Type, ScriptableObject> assets;

        protected static IEnumerable<Type> masterAssetTypes;

        /// <summary>
        /// マスタを端末にキャッシュして使うかどうか
        /// </summary>
        /// <returns></returns>
        public static bool CanLoadMasterAssetCache()
        {
            // The local is true for Develop, Feature and Local builds, and the method returns its
            // negation, so caching is on for every other build level.
            var isRelease = (App.Core.Core.Config.buildLevel == ConfigLevel.Develop
                || App.Core.Core.Config.buildLevel == ConfigLevel.Feature
                || App.Core.Core.Config.buildLevel == ConfigLevel.Local);

            return !isRelease;
        }

        public static IEnumerable<Type> MasterAssetTypes()
        {
            var findNameSpace = "App.Model.MasterAssets";

            // The query result is cached after the first call, but LINQ defers it, so each
            // enumeration scans all loaded assemblies again. It selects types in
            // App.Model.MasterAssets whose base type name also starts with that namespace.
            return masterAssetTypes ?? (
                masterAssetTypes = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetTypes())
                .Where(t => t.Namespace == findNameSpace)
                .Where(t => t.BaseType.ToString().StartsWith(findNameSpace))
            );
        }

        public System.Collections.IEnumerator GetAll(Action<string> onFail = null)
        {
            // When caching is off, the static dictionary is left as it was, which is null if
            // GetAll never ran before.
            if (!CanLoadMasterAssetCache()) { yield break; }

            var assets = new Dictionary<Type, ScriptableObject>();
            Action<ScriptableObject[]> onSuccess = (resultAssets) =>
            {
                foreach (var asset in resultAssets)
                {
                    // Keyed by runtime type; if two assets have the same type, the later one wins.
                    assets[asset.GetType()] = asset;
                }
            };

            yield return App.Core.Coroutine.BeginCoroutine(DownloadAndGetAll<ScriptableObject>("master", onSuccess, onFail, true), Singleton<ResourceManager>.Instance);

            AssetBundleManager.UnloadAssetBundle("master");
            // The whole dictionary is replaced even if the download failed and onSuccess never
            // ran. The dictionary is then empty, so Get's lookup throws, is caught, and Get
            // returns null.
            MasterAssetDownloadService.assets = assets;
        }


        public static T[] Get<T>() where T : App.Model.ModelBase
        {
            // For App.Model.Unit the object name is "Unit" and the class name becomes
            // "App.Model.MasterAssets.UnitAsset".
            var masterAssetObjectName = typeof(T).ToString().Replace("App.Model.", string.Empty);
            var masterAssetClassName = $"App.Model.MasterAssets.{masterAssetObjectName}Asset";

            // Type.GetType with a namespace-qualified name searches only the calling assembly and
            // the core library.
            var assetType = Type.GetType(masterAssetClassName);
            if (assetType == null)
            {
                return null;
            }

            try
            {
                var asset = assets[assetType] as MasterAssetBase<T>;
                // The Unity object test is false for a null cast, so an asset of an unexpected
                // type gives an empty array rather than null.
                return asset ? asset.response : new T[0];
            }
            catch (Exception ex)
            {
                // A missing key, or a null dictionary before GetAll ran, lands here and returns
                // null so the caller falls back to the server.
                Debug.LogWarningFormat("The key {0} is not found in MasterAssetsCache. ErrorMessage:{1}", assetType, ex.Message);
                return null;
            }
        }
    }
}
