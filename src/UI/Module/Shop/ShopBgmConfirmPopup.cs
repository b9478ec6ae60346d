namespace UI.Module.Shop
{
	/// <summary>
	/// Purchase confirmation for a music item. It buys like any shop item; only its prefab (the
	/// track's artwork and credits) differs.
	/// </summary>
	public class ShopBgmConfirmPopup : ShopPurchaseConfirmPopup
	{
	}
}
