/*
 * Per-recipe emblem creation counters. Create builds a history with every count at zero and
 * last_create_date at DateTime.MinValue, and GetRecipe resolves recipe_id from the EmblemRecipe
 * master data.
 */
using System;

namespace App.Model
{
    /// <summary>
    /// ユーザのエンブレム生産状況。
    /// </summary>
    public class UserEmblemCreateHistory : UserCreateHistoryBase<EmblemRecipe>
    {
        /// <summary>
        /// 指定レシピのエンブレム生産状況作成。
        /// </summary>
        /// <param name="recipeId"></param>
        /// <returns></returns>
        public static UserEmblemCreateHistory Create(int recipeId)
        {
            return new UserEmblemCreateHistory()
            {
                recipe_id = recipeId,
                count_day = 0,
                count_week = 0,
                count_month = 0,
                count_total = 0,
                last_create_date = DateTime.MinValue,
            };
        }

        public override EmblemRecipe GetRecipe()
        {
            return Data.EmblemRecipe.GetByKey(recipe_id);
        }
    }
}
