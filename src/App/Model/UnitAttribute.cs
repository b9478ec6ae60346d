/*
 * Holds attribute-versus-attribute values for one vs_type. GetAttributeValue picks the column for
 * an attribute number from 1 to 6 and falls back to VsAttributeBaseRate otherwise.
 */
using System;
using UnityEngine;

namespace App.Model
{
    [Serializable]
    public class UnitAttribute : ModelBase
    {
        /// <summary>
        /// Returned when no specific value applies.
        /// </summary>
        public const int VsAttributeBaseRate = 10000;

        public enum UnitAttributeType
        {
            DamageRate = 1,     // アタック
            CriticalRate = 2,   // クリティカル
        }

        public int id;
        public int vs_type;
        public int vs_attribute_1;
        public int vs_attribute_2;
        public int vs_attribute_3;
        public int vs_attribute_4;
        public int vs_attribute_5;
        public int vs_attribute_6;

        public static int GetAttributeValue(UnitAttribute unitAttribute, int attr)
        {
            // A null record logs a warning and returns the base rate instead of throwing.
            if (unitAttribute == null)
            {
                Debug.LogWarning("UnitAttribute is null");
                return VsAttributeBaseRate;
            }

            // Only attribute numbers 1–6 select a column; anything else, such as 0 or 7, returns
            // 10000.
            switch (attr)
            {
                case 1:
                    return unitAttribute.vs_attribute_1;
                case 2:
                    return unitAttribute.vs_attribute_2;
                case 3:
                    return unitAttribute.vs_attribute_3;
                case 4:
                    return unitAttribute.vs_attribute_4;
                case 5:
                    return unitAttribute.vs_attribute_5;
                case 6:
                    return unitAttribute.vs_attribute_6;
                default:
                    return VsAttributeBaseRate;
            }
        }
    }
}
