namespace App.Core
{
	/// <summary>
	/// エラー時に取る振る舞い
	/// </summary>
	public enum ErrorActionType
	{
		/// <summary>
		/// API再試行
		/// </summary>
		Retry,

		/// <summary>
		/// アセットダウンロード再試行
		/// </summary>
		RetryAssetDownload,

		/// <summary>
		/// 通信エラー
		/// </summary>
		RetryWWW,

		/// <summary>
		/// 認証エラー時
		/// </summary>
		RetryAuth,

		/// <summary>
		/// 前の画面へ戻る
		/// </summary>
		Return,

		/// <summary>
		/// タイトルへ戻る
		/// </summary>
		Title,

		/// <summary>
		/// WebViewでお問い合わせ
		/// </summary>
		WebView,

		/// <summary>
		/// ストア遷移
		/// </summary>
		Quit,

		/// <summary>
		/// AppVersionへ戻る
		/// </summary>
		AppVersion
	}
}
