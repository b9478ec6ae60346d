using System;

namespace Sollevik
{
	/// <summary>
	/// 認証
	/// </summary>
	public interface IAuthorizationService
	{
		/// <summary>
		/// 端末の保存情報で認証
		/// 一度も端末でゲストログインしたことがない場合はエラーが流れます。
		/// その為その処理内でゲストログインを呼び、再度認証を呼ぶ必要があります。
		/// </summary>
		/// <param name="lang">クライアントの言語</param>
		/// <param name="onSuccess">コールバック</param>
		void AuthorizeWithDevice( string lang, Action<Session> onSuccess, Action onCancel, Action<Error> onError );

		/// <summary>
		/// アカウント情報から認証を行う
		/// </summary>
		/// <param name="lang">クライアントの言語</param>
		/// <param name="onSuccess">コールバック</param>
		void AuthorizeWithAccount( string lang, Action<Session> onSuccess, Action onCancel, Action<Error> onError );

		/// <summary>
		/// 引き継ぎコードで認証
		/// </summary>
		/// <param name="code">引き継ぎコード</param>
		/// <param name="password">引き継ぎパスワード</param>
		/// <param name="lang">クライアントの言語</param>
		/// <param name="onSuccess">コールバック</param>
		void AuthorizeWithCode( string code, string password, string lang, Action<Session> onSuccess, Action onCancel, Action<Error> onError );
		/// <summary>
		/// Same as above, with isExclusive passed on to the service.
		/// </summary>
		void AuthorizeWithCode( string code, string password, bool isExclusive, string lang, Action<Session> onSuccess, Action onCancel, Action<Error> onError );

		/// <summary>
		/// パスワードリセット
		/// </summary>
		/// <param name="resetToken">リセット変更用トークン</param>
		/// <param name="onSuccess">コールバック</param>
		void Reset( string resetToken, Action<Session> onSuccess, Action onCancel, Action<Error> onError );

		/// <summary>
		/// Facebook認証を行う
		/// </summary>
		/// <param name="lang">クライアントの言語</param>
		/// <param name="onSuccess">コールバック</param>
		void LoginByFacebook( string lang, Action<Session> onSuccess, Action onCancel, Action<Error> onError );

		/// <summary>
		/// Twitter認証を行う
		/// </summary>
		/// <param name="onSuccess"></param>
		/// <param name="onCancel"></param>
		/// <param name="onError"></param>
		void LoginByTwitter( string lang, Action<Session> onSuccess, Action onCancel, Action<Error> onError );

		/// <summary>
		/// メールアドレス認証を行う
		/// </summary>
		/// <param name="onSuccess"></param>
		/// <param name="onCancel"></param>
		/// <param name="onError"></param>
		void LoginByMailAddress( string lang, Action<Session> onSuccess, Action onCancel, Action<Error> onError );

		/// <summary>
		/// アカウント設定画面を開く
		/// </summary>
		/// <param name="onSuccess">画面を閉じたときのアクション</param>
		void AccountSetting( Action onSuccess, Action onCancel, Action<Error> onError );
	}
}
