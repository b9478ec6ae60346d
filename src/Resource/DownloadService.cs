namespace Resource
{
    /// <summary>
    /// ダウンロードサービス基底クラス.
    /// </summary>
    public abstract class DownloadService
    {
    }
}
