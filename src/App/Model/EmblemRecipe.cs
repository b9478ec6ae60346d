/*
 * Recipe whose product is an emblem: it reports the Emblem recipe and reward types and returns
 * emblem_id as the target id.
 */
using System;


namespace App.Model
{
    /// <summary>
    /// エンブレム錬成
    /// </summary>
    [Serializable]
    public class EmblemRecipe : RecipeBase
    {
        public int emblem_id;

        override public RecipeType GetRecipeType() { return RecipeType.Emblem; }
        override public Receivable.Type GetRewardType() { return Receivable.Type.Emblem; }
        override public long GetTargetId() { return emblem_id; }
    }
}
