/*
 * Groups stages by area_id into per-area lists and finds one stage by its own id by scanning every
 * group.
 */
using System.Collections.Generic;
using UnityEngine;

using App.Model;

namespace App
{
    public class StageData : BaseData<int, List<Stage>, Stage>
    {
        protected override void AddModel( Stage model )
        {
            List<Stage> list;
            if ( !dictionary.TryGetValue( model.area_id, out list ) ) {
                list = new List<Stage>();
                dictionary.Add( model.area_id, list );
            }
            list.Add( model );
        }

        public Stage GetByStageId( int stageId )
        {
            // Groups are visited in dictionary order and the first stage with the id is returned;
            // a miss logs an error and returns null.
            foreach( List<Stage> LM in dictionary.Values ){
                foreach( Stage m in LM ){
                    if( m.id == stageId ){
                        return m;
                    }
                }
            }
            Debug.LogErrorFormat("stage not found. stage id:{0},", stageId);
            return null;
        }
    }
}
