/*
 * Keeps the growth rows of each Dliver id in one list and answers level lookups that ignore rows
 * whose IsOpen is false.
 */
using App.Model;
using System.Collections.Generic;
using System.Linq;

namespace App
{
    public class DliverGrowthData : BaseData<long, List<DliverGrowth>, DliverGrowth>
    {
        protected override void AddModel(DliverGrowth model)
        {
            List<DliverGrowth> list;
            if (!dictionary.TryGetValue( model.id, out list ))
            {
                list = new List<DliverGrowth>();
                dictionary.Add( model.id, list );
            }
            list.Add( model );
        }

        /// <summary>
        /// ドライバーIDとレベルに合致するデータを返す
        /// </summary>
        public DliverGrowth GetByIDAndLevel( long id, int level)
        {
            List<DliverGrowth> dliverGrowthList = GetByKey( id );
            // A missing id or level gives null. A row that is found but not open is also turned
            // into null, while a null row passes the check unchanged because null == false is
            // false.
            DliverGrowth data = dliverGrowthList?.FirstOrDefault( m => m.level == level );

            if ( data?.IsOpen() == false ) data = null;
            
            return data;
        }

        /// <summary>
        /// ドライバーに設定されている最大開放レベルを返す
        /// </summary>
        public int GetGrowthMaxLevel(long id)
        {
            IEnumerable<DliverGrowth> dliverGrowthList = GetByKey( id );

            if ( dliverGrowthList == null ) return 0;

            // Only open rows count. With levels 1 to 3 open and level 4 closed, the result is 3; a
            // missing id or a list with no open row gives 0.
            dliverGrowthList = dliverGrowthList.Where( m => m.IsOpen() );
            return dliverGrowthList.Any() ? dliverGrowthList.Max( m => m.level ) : 0;
        }
    }
}
