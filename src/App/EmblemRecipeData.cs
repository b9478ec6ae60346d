/*
 * Keeps one enhancement recipe per emblem id and supplies its base cost. Emblems without a recipe
 * fall back to the emblem_enhance_cost constant, and the result is -1 when that constant is also
 * absent.
 */
namespace App
{
	/// <summary>
	/// エンブレム強化テーブル
	/// </summary>
	public class EmblemRecipeData : BaseData<int, Model.EmblemRecipe, Model.EmblemRecipe>
	{
		/// <summary>
        /// モデルを辞書に追加する
        /// </summary>
        /// <param name="model">追加するモデル</param>
		protected override void AddModel(Model.EmblemRecipe model)
		{
			// Dictionary.Add throws ArgumentException on a second row with the same emblem_id.
			this.dictionary.Add(model.emblem_id, model);
		}
		
		// エンブレムIDをキーに、強化ベースコストを取得
		public int GetEnhanceBaseCostByEmblemId(int emblemId)
		{
			Model.EmblemRecipe model;
			if (dictionary.TryGetValue(emblemId, out model))
			{
				return model.cost;
			}
			Model.Constant cost = Data.Constant.GetOneByKey("emblem_enhance_cost");
			if (cost == null)
			{
				UnityEngine.Debug.LogError("constant is null.");
				return -1;
			}
			return cost.GetInt();
		}
	}
}
