using UnityEngine;
using Resource;
using System;

namespace App
{
    /// <summary>
    /// CreatePreload管理のデータ生成クラス.
    /// </summary>
    public class CreatePreloadData : MonoBehaviour
    {
        //
        // 共通呼び出し
        //
        protected static AdxAssetLoadData Adx(AssetLoadDataType dataType, string adxZipRelativePath, Action<AdxPlayData> successCallback)
        {
            var assetData = new AdxAssetLoadData()
            {
                DataType = dataType,
                DownloadAndLoadAdxAssetSuccessCallback = successCallback,
                AdxZipRelativeWithoutExt = adxZipRelativePath,
                Status = AssetLoadStatus.Waiting,
            };

            return assetData;
        }

        /// <summary>
        /// Adx BGMデータのプリロード参照を生成.
        /// </summary>
        /// <param name="adxZipName">Adx zip name.</param>
        /// <param name="successCallback">Success callback.</param>
        public static AdxAssetLoadData AdxBgm(string adxZipName, Action<AdxPlayData> successCallback)
        {
            // BGM and SE names are used as the path as given; only RiderSp and RiderTrans pass
            // through AdxZipPathManager.
            string path = adxZipName;
            return Adx(AssetLoadDataType.AdxBgm, path, successCallback);
        }

        /// <summary>
        /// Adx Seデータのプリロード参照を生成.
        /// </summary>
        /// <param name="adxZipName">Adx zip name.</param>
        /// <param name="successCallback">Success callback.</param>
        public static AdxAssetLoadData AdxSe(string adxZipName, Action<AdxPlayData> successCallback)
        {
            string path = adxZipName;
            return Adx(AssetLoadDataType.AdxSe, path, successCallback);
        }

        /// <summary>
        /// Adx RiderSpeakデータのプリロード参照を生成.
        /// </summary>
        /// <param name="adxZipName">Adx zip name.</param>
        /// <param name="successCallback">Success callback.</param>
        public static AdxAssetLoadData AdxRiderSp(string adxZipName, Action<AdxPlayData> successCallback)
        {
            string path = AdxZipPathManager.GetRiderSp(adxZipName);
            return Adx(AssetLoadDataType.AdxRiderSp, path, successCallback);
        }

        /// <summary>
        /// Adx RiderTransVoiceデータのプリロード参照を生成.
        /// </summary>
        /// <param name="adxZipName">Adx zip name.</param>
        /// <param name="successCallback">Success callback.</param>
        public static AdxAssetLoadData AdxRiderTrans(string adxZipName, Action<AdxPlayData> successCallback)
        {
            string path = AdxZipPathManager.GetRiderTrans(adxZipName);
            return Adx(AssetLoadDataType.AdxRiderTrans, path, successCallback);
        }
    }
}
