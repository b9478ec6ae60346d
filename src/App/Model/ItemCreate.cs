/*
 * Handles item-recipe creation. It reads the recipe's limit history and checks whether the result
 * would exceed unit or enhancement-item capacity.
 */
using System.Linq;
using App.Util;

namespace App.Model
{
    public class ItemCreate : CreateBase<ItemRecipe, UserItemCreateHistory>, ICreate
    {
        public override UserItemCreateHistory GetHistory()
        {
            // Goes through FindOrCreateByRecipe, which may append a new history, or may return
            // null for a recipe without a limit.
            return UserData.ItemCreateHistory.FindOrCreateByRecipe(recipe);
        }


		/// <summary>
		/// ユニットの強化アイテム保持可能数が拡張が必要か
		/// </summary>
		public bool IsNeedExtendUnitItemNum()
		{
			if (!recipe.IsItem() || !recipe.GetItem().IsUnitEnhance()) { return false; }				// 強化アイテム生成でなければ処理終了

			// 強化アイテム生成による強化アイテムの増加数（素材として消費する強化アイテムの数を差し引く）
			int totalUnitItemNum = recipe.GetRewardCount() * this.createCount - this.GetItemMatList().Sum(im => im.userItem.Item.IsUnitEnhance() ? im.count : 0);

			// 上限を超えていたら拡張が必要
			return !UserData.OwnUser.CanAddUnitEnhanceItemNum(totalUnitItemNum);
		}

		/// <summary>
		/// ユニットの保持可能数が拡張が必要か
		/// </summary>
		public bool IsNeedExtendUnitNum()
		{
			if (!recipe.IsUnit()) { return false; }									// ユニット生成でなければ処理終了

			// 上限を超えていたら拡張が必要
			return false == UserData.OwnUser.CanAddUnit(this.createCount);
		}

	}
}
