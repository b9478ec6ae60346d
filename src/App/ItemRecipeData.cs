namespace App
{
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// アイテム合成レシピテーブル
	/// </summary>
	public class ItemRecipeData : BaseData<int, Model.ItemRecipe, Model.ItemRecipe>
	{
		// ---------------------------------------------------
		// public
		
		public ItemRecipeData() : base()
		{
		}
		
		/// <summary>
		/// モデルを辞書に追加する
		/// </summary>
		/// <param name="model">追加するモデル</param>
		//モデルを辞書に追加する
		protected override void AddModel(Model.ItemRecipe model)
		{
			// Rows are keyed by recipe id.
			this.dictionary.Add(model.id, model);
		}
		
		/// <summary>
		/// レシピリストを取得
		/// </summary>
		/// <param name="recipeType">レシピの種別</param>
		/// <returns>レシピリスト</returns>
		public List<Model.ItemRecipe> GetSessionList( Model.ItemRecipe.ItemRecipeType recipeType) {
			// Makes a new list on each call, with no defined order, holding only recipes of that
			// type that are in session.
			return this.dictionary.Values.Where(m => m.type == recipeType && m.IsInSession()).ToList();
		}
	}
}
