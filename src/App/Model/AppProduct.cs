/*
 * Builds a purchasable product entry from a store product. It copies the id, name and currency
 * count, and asks CurrencyUnitUtil for the price and its display format. It works out a bonus
 * count only when the price is in yen.
 */
using System;

namespace App.Model
{
    public class AppProduct : ModelBase
    {
        public string productId;
        public string name;
        public int num;
        public float payment;
        public string strFmt;
        public int bounsNum;
        public readonly UserPaycoin userPayCoin;

        public AppProduct(Sollevik.Product product, UserPaycoin paycoin, int unitPrice)
        {
            productId = product.ProductId;
            name = product.Name;
            num = product.Currency;
            payment = global::Util.CurrencyUnitUtil.GetPayment(product);
            strFmt = global::Util.CurrencyUnitUtil.GetStrFromat(product);
            var currencyUnit = global::Util.CurrencyUnitUtil.ConvertCurrencyUnitFromString(product.priceLocale.ToUpper());
            if (currencyUnit == global::Util.UseCurrencyUnit.JPY)
            {
                // The bonus is the currency count beyond what the price buys at unitPrice per
                // coin. For example, payment 1200, unitPrice 10 and num 130 give floor(120) = 120
                // and a bonus of 10. unitPrice is expected to be above zero.
                bounsNum = num - (int)Math.Floor((double)payment / unitPrice);
            }
            else
            {
                bounsNum = 0;
            }
            userPayCoin = paycoin;
        }
    }
}
