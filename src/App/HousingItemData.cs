namespace App
{
	/// <summary>
	/// ハウジングアイテムテーブル
	/// </summary>
	public class HousingItemData : BaseData<int, Model.HousingItem, Model.HousingItem>
	{
		/// <summary>
		/// モデルを辞書に追加する
		/// </summary>
		/// <param name="model">追加するモデル</param>
		protected override void AddModel(Model.HousingItem model)
		{
			// Rows are keyed by id, and a duplicate id throws.
			this.dictionary.Add(model.id, model);
		}
	}
}
