using App.Model;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace App
{
    /// <summary>
    /// Curve points grouped by id, one per level.
    /// </summary>
    public class GrowthData : BaseData<long, List<Growth>, Growth>
    {
        protected override void AddModel(Growth model)
        {
            List<Growth> list;
            if (!dictionary.TryGetValue( model.id, out list ))
            {
                list = new List<Growth>();
                dictionary.Add( model.id, list );
            }
            list.Add( model );
        }
        
        /// <summary>
        /// キーに合致する成長度を取得する
        /// </summary>
        public Growth GetByKeys( int id, int level )
        {
            // This throws if the id is unknown, since growthList is then dereferenced without a
            // check.
            List<Growth> growthList = GetByKey( id );
            if ( !growthList.Any( growh => growh.level == level ) )
            {
                Debug.LogErrorFormat( "model not found. id = {0}, level = {1}", id, level );
                return null;
            }
            return growthList.First( model => model.level == level );
        }

        /// <summary>
        /// キーに合致する値を取得する
        /// </summary>
        public int GetValueByKeys( int id, int level ) {
            Growth growth = GetByKeys( id, level );
            // A missing level falls back to 0 after the error has already been logged.
            return ( growth != null ) ? growth.value : 0;
        }
        
        /// <summary>
        /// キーと値に合致するレベルを取得する
        /// </summary>
        public int GetLevelByValue ( int id, int value ) {
            // Levels are sorted from highest to lowest, so the first row whose value is at most
            // the target gives the highest reachable level.
            List<Growth> list = GetByKey( id ).OrderByDescending( model => model.level ).ToList();

            if ( !list.Any( model => model.value <= value ) ) //それよりも低い値がなかったら
            { 
                // When the target is below every value, the lowest level is returned. For values
                // {1:10, 2:20} and a target of 5, the result is 1. An empty or unknown id throws.
                return list.Last().level;
            }

            return list.First( model => model.value <= value ).level;
        }
    }


}
