using System;

namespace Sollevik
{
	/// <summary>
	/// Balance reads the stored amount; Deposit and Withdraw change it.
	/// </summary>
	public interface IWalletService
	{
		/// <summary>
		/// 残高照会
		/// </summary>
		/// <param name="onSuccess">成功時に実行されるCallback(残高情報)</param>
		/// <param name="onError">エラー時に実行されるCallback</param>
		void Balance( Action<Balance> onSuccess, Action<Error> onError );

		/// <summary>
		/// コンテンツ購入処理（課金ショップ）
		/// </summary>
		/// <param name="itemId">商品ID</param>
		/// <param name="onSuccess">成功時に実行されるCallback(レシート情報)</param>
		/// <param name="onError">エラー時に実行されるCallback</param>
		void Deposit( string itemId, Action<CurrencyInfo> onSuccess, Action<Error> onError );

		/// <summary>
		/// コンテンツ購入処理（無料ガシャ）
		/// </summary>
		/// <param name="amount">個数</param>
		/// <param name="productName">商品名</param>
		/// <param name="orderId">オーダーID</param>
		/// <param name="onSuccess">成功時に実行されるCallback(レシート情報)</param>
		/// <param name="onError">エラー時に実行されるCallback</param>
		void Withdraw( int amount, string productName, string orderId, Action<CurrencyInfo> onSuccess, Action<Error> onError );
	}
}
