/*
 * Serializable AP master record with an id, icon id, name and description.
 */
using System;

namespace App.Model
{
    [Serializable]
    public class Ap : ModelBase
    {
        public int id;
        public string icon_id;
        public string name;
        public string description;
    }
}
