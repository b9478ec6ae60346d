using System;

namespace App.Model
{
    /// <summary>
    /// One item of the exchange shop as the shop list returns it, with the stock bought so far.
    /// A negative stock or user_stock means no limit on that side.
    /// </summary>
    public class UserShop : ModelBase
    {
        // shop_type
        public const int ShopTypeNormal = 1;
        public const int ShopTypeStartdash = 2;
        public const int ShopTypeChoice = 3;
        public const int ShopTypeBgm = 4;

        // price_type
        public const int PriceTypeCoin = 1;
        public const int PriceTypePayCoin = 2;
        public const int PriceTypeFriendPoint = 3;
        public const int PriceTypeMedal = 4;

        public int id;
        public string name;
        public string title;
        public int icon_id;
        public int shop_type;
        public int price_type;
        public int price;
        /// <summary>display order, ascending</summary>
        public int priority;
        public int stock;
        public int user_stock;
        public int restock_days;
        public int user_restock_days;
        public ShopStock shop_stock_all;
        public ShopStock shop_stock_user;
        public Reward[] rewards;

        /// <summary>server time of the list this item came with</summary>
        public DateTime UpdatedAt { get; set; }

        /// <summary>the unit chosen for a choice item (ShopPackage picks it before the purchase)</summary>
        public Unit SelectedStartdashUnit { get; private set; }

        public void SelectStartDashUnit(Unit unit)
        {
            SelectedStartdashUnit = unit;
        }

        public bool IsSelectedStartdashUnit()
        {
            return SelectedStartdashUnit != null;
        }

        public bool IsStartdash() { return shop_type == ShopTypeStartdash; }
        public bool IsChoiceShop() { return shop_type == ShopTypeChoice; }
        public bool IsBgmShop() { return shop_type == ShopTypeBgm; }
        public bool IsChoice() { return IsChoiceShop(); }

        /// <summary>A plain shop item paid with coins (not start-dash or choice).</summary>
        public bool IsCoin() { return shop_type == ShopTypeNormal && IsUseCoin(); }

        /// <summary>Paid with coins, the paid-only kind included.</summary>
        public bool IsUseCoin() { return price_type == PriceTypeCoin || price_type == PriceTypePayCoin; }
        public bool IsPayCoinOnly() { return price_type == PriceTypePayCoin; }
        public bool IsUseFriendPoint() { return price_type == PriceTypeFriendPoint; }
        public bool IsMedal() { return price_type == PriceTypeMedal; }

        /// <summary>Without an icon of its own the item shows the icon of its first reward.</summary>
        public bool IsUseRewardIcon()
        {
            return icon_id <= 0 && rewards != null && rewards.Length > 0;
        }

        public int GetAllRemainingStocks()
        {
            return RemainingStocks(stock, shop_stock_all);
        }

        public int GetUserRemainingStocks()
        {
            return RemainingStocks(user_stock, shop_stock_user);
        }

        public int GetAllRestoreStockDays()
        {
            return RestoreStockDays(restock_days, shop_stock_all);
        }

        public int GetUserRestoreStockDays()
        {
            return RestoreStockDays(user_restock_days, shop_stock_user);
        }

        private static int RemainingStocks(int limit, ShopStock bought)
        {
            int purchased = bought != null ? bought.purchase_num : 0;
            return Math.Max(0, limit - purchased);
        }

        /// <summary>
        /// Whole days, rounded up, from the list's server time until the stock comes back
        /// (sold-out date plus the restock days).
        /// </summary>
        private int RestoreStockDays(int days, ShopStock bought)
        {
            if (bought == null)
            {
                return 0;
            }
            var restore = bought.sold_out_date.AddDays(days);
            var remain = (restore - UpdatedAt).TotalDays;
            return remain > 0 ? (int)Math.Ceiling(remain) : 0;
        }
    }
}
