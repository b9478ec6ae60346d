/*
 * Collection of the player's item records with lookups by item ID and filters for displayable and
 * VIP items. Lookups scan the list and take the first record whose item_id matches, and a missing
 * record reads as count 0. The VIP helpers combine a record's count and own expiry with the master
 * item's VIP flag and attribute.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using App.Model;

// Auto Generated.
// TableName: App.Models.UserItem
namespace App
{
    /// <summary>ユーザ毎のロール入手履歴</summary>
    public class UserItemData : BaseUserData<UserItem>
    {
        public List<UserItem> ActiveList
        {
            get
            {
                var list = new List<UserItem>();
                foreach (var model in this.List)
                {
                    // Items whose master expiry has passed are hidden whatever their count.
                    if (model.IsMasterExpired())
                    {
                        continue;
                    }

                    if (model.count <= 0)
                    {
                        continue;
                    }

                    // VIP items also need their own expiry_date not to have passed; other items
                    // ignore their own expiry here.
                    if (model.Item.IsVip())
                    {
                        if (!model.IsExpired())
                        {
                            list.Add(model);
                        }
                    }
                    else
                    {
                        list.Add(model);
                    }
                }
                return list;
            }
        }

        public bool TryGetById(long id, out UserItem item)
        {
            item = this.FindById(id);
            return item != null;
        }


        public UserItem FindById(long id)
        {
            // Linear search returning the first match, or null when there is none.
            return this.list.Find(model => model.item_id == id);
        }

        /// <summary>
        /// IDからアイテムの個数を返す。
        /// </summary>
        public int GetCount(long id)
        {
            var data = this.FindById(id);
            return ((null != data) ? data.count : 0);
        }

        public bool CanAdd(long id, int num = 1)
        {
            var userItem = this.FindById(id);
            // An item with no record can always be added; otherwise the record's ItemMax check
            // decides.
            return userItem == null || userItem.CanAddItem(num);
        }

        /// <summary>
        /// ユニット強化に必要なアイテムの合計を返す
        /// </summary>
        public int GetUnitEnhanceItemNum()
        {
            return this.list.Sum(model => model.Item.IsUnitEnhance() ? model.count : 0);
        }

        /// <summary>
        /// 有効な格納アイテム一覧を返す
        /// </summary>
        public List<UserItem> GetActiveVipUserItems()
        {
            return this.list.Where(x => x.Has() && !x.IsExpired() && x.Item.IsVip()).ToList();
        }

        /// <summary>
        /// 有効なVIP効果アイテムからATKまたはDEFの効果を返す
        /// </summary>
        public int GetVipValueByAttribute(Item.AttrVip attribute)
        {
            var value = 0;
            // Each qualifying record adds its master value once, whatever its count: two VIP items
            // with values 10 and 5 sum to 15.
            foreach (var userItem in GetVipUserItemsByAttr(attribute))
            {
                if (!userItem.IsExpired())
                {
                    value += (int)userItem.Item.value;
                }
            }
            return value;
        }

        /// <summary>
        /// アイテム毎のUserItemリストを返す
        /// </summary>
        public List<UserItem> GetVipUserItemsByAttr(Item.AttrVip attribute)
        {
            var userItemList = new List<UserItem>();
            int attr = (int)attribute;
            foreach (UserItem userItem in this.list)
            {
                // Requires at least one held, a matching attribute code and the VIP flag; expiry
                // is left to the caller.
                if (userItem.Has() && userItem.Item.attribute == attr && userItem.Item.IsVip())
                {
                    userItemList.Add(userItem);
                }
            }
            return userItemList;
        }

        /// <summary>
        /// 有効なVIPアイテムがあるか
        /// </summary>
        public bool IsVipValid()
        {
            return this.list.Count(row => row.Has() && row.Item.IsVip() && !row.IsExpired()) > 0;
        }
    }
}
