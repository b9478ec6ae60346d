/*
 * Evolution recipe record: a cost plus a serialized list of item id and count pairs, which
 * GetConsumeMaterials converts into consume materials.
 */
using System;
using System.Collections.Generic;


namespace App.Model
{
    /// <summary>
    /// 進化レシピ
    /// </summary>
    [Serializable]
    public class EvolutionRecipe : ModelBase
    {
        [Serializable]
        public class EvolutionRecipeItem
        {
            public int id;
            public int count;
        }

        /// <summary>
        /// ID
        /// </summary>
        public long id;
        /// <summary>
        /// 必要魔法石数
        /// </summary>
        public int cost;
        public List<EvolutionRecipeItem> items;

        /// <summary>
        /// 所持アイテムリスト取得
        /// </summary>
        public List<App.Model.UnitUpdate.ConsumeMaterial> GetConsumeMaterials()
        {
            var consumeMaterials = new List<App.Model.UnitUpdate.ConsumeMaterial>();
            // Produces one Item material per entry in list order; duplicate ids stay separate, and
            // a null items list throws here.
            foreach( var item in items )
            {
                consumeMaterials.Add( App.Model.UnitUpdate.ConsumeMaterial.CreateByMaster(
                    item.id, App.Model.UnitUpdate.ConsumeMaterial.Type.Item, item.count ) );
            }
            return consumeMaterials;
        }
    }
}
