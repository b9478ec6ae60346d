/*
 * Defines a general load record together with enums for sound load types, load progress and
 * preload sources. The record carries bundle, asset and sub-asset paths, an ADX zip path, a web
 * request and a status.
 */
using UnityEngine;

namespace App
{
    // アセットダウンロードのメインデータクラス
    public class AssetLoadData 
    {
        public AssetLoadData assetDownloadData { get; set; }
        public bool UseCache { get; set; }
        public AssetLoadDataType DataType { get; set; }
        public string AdxZipRelativeWithoutExt { get; set; }
        public string AbRelativePath { get; set; }
        public string AssetRelativePath { get; set; }
        public string SubAssetRelativePath { get; set; }
        public string ErrorMessage { get; set; }
        public AssetLoadStatus Status { get; set; }
        public WWW Www { get; set; }

        /// <summary>
        /// Returns an empty string; subclasses may override it to describe the load.
        /// </summary>
        public virtual string GetInfoText()
        {
            string infoText = string.Empty;

            return infoText;
        }
        
    }

    // アセット読み込みデータタイプ
    public enum AssetLoadDataType
    {
        AdxBgm,                // BGM
        AdxSe,                // SE
        AdxRiderTrans,        // 変身ボイス
        AdxRiderSp,            // 必殺技ボイス
    }

    // アセット読み込みステータス
    public enum AssetLoadStatus
    {
        /// <summary>
        /// Numbering starts at 1, so a status left at its default value of 0 matches none of the
        /// named states.
        /// </summary>
        Waiting = 1,        // ロード前
        Loading,            // ロード中
        LoadError,            // ロードエラー
        Loaded,                // ロード完了
    }

    // 事前ロード扱いなデータの参照先タイプ
    public enum PreloadFromDataType
    {
        /// <summary>
        /// Because None is -1, AssetBundle takes the value 0 and AdxAsset takes 1.
        /// </summary>
        None = -1,

        AssetBundle,        //!< AssetBundle管理から参照
        AdxAsset,            //!< Adx管理から参照
    }
}
