/*
 * Draws one shop item row in a scroll list. UpdateNodeInner casts the node data to UserShop, and
 * SetData fills the name, the currency icons, the price, the stock status text and a start-dash
 * countdown. GetPurchaseStatus sorts the item by its stock limits. A negative stock means there is
 * no shop-wide limit, and a negative user_stock means there is no per-user limit. Each limit is
 * compared with the matching purchase_num record. The status decides canPurchase and
 * purchaseStatusText, which the node exposes. Clicks reach SelectNode through the listener added
 * in Awake.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UI.Parts.Common.Icon;

public class ShopItemListNode : ScrollListNode
{
	public enum PurchaseStatus
	{
		NoLimit,
		StockRemaingAll,
		StockRemainingUser,
		SoldOutRestoreNone,
		SoldOutRestoreAll,
		SoldOutRestoreUser
	}

	/// <summary>
	/// Rewritten on each SetData and mirrored into purchaseStatusLabel.
	/// </summary>
	public string purchaseStatusText { get; private set; }

	/// <summary>
	/// True only for NoLimit and the two stock-remaining statuses; every sold-out status gives
	/// false.
	/// </summary>
	public bool canPurchase { get; private set; }

	private const string ShopStockAllRemaining = "SHOP_STOCK_ALL_REMAINING";

	private const string ShopStockUserRemaining = "SHOP_STOCK_USER_REMAINING";

	private const string ShopStockUserRestoreDays = "SHOP_STOCK_USER_RESTORE_DAYS";

	private const string ShopStockAllRestoreDays = "SHOP_STOCK_ALL_RESTORE_DAYS";

	private const string ShopStockSoldOut = "SHOP_STOCK_SOLD_OUT";

	[SerializeField]
	private Button button;

	[SerializeField]
	private IconBase shopItemIcon;

	[SerializeField]
	private ScrollText titleLabel;

	[SerializeField]
	private Text descriptionLabel;

	[SerializeField]
	private Text purchaseStatusLabel;

	[SerializeField]
	private Text payCoinText;

	[SerializeField]
	private GameObject rsIcon;

	[SerializeField]
	private GameObject fpIcon;

	[SerializeField]
	private GameObject medalIcon;

	[SerializeField]
	private Text priceText;

	[SerializeField]
	private GameObject timeLimit;

	[SerializeField]
	private Text timeLimitText;

	private void Awake()
	{
		// Added once in Awake, so a reused node keeps a single listener.
		button.onClick.AddListener(SelectNode);
	}

	protected override void UpdateNodeInner(object data)
	{
		// Data that is not a UserShop becomes null, and SetData throws on its first access.
		App.Model.UserShop userShop = data as App.Model.UserShop;
		SetData(userShop);
	}

	private void SetData(App.Model.UserShop userShop)
	{
		titleLabel.SetTextWithAnimation(userShop.name);
		descriptionLabel.text = userShop.title;
		PurchaseStatus purchaseStatus = GetPurchaseStatus(userShop);
		canPurchase = (purchaseStatus == PurchaseStatus.NoLimit || purchaseStatus == PurchaseStatus.StockRemaingAll || purchaseStatus == PurchaseStatus.StockRemainingUser);
		rsIcon.SetActive(userShop.IsUseCoin());
		fpIcon.SetActive(userShop.IsUseFriendPoint());
		medalIcon.SetActive(userShop.IsMedal());
		priceText.text = userShop.price.ToString();
		payCoinText.enabled = userShop.IsPayCoinOnly();
		switch (purchaseStatus)
		{
		case PurchaseStatus.NoLimit:
			// Unlimited items reuse the shop-wide remaining format with an infinity sign as the
			// count.
			purchaseStatusText = string.Format(Singleton<LocaleTextManager>.Instance.GetText(ShopStockAllRemaining), "∞");
			break;
		case PurchaseStatus.SoldOutRestoreNone:
			// Sold out with no restock shows a dash where the restore time would go.
			purchaseStatusText = Singleton<LocaleTextManager>.Instance.GetText(ShopStockSoldOut) + "\n-";
			break;
		case PurchaseStatus.SoldOutRestoreAll:
			purchaseStatusText = Singleton<LocaleTextManager>.Instance.GetText(ShopStockSoldOut) + "\n" + string.Format(Singleton<LocaleTextManager>.Instance.GetText(ShopStockAllRestoreDays), userShop.GetAllRestoreStockDays());
			break;
		case PurchaseStatus.SoldOutRestoreUser:
			purchaseStatusText = Singleton<LocaleTextManager>.Instance.GetText(ShopStockSoldOut) + "\n" + string.Format(Singleton<LocaleTextManager>.Instance.GetText(ShopStockUserRestoreDays), userShop.GetUserRestoreStockDays());
			break;
		case PurchaseStatus.StockRemaingAll:
			purchaseStatusText = string.Format(Singleton<LocaleTextManager>.Instance.GetText(ShopStockAllRemaining), userShop.GetAllRemainingStocks());
			break;
		case PurchaseStatus.StockRemainingUser:
			purchaseStatusText = string.Format(Singleton<LocaleTextManager>.Instance.GetText(ShopStockUserRemaining), userShop.GetUserRemainingStocks());
			break;
		default:
			purchaseStatusText = string.Empty;
			break;
		}
		purchaseStatusLabel.text = purchaseStatusText;
		if (userShop.IsUseRewardIcon())
		{
			// Only the first reward's icon is shown, so rewards must hold at least one entry here.
			App.IReceivable receivable = App.Receivable.Create(userShop.rewards[0]);
			receivable.SetIcon(shopItemIcon);
		}
		else
		{
			shopItemIcon.SetIcon(userShop);
		}
		// The countdown is hidden for start-dash items that are sold out with no restock.
		if (userShop.IsStartdash() && purchaseStatus != PurchaseStatus.SoldOutRestoreNone)
		{
			timeLimit.SetActive(true);
			TimeSpan startdashLimitSeconds = UserData.OwnUser.GetStartdashLimitSeconds();
			// Picks the largest unit: 2 days 5 hours shows 2 as days, 3 hours 10 minutes shows 3
			// as hours, 20 seconds shows 1 minute after the clamp, and 150 days shows 99 with the
			// day-over text.
			if (startdashLimitSeconds.Days >= 99)
			{
				timeLimitText.text = string.Format(Singleton<LocaleTextManager>.Instance.GetText("SHOP_LIMIT_DATE_DAY_OVER"), Mathf.Clamp(startdashLimitSeconds.Days, 1, 99));
			}
			else if (startdashLimitSeconds.Days >= 1)
			{
				timeLimitText.text = string.Format(Singleton<LocaleTextManager>.Instance.GetText("SHOP_LIMIT_DATE_DAY"), startdashLimitSeconds.Days);
			}
			else if (startdashLimitSeconds.Hours >= 1)
			{
				timeLimitText.text = string.Format(Singleton<LocaleTextManager>.Instance.GetText("SHOP_LIMIT_DATE_HOUR"), startdashLimitSeconds.Hours);
			}
			else
			{
				timeLimitText.text = string.Format(Singleton<LocaleTextManager>.Instance.GetText("SHOP_LIMIT_DATE_MIN"), Mathf.Clamp(startdashLimitSeconds.Minutes, 1, 59));
			}
		}
		else
		{
			timeLimit.SetActive(false);
		}
	}

	private PurchaseStatus GetPurchaseStatus(App.Model.UserShop userShop)
	{
		// The Unix epoch is the threshold, so a sold_out_date at or before it counts as never sold
		// out and gives SoldOutRestoreNone.
		DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
		// Both limits are set here and the shop-wide one is checked first. With stock 10 and
		// purchase_num 10 the item is sold out shop-wide whatever the user bought. With stock 10,
		// purchase_num 3, user_stock 2 and a user purchase_num of 2 it is sold out for this user.
		if (userShop.stock > 0 && userShop.user_stock > 0 && userShop.shop_stock_all != null && userShop.shop_stock_user != null)
		{
			if (userShop.shop_stock_all.purchase_num < userShop.stock)
			{
				if (userShop.shop_stock_user.purchase_num < userShop.user_stock)
				{
					return PurchaseStatus.StockRemaingAll;
				}
				return (userShop.user_restock_days > 0 && userShop.shop_stock_user.sold_out_date > dateTime) ? PurchaseStatus.SoldOutRestoreUser : PurchaseStatus.SoldOutRestoreNone;
			}
			return (userShop.restock_days > 0 && userShop.shop_stock_all.sold_out_date > dateTime) ? PurchaseStatus.SoldOutRestoreAll : PurchaseStatus.SoldOutRestoreNone;
		}
		// Only a shop-wide limit is set; a stock of 0 lands here and counts as sold out whenever
		// purchase_num is not negative.
		if (userShop.stock >= 0 && userShop.shop_stock_all != null && userShop.user_stock < 0)
		{
			if (userShop.shop_stock_all.purchase_num < userShop.stock)
			{
				return PurchaseStatus.StockRemaingAll;
			}
			return (userShop.restock_days > 0 && userShop.shop_stock_all.sold_out_date > dateTime) ? PurchaseStatus.SoldOutRestoreAll : PurchaseStatus.SoldOutRestoreNone;
		}
		// Only a per-user limit is set.
		if (userShop.stock < 0 && userShop.user_stock > 0 && userShop.shop_stock_user != null)
		{
			if (userShop.shop_stock_user.purchase_num < userShop.user_stock)
			{
				return PurchaseStatus.StockRemainingUser;
			}
			return (userShop.user_restock_days > 0 && userShop.shop_stock_user.sold_out_date > dateTime) ? PurchaseStatus.SoldOutRestoreUser : PurchaseStatus.SoldOutRestoreNone;
		}
		// Every other case counts as unlimited, including a user_stock of 0 or a missing stock
		// record.
		return PurchaseStatus.NoLimit;
	}
}
