/*
 * A player's holding of one item: its count, its own expiry date and whether the master data
 * carries an expiry. The master Item is fetched lazily from Data.Item and cached. Count changes go
 * through AddCount and Consume, and capacity checks compare against Data.Item.ItemMax.
 */
using System;
using App.Util;

// Auto Generated.
// TableName: App.Models.UserItem
namespace App.Model
{
    /// <summary>ユーザ毎のロール入手履歴</summary>
	public class UserItem : ModelBase
    {
        private const int HasMasterExpiryYes = 1;
        #region Serialized Fields
		
		/// <summary>アイテムリソースID</summary>
		public int item_id;
		
		/// <summary>個数</summary>
		public int count;

        /// <summary>有効期限</summary>
		public DateTime expiry_date;

        /// <summary>マスタで有効期限が設定されているか</summary>
        public int has_master_expiry;

        #endregion //Serialized Fields

        #region Additional Fields
        /// <summary>
        /// Cache for the Item property; a null lookup result is not kept, so the next access
        /// queries again.
        /// </summary>
        private Item masterItem;
        #endregion //Additional Fields

        public UserItem()
        {
        }

        public Item Item
        {
            get
            {
                if (masterItem == null)
                {
                    masterItem = Data.Item.GetByKey(item_id);
                }
                return masterItem;
            }
        }

        /// <summary>
        /// 指定した個数のアイテムを所持しているかを返す。
        /// </summary>
        public bool Has(int num = 1)
        {
            // The default of 1 means at least one is held; Has(0) is true even at count 0.
            return this.count >= num;
        }

        /// <summary>
        /// アイテムを追加する。
        /// ※注意 アイテムの加算はこのメソッド経由で行って下さい。
        /// </summary>
        public void AddCount(int num)
        {
            count += num;
        }

        /// <summary>
        /// 指定した個数のアイテムを追加できるかを返す
        /// </summary>
        public bool CanAddItem(int num)
        {
            // Reaching exactly ItemMax is allowed: with ItemMax 99 and count 90, adding 9 passes
            // and adding 10 fails.
            return this.count + num <= Data.Item.ItemMax;
        }

        /// <summary>
        /// 数上限の個数を所持しているか
        /// ※注意 Data.Item.ItemMax はMAXのこと
        /// </summary>
        public bool IsMax()
        {
            return this.count >= Data.Item.ItemMax;
        }

        /// <summary>
        /// アイテムを消費する。
        /// ※注意 アイテムの消費はこのメソッド経由で行って下さい。
        /// </summary>
        public void Consume(int num = 1)
        {
            // A shortage only logs; the subtraction below still runs.
            if (!this.Has(num))
            {
                UnityEngine.Debug.LogErrorFormat("item shortage, id = {0}, num = {1}, consume_num = {2}", item_id, count, num);
            }

            this.count -= num;
        }

        /// <summary>
        /// そのアイテムが使用可能か否かを返す。
        /// ※MasterデータとあわせてのTime検証を行う
        /// </summary>
        public bool IsExpired()
        {
            // Uses this record's own expiry_date; the master item's expiry is checked separately
            // by IsMasterExpired.
            return AppTime.IsExpired(AppTime.Now, this.expiry_date);
        }

        public bool IsMasterExpired()
        {
            // The master Item's expiry only counts when has_master_expiry is 1.
            return HasMastrExpiry() && Item.IsExpired();
        }

        public bool HasMastrExpiry()
        {
            return has_master_expiry == HasMasterExpiryYes;
        }
    }
}
