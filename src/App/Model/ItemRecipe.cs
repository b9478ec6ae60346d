/*
 * Describes an item recipe. It implements RecipeBase by returning its stored target, count and
 * reward type, and adds a recipe kind and a display tab.
 */
using App.Model;
using System;

namespace App.Model
{
    [Serializable]
    public class ItemRecipe : RecipeBase
    {
        public int id;
        public int reward_type;
        public long target_id;
        public int reward_count;
        /// <summary>
        /// Deserialized straight into the enum; 0 is normal and 1 is collection.
        /// </summary>
        public ItemRecipeType type;
        public int tab_id;

        public enum ItemRecipeType
        {
            normal = 0,     // 通常
            collection = 1, // コレクション
        }

        public enum ItemTabID
        {
            TabNone = 0,          // なし
            TabEvent = 1,         // イベント報酬
            TabGigantCrush = 2,   // 贈り物
            TabDifficult = 3,     // 難関クエストドロップ
            TabEtc = 9,         // その他
        }

        #region RecipeBase

        /// <summary>
        /// Always reports Item, whatever reward_type holds.
        /// </summary>
        public override RecipeBase.RecipeType GetRecipeType()
        {
            return RecipeBase.RecipeType.Item;
        }

        public override long GetTargetId()
        {
            return target_id;
        }

        public override int GetRewardCount()
        {
            return reward_count;
        }
        #endregion

        public ItemTabID GetTabID()
        {
            // Plain cast: an undefined tab_id such as 5 gives an ItemTabID with no named member.
            return (ItemTabID)tab_id;
        }

        public bool IsNormal()
        {
            return type == ItemRecipeType.normal;
        }

        public override Receivable.Type GetRewardType()
        {
            // reward_type is cast unchecked to Receivable.Type.
            return (Receivable.Type)reward_type;
        }
    }
}
