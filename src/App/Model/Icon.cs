/*
 * Plain record giving an icon id a name and a description.
 */
using System;

namespace App.Model
{
    [Serializable]
    public class Icon : ModelBase
    {
        public int id;
        public string name;
        public string description;
    }
}
