/*
 * Reward record: a type number, an id, a count and a title. The nested Type enum names the tiers
 * from 1 (Iron) to 6 (Max).
 */
using System;

namespace App.Model
{
    public class Reward : ModelBase
    {
        public enum Type
        {
            Iron = 1,
            Bronze = 2,
            Silver = 3,
            Gold = 4,
            Rainbow = 5,
            Max = 6,
        }

        public int type;
        public long id;
        public int count;
        public string title;
    }
}
