/*
 * Gift-box entry: one reward made of reward_type, target_id and count, with an expiry. It can turn
 * itself into an IReceivable for receiving, format the time left for display, and sort itself into
 * the gift-box tabs. When the reward is an item, it looks up the item master to tell enhancement
 * items and AP-recovery items apart.
 */
using UnityEngine;
using System;
using App.Util;

namespace App.Model
{
    /// <summary>
    /// プレゼントマスターモデル
    /// </summary>
	public class Present : ModelBase
    {
        public enum TabType
        {
            Unit    = 1,
            UnitItem= 2,
            Item    = 3,
            Ap      = 4,
            Other   = 5,
        }

        public int      id;
        public string   name;
        public int      reward_type;
        public long     target_id;
        public int      count;
        public string   message;
        public DateTime expiry_date;
        public DateTime ins_date;
        public DateTime last_mod_date;


        /// <summary>
        /// 受け取ることで処理を実行出来るレシーパブルオブジェクトを作成
        /// </summary>
        /// <returns></returns>
        public IReceivable CreateReceivable()
        {
            return Receivable.Create(this.reward_type, this.target_id, this.count);
        }

        /// <summary>
        /// 一括受けとりボタン制御
        /// ToBeSoledUnitReceivableは対象に含めない
        /// </summary>
        /// <returns></returns>
        public bool CanBulkReceive()
        {
            // Excluded before a receivable is built, so these entries never enable bulk receive,
            // whatever CanReceive would say.
            if (reward_type == (int)Receivable.Type.ToBeSoledUnit)
                return false;

            var receivable = CreateReceivable();
            return receivable.CanReceive();
        }

        public string GetExpiry()
        {
            var diff = this.expiry_date.Subtract(AppTime.Now);
            // Tiers: 1 day 5 hours left shows days and hours; 3 hours 20 minutes shows hours and
            // minutes; 40 seconds shows 1 minute because of the Max floor. An expiry that has
            // already passed also lands in the last tier and shows 1.
            if (diff.Days > 0)
            {
                return string.Format(Singleton<LocaleTextManager>.Instance.GetText("PRESENT_EXPIRY_FORMAT_DH"), diff.Days, diff.Hours);
            }
            else if (diff.Hours > 0)
            {
                return string.Format(Singleton<LocaleTextManager>.Instance.GetText("PRESENT_EXPIRY_FORMAT_HM"), diff.Hours, diff.Minutes);
            }
            else
            {
                return string.Format(Singleton<LocaleTextManager>.Instance.GetText("PRESENT_EXPIRY_FORMAT_M"), Mathf.Max(1, diff.Minutes));
            }
        }


        public bool IsMatch(int tabType)
        {
            switch ((TabType)tabType)
            {
                case TabType.Unit:      return reward_type == (int)Receivable.Type.Unit;
                case TabType.UnitItem:  return IsUnitEnhanceItem();
                // An item goes to exactly one of UnitItem, Item or Ap. The exception is an item
                // that is both an enhancement item and an AP medicine, which matches both the
                // UnitItem and Ap tabs.
                case TabType.Item:      return reward_type == (int)Receivable.Type.Item && !IsUnitEnhanceItem() && !IsApMedicineItem();
                case TabType.Ap:        return reward_type == (int)Receivable.Type.Ap || IsApMedicineItem();
                case TabType.Other:     return IsTabTypeOther();
            }
            // Unknown tab numbers match nothing.
            return false;
        }

        private bool IsTabTypeOther()
        {
            switch ((Receivable.Type)reward_type)
            {
                case Receivable.Type.Unit:
                case Receivable.Type.Item:
                case Receivable.Type.Ap:
                    return false;
                default:
                    return true;
            }
        }

        private bool IsUnitEnhanceItem()
        {
            if (reward_type != (int)Receivable.Type.Item) return false;

            // A target_id with no item master entry is treated as a plain item.
            var item = App.Data.Item.GetByKey((int)target_id);
            return item != null && item.IsUnitEnhance();
        }

        private bool IsApMedicineItem()
        {
            if (reward_type != (int)Receivable.Type.Item) return false;

            var item = App.Data.Item.GetByKey((int)target_id);
            return item != null && item.IsApMedicine();
        }
	}
}
