// Game-server stand-in, shop service: the shop list and the coin purchase checks.
using System.Collections.Generic;

namespace GameServerStandIn
{
	public partial class GameServer
	{
		private void RegisterShop()
		{
			// Coin is sold only through the store; this server holds no paid receipt, so it hands out
			// nothing here: the purchase result stays empty.
			foreach (var path in new[] { "shop/canPurchaseCoin", "shop/addCoin" })
				On(path, c => Ok(new Dictionary<string, object> { { "purchase_result", new object[0] } }));
			On("shop/list", c => Ok(new Dictionary<string, object> { { "shop_list", new object[0] }, { "guild_abilities", new object[0] } }));
		}
	}
}
