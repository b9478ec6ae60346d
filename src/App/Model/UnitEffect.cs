/*
 * Per-unit record naming the effect strings for three attacks, the special attack and the
 * appearance.
 */
using System;

namespace App.Model
{
    [Serializable]
	public class UnitEffect : ModelBase
	{
        public long unit_id;
        public string attack_1;
        public string attack_2;
        public string attack_3;
        public string special_attack;
        public string appear;
	}
}
