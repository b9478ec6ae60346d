/*
 * Plain record pairing an id and a level with a value.
 */
using System;

namespace App.Model
{
    [System.Serializable]
    public class Growth : ModelBase
    {
        public int id;
        public int level;
        public int value;
    }
}
