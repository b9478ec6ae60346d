/*
 * BGM master record; Series is looked up on each access, and IsDefault means is_default equals 1.
 */
using System;


using System.Linq;

namespace App.Model
{
    [Serializable]
    public class Bgm : ModelBase
    {
        public int id;
        public int icon_id;
        public string name;
        public int series_id;
        public int priority;
        public int is_default;
        public string artist;
        public Series Series { get { return Data.Series.GetByKey( series_id ); } }

        public bool IsDefault() { return is_default == 1; }
        /// <summary>
        /// Scans the whole rider list on each call and is true when any rider's bgm_id equals this
        /// id.
        /// </summary>
        public bool IsExBgm() { return Data.Unit.GetRiderList().Any(unit => unit.bgm_id == id); }
    }

}
