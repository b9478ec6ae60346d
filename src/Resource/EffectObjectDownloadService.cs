/*
 * Loads every EffectObject in one shared public bundle. It can return them as an array, or keyed
 * by object name through GetAllToDic, which wraps GetAll and converts the array before handing it
 * on.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


namespace Resource
{
    /// <summary>
    /// エフェクト部品Resource Access.
    /// </summary>
    public class EffectObjectDownloadService : AssetDownloadService
    {
        /// <summary>
        /// バンドルベース名.
        /// </summary>
        private const string TargetBundleName = "effect/effectobject";

        /// <summary>
        /// 公開アクセス定義.
        /// </summary>
        private const AccessType TargetAccessType = AccessType.Public;

        /// <summary>
        /// 公開アクセス定義.
        /// </summary>
        private const DownloadType TargetDownloadType = DownloadType.Add;

        #region Coroutine

        /// <summary>
        /// Gets all.
        /// </summary>
        /// <returns>The all.</returns>
        /// <param name="onSuccess">On success.</param>
        /// <param name="onFail">On fail.</param>
        public IEnumerator GetAll(Action<EffectObject[]> onSuccess = null, Action<string> onFail = null)
        {
            // The bundle name is fixed; all effect objects come from this one bundle.
            var bundleName = AssetDownloadService.CreateBundleName(
                TargetBundleName,
                TargetAccessType,
                TargetDownloadType);

            // Loads all assets of type EffectObject from the bundle, running on the
            // ResourceManager instance.
            yield return App.Core.Coroutine.BeginCoroutine(
                DownloadAndGetAll<EffectObject>(bundleName, onSuccess, onFail),
                Singleton<ResourceManager>.Instance);
        }

        /// <summary>
        /// Same load as GetAll, but it hands the caller a dictionary keyed by each object's name.
        /// </summary>
        public IEnumerator GetAllToDic(Action<Dictionary<string, EffectObject>> onSuccess = null, Action<string> onFail = null)
        {
            // onFail passes straight through, so a failure reaches the caller unchanged and no
            // dictionary is built.
            yield return GetAll((arr) =>
            {
                var dic = ToDictionaryByEffectObjects(arr);
                onSuccess(dic);
            },
            onFail);
        }

        /// <summary>
        /// Each object's name becomes its key; two objects with the same name make Dictionary.Add
        /// throw.
        /// </summary>
        private Dictionary<string, EffectObject> ToDictionaryByEffectObjects(EffectObject[] objects)
        {
            var dictionary = new Dictionary<string, EffectObject>();
            foreach (var effectObj in objects)
            {
                dictionary.Add(effectObj.name, effectObj);
            }
            return dictionary;
        }

        #endregion
    }
}
