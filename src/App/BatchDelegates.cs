using System.Collections.Generic;

namespace App
{
	/// <summary>
	/// バッチダウンロードの全アセットのダウンロード完了を通知するCallback
	/// </summary>
	/// <param name="dlErrNum">ダウンロードで失敗しているアセット数</param>
	public delegate void BatchDownloadAllCompleteDelegate( int dlErrNum );

	/// <summary>
	/// バッチダウンロードの終了（時間切れ以外）を通知するCallback
	/// </summary>
	/// <param name="errorMessage">失敗通知時は、エラーメッセージが入る。それ以外はnullが入る</param>
	public delegate void BatchDownloadFailureDelegate( string errorMessage );

	/// <summary>
	/// バッチダウンロードの進捗状况の割合を通知するCallback
	/// </summary>
	/// <param name="progress">進捗状況を通知（1.0f 〜 0.0f）</param>
	public delegate void BatchDownloadProgressDelegate( float progress );

	/// <summary>
	/// バッチロードの全アセットの読み込み完了時に流れるCallback
	/// </summary>
	/// <param name="dlErrNum">ダウンロード失敗数</param>
	/// <param name="preloadDataList">__AbDLはリトライ用のロードデータリスト __AssetBundleはぷりぷりするべきAssetBundleリスト</param>
	public delegate void BatchLoadAllCompleteDelegate( int dlErrNum, List<AssetLoadData> preloadDataList );

	/// <summary>
	/// バッチロードの1アセットの読み込み完了を通知するCallback
	/// </summary>
	/// <param name="assetLoadData">読み込みが完了したアセットのロードデータ</param>
	public delegate void BatchLoadOneCompleteDelegate( AssetLoadData assetLoadData );

	/// <summary>
	/// バッチロードの終了（時間切れ以外）を通知するCallback
	/// </summary>
	public delegate void BatchLoadFailureDelegate( string errorMessage );
	/// <summary>
	/// Takes progress from 0.0f to 1.0f, like the download progress callback.
	/// </summary>
	public delegate void BatchLoadProgressDelegate( float progress );
}
