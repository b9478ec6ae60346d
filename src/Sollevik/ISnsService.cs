using System;

namespace Sollevik
{
	/// <summary>
	/// Each provider has its own calls to connect, disconnect, read info and post.
	/// </summary>
	public interface ISnsService
	{
		/// <summary>
		/// 連携済みのSNS一覧を取得
		/// </summary>
		/// <param name="onSuccess">成功時の処理(SNS情報の一覧)</param>
		/// <param name="onError">エラー時の処理</param>
		void ConnectedProviders( Action<ModelList<UserSNS>> onSuccess, Action<Error> onError );

		/// <summary>
		/// Facebookの連携
		/// </summary>
		/// <param name="onSuccess">成功時の処理</param>
		/// <param name="onError">エラー時の処理</param>
		void ConnectToFacebook( Action<Model> onSuccess, Action<Error> onError );

		/// <summary>
		/// Twitterの連携
		/// </summary>
		/// <param name="onSuccess">成功時の処理</param>
		/// <param name="onError">エラー時の処理</param>
		void ConnectToTwitter( Action<Model> onSuccess, Action<Error> onError );

		/// <summary>
		/// Facebookの連携中止
		/// </summary>
		/// <param name="onSuccess">連携解除したプロバイダのリスト</param>
		/// <param name="onError">エラー時の処理</param>
		void DisconnectFacebook( Action<Delete> onSuccess, Action<Error> onError );

		/// <summary>
		/// Twitterの連携中止
		/// </summary>
		/// <param name="onSuccess">連携解除したプロバイダのリスト</param>
		/// <param name="onError">エラー時の処理</param>
		void DisconnectTwitter( Action<Delete> onSuccess, Action<Error> onError );

		/// <summary>
		/// Facebookアカウント情報取得
		/// </summary>
		/// <param name="onSuccess">成功時の処理(Facebookアカウント情報)</param>
		/// <param name="onError">エラー時の処理</param>
		void GetFacebookInfo( Action<UserSNS> onSuccess, Action<Error> onError );

		/// <summary>
		/// Twitterアカウント情報取得
		/// </summary>
		/// <param name="onSuccess">成功時の処理(Twitterアカウント情報)</param>
		/// <param name="onError">エラー時の処理</param>
		void GetTwitterInfo( Action<UserSNS> onSuccess, Action<Error> onError );

		/// <summary>
		/// Facebookへの投稿
		/// </summary>
		/// <param name="message">メッセージ</param>
		/// <param name="onSuccess">SNSプロバイダ</param>
		void PostToFacebook( string message, Action<Model> onSuccess, Action<Error> onError );

		/// <summary>
		/// Twitterへの投稿
		/// </summary>
		/// <param name="message">メッセージ</param>
		/// <param name="onSuccess">SNSプロバイダ</param>
		void PostToTwitter( string message, Action<Model> onSuccess, Action<Error> onError );

		/// <summary>
		/// Facebookへの投稿
		/// </summary>
		/// <param name="post">タイトル、メッセージ、イメージファイル(任意)</param>
		/// <param name="onSuccess">SNSプロバイダ</param>
		void PostToFacebook( PostFacebook post, Action<Model> onSuccess, Action<Error> onError );

		/// <summary>
		/// Twitterへの投稿
		/// </summary>
		/// <param name="post">タイトル、メッセージ、イメージファイル(任意)</param>
		/// <param name="onSuccess">SNSプロバイダ</param>
		void PostToTwitter( PostTwitter post, Action<Model> onSuccess, Action<Error> onError );

	}
}
