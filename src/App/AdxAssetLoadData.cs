using UnityEngine;
using System;


namespace App
{
    /// <summary>
    /// （Adxファイルを含む）アセットリソース読み込みに必要となるデータ.
    /// 
    /// 【注意】 ファイルのキャッシュはこのクラスを使っての読み込みをおこなっている前提.
    /// </summary>
    public class AdxAssetLoadData : AssetLoadData
    {
        /// <summary>
        /// Adxファイル含むアセットのダウンロード，読み込み成功コールバック.
        /// </summary>
        public Action<AdxPlayData> DownloadAndLoadAdxAssetSuccessCallback { get; set; }

        /// <summary>
        /// Adxファイル含むアセットのダウンロード，読み込み失敗コールバック.
        /// </summary>
        public Action<string> DownloadAndLoadAdxAssetFailureCallback { get; set; }

        /// <summary>
        /// Adx再生データ取得.
        /// </summary>
        /// <value>The adx play data.</value>
        public AdxPlayData AdxPlayData { get; set; }

        //
        // デバッグ
        //
        public override string GetInfoText()
        {
            // Adds nothing of its own yet and returns the base text unchanged.
            var infoString = base.GetInfoText();

            return infoString;
        }
    }
}
