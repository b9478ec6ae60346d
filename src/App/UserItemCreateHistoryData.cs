/*
 * Stores the player's creation histories, keyed by recipe id. Lookups search the list linearly.
 * FindOrCreateByRecipe and UpdateCounts append a new history when none exists, but only for
 * recipes that have a limit.
 */
using System.Linq;
using UnityEngine;
using App.Model;
using App.Util;

namespace App
{
	public class UserItemCreateHistoryData : BaseUserData<UserItemCreateHistory>
	{
        public bool Has(int recipeId)
        {
            return list.Any(m => m.recipe_id == recipeId);
        }

        public bool TryGetByRecipeId(int recipeId, out UserItemCreateHistory data)
        {
            data = FindByRecipeId(recipeId);
            return data != null;
        }

        public UserItemCreateHistory FindByRecipeId(int recipeId)
        {
            return list.FirstOrDefault(m => m.recipe_id == recipeId);
        }

        public UserItemCreateHistory FindOrCreateByRecipe(ItemRecipe recipe)
        {
            // Recipes without a limit log an error and return null. Otherwise the result is never
            // null, because a missing history is created and appended.
            if (!recipe.HasLimit())
            {
                Debug.LogError("Not Limited Recipe");
                return null;
            }

            var m = list.FirstOrDefault(h => h.recipe_id == recipe.id);
            if (m == null)
            {
                m = UserItemCreateHistory.Create(recipe.id);
                list.Add(m);
            }
            return m;
        }

        public void UpdateCounts(ItemCreate create)
        {
            // Recipes without a limit only log a warning. Otherwise the count from
            // create.GetCreateCount() is applied to the found or newly created history.
            if (!create.recipe.HasLimit())
            {
                Debug.LogWarning("UpdateCounts no limit");
                return;
            }

            UserItemCreateHistory m;
            if (!TryGetByRecipeId(create.recipe.id, out m))
			{
				m = UserItemCreateHistory.Create(create.recipe.id);
				list.Add(m);
			}
            m.UpdateCounts(create.GetCreateCount());
        }
	}
}
