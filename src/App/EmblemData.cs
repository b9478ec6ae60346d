namespace App
{
	/// <summary>
	/// エンブレムテーブル
	/// </summary>
	public class EmblemData : BaseData<int, Model.Emblem, Model.Emblem>
	{
		/// <summary>
        /// モデルを辞書に追加する
        /// </summary>
        /// <param name="model">追加するモデル</param>
		protected override void AddModel(Model.Emblem model)
		{
			// Rows are keyed by id, and a duplicate id throws.
			this.dictionary.Add(model.id, model);
		}
	}
}
