/*
 * Coroutine wrappers for the shop endpoints, plus the response types they fill. Each request
 * builds a string-to-string parameter dictionary, creates an HttpClient typed to its response
 * class on an endpoint path, yields its Execute, and then stores GetResult in a property. Callers
 * must run the coroutine to completion before reading that property, and every call overwrites the
 * previous value, null included. The shop list request also stamps every returned shop with the
 * response's server time. A purchase result can later be applied through ReceiveResult.
 */
using System.Collections;
using System.Collections.Generic;
using App.Model;

namespace App.Service
{
	public class ShopService : ServiceBase
	{
		public ResponseExtendMaxUnitNum ResponseExtendMaxUnit { get; protected set; }
		public ResponseShopList ReponseShopList { get; protected set; }
		public ResponseShopPurchase ResponseShopItemPurchase { get; protected set; }
		public ResponseShopRecoverAp ResponseShopRecoverAp { get; protected set; }
		public ResponseShopPurchaseResult ShopPurchaseResult { get; protected set; }
		public CommonResponse ResponseMark { get; protected set; }

		public IEnumerator RequestShopList(bool isGuildShop)
		{
			var requestParams = new Dictionary<string, string>();
			// The flag is sent as the text "1" or "0", never as a bool string.
			requestParams.Add("is_guild_shop", isGuildShop ? "1" : "0");

			var client = new HttpClient<ResponseShopList>("shop/list");
			yield return client.Execute(requestParams);

			// The result is stored before it is checked, so on failure the property still holds
			// the null or error response for the caller to inspect.
			ReponseShopList = client.GetResult();
			if (ReponseShopList == null
			    || ReponseShopList.IsError) {
				yield break;
			}

			if (ReponseShopList.shop_list != null) {
				foreach (UserShop us in ReponseShopList.shop_list) {
					// Every shop in one list gets the same server_time as UpdatedAt, so later time
					// checks share one reference point.
					us.UpdatedAt = ReponseShopList.server_time;
				}
			}
		}

		public IEnumerator RequestPurchase(UserShop shop)
		{
			var requestParams = new Dictionary<string, string>();
			requestParams.Add("shop_id", shop.id.ToString());
			// unit_id is added only when a start-dash unit is selected; otherwise the request
			// carries shop_id alone.
			if (shop.IsSelectedStartdashUnit()) {
				requestParams.Add("unit_id", shop.SelectedStartdashUnit.id.ToString());
			}
			var client = new HttpClient<ResponseShopPurchase>("shop/purchase");
			yield return client.Execute(requestParams);

			ResponseShopItemPurchase = client.GetResult();
		}

		public IEnumerator RequestRecoverAp()
		{
			var client = new HttpClient<ResponseShopRecoverAp>("shop/recoverap");
			yield return client.Execute ();
			this.ResponseShopRecoverAp = client.GetResult();
		}

		public IEnumerator RequestExtendMaxUnitNum()
		{
			var client = new HttpClient<ResponseExtendMaxUnitNum>("shop/extendMaxUnitNum");
			yield return client.Execute ();
			ResponseExtendMaxUnit = client.GetResult ();
		}

		public IEnumerator RequestCanPurchaseCoin(string productId)
		{
			var requestParams = new Dictionary<string, string>();
			requestParams.Add("product_id", productId);
			var client = new HttpClient<ResponseShopPurchaseResult>("shop/canPurchaseCoin");
			yield return client.Execute(requestParams);
			// Shares ShopPurchaseResult with RequestAddCoin, so whichever of the two finishes last
			// decides the value read.
			ShopPurchaseResult = client.GetResult ();
		}

		public IEnumerator RequestAddCoin(string productId)
		{
			var requestParams = new Dictionary<string, string>();
			requestParams.Add("product_id", productId);
			var client = new HttpClient<ResponseShopPurchaseResult>("shop/addCoin");
			yield return client.Execute(requestParams);
			// Overwrites any result left by RequestCanPurchaseCoin.
			ShopPurchaseResult = client.GetResult ();
		}

		public IEnumerator RequestMark()
		{
			var client = new HttpClient<CommonResponse>("shop/mark");
			yield return client.Execute ();
			ResponseMark = client.GetResult ();
		}

		/// <summary>
		/// 拡張レスポンス
		/// </summary>
		public class ResponseExtendMaxUnitNum : CommonResponse
		{
			public ExtendResult response;
			public class ExtendResult {
				public int coin;
				public int free_coin;
				public int pay_coin;
				public int max_unit;
			}

			/// <summary>
			/// These accessors return 0 when the nested response is missing, so callers get zeros
			/// rather than a null dereference.
			/// </summary>
			public int coin{ get { return response != null ? response.coin : 0; } }
			public int free_coin{ get { return response != null ? response.free_coin : 0; } }
			public int pay_coin{ get { return response != null ? response.pay_coin : 0; } }
			public int max_unit{ get { return response != null ? response.max_unit : 0; } }
		}

		public class ResponseShopList : CommonResponse
		{
			public List<UserShop> shop_list;
			public List<GuildAbility> guild_abilities;
		}

		public class ResponseShopPurchase : CommonResponse
		{
			public int coin;
			public int free_coin;
			public int pay_coin;
			public int friend_point;
			public int medal;
			public ResponseReceivable response;
		}

		public class ResponseShopPurchaseResult : CommonResponse
		{
			public ResponseReceivable[] purchase_result;

			/// <summary>
			/// 返却アイテムを翻訳して共有アイテム所持リストに反映する
			/// </summary>
			public void ReceiveResult()
			{
				// A response without purchase_result grants nothing.
				if (purchase_result == null) {
					return;
				}

				foreach(ResponseReceivable receivable in purchase_result) {
					// Receivables are handed to Receivable.Receive one by one in array order.
					Receivable.Receive(receivable);
				}
			}
		}
	}
}
