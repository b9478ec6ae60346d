/*
 * Abstract base for crafting recipes, with a shared cost, six item slots, count limits and a date
 * window. Subclasses supply the recipe type, reward type and target id, and GetReceivable builds a
 * Receivable from them. GetItem, GetUnit and GetEmblem check the reward type before reading the
 * model back from that Receivable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace App.Model
{
    /// <summary>
    /// レシピエンティティ base クラス
    /// </summary>
    public abstract class RecipeBase : ModelBase
    {
        /// <summary>
        /// Item and Emblem are the recipe kinds defined here; the value comes from GetRecipeType,
        /// not from a field.
        /// </summary>
        public enum RecipeType {
            /// <summary>アイテム錬成</summary>
            Item = 0,
            /// <summary>エンブレム錬成</summary>
            Emblem = 1,
        };

        /// <summary>優先度</summary>
        public int priority;
        /// <summary>錬成に必要な魔法石数</summary>
        public int cost;
        /// <summary>錬成に必要なアイテム1 ID</summary>
        public int item_id1;
        /// <summary>錬成に必要なアイテム1 数</summary>
        public int item_count1;
        /// <summary>錬成に必要なアイテム2 ID</summary>
        public int item_id2;
        /// <summary>錬成に必要なアイテム2 数</summary>
        public int item_count2;
        /// <summary>錬成に必要なアイテム3 ID</summary>
        public int item_id3;
        /// <summary>錬成に必要なアイテム3 数</summary>
        public int item_count3;
        /// <summary>錬成に必要なアイテム4 ID</summary>
        public int item_id4;
        /// <summary>錬成に必要なアイテム4 数</summary>
        public int item_count4;
        /// <summary>錬成に必要なアイテム5 ID</summary>
        public int item_id5;
        /// <summary>錬成に必要なアイテム5 数</summary>
        public int item_count5;
        /// <summary>錬成に必要なアイテム6 ID</summary>
        public int item_id6;
        /// <summary>錬成に必要なアイテム6 数</summary>
        public int item_count6;

        /// <summary>日回数制限</summary>
        public int limit_day;
        /// <summary>周回数制限</summary>
        public int limit_week;
        /// <summary>月回数制限</summary>
        public int limit_month;
        /// <summary>回数制限</summary>
        public int limit_total;

        /// <summary>表示開始日付</summary>
        public string start_date;
        /// <summary>表示終了日付</summary>
        public string end_date;

        /// <summary>
        /// Each subclass names its recipe kind; EmblemRecipe returns Emblem.
        /// </summary>
        public abstract RecipeType GetRecipeType();

        /// <summary>
        /// 錬成物の種類を取得する
        /// </summary>
        public abstract Receivable.Type GetRewardType();

        /// <summary>
        /// 錬成物の種別毎の id を返す
        /// </summary>
        public abstract long GetTargetId();

        /// <summary>
        /// 錬成物の数を取得する 召喚石だけ違うため
        /// </summary>
        public virtual int GetRewardCount()
        {
            // Defaults to one per craft; subclasses override it when a craft yields more.
            return 1;
        }

        /// <summary>
        /// Converted from the strings on each access; HasSessionLimit and IsInSession depend on
        /// these.
        /// </summary>
        public DateTime StartDate { get { return start_date.ToDateTime(); } }
        public DateTime EndDate { get { return end_date.ToDateTime(); } }

        /// <summary>
        /// 所持アイテムリスト取得
        /// </summary>
        public List<int> ItemIds
        {
            // Builds a new list on each access, always with six entries in slot order, keeping
            // zeros for empty slots.
            get { return new List<int> {
            item_id1, item_id2, item_id3, item_id4, item_id5, item_id6,
            }; }
        }

        /// <summary>
        /// 錬成物をアイテムの種類や親 ID から生成する
        /// </summary>
        public IReceivable GetReceivable(int count = 1)
        {
            // The requested count is multiplied by the per-craft count: count 3 with
            // GetRewardCount 1 gives 3, and with an override returning 5 gives 15.
            return Receivable.Create( (int) GetRewardType(), GetTargetId(), count * GetRewardCount() );
        }

        public bool IsItem()
        {
            return GetRewardType() == Receivable.Type.Item;
        }

        public bool IsUnit()
        {
            return GetRewardType() == Receivable.Type.Unit;
        }

        public bool IsEmblem()
        {
            return GetRewardType() == Receivable.Type.Emblem;
        }

        public bool HasLimit()
        {
            // Any one positive limit is enough; a limit field of zero or below means no limit of
            // that kind.
            return HasDailyLimit() || HasWeeklyLimit() || HasMonthlyLimit() || HasTotalLimit();
        }

        public bool HasDailyLimit()
        {
            return limit_day > 0;
        }

        public bool HasWeeklyLimit()
        {
            return limit_week > 0;
        }

        public bool HasMonthlyLimit()
        {
            return limit_month > 0;
        }

        public bool HasTotalLimit()
        {
            return limit_total > 0;
        }

        public bool HasSessionLimit()
        {
            var dtMin = DateTime.MinValue;
            // If either date equals DateTime.MinValue, there is no session limit.
            return StartDate != dtMin && EndDate != dtMin;
        }

        public bool IsInSession()
        {
            // Checks only the date range, with no time-of-day window.
            return App.Util.AppTime.IsDateInRange( StartDate, EndDate );
        }

        /// <summary>
        /// 錬成物が item であれば Item を返す
        /// </summary>
        public Item GetItem()
        {
            if ( ! IsItem() ) {
                // Logs an error and then returns null, so callers must check the result.
                Debug.LogError( "not item" );
                return null;
            }
            // A receivable with a count of 1 is created only to reach its model; the as cast
            // yields null instead of throwing if the model is not an Item.
            return GetReceivable().GetModel() as Item;
        }

        /// <summary>
        /// 錬成物が unit であれば Unit を返す
        /// </summary>
        public Unit GetUnit()
        {
            // Follows the same pattern as GetItem, using the Unit reward type.
            if ( ! IsUnit() ) {
                Debug.LogError( "not unit" );
                return null;
            }
            return GetReceivable().GetModel() as Unit;
        }

        /// <summary>
        /// 錬成物が emblem であれば Emblem を返す
        /// </summary>
        public Emblem GetEmblem()
        {
            // Follows the same pattern as GetItem, using the Emblem reward type.
            if ( ! IsEmblem() ) {
                Debug.LogError( "not emblem" );
                return null;
            }
            return GetReceivable().GetModel() as Emblem;
        }

    }
}
