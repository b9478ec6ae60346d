namespace App
{
	/// <summary>
	/// エンブレムレベルテーブル
	/// </summary>
	public class EmblemLevelData : BaseData<int, Model.EmblemLevel, Model.EmblemLevel>
	{
		/// <summary>
        /// モデルを辞書に追加する
        /// </summary>
        /// <param name="model">追加するモデル</param>
		protected override void AddModel(Model.EmblemLevel model)
		{
			// Rows are keyed by id, and a duplicate id throws.
			this.dictionary.Add(model.id, model);
		}
	}
}
