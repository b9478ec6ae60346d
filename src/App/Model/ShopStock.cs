using App.Util;
using System;

namespace App.Model
{
    /// <summary>
    /// 交換所の在庫情報
    /// データ上はユーザー情報のレスポンスに含まれる。
    /// </summary>
    public class ShopStock : ModelBase
    {
        /// <summary>
        /// 購入数
        /// </summary>
        public int purchase_num;

        /// <summary>
        /// Time the stock sold out, held alongside purchase_num.
        /// </summary>
        public DateTime sold_out_date;
    }
}
