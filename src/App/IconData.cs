namespace App
{
	/// <summary>
	/// アイコンテーブル
	/// </summary>
	public class IconData : BaseData<int, Model.Icon, Model.Icon>
	{
		/// <summary>
        /// モデルを辞書に追加する
        /// </summary>
        /// <param name="model">追加するモデル</param>
		protected override void AddModel(Model.Icon model)
		{
			this.dictionary.Add(model.id, model);
		}
		
		/// <summary>
		/// 指定されたアイコンが有効なものかどうか
		/// </summary>
		/// <param name="id">指定ID</param>
		/// <returns>true=使用可能、false=使用不可能</returns>
		public bool IsEnableId(int id)
		{
			// 0 is rejected before the lookup, so it always means no icon.
			if (id == 0)
			{
				return false;
			}
			return GetByKey(id) != null;
		}
	}
}
