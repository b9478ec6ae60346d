/*
 * Serves the ability types that have no sub-type choices, exposing a SubTypes array that holds
 * only None.
 */
using App.Model;
using System;

namespace App
{
	public class TypeInfoNoSubType : AbilityDetail.ITypeInfo
	{
		public enum SubType
		{
			None = 0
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
		/// Accepts any type without a check, because GetTypeInfo passes many different types here.
		/// </summary>
		public TypeInfoNoSubType(AbilityDetail.Type type)
		{
			Type = type;
		}
	}
}
