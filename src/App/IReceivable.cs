using UI.Parts.Common.Icon;

namespace App
{
	/// <summary>
	/// Shared shape for items that can be received, counted and consumed.
	/// </summary>
	public interface IReceivable
	{
		// 所持数
		int Count { get; }

		// 消費可能数
		int ConsumeCount { get; }

		/// <summary>
		/// アイテム情報
		/// Personability.cs etc
		/// </summary>
		/// <returns></returns>
		Model.ModelBase GetModel();

		/// <summary>
		/// アセット名
		/// </summary>
		/// <returns></returns>
		string GetName();

		/// <summary>
		/// アイテムタイトル
		/// </summary>
		/// <returns></returns>
		string GetTitle();

		/// <summary>
		/// 消費タイトル
		/// </summary>
		/// <returns></returns>
		string GetConsumeTitle();

		/// <summary>
		/// アイテム説明文
		/// </summary>
		/// <returns></returns>
		string GetDescription();

		/// <summary>
		/// アイテムのアイコン情報を設定
		/// </summary>
		/// <returns></returns>
		void SetIcon( IconBase icon );

		/// <summary>
		/// ボックスのレアリティを返す
		/// </summary>
		/// <returns></returns>
		int GetBoxRarity();

		/// <summary>
		/// 受け取れるかどうか
		/// </summary>
		/// <returns></returns>
		bool CanReceive();

		/// <summary>
		/// 消費可能かどうか
		/// </summary>
		/// <returns></returns>
		bool CanConsume();


		// アイテム消費処理
		void Consume();

		/// <summary>
		/// 所持数取得
		/// </summary>
		int GetUserCount();
	}
}
