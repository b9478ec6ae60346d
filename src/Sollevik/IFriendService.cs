using System;

namespace Sollevik
{
	/// <summary>
	/// Every friend call is asynchronous and reports through onSuccess or onError.
	/// </summary>
	public interface IFriendService
	{
		/// <summary>
		/// フレンドになる
		/// </summary>
		/// <param name="friendId">フレンドになるユーザーのguid</param>
		/// <param name="onSuccess">成功時に実行されるCallback(フレンド一覧)</param>
		/// <param name="onError">エラー時に実行されるCallback</param>
		void Add( string friendId, Action<Friend> onSuccess, Action<Error> onError );

		/// <summary>
		/// フレンド一覧取得
		/// </summary>
		/// <param name="friendId">フレンドになるユーザーのguid</param>
		/// <param name="onSuccess">成功時に実行されるCallback(フレンド一覧)</param>
		/// <param name="onError">エラー時に実行されるCallback</param>
		void Get( string friendId, Action<Friend> onSuccess, Action<Error> onError );

		/// <summary>
		/// フレンド解除
		/// </summary>
		/// <param name="friendId">フレンド解除するユーザーのguid</param>
		/// <param name="onSuccess">成功時に実行されるCallback(フレンド解除したguid)</param>
		/// <param name="onError">エラー時に実行されるCallback</param>
		void Remove( string friendId, Action<Delete> onSuccess, Action<Error> onError );

		/// <summary>
		/// フレンド一覧取得
		/// </summary>
		/// <param name="guid">ユーザーguid</param>
		/// <param name="limit">データ取得数 (0=全件取得)</param>
		/// <param name="offset">データ取得開始位置 (0=最初)</param>
		/// <param name="filter">フィルタ</param>
		/// <param name="onSuccess">成功時に実行されるCallback(フレンド一覧)</param>
		/// <param name="onError">エラー時に実行されるCallback</param>
		void GetList( string guid, int limit, int offset, string filter, Action<ModelList<Friend>> onSuccess, Action<Error> onError );
	}
}
