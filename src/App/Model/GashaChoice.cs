/*
 * Holds a gacha choice: a list of lineup entries and the one the player picked. Chose selects an
 * entry by lineup id, IsChose reports whether one is held, and Cancel clears it. Both list
 * builders map lineup entries to units or unit materials and drop the ones that don't resolve.
 */
using System.Linq;
using System.Collections.Generic;


namespace App.Model
{
    public class GashaChoice : ModelBase
    {
        public int id;
        public List<LineupData> lineup_ids;

        public LineupData choseData
        {
            get;
            private set;
        }

        public List<App.Model.UnitUpdate.UnitMaterial> GetTargetUnitMaterials()
        {
            // UnitMaterial.Create is applied to each entry; null results are filtered out, so the
            // list can be shorter than lineup_ids.
            return lineup_ids.Select(App.Model.UnitUpdate.UnitMaterial.Create)
                .Where(um => um != null).ToList();
        }

        public List<Unit> GetTargetUnits()
        {
            return lineup_ids.Select(m => m.Unit)
                .Where(u => u != null).ToList();
        }

        public bool Chose(int lineupId)
        {
            // FirstOrDefault takes the first matching entry. An unmatched id replaces any earlier
            // choice with null and returns false.
            choseData = lineup_ids.FirstOrDefault(m => m.lineup_id == lineupId);
            return IsChose();
        }

        public bool IsChose()
        {
            return choseData != null;
        }

        public void Cancel()
        {
            choseData = null;
        }

        public class LineupData
		{
            public int lineup_id;
            public long unit_id;
            public int level;

            public Unit Unit
            {
                get
                {
                    // The unit is looked up again on every access rather than kept.
                    return Data.Unit.GetByKey(unit_id);
                }
            }
		}
    }
}
