/*
 * Builds the purchasable product list by pairing each store product with the player's paycoin
 * record for the same product id.
 */
using System.Collections.Generic;
using Sollevik;

using App.Model;

namespace App
{
    public class UserPaycoinData : BaseUserData<UserPaycoin>
    {
        public UserPaycoin FindByProductId(string productId)
        {
            return list.Find(model => model.product_id == productId);
        }

        public List<AppProduct> CreateProducts(ModelList<Product> modelList)
        {
            var result = new List<AppProduct>();
            
            // An empty source returns an empty list, not null.
            if (modelList.TotalCount == 0)
            {
                return result;
            }
            
            // 課金プラットフォーム通貨単価取得(課金プラットフォーム取れなかったら0)
            var coinUnitPrice = Data.Constant.GetIntValue("coin_unit_price", 0);
            
            // 課金表示一覧取得生成
            foreach (var product in modelList.List)
            {
                // 表示購入一覧より商品説明取得
                var userPaycoin = FindByProductId(product.ProductId);
                // Products with no matching record are dropped and order is kept; e.g. A, B, C
                // with records only for A and C give A, C.
                if (userPaycoin == null)
                {
                    // 商品説明がなくなったら表示一覧に表示しない
                    continue;
                }
                
                var appProduct = new AppProduct(product, userPaycoin, coinUnitPrice);
                result.Add(appProduct);
            }
            
            return result;
        }
    }
}
