/*
 * Summon record per id and level: a cost and point figures.
 */
using System;

namespace App.Model
{
    [Serializable]
    public class Summon : ModelBase
    {
        public int id;
        public int level;
        public int cost;
        public int start_point;
        public int max_point;
        public int raise_per_sec;
        public int kill_rate;
    }
}
