using UnityEngine;
using System;
using Resource;
using System.Collections;

namespace Resource
{
    /// <summary>
    /// Sprite Studio Resource Access.
    /// </summary>
    public class SSTextureDownloadService : AssetDownloadService
    {
        /// <summary>
        /// 公開アクセス定義.
        /// </summary>
        private const AccessType TargetAccessType = AccessType.Public;

        /// <summary>
        /// 公開アクセス定義.
        /// </summary>
        private const DownloadType TargetDownloadType = DownloadType.Add;
        
        /// <summary>
        /// SSTexture 画像取得項目フォーマット.
        /// </summary>
        private const string TargetBundleFormatBase = "images/SS";
        
        /// <summary>
        /// SSTexture 画像取得キーフォーマット.
        /// </summary>
        private const string AlternativeResourceNameFormat = "{0}/{1}.png";
        
        /// <summary>
        /// AssetBundleよりTexture2Dをロードする.
        /// </summary>
        /// <param name="pathName"></param>
        /// <param name="imageName"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onFail"></param>
        /// <param name="useErrorHandling"></param>
        /// <returns></returns>
        public IEnumerator GetTexture2D(string pathName, string imageName, Action<Texture2D> onSuccess, Action<string> onFail, bool useErrorHandling = true)
        {
            // One shared bundle; for example ("a","b") loads "a/b.png".
            var bundleFullName = AssetDownloadService.CreateBundleName(TargetBundleFormatBase, TargetAccessType, TargetDownloadType);
            string resourcePath = string.Format(AlternativeResourceNameFormat, pathName, imageName);
            yield return DownloadAndGet(bundleFullName, resourcePath, onSuccess, onFail, useErrorHandling);
        }
    }
}
