/*
 * Shared logic for crafting a reward from a recipe: it holds a per-instance quantity, createCount,
 * and decides whether that many can be made, what they cost, which materials they consume and
 * which icon shows the reward. CanCreate checks, in order, the quantity cap, the recipe's session,
 * the per-period limits kept by the subclass-supplied history, cash and materials, and room for
 * the reward. SubItems, GetCost() and GetItemMatList read the current createCount, so set the
 * quantity and check it with CanCreate before consuming.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace App.Model
{
    public abstract class CreateBase<TRecipe, THistory> : ModelBase 
        where TRecipe : RecipeBase
        where THistory : UserCreateHistoryBase<TRecipe>
    {
        /// <summary>
        /// Upper bound both for createCount and for the count CanCreate accepts.
        /// </summary>
        private const int MaxCreateCount = 10;

        public TRecipe recipe;

        #region AbstractImpl

        /// <summary>
        /// Subclasses supply the history record holding this recipe's day, week, month and total
        /// counts; it is only read when the recipe has a limit.
        /// </summary>
        public abstract THistory GetHistory();

        #endregion

        #region Fields
        /// <summary>
        /// Starts at 1 and is kept within 1 to 10 by AddCreateCount and SubCreateCount;
        /// ResetCreateCount returns it to 1.
        /// </summary>
        protected int createCount = 1;
        #endregion


        /// <summary>
        /// 生成できるか
        /// </summary>
        public bool CanCreate()
        {
            return this.CanCreate(createCount);
        }

        /// <summary>
        /// 生成個数を取得する
        /// </summary>
        public int GetCreateCount()
        {
            return createCount;
        }

        /// <summary>
        /// 生成個数を上げる
        /// </summary>
        public void AddCreateCount()
        {
            // Clamps at MaxCreateCount, so at 10 further calls leave it at 10.
            createCount = Mathf.Min(this.createCount + 1, MaxCreateCount);
        }

        /// <summary>
        /// 生成個数を下げる
        /// </summary>
        public void SubCreateCount()
        {
            // Does not go below 1.
            createCount = Mathf.Max(this.createCount - 1, 1);
        }

        /// <summary>
        /// 生成個数をリセットする
        /// </summary>
        public void ResetCreateCount()
        {
            this.createCount = 1;
        }

        public int GetHistoryDailyCount()
        {
            // The history is only fetched when the recipe has a limit; without one each of these
            // counts reads as 0.
            return this.recipe.HasLimit() ? this.GetHistory().count_day : 0;
        }

        public int GetHistoryWeeklyCount()
        {
            return this.recipe.HasLimit() ? this.GetHistory().count_week : 0;
        }

        public int GetHistoryMonthlyCount()
        {
            return this.recipe.HasLimit() ? this.GetHistory().count_month : 0;
        }

        public int GetHistoryTotalCount()
        {
            return this.recipe.HasLimit() ? this.GetHistory().count_total : 0;
        }

        public RecipeBase GetRecipe()
        {
            return this.recipe;
        }

        // Methods

        /// <summary>
        /// 指定した回数生成できるか
        /// </summary>
        public bool CanCreate(int count)
        {
            // 作成回数制限
            if (count > MaxCreateCount)
            {
                // Counts above 10 are rejected before anything else is queried; zero or negative
                // counts pass this check.
                return false;
            }

            // 開催期間
            if (!recipe.IsInSession())
            {
                return false;
            }

            // 制限
            if (this.recipe.HasLimit())
            {
                // The history adds count to each period total and compares it with the recipe's
                // limits, as UserCreateHistoryBase.CanCreate does.
                if (!this.GetHistory().CanCreate(count))
                {
                    return false;
                }
            }

            // コスト
            if (!this.HasCost(count) || !this.HasItems(count))
            {
                // Fails when the player lacks the cash from GetCost(count) or any of the six
                // material slots multiplied by count.
                return false;
            }

            // まだ、持てなくなるなら false
            switch(this.recipe.GetRewardType())
            {
                case Receivable.Type.Item:
                    // Capacity is checked for the total reward: a recipe giving 5 items made 3
                    // times asks whether 15 more fit under the item maximum, and a player with no
                    // record of the item always passes.
                    return UserData.Item.CanAdd(this.recipe.GetTargetId(), this.recipe.GetRewardCount() * count);

                // ユニット作成では 所持アイテム一覧は　制限をいれないことにする
                case Receivable.Type.Unit:
                    return true;

                case Receivable.Type.Emblem:
                case Receivable.Type.Icon:
                case Receivable.Type.Cash:
                case Receivable.Type.Coin:
                case Receivable.Type.FriendPoint:
                    // These types hand the decision to the receivable built for count.
                    return this.recipe.GetReceivable(count).CanReceive();

                default:
                    // Reward types not listed here can never be created.
                    return false;
            }
        }

        /// <summary>
        /// PAYコインが足りているか
        /// </summary>
        public bool HasCost(int count = 1)
        {
            // Compares against the discounted cost for count, so the correction from
            // GetCostCorrection applies here too.
            return UserData.OwnUser.HasEnoughCash(GetCost(count));
        }

        /// <summary>
        /// 必要アイテムが足りているか
        /// </summary>
        public bool HasItems(int count = 1)
        {
            // Each slot's requirement scales with count: with item_count1 4 and count 3, slot 1
            // needs 12. All six slots must pass.
            return (this.HasItem(this.recipe.item_id1, this.recipe.item_count1 * count) &&
                    this.HasItem(this.recipe.item_id2, this.recipe.item_count2 * count) &&
                    this.HasItem(this.recipe.item_id3, this.recipe.item_count3 * count) &&
                    this.HasItem(this.recipe.item_id4, this.recipe.item_count4 * count) &&
                    this.HasItem(this.recipe.item_id5, this.recipe.item_count5 * count) &&
                    this.HasItem(this.recipe.item_id6, this.recipe.item_count6 * count));
        }

        /// <summary>
        /// アイテムが一つ足りているか
        /// </summary>
        private bool HasItem(int id, int count)
        {
            if (id == 0)
            {
                // An item ID of 0 marks an empty slot, which needs nothing.
                return true;
            }

            UserItem item;
            if(UserData.Item.TryGetById(id, out item))
            {
                return item.Has(count);
            }

            // An item the player has no record of fails any requirement in a nonzero slot.
            return false;
        }

		/// <summary>
		/// 作成に必要なアイテムを消費する
		/// </summary>
		public void SubItems()
		{
			// Consumes for the current createCount, not for a passed count, so createCount must
			// match the quantity checked by CanCreate.
			SubItem(this.recipe.item_id1, this.recipe.item_count1 * createCount);
			SubItem(this.recipe.item_id2, this.recipe.item_count2 * createCount);
			SubItem(this.recipe.item_id3, this.recipe.item_count3 * createCount);
			SubItem(this.recipe.item_id4, this.recipe.item_count4 * createCount);
			SubItem(this.recipe.item_id5, this.recipe.item_count5 * createCount);
			SubItem(this.recipe.item_id6, this.recipe.item_count6 * createCount);
		}

        /// <summary>
        /// アイテムを1つ消費する
        /// </summary>
		private void SubItem(int id, int count)
		{
			if (id == 0)
			{
				return;
			}

            UserItem item;
            if (!UserData.Item.TryGetById(id, out item))
            {
                // A missing record only logs; the remaining slots are still consumed.
                Debug.LogError("not have item.");
                return;
            }

            // Consume logs a shortage but still subtracts, so a count can drop below zero if this
            // runs without a passing CanCreate first.
            item.Consume(count);
		}

		/// <summary>
		/// 作成に必要なコストを取得する
		/// </summary>
		public int GetCost()
		{
			return GetCost(createCount);
		}

        /// <summary>
        /// 引数で指定したクリエイト数で作成に必要なコストを取得する
        /// </summary>
        public int GetCost(int count)
		{
            int correction = GetCostCorrection();
            // The discount percentage is applied to one unit and floored before multiplying: cost
            // 15 with correction 10 gives floor(13.5) = 13, and count 3 gives 39.
            return Mathf.FloorToInt(this.recipe.cost * (100 - correction) / 100f) * count;
		}

        protected virtual int GetCostCorrection()
        {
            // Subclasses override this to return a discount percentage; 0 leaves the cost
            // unchanged.
            return 0;
        }

        /// <summary>
        /// 現在持っている報酬の数を取得する。
        /// </summary>
        public int GetCurrentCount()
        {
            switch (recipe.GetRewardType())
            {
                case Receivable.Type.Item:
                    return UserData.Item.GetCount(recipe.GetTargetId());
                case Receivable.Type.Unit:
                    return UserData.Unit.GetListByUnitId(this.recipe.GetTargetId()).Count;
                case Receivable.Type.Emblem:
                    var emblemList = UserData.Emblem.GetListForEmblemByEmblemId((int)this.recipe.GetTargetId());
                    // A null emblem list counts as 0.
                    return emblemList != null ? emblemList.Count : 0;
            }
            // Icon, cash, coin, friend point and any other type fall through to a warning and 0.
            Debug.LogWarningFormat("not supported reward type : {0}", recipe.GetRewardType().ToString());
            return 0;
        }

        /// <summary>
        /// 現在の報酬が最大まで持っているか。
        /// </summary>
        public bool IsCurrentMax()
        {
            if (this.recipe.IsItem())
            {
                var item = UserData.Item.FindById(this.recipe.GetTargetId());
                // Only item rewards can be at max; an item with no user record is not.
                return item != null ? item.IsMax() : false;
            }
            return false;
        }

        /// <summary>
        /// 現在のアイテムと、今回の消費後のアイテムを比較するクラスリストを取得する
        /// </summary>
        public List<ItemMat> GetItemMatList()
        {
            var itemMatList = new List<ItemMat>();

            TryAddItemMat(this.recipe.item_id1, this.recipe.item_count1 * createCount, itemMatList);
            TryAddItemMat(this.recipe.item_id2, this.recipe.item_count2 * createCount, itemMatList);
            TryAddItemMat(this.recipe.item_id3, this.recipe.item_count3 * createCount, itemMatList);
            TryAddItemMat(this.recipe.item_id4, this.recipe.item_count4 * createCount, itemMatList);
            TryAddItemMat(this.recipe.item_id5, this.recipe.item_count5 * createCount, itemMatList);
            TryAddItemMat(this.recipe.item_id6, this.recipe.item_count6 * createCount, itemMatList);

            return itemMatList;
        }

        private void TryAddItemMat(int id, int count, List<ItemMat> list)
        {
            if (id == 0)
            {
                return;
            }

            UserItem item;
            if (!UserData.Item.TryGetById(id, out item))
            {
                // A material the player does not own gets a temporary record with count 0 so the
                // list can still show it; the code adds it only to this list.
                item = new UserItem()
                {
                    item_id = id,
                    count = 0,
                };
            }
            list.Add(new ItemMat()
            {
                userItem = item,
                count = count
            });
        }





        /// <summary>
        /// 報酬のアイコンを読み込む
        /// </summary>
        public IEnumerator LoadIconSprite(Action<Sprite> onSuccess)
        {
            // Reward types not handled by either case yield nothing, and onSuccess is not called.
            switch (this.recipe.GetRewardType())
            {
                case Receivable.Type.Unit:
                    var cdsvc = new Resource.CharacterDownloadService();
                    // Units load a character icon by the unit's resource ID through the character
                    // download service.
                    yield return cdsvc.GetIconImage(this.recipe.GetUnit().resource_unit_id, onSuccess, null, false);
                    break;

				case Receivable.Type.Item:
				case Receivable.Type.Emblem:
				case Receivable.Type.Icon:
				case Receivable.Type.Cash:
				case Receivable.Type.Coin:
				case Receivable.Type.FriendPoint:
					var idsvc = new Resource.ImageDownloadService();
					// The other reward types load a sprite from the global atlas bundle, with
					// atlas and sprite names chosen by reward type.
					yield return idsvc.GetAtlasSprite(
						Resource.ImageBundleType.Global,
						GetAtlasName(),
						GetSpriteName(),
						onSuccess,
						null,
						false);
					break;
            }
        }

		/// <summary>
		/// 報酬のアトラス名を取得する
		/// </summary>
		private string GetAtlasName()
		{
			switch (GetRecipe().GetRewardType())
			{
				case Receivable.Type.Emblem:
					return "Emblem";

				case Receivable.Type.Icon:
					return "UserIcon";

				case Receivable.Type.Item:
					// Item atlases depend on the target item ID and are resolved by
					// AtlasNameManager.
					return App.Util.AtlasNameManager.ConvertItemIconAtlasName(GetRecipe().GetTargetId());

				case Receivable.Type.Cash:
				case Receivable.Type.Coin:
				case Receivable.Type.FriendPoint:
					return "Item";

				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// 報酬のスプライト名を取得する。
		/// </summary>
		private string GetSpriteName()
		{
			// Defaults to "icon_" plus the target ID, which the Icon case keeps; the other cases
			// swap the template or the ID.
			string name = "icon_{0}";
			string id = this.recipe.GetTargetId().ToString();

			switch (GetRecipe().GetRewardType())
			{
				case Receivable.Type.Item:
					id = recipe.GetItem().icon_id.ToString();
					break;

				case Receivable.Type.Emblem:
					name = "Emb_{0}";
					// Emblem rewards use the emblem's icon_id with the "Emb_" prefix, so icon_id
					// 12 gives "Emb_12".
					id = recipe.GetEmblem().icon_id.ToString();
					break;

				case Receivable.Type.Icon:
					name = "icon_{0}";
					break;

				case Receivable.Type.Cash:
					// Currency rewards use fixed sprite IDs, so cash always yields
					// "icon_justicepoint".
					id = "justicepoint";
					break;

				case Receivable.Type.FriendPoint:
					id = "friendpoint";
					break;

				case Receivable.Type.Coin:
					id = "rushstone0";
					break;
			}

			return string.Format(name, id);
		}
    }
}
