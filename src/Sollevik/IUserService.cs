using System;

namespace Sollevik
{
	/// <summary>
	/// Looks users up by guid.
	/// </summary>
	public interface IUserService
	{
		/// <summary>
		/// ユーザーを取得
		/// </summary>
		/// <param name="guid">ユーザーguid</param>
		/// <param name="onSuccess">成功時に実行されるCallback(ユーザー情報)</param>
		/// <param name="onError">エラー時に実行されるCallback</param>
		void Get( string guid, Action<User> onSuccess, Action<Error> onError );

		/// <summary>
		/// ユーザーリストを取得
		/// </summary>
		/// <param name="guids">ユーザーguid一覧</param>
		/// <param name="onSuccess">成功時に実行されるCallback(ユーザー情報一覧)</param>
		/// <param name="onError">エラー時に実行されるCallback</param>
		void GetList( string[] guids, Action<ModelList<User>> onSuccess, Action<Error> onError );
	}
}
