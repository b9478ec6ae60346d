/*
 * Emblem crafting built on the shared CreateBase logic, bound to EmblemRecipe and its per-user
 * history. The history comes from UserData.EmblemCreateHistory, and the cost correction is the
 * user's VIP value for emblem cash. Each ICreate member simply forwards to the CreateBase method
 * of the same name.
 */
using App.Util;

namespace App.Model
{
    /// <summary>
    /// エンブレム制作クラス。
    /// </summary>
    public class EmblemCreate : CreateBase<EmblemRecipe, UserEmblemCreateHistory>, ICreate
    {
        public override UserEmblemCreateHistory GetHistory()
        {
            // Gets or creates the history for the current recipe. It is null for recipes without a
            // creation limit.
            return UserData.EmblemCreateHistory.FindOrCreateByRecipe(recipe);
        }

        protected override int GetCostCorrection()
        {
            // The VIP value for the EmblemCash attribute serves as the cost correction.
            return UserData.Item.GetVipValueByAttribute(Item.AttrVip.EmblemCash);
        }

        // 型が被ってしまっているので、明示的にインターフェースをimplementする
        bool ICreate.CanCreate(int count)
        {
            return CanCreate(count);
        }

        int ICreate.GetCreateCount()
        {
            return GetCreateCount();
        }

        void ICreate.AddCreateCount()
        {
            AddCreateCount();
        }

        void ICreate.SubCreateCount()
        {
            SubCreateCount();
        }

        int ICreate.GetHistoryDailyCount()
        {
            return GetHistoryDailyCount();
        }

        int ICreate.GetHistoryWeeklyCount()
        {
            return GetHistoryWeeklyCount();
        }

        int ICreate.GetHistoryMonthlyCount()
        {
            return GetHistoryMonthlyCount();
        }

        int ICreate.GetHistoryTotalCount()
        {
            return GetHistoryTotalCount();
        }

        RecipeBase ICreate.GetRecipe()
        {
            return GetRecipe();
        }
    }
}
