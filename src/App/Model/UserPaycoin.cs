/*
 * Purchasable product entry with its sale window, purchase terms and the player's purchase
 * history. CanPurchase combines the sale window, a terms rule chosen from terms_type and an
 * optional prerequisite product that must already be bought. product_type and terms_type are
 * matched against the lowercase enum names, and Purchase updates the count and timestamp the rules
 * read. The icon methods pick an atlas and sprite name by product type.
 */
using System;
using App.Util;

/// Auto Generated.
/// TableName: App.Models.UserPaycoin
namespace App.Model
{
    /// <summary>課金アイテム</summary>
	public class UserPaycoin : ModelBase
    {
        #region Serialized Fields

        /// <summary>プロダクトID</summary>
        public string product_id;

        /// <summary>表示優先度</summary>
        public int priority;

        /// <summary>商品種類</summary>
        public string product_type;

        /// <summary>説明</summary>
        public string description;

        /// <summary>条件種類</summary>
        public string terms_type;

        /// <summary>値</summary>
        public int terms_value;

        /// <summary>ロック解除プロダクトID</summary>
        public string unlock_product_id;

        /// <summary>アイコンリソースID</summary>
        public int icon_id;

        /// <summary>販売開始</summary>
        public DateTime start_date;

        /// <summary>販売終了</summary>
        public DateTime end_date;

        /// <summary>購入回数</summary>
        public int purchase_count;

        /// <summary>最終購入日時</summary>
        public DateTime last_purchase_date;

        #endregion //Serialized Fields

        #region Enums

        /// <summary>商品種類</summary>
        public enum ProductType
        {
            Rs,
            Pack,
        }

        /// <summary>条件種類</summary>
        public enum TermsType
        {
            None,
            Once,
            Period,
            Repeat,
        }

        #endregion //Enums

        public void Purchase()
        {
            // Both fields feed CanPurchase: purchase_count for the once rule, last_purchase_date
            // for the period and repeat rules.
            ++purchase_count;
            last_purchase_date = AppTime.Now;
        }

        public bool CanPurchase()
        {
            if (!IsInSession())
            {
                return false;
            }

            // Terms are compared with the lowercased enum names "none", "once", "period" and
            // "repeat"; any other value, including other casing, logs and returns false.
            if (terms_type == TermsType.None.ToString().ToLower())
            {
                return true;
            }
            else if (terms_type == TermsType.Once.ToString().ToLower())
            {
                // A once product is blocked after any purchase; the none and once rules skip the
                // prerequisite check.
                return !IsPurchased();
            }
            else if (terms_type == TermsType.Period.ToString().ToLower())
            {
                // DateTime.MinValue means never bought; a purchase inside the current start_date
                // to end_date window blocks another until the window changes.
                if (last_purchase_date != DateTime.MinValue && AppTime.IsDateInRange(last_purchase_date, start_date, end_date))
                {
                    return false;
                }
                else
                {
                    return CanUnlock();
                }
            }
            else if (terms_type == TermsType.Repeat.ToString().ToLower())
            {
                // Repeat blocks for terms_value days: bought at 10:00 with terms_value 7, it opens
                // again just after 10:00 seven days later.
                if (last_purchase_date != DateTime.MinValue && last_purchase_date.AddDays(terms_value) >= AppTime.Now)
                {
                    return false;
                }
                else
                {
                    return CanUnlock();
                }
            }
            else
            {
                UnityEngine.Debug.LogErrorFormat("invalid terms type:{0}", terms_type);
                return false;
            }
        }

        /// <summary>解放可能検証</summary>
        private bool CanUnlock()
        {
            // No prerequisite product means no lock.
            if (string.IsNullOrEmpty(unlock_product_id))
            {
                return true;
            }

            var data = UserData.Paycoin.FindByProductId(unlock_product_id);
            if(data == null)
            {
                // A prerequisite that cannot be found keeps the product locked.
                UnityEngine.Debug.LogErrorFormat("unlock is null. invalid unlock product id:{0}.", unlock_product_id);
                return false;
            }
            return data.IsPurchased();
        }

        public string GetAtlasName()
        {
            if (IsRs())
            {
                return "Item";
            }
            else if (IsPack())
            {
                return "ShopIcon";
            }
            else
            {
                UnityEngine.Debug.LogErrorFormat("invalid proeduct type. id:{0}, type:{1}.", product_id, product_type);
                return string.Empty;
            }
        }

        public string GetSpriteName()
        {
            if (IsRs())
            {
                // Rs icons append icon_id to "icon_rushstone", so icon_id 3 gives
                // "icon_rushstone3".
                return string.Format("icon_{0}", "rushstone") + icon_id;
            }
            else if (IsPack())
            {
                // Pack icons pad icon_id to five digits: 42 gives "shop_00042".
                return string.Format("shop_{0:D5}", icon_id);
            }
            else
            {
                UnityEngine.Debug.LogErrorFormat("invalid proeduct type. id:{0}, type:{1}.", product_id, product_type);
                return string.Empty;
            }
        }


        public bool IsRs()
        {
            return product_type == ProductType.Rs.ToString().ToLower();
        }

        public bool IsPack()
        {
            return product_type == ProductType.Pack.ToString().ToLower();
        }

        public bool IsLimited()
        {
            return terms_type != TermsType.None.ToString().ToLower();
        }

        public bool IsPurchased()
        {
            return purchase_count > 0;
        }

        public bool IsInSession()
        {
            // Only the date range is checked; there is no time-of-day window here.
            return AppTime.IsDateInRange(start_date, end_date);
        }

    }
}
