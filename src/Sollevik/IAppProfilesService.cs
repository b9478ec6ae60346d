using System;
using System.Collections.Generic;

namespace Sollevik
{
	/// <summary>
	/// Profile access is scoped by appId, so the same guid can have a different profile in each
	/// app.
	/// </summary>
	public interface IAppProfilesService
	{
		/// <summary>
		/// アプリプロフィール統合情報
		/// </summary>
		/// <param name="guid">取得対象のユーザーguid</param>
		/// <param name="appId">アプリケーションID</param>
		/// <param name="onSuccess">成功時に実行されるCallback(アプリプロフィール)</param>
		/// <param name="onError">エラー時に実行されるCallback</param>
		void Get( string guid, string appId, Action<AppProfile> onSuccess, Action<Error> onError );

		/// <summary>
		/// 各ユーザのアプリプロフィール
		/// </summary>
		/// <param name="guids">取得対象のユーザーguid一覧</param>
		/// <param name="appId">アプリケーションID</param>
		/// <param name="onSuccess">成功時に実行されるCallback(アプリプロフィール一覧)</param>
		/// <param name="onError">エラー時に実行されるCallback</param>
		void GetList( string[] guids, string appId, Action<ModelList<AppProfile>> onSuccess, Action<Error> onError );

		/// <summary>
		/// プロフィール更新
		/// </summary>
		/// <param name="level">アプリレベル</param>
		/// <param name="nickname">ユーザニックネーム</param>
		/// <param name="url">プロフィールURL</param>
		/// <param name="avatarUrl">アバター(アイコン)画像</param>
		/// <param name="paramList">追加プロフィール情報</param>
		/// <param name="onSuccess">成功時に実行されるCallback(アプリプロフィール)</param>
		/// <param name="onError">エラー時に実行されるCallback</param>
		void Update( string level, string nickname, string url, string avatarUrl, string birthday,List<AppProfileModel.Param> paramList, Action<AppProfile> onSuccess, Action<Error> onError );
	}
}
