/*
 * Stores evolution recipes keyed by id, with a single recipe per id.
 */
using UnityEngine;
using App.Model;


namespace App
{
	public class EvolutionRecipeData : BaseData<long, EvolutionRecipe, EvolutionRecipe>
	{
        protected override void AddModel(EvolutionRecipe model)
        {
			dictionary.Add (model.id, model);
        }
	}
}
