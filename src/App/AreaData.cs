/*
 * Holds areas grouped by quest_id, one list per quest, and finds a single area by its own id with
 * a full scan over all groups.
 */
using System.Collections.Generic;
using UnityEngine;

using App.Model;

namespace App
{
    public class AreaData : BaseData<int, List<Area>, Area>
    {
        protected override void AddModel(Area model)
        {
            List<Area> list;
            if ( !dictionary.TryGetValue( model.quest_id, out list ) ) {
                list = new List<Area>();
                dictionary.Add( model.quest_id, list );
            }
            list.Add( model );
        }

        public Area GetByAreaId( int areaId )
        {
            // Visits every group in dictionary order and returns the first area whose id matches;
            // a miss logs an error and returns null.
            foreach( List<Area> LM in dictionary.Values ){
                foreach( Area m in LM ){
                    if( m.id == areaId ){
                        return m;
                    }
                }
            }
            Debug.LogErrorFormat("area not found. area id:{0},", areaId);
            return null;
        }
    }
}
