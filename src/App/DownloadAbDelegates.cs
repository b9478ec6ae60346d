namespace App
{
	// ダウンロード成功
	public delegate void DownloadAbSuccessDelegate( AbDownloadData downloadData, object userObj );

	// ダウンロード失敗
	public delegate void DownloadAbFailureDelegate( AbDownloadData downloadData, string errorMessage, object userObj );
}
