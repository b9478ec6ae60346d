using System;

namespace Sollevik
{
	/// <summary>
	/// Deletes the save data of the current user; this cannot be undone from the client.
	/// </summary>
	public interface IAdminService
	{
		/// <summary>
		/// ユーザーのセーブデータを削除
		/// </summary>
		/// <param name="onSuccess">成功時に実行されるCallback</param>
		/// <param name="onError">エラー時に実行されるCallback</param>
		void DeleteUser( Action onSuccess, Action<Error> onError );
	}
}
