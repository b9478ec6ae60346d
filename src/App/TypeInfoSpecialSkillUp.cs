/*
 * Lists the nine sub types of the SpecialSkillUp ability type for AbilityDetail.GetTypeInfo: All,
 * Recover, and attacks on different numbers of targets.
 */
using App.Model;
using System;
using UnityEngine;

namespace App
{
	public class TypeInfoSpecialSkillUp : AbilityDetail.ITypeInfo
	{
		public enum SubType
		{
			All = 0,
			AttackSingleTarget = 1,
			AttackAllTarget = 2,
			AttackRandomTarget = 3,
			Recover = 4,
			Attack2Target = 5,
			Attack3Target = 6,
			Attack5Target = 7,
			Attack7Target = 8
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

		public TypeInfoSpecialSkillUp(AbilityDetail.Type type)
		{
			// As in the other TypeInfo constructors, a wrong type is only logged and is then
			// stored anyway.
			if (type != AbilityDetail.Type.SpecialSkillUp)
			{
				Debug.LogErrorFormat("type is not SpecialSkillUp!");
			}
			Type = type;
		}
	}
}
