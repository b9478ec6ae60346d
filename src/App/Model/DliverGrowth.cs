/*
 * Growth step record for one level, with stat gains, an optional ability and a recipe; the recipe
 * and ability are fetched lazily and cached.
 */
using System;



namespace App.Model
{
    public class DliverGrowth : ModelBase
    {
        public long id;
        public int level;
        public long recipe_id;
        public int health;
        public int attack;
        public int speed;
        public long ability_id;
        public string description;
        public string open_date;

        protected DliverRecipe recipe;
        protected Ability ability;

        public DateTime OpenDate { get { return open_date.ToDateTime(); } }

        public bool IsOpen()
        {
            return App.Util.AppTime.IsBefore( OpenDate, App.Util.AppTime.Now );
        }

        public DliverRecipe GetRecipe()
        {
            // ?? caches only a non-null lookup, so a missing recipe is looked up again on every
            // call; the same holds for GetAbility.
            recipe = recipe ?? Data.DliverRecipe.GetByKey(recipe_id);
            return recipe;
        }

        public bool HasAbility()
        {
            return ability_id > 0;
        }

        public Ability GetAbility()
        {
            ability = ability ?? Data.Ability.GetByKey(ability_id);
            return ability;
        }
    }
}
