/*
 * Loads a numbered patrol thumbnail from a public Basic-type bundle. The asset type is chosen by
 * the caller.
 */
using App;
using UnityEngine;
using System;
using Resource;
using System.Collections;


namespace Resource
{

    /// <summary>
    /// Patrol Resource Access.
    /// </summary>
    public class PatrolDownloadService : AssetDownloadService
    {
        /// <summary>
        /// パトロール情報サムネイルベース名.
        /// </summary>
        private const string ThumbBaseNameFormat = "ptl_m{0}";

        /// <summary>
        /// パトロール情報サムネイル拡張子.
        /// </summary>
        private const string ThumbExt = ".png";

        /// <summary>
        /// T is the asset type to load; useErrorHandling passes through to DownloadAndGet.
        /// </summary>
        public IEnumerator GetThumb<T>(int id, Action<T> onSuccess, Action<string> onFail, bool useErrorHandling = true) where T : UnityEngine.Object
        {
            // Every thumbnail shares this "Patrol" base, and the thumbnail name is added to it as
            // a path below.
            var bundleName = AssetDownloadService.CreateBundleName(
                "Patrol",
                AccessType.Public,
                DownloadType.Basic);

            // The id is padded to three digits: 7 gives "ptl_m007", while 1234 stays "ptl_m1234".
            var name = string.Format(ThumbBaseNameFormat, id.ToString("D3"));

            // For id 7 the bundle path is the patrol base combined with "ptl_m007", and the
            // resource is "ptl_m007.png".
            yield return DownloadAndGet(PathManager.Combine(bundleName, name), name + ThumbExt, onSuccess, onFail, useErrorHandling);
        }
    }
}
