/*
 * Collects extra actions into lists keyed by their battle_style_ex value, so each list holds every
 * action of one battle style, in the order added.
 */
using App.Model;
using System.Collections.Generic;

namespace App
{
    public class ExtraActionData : BaseData<long, List<ExtraAction>, ExtraAction>
    {
        public ExtraActionData()
        {
        }

        protected override void AddModel(ExtraAction model)
        {
            List<ExtraAction> list;
            if (!dictionary.TryGetValue(model.battle_style_ex, out list))
            {
                list = new List<ExtraAction>();
                dictionary.Add(model.battle_style_ex, list);
            }
            list.Add(model);
        }
    }
}
