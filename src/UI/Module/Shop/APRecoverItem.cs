using App.Model;

namespace UI.Module.Shop
{
	/// <summary>
	/// One way to recover AP on the AP recovery popup: stones (item id 0, costing
	/// shop_recover_ap_coin coins) or an AP medicine item (one item each). Active tells whether its
	/// button can be pressed now.
	/// </summary>
	public class APRecoverItem
	{
		public int ItemId { get; private set; }

		public bool Active { get; private set; }

		public APRecoverItem(int itemId)
		{
			this.ItemId = itemId;
			this.Active = true;
		}

		public bool IsStone()
		{
			return this.ItemId == 0;
		}

		/// <summary>
		/// 持っている数（石はコイン数）
		/// </summary>
		public int GetRecoverItemNum()
		{
			if (IsStone())
			{
				return UserData.OwnUser.coin;
			}
			return UserData.Item.GetCount(this.ItemId);
		}

		/// <summary>
		/// 1回の回復で使う数
		/// </summary>
		public int GetRecoverItemUseNum()
		{
			if (IsStone())
			{
				return App.Data.Constant.GetIntValue(App.Model.Constant.ShopRecoverApCoin, 0);
			}
			return 1;
		}

		public Item GetItem()
		{
			return IsStone() ? null : App.Data.Item.GetByKey(this.ItemId);
		}

		/// <summary>
		/// 押せる状態を変える。変わった時だけ true
		/// </summary>
		public bool SetActive(bool isActive)
		{
			if (this.Active == isActive)
			{
				return false;
			}
			this.Active = isActive;
			return true;
		}
	}
}
