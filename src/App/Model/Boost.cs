/*
 * Serializable boost record holding attack, defense, health and summon point values for an id and
 * step.
 */
using System;
using UnityEngine;

namespace App.Model
{
    [Serializable]
    public class Boost : ModelBase
    {
        public int id;
        public int step;
        public int attack;
        public int defense;
        public int health;
        public int summon_point;
    }
}
