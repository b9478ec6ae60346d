/*
 * Keeps the user's emblem creation histories, one per recipe key. It finds them and creates any
 * that are missing on demand. Creation counts are then pushed into each history through
 * UpdateCounts. Only recipes with a creation limit get a history at all.
 */
using System.Linq;
using App.Model;
using UnityEngine;

namespace App
{
    public class UserEmblemCreateHistoryData : BaseUserData<UserEmblemCreateHistory>
    {
        /// <summary>
        /// 指定ユーザが持つユーザ制作物情報のレシピID存在確認。
        /// </summary>
        /// <param name="recipeId"></param>
        /// <returns></returns>
        public bool Has(int recipeId)
        {
            return list.Any(m => m.recipe_id == recipeId);
        }

        /// <summary>
        /// 指定ユーザが持つユーザ制作物情報のレシピID検索。
        /// </summary>
        /// <param name="recipeId"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool TryGetByRecipeId(int recipeId, out UserEmblemCreateHistory data)
        {
            // Reports whether a matching history exists and also returns it through data.
            data = FindByRecipeId(recipeId);
            return data != null;
        }

        /// <summary>
        /// 指定ユーザが持つユーザ制作物情報のレシピID検索。
        /// </summary>
        /// <param name="recipeId"></param>
        /// <returns></returns>
        public UserEmblemCreateHistory FindByRecipeId(int recipeId)
        {
            return list.FirstOrDefault(m => m.recipe_id == recipeId);
        }

        /// <summary>
        /// ユーザデータ見つからなければ新規作成。
        /// </summary>
        /// <param name="recipe"></param>
        /// <returns></returns>
        public UserEmblemCreateHistory FindOrCreateByRecipe(EmblemRecipe recipe)
        {
            if (!recipe.HasLimit())
            {
                // 制作上限のないレシピ。
                Debug.LogError("Not Limited Recipe");
                return null;
            }

            var creationInfo = list.FirstOrDefault(m => m.recipe_id == recipe.emblem_id);
            if (creationInfo == null)
            {
                creationInfo = UserEmblemCreateHistory.Create(recipe.emblem_id);
                list.Add(creationInfo);
            }

            return creationInfo;
        }

        /// <summary>
        /// 作った数の増減分を更新する。
        /// </summary>
        /// <param name="create"></param>
        public void UpdateCounts(EmblemCreate create)
        {
            if (!create.recipe.HasLimit())
            {
                // 制作上限のないレシピ。
                return;
            }

            UserEmblemCreateHistory data;
            if (!TryGetByRecipeId(create.recipe.emblem_id, out data))
            {
                data = UserEmblemCreateHistory.Create(create.recipe.emblem_id);
                list.Add(data);
            }

            data.UpdateCounts(create.GetCreateCount());
        }
    }
}
