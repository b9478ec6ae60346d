/*
 * Item table keyed by id that also exposes two holding limits read lazily from the constant table.
 * Each limit starts at -1, meaning not yet read. It is fetched on first access and kept until
 * InitInner sets it back to -1.
 */
namespace App
{
	/// <summary>
	/// アイテムテーブル
	/// </summary>
	public class ItemData : BaseData<int, Model.Item, Model.Item>
	{
		// 所持最大数
		private int itemMax = -1;
		// ライダー強化所持最大数
		private int unitEnhanceItemMax = -1;
		
		// 所持最大数
		public int ItemMax {
			get {
				// -1(未設定)の場合は、Constant テーブルの値を取得
				if (itemMax == -1)
				{
					// A missing user_item_max comes back as 0 and is cached, so the error below is
					// logged once per reset, not on every access.
					itemMax = Data.Constant.GetIntValue("user_item_max", 0);
					// 0の場合(とくにConstant側で未設定の場合)はエラー。
					if (itemMax == 0)
					{
						UnityEngine.Debug.LogError("item max not defined.");
					}
				}
				return this.itemMax;
			}
		}
		
		// ライダー強化所持最大数
		public int UnitEnhanceItemMax {
			get {
				// -1(未設定)の場合は、Constant テーブルの値を取得
				if (unitEnhanceItemMax == -1)
				{
					// An absent key yields 300, which is then cached like any read value.
					unitEnhanceItemMax = Data.Constant.GetIntValue("user_unit_enhance_item_max", 300);
				}
				return this.unitEnhanceItemMax;
			}
		}
		
		protected override void InitInner()
		{
			base.InitInner();
			// 所持最大数はここで数値を確定(中途でConstantのクリアが走った場合の対策)
			itemMax = -1;
			unitEnhanceItemMax = -1;
		}

        /// <summary>
        /// モデルを辞書に追加する
        /// </summary>
        /// <param name="model">追加するモデル</param>
        protected override void AddModel(Model.Item model)
        {
            this.dictionary.Add(model.id, model);
        }
    }
}
