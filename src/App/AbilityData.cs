namespace App
{
	/// <summary>
	/// アビリティテーブル
	/// </summary>
	public class AbilityData : BaseData<long, Model.Ability, Model.Ability>
	{
		/// <summary>
        /// モデルを辞書に追加する
        /// </summary>
        /// <param name="model">追加するモデル</param>
		protected override void AddModel(Model.Ability model)
		{
			// Keyed by a long id, and a duplicate throws.
			this.dictionary.Add(model.id, model);
		}
	}
}
