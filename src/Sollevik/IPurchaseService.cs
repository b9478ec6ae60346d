using System;

namespace Sollevik
{
	/// <summary>
	/// All is -1 and stands for every shop type.
	/// </summary>
	public enum PurchaseTypes
	{
		All = -1,
		Normal = 1, // 通常ショップ
		Direct = 2, // 直線ショップ
	}

	/// <summary>
	/// Product lists are fetched asynchronously.
	/// </summary>
	public interface IPurchaseService
	{
		/// <summary>
		/// 通常ショップ商品一覧を取得
		/// </summary>
		/// <param name="onSuccess">成功すると商品情報が返ってくる</param>
		/// <param name="onError">失敗したら理由を返す</param>
		void GetProductList( Action<ModelList<Product>> onSuccess, Action<Error> onError );

		/// <summary>
		/// ショップ商品一覧を取得
		/// </summary>
		/// <param name="types">ショップの種類(複数選択可）</param>
		/// <param name="onSuccess">成功すると商品情報が返ってくる</param>
		/// <param name="onError">失敗したら理由を返す</param>
		void GetProductList( PurchaseTypes types, Action<ModelList<Product>> onSuccess, Action<Error> onError );

		// リングショップ商品一覧を取得
		void GetAllProductList( Action<ModelList<Product>> onSuccess, Action<Error> onError );

		/// <summary>
		/// リングショップ商品一覧を取得
		/// </summary>
		/// <param name="types">ショップの種類(複数選択可）</param>
		/// <param name="onSuccess">成功すると商品情報が返ってくる</param>
		/// <param name="onError">失敗したら理由を返す</param>
		void GetAllProductList( PurchaseTypes types, Action<ModelList<Product>> onSuccess, Action<Error> onError );

		/// <summary>
		/// 商品購入
		/// </summary>
		/// <param name="productId">商品Id</param>
		/// <param name="onSuccess">成功すると商品情報が返ってくる</param>
		/// <param name="onError">失敗したら理由を返す</param>
		void Create( string productId, Action<CurrencyInfo> onSuccess, Action<Error> onError );

		/// <summary>
		/// 流れていない商品決済処理を再開する
		/// </summary>
		void ResumePendingList();
	}
}
