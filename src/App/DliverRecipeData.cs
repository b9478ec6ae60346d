/*
 * Stores Dliver recipe records keyed by id; a repeated id makes Dictionary.Add throw.
 */
using UnityEngine;

using App.Model;

namespace App
{
    public class DliverRecipeData : BaseData<long, DliverRecipe, DliverRecipe>
    {
        protected override void AddModel(DliverRecipe model)
        {
            this.dictionary.Add(model.id, model);
        }
    }
}
