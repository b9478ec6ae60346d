/*
 * Gives the DamageDown ability type its sub-type list, None or NormalAttackOnly, which
 * AbilityDetail.GetTypeInfo hands out.
 */
using App.Model;
using System;
using UnityEngine;

namespace App
{
	public class TypeInfoDamageDown : AbilityDetail.ITypeInfo
	{
		public enum SubType
		{
			None = 0,
			NormalAttackOnly = 1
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

		public TypeInfoDamageDown(AbilityDetail.Type type)
		{
			if (type != AbilityDetail.Type.DamageDown)
			{
				// Logs a wrong type but still keeps it.
				Debug.LogErrorFormat("type is not DamageDown!");
			}
			Type = type;
		}
	}
}
