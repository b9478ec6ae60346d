/*
 * Is the base record for one queued download, with its type, cache choice, web request, status and
 * error message; subclasses add their own paths and callbacks.
 */
using UnityEngine;

namespace App
{
    // ダウンロード管理データクラス
    public class AssetDownloadData 
    {
        public AssetDownloadDataType DataType { get; set; }
        public bool UseCache { get; set; }                               // キャッシュ読み込みをする / しない
        public WWW Www { get; set; }
        public AssetDownloadStatus Status { get; set; }                  // 管理ステータス
        public string ErrorMessage { get; set; }                         // エラーメッセージ

        // 情報表示
        public virtual string GetInfoText() { return string.Empty; }
    }
}
