using System;

namespace Sollevik
{
	/// <summary>
	/// Open reports through callbacks; Close takes none.
	/// </summary>
	public interface ICommunityService
	{
		/// <summary>
		/// コミュニティを開く
		/// </summary>
		/// <param name="onSuccess">成功時に実行されるCallback</param>
		/// <param name="onError">エラー時に実行されるCallback</param>
		void Open( Action<Model> onSuccess, Action<Error> onError );

		/// <summary>
		/// コミュニティを閉じる
		/// </summary>
		void Close();
	}
}
