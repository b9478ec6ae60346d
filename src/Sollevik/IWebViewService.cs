using System;

namespace Sollevik
{
	/// <summary>
	/// Each view is identified by the id passed when it opens; later Evaluate and Close calls must
	/// use the same id.
	/// </summary>
	public interface IWebViewService
	{
		/// <summary>
		/// WebViewの挙動を設定する
		/// </summary>
		WebViewConfiguration Configuration
		{
			// Write-only, so set the configuration before opening a view.
			set;
		}

		/// <summary>
		/// Web画面を開く
		/// </summary>
		/// <param name="id">改めて閉じる時のID</param>
		/// <param name="url">WebViewの移動先URL</param>
		void Open( string id, string url );

		/// <summary>
		/// Web画面を開く
		/// </summary>
		/// <param name="id">改めて閉じる時のID</param>
		/// <param name="url">WebViewの移動先URL</param>
		/// <param name="onLoad">ページ読み込み完了後のCallback</param>
		/// <param name="onClose">ページが閉じられたときのCallback</param>
		/// <param name="onReceiveMessage">ページ読み込み完了後のCallback</param>
		/// <param name="onEvaluateJavaScript">ページ読み込み完了後のCallback</param>
		void OpenUrl( string id, string url, Action<string> onClose = null, Action<string> onLoad = null, Action<string, string> onReceiveMessage = null, Action<string, string> onEvaluateJavaScript = null );

		/// <summary>
		/// Webを表示
		/// </summary>
		/// <param name="id">改めて閉じる時のID</param>
		/// <param name="file">htmlファイルの指定</param>
		/// <param name="root">指定ファイルのrootディレクトリを指定</param>
		/// <param name="onLoad">ページ読み込み完了後のCallback</param>
		/// <param name="onClose">ページが閉じられたときのCallback</param>
		/// <param name="onReceiveMessage">ページ読み込み完了後のCallback</param>
		/// <param name="onEvaluateJavaScript">ページ読み込み完了後のCallback</param>
		void OpenFile( string id, string file, string root, Action<string> onClose = null, Action<string> onLoad = null, Action<string, string> onReceiveMessage = null, Action<string, string> onEvaluateJavaScript = null );

		/// <summary>
		/// Webを表示
		/// </summary>
		/// <param name="id">改めて閉じる時のID</param>
		/// <param name="html">htmlの文字列を指定</param>
		/// <param name="onLoad">ページ読み込み完了後のCallback</param>
		/// <param name="onClose">ページが閉じられたときのCallback</param>
		/// <param name="onReceiveMessage">ページ読み込み完了後のCallback</param>
		/// <param name="onEvaluateJavaScript">ページ読み込み完了後のCallback</param>
		void OpenHtml( string id, string html, Action<string> onClose = null, Action<string> onLoad = null, Action<string, string> onReceiveMessage = null, Action<string, string> onEvaluateJavaScript = null );

		/// <summary>
		/// Webを表示
		/// </summary>
		/// <param name="id">改めて閉じる時のID</param>
		/// <param name="javaScript">JavaScriptを指定</param>
		/// <param name="onLoad">ページ読み込み完了後のCallback</param>
		/// <param name="onClose">ページが閉じられたときのCallback</param>
		/// <param name="onReceiveMessage">スクリプトからPOSTメッセージが来たとき受け取るCallback</param>
		/// <param name="onEvaluateJavaScript">ページ読み込み完了後のCallback</param>
		void OpenJavaScript( string id, string javaScript, Action<string> onClose = null, Action<string> onLoad = null, Action<string, string> onReceiveMessage = null, Action<string, string> onEvaluateJavaScript = null );

		/// <summary>
		/// Web内でJavaScriptを指定
		/// </summary>
		/// <param name="id">改めて閉じる時のID</param>
		/// <param name="javaScript">JavaScriptを指定</param>
		void EvaluateJavaScript( string id, string javaScript );

		/// <summary>
		/// Web画面を閉じる
		/// OpenしたIDと異なる場合浮かない
		/// </summary>
		/// <param name="id">開くときに指定したID</param>
		void Close( string id );
	}
}
