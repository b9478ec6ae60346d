/*
 * Keeps the creation-count history for one item recipe. Create starts every counter at zero with
 * last_create_date at DateTime.MinValue. GetRecipe looks up the recipe by recipe_id in master
 * data.
 */
using System;
using App.Util;

namespace App.Model
{
    public class UserItemCreateHistory : UserCreateHistoryBase<ItemRecipe>
    {
        public static UserItemCreateHistory Create(int recipeId)
        {
            return new UserItemCreateHistory
            {
                recipe_id = recipeId,
                count_day = 0,
                count_week = 0,
                count_month = 0,
                count_total = 0,
                last_create_date = DateTime.MinValue,
            };
        }

        public override ItemRecipe GetRecipe()
        {
            return Data.ItemRecipe.GetByKey(recipe_id);
        }
    }
}
