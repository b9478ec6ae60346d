using System;

namespace Sollevik
{
	/// <summary>
	/// GetStatus fetches the current terms state; Agree records consent.
	/// </summary>
	public interface ITermsService
	{
		/// <summary>
		/// 規約情報を取得
		/// </summary>
		/// <param name="onSuccess">成功時に実行されるコールバック</param>
		/// <param name="onError">エラー時に実行されるコールバック</param>
		void GetStatus( Action<Terms> onSuccess, Action<Error> onError );

		/// <summary>
		/// 規約に全て同意
		/// </summary>
		/// <param name="onSuccess">成功時に実行されるコールバック</param>
		/// <param name="onError">エラー時に実行されるコールバック</param>
		void Agree( Action<Terms> onSuccess, Action<Error> onError );

		/// <summary>
		/// 規約に同意
		/// </summary>
		/// <param name="usepolicy">利用規約</param>
		/// <param name="tradelaw">特定商取引法</param>
		/// <param name="currency">種類課金制利用規約</param>
		/// <param name="privacypolicy">個人情報保護法</param>
		/// <param name="onSuccess">成功時に実行されるコールバック</param>
		/// <param name="onError">エラー時に実行されるコールバック</param>
		void Agree( bool usepolicy, bool tradelaw, bool currency, bool privacypolicy, Action<Terms> onSuccess, Action<Error> onError );

		/// <summary>
		/// 規約を表示
		/// </summary>
		void ShowTerms();
	}
}
