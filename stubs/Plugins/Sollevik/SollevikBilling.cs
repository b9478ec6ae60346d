// Stand-in for the native side of the Sollevik platform SDK, its billing part: the store's product
// catalog and purchases that stay unpaid (a purchase passes only for a product a test has marked paid
// with PurchaseAndroidService.SetPaid).
using System;
using System.Collections.Generic;

namespace Sollevik
{
	/// <summary>The store: a product catalog, and purchases that stay unpaid.</summary>
	public class PurchaseAndroidService : IPurchaseService
	{
		private static readonly HashSet<string> paid = new HashSet<string>();

		/// <summary>The products on sale: those the game server's paycoin table (user/load's paycoins) describes.</summary>
		public static readonly List<Product> Catalog = new List<Product> {
			new Product { ProductId = "coin_001", Name = "coin x120", Type = ProductType.Consumable, Currency = 120, Payment = 120f, price = "120", priceLocale = "JPY" },
			new Product { ProductId = "coin_002", Name = "coin x650", Type = ProductType.Consumable, Currency = 650, Payment = 600f, price = "600", priceLocale = "JPY" },
		};

		/// <summary>Marks one payment for the product as made (tests only); one purchase uses it up.</summary>
		public static void SetPaid(string productId) { paid.Add(productId); }

		public static void ClearPaid() { paid.Clear(); }

		public void GetProductList(Action<ModelList<Product>> onSuccess, Action<Error> onError)
		{
			GetProductList(PurchaseTypes.Normal, onSuccess, onError);
		}

		public void GetProductList(PurchaseTypes types, Action<ModelList<Product>> onSuccess, Action<Error> onError)
		{
			PurchaseHandler.didGetProductListEvent += onSuccess;
			PurchaseHandler.didFailEvent += onError;
			var list = new ModelList<Product> { TotalCount = Catalog.Count, List = new List<Product>(Catalog) };
			SollevikNative.Send<PurchaseHandler>(h => h.DidGetProductList(SollevikNative.Json(list)));
		}

		public void GetAllProductList(Action<ModelList<Product>> onSuccess, Action<Error> onError)
		{
			GetProductList(PurchaseTypes.All, onSuccess, onError);
		}

		public void GetAllProductList(PurchaseTypes types, Action<ModelList<Product>> onSuccess, Action<Error> onError)
		{
			GetProductList(types, onSuccess, onError);
		}

		public void Create(string productId, Action<CurrencyInfo> onSuccess, Action<Error> onError)
		{
			PurchaseHandler.didCreateEvent += onSuccess;
			PurchaseHandler.didFailEvent += onError;
			Product product = Catalog.Find(p => p.ProductId == productId);
			if (product == null)
			{
				SollevikNative.Send<PurchaseHandler>(h => h.DidFail(SollevikNative.ErrorJson(Error.INVALID_PRODUCT, "no such product")));
				return;
			}
			if (!paid.Remove(productId))
			{
				SollevikNative.Send<PurchaseHandler>(h => h.DidFail(SollevikNative.ErrorJson(Error.INVALID_RECEIPT, "payment not completed")));
				return;
			}
			var receipt = new CurrencyInfo {
				OrderId = Guid.NewGuid().ToString("N"),
				ProductId = productId,
				Currency = new Currency { PaidQuantity = product.Currency, FreeQuantity = 0 },
			};
			SollevikNative.Send<PurchaseHandler>(h => h.DidCreate(SollevikNative.Json(receipt)));
		}

		/// <summary>No purchase is ever left pending here.</summary>
		public void ResumePendingList()
		{
		}
	}
}
