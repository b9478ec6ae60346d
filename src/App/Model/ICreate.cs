namespace App.Model
{
	/// <summary>
	/// Tracks and limits how many times a recipe is crafted.
	/// </summary>
	public interface ICreate
	{
		// 作成可能な回数があるかどうか
		bool CanCreate( int count );

		// 作成回数を取得
		int GetCreateCount();

		// 作成回数を増加させる
		void AddCreateCount();

		// 作成回数を減少させる
		void SubCreateCount();

		// 日毎の合成回数履歴を取得
		int GetHistoryDailyCount();

		// 週毎(月曜開始)の合成回数履歴を取得
		int GetHistoryWeeklyCount();

		// 月毎の合成回数履歴を取得
		int GetHistoryMonthlyCount();

		// 合成回数合計を取得
		int GetHistoryTotalCount();

		// レシピ情報を取得
		Model.RecipeBase GetRecipe();
	}
}
