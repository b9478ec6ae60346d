/*
 * Per-recipe creation record that keeps day, week, month and total counts and tests a proposed
 * quantity against the recipe's limits. UpdateCounts adds the same amount to all four counters and
 * stamps the time. CanCreate requires the recipe to be in session and every limit the recipe
 * enables to hold.
 */
using System;

namespace App.Model
{
    public abstract class UserCreateHistoryBase<TRecipe> : ModelBase where TRecipe : RecipeBase
    {
        public enum CountType
        {
            Day,
            Week,
            Month,
            Total,
        }

        public int recipe_id;
        public int count_day;
        public int count_week;
        public int count_month;
        public int count_total;
        public DateTime last_create_date;

        public abstract TRecipe GetRecipe();

        /// <summary>
        /// 引数で指定した加算値を各クリエイト数に加算し、現在時間を保持する。
        /// </summary>
        public void UpdateCounts(int add)
        {
            count_day += add;
            count_week += add;
            count_month += add;
            count_total += add;
            last_create_date = App.Util.AppTime.Now;
        }

        /// <summary>
        /// 生成できるか
        /// </summary>
        public bool CanCreate(int count = 1)
        {
            return GetRecipe().IsInSession()
                && CanCreateByDay(count)
                && CanCreateByWeek(count)
                && CanCreateByMonth(count)
                && CanCreateByTotal(count);
        }

        protected bool CanCreateByDay(int count = 1)
        {
            // A limit only applies when the recipe reports it, and the new total may equal the
            // limit: with count_day 3 and limit_day 5, count 2 gives 5 and passes, while count 3
            // gives 6 and fails.
            return !GetRecipe().HasDailyLimit() || !(count_day + count > GetRecipe().limit_day);
        }

        protected bool CanCreateByWeek(int count = 1)
        {
            return !GetRecipe().HasWeeklyLimit() || !(count_week + count > GetRecipe().limit_week);
        }

        protected bool CanCreateByMonth(int count = 1)
        {
            return !GetRecipe().HasMonthlyLimit() || !(count_month + count > GetRecipe().limit_month);
        }

        protected bool CanCreateByTotal(int count = 1)
        {
            return !GetRecipe().HasTotalLimit() || !(count_total + count > GetRecipe().limit_total);
        }

    }
}
