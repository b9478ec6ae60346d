/*
 * Turns a product's price locale code into a currency unit, then into a display format template or
 * a numeric payment amount. Every lookup goes through ConvertCurrencyUnitFromString, which falls
 * back to NONE on any parse failure. NONE in turn selects the plain "{0}" template and the
 * product's Payment value.
 */
using Sollevik;
using System;
using System.Collections.Generic;

namespace Util
{

    /// <summary>
    /// 通貨単位クラス
    /// NONE,   JavaScript用
    /// JPY,    日本
    /// USD,    アメリカ
    /// CNY,    中国
    /// KRW,    韓国
    /// HKD,    香港
    /// TWD,    台湾
    /// </summary>
    
    public static class CurrencyUnitUtil
    {

        // 文字列返還テーブル
        
        private static readonly Dictionary<UseCurrencyUnit, string> formats = new Dictionary<UseCurrencyUnit, string>()
        {
            { UseCurrencyUnit.NONE, "{0}" },
            { UseCurrencyUnit.JPY, "¥{0}" },
            { UseCurrencyUnit.USD, "${0}" },
            { UseCurrencyUnit.CNY, "¥{0}" }, 
            { UseCurrencyUnit.KRW, "₩{0}" },
            { UseCurrencyUnit.HKD, "HK${0}" },
            { UseCurrencyUnit.TWD, "NT${0}" }
        };

        /// <summary>
        /// 文字列から通貨単位用のEnumに返還する
        /// </summary>
        public static UseCurrencyUnit ConvertCurrencyUnitFromString(string cu)
        {
            // NONE stays the result whenever parsing throws.
            UseCurrencyUnit useCurrencyUnit = UseCurrencyUnit.NONE;

            try
            {
                // Enum.Parse matches member names case-sensitively here, so "USD" works while
                // "usd", null or an unknown code throws and is caught below.
                useCurrencyUnit = (UseCurrencyUnit)System.Enum.Parse(typeof(UseCurrencyUnit), cu);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
                // 切り捨て
            }

            return useCurrencyUnit;
        }
        

        /// <summary>
        /// 文字列からフォーマット用の文字列を
        /// 返還する
        /// </summary>
        private static string GetStrFromat(string cu)
        {
            var useCu = ConvertCurrencyUnitFromString(cu);
            return GetStrFromat(useCu);
        }

        /// <summary>
        /// 文字列からフォーマット用の文字列を
        /// 返還する
        /// </summary>
        private static string GetStrFromat(UseCurrencyUnit useCu)
        {
            if (formats.ContainsKey(useCu))
            {
                return formats[useCu];
            }
            else
            {
                // Units without a template fall back to the plain "{0}" format.
                return formats[UseCurrencyUnit.NONE];
            }
        }
        
        ///<summary>
        /// 課金プロダクトから
        /// アイテムの値段を取得する(ただし全角は半角に置き換える)
        /// 
        /// product.priceLocaleをUseCurrencyUnitに変換し、
        /// その値で場合わけを行う
        /// NONE       product.Payment
        /// その他     product.price
        /// </summary>
        public static float GetPayment(Product product)
        {

            float payment = 0;

            // The locale string decides which price source is read; an unparseable locale takes
            // the NONE path.
            var cu = CurrencyUnitUtil.ConvertCurrencyUnitFromString(product.priceLocale);

            switch (cu)
            {
                case UseCurrencyUnit.NONE:
                    {
                        // NONE uses the product's numeric Payment value instead of parsing the
                        // price string.
                        payment = product.Payment;
                        break;
                    }
                default:
                    {

                        //  Firebaseのために値段を収める
                        if (!float.TryParse(product.price, out payment))
                        {
                            //  最大値を指定しておく
                            payment = float.MaxValue;
                        }
                        break;
                    }
            }

            return payment;

        }

        /// <summary>
        /// 課金プロダクトから
        /// 通貨フォーマット用の文字列を返還する
        /// </summary>
        public static string GetStrFromat(Product product)
        {
            // Returns a template such as "${0}" for USD; callers fill {0} with the amount.
            return GetStrFromat(product.priceLocale);
        }

    }
}
