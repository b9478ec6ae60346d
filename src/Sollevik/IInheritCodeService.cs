using System;

namespace Sollevik
{
	/// <summary>
	/// Creates a transfer code protected by a password.
	/// </summary>
	public interface IInheritCodeService
	{
		/// <summary>
		/// 引き継ぎ情報を作成
		/// </summary>
		/// <param name="password">Password</param>
		/// <param name="onSuccess">成功時に実行されるCallback</param>
		/// <param name="onError">エラー時に実行されるCallback</param>
		void CreateWithPassword( string password, Action<InheritCode> onSuccess, Action<Error> onError );

		/// <summary>
		/// 引き継ぎ情報を更新
		/// </summary>
		/// <param name="inhertCode">引き継ぎコード</param>
		/// <param name="password">Password</param>
		/// <param name="onSuccess">成功時に実行されるコールバック</param>
		/// <param name="onError">エラー時に実行されるコールバック</param>
		void UpdatePassword( string inhertCode, string password, Action<InheritCode> onSuccess, Action<Error> onError );
	}
}
