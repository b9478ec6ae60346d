/*
 * Gives the ClearBufDebuf ability type its sub-type list, which is All, Buf or Debuf. It also
 * carries a table that turns a SubTypeValue into the AbilityDetail.Type it names.
 */
using App.Model;
using System;
using UnityEngine;

namespace App
{
	public class TypeInfoClearBufDebuf : AbilityDetail.ITypeInfo
	{
		public enum SubTypeValue
		{
			All = 0,
			MaxHpUp = 1,
			AttackUp = 2,
			DefenseUp = 3,
			SpeedUp = 4,
			AttackTimeDown = 5,
			AttackCoolTimeDown = 6,
			DefenseCoolTimeDown = 7,
			WeightUp = 8,
			CriticalRateUp = 9,
			CriticalUp = 10,
			ConcurrentAttackUp = 11,
			DamageDown = 12,
			HpAutoRecovery = 13
		}

		public enum SubType
		{
			All = 0,
			Buf = 1,
			Debuf = 2
		}

		public AbilityDetail.Type Type
		{
			get;
			private set;
		}

		public Array SubTypes
		{
			get
			{
				return Enum.GetValues(typeof(SubType));
			}
		}

		/// <summary>
		/// Index this table with a SubTypeValue number. For example, SubTypeValue.WeightUp is 8 and
		/// entry 8 is Type.WeightUp, whose own number is 9, so the two enums cannot be cast into
		/// each other directly. Index 0 (All) gives Type.None, and every other entry is a type that
		/// GetBufType classifies.
		/// </summary>
		public static readonly AbilityDetail.Type[] ClearBufDebufTable = new AbilityDetail.Type[14]
		{
			AbilityDetail.Type.None,
			AbilityDetail.Type.MaxHpUp,
			AbilityDetail.Type.AttackUp,
			AbilityDetail.Type.DefenseUp,
			AbilityDetail.Type.SpeedUp,
			AbilityDetail.Type.AttackTimeDown,
			AbilityDetail.Type.AttackCoolTimeDown,
			AbilityDetail.Type.DefenseCoolTimeDown,
			AbilityDetail.Type.WeightUp,
			AbilityDetail.Type.CriticalRateUp,
			AbilityDetail.Type.CriticalUp,
			AbilityDetail.Type.ConcurrentAttackUp,
			AbilityDetail.Type.DamageDown,
			AbilityDetail.Type.HpAutoRecovery
		};

		public TypeInfoClearBufDebuf(AbilityDetail.Type type)
		{
			if (type != AbilityDetail.Type.ClearBufDebuf)
			{
				// Only logs the mismatch; the constructor still stores the given type.
				Debug.LogErrorFormat("type is not clierBufDebuf!");
			}
			Type = type;
		}
	}
}
