using System;

namespace Sollevik
{
	/// <summary>
	/// Per the doc comments, onVerified runs when verification has not yet been done and
	/// onNotVerified runs when it already has.
	/// </summary>
	public interface IAgeVerificationService
	{
		/// <summary>
		/// 年齢確認
		/// </summary>
		/// <param name="onVerified">年齢確認を行っていなかった場合に実行されるCallback</param>
		/// <param name="onNotVerified">年齢確認を行っている場合に実行されるCallback</param>
		/// <param name="onError">エラー時に実行されるCallback</param>
		void Verify( Action<AgeVerification> onVerified, Action onNotVerified, Action<Error> onError );

		/// <summary>
		/// 年齢確認
		/// </summary>
		/// <param name="birthmonth">年月YYYY/MM</param>
		/// <param name="onSuccess">成功時に実行されるCallback</param>
		/// <param name="onError">エラー時に実行されるCallback</param>
		void Register( string birthmonth, Action<AgeVerification> onSuccess, Action<Error> onError );

	}
}
