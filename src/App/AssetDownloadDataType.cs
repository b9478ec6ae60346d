namespace App
{
    // アセットダウンロードデータタイプ
    public enum AssetDownloadDataType
    {
        AssetBundle,        // アセットバンドル
        AdxAsset,           // ADX
    }

    // アセットダウンロードステータス
    public enum AssetDownloadStatus
    {
        /// <summary>
        /// Starts at 1 like AssetLoadStatus, so a zero default means no status has been set yet.
        /// </summary>
        Waiting = 1,        // ダウンロード前
        Downloading,        // ダウンロード中
        DownloadError,      // ダウンロードエラー
        Downloaded,         // ダウンロード完了
    }
}
