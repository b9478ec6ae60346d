using System;

namespace Sollevik
{
	/// <summary>
	/// The Get methods return agreement data for use-policy, trade-law, privacy and currency terms.
	/// </summary>
	public interface IAgreementService
	{
		/// <summary>
		/// サービスユーザーへアクセスする権利
		/// </summary>
		/// <param name="onSuccess">成功時に実行されるコールバック</param>
		/// <param name="onError">エラー時に実行されるコールバック</param>
		void GetUsePolicy( Action<Agreement> onSuccess, Action<Error> onError );

		/// <summary>
		/// 特定商取引法に基づく表
		/// </summary>
		/// <param name="onSuccess">成功時に実行されるコールバック</param>
		/// <param name="onError">エラー時に実行されるコールバック</param>
		void GetTradeLaw( Action<Agreement> onSuccess, Action<Error> onError );

		/// <summary>
		/// 個人情報保護法
		/// </summary>
		/// <param name="onSuccess">成功時に実行されるコールバック</param>
		/// <param name="onError">エラー時に実行されるコールバック</param>
		void GetPrivacyPolicy( Action<Agreement> onSuccess, Action<Error> onError );

		/// <summary>
		/// 種類課金制利用規約
		/// </summary>
		/// <param name="onSuccess">成功時に実行されるコールバック</param>
		/// <param name="onError">エラー時に実行されるコールバック</param>
		void GetCurrency( Action<Agreement> onSuccess, Action<Error> onError );

		/// <summary>
		/// サービスユーザーへアクセスする権利
		/// </summary>
		/// <param name="onClose">ページが閉じられたときのコールバック</param>
		/// <param name="onError">エラー時に実行されるコールバック</param>
		void ShowUsePolicy( Action<Model> onClose, Action<Error> onError );

		/// <summary>
		/// 特定商取引法に基づく表
		/// </summary>
		/// <param name="onClose">ページが閉じられたときのコールバック</param>
		/// <param name="onError">エラー時に実行されるコールバック</param>
		void ShowTradeLaw( Action<Model> onClose, Action<Error> onError );

		/// <summary>
		/// 個人情報保護法
		/// </summary>
		/// <param name="onClose">ページが閉じられたときのコールバック</param>
		/// <param name="onError">エラー時に実行されるコールバック</param>
		void ShowPrivacyPolicy( Action<Model> onClose, Action<Error> onError );

		/// <summary>
		/// 種類課金制利用規約
		/// </summary>
		/// <param name="onClose">ページが閉じられたときのコールバック</param>
		/// <param name="onError">エラー時に実行されるコールバック</param>
		void ShowCurrency( Action<Model> onClose, Action<Error> onError );

	}
}
