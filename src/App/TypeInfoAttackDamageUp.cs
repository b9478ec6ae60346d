/*
 * Describes the attack-damage-up ability type. It stores the type it was built with and exposes
 * every SubType value, so callers can list the kinds of target this ability can narrow to.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace App {
	/// <summary>
	/// 攻撃ダメージ増
	/// </summary>
	public class TypeInfoAttackDamageUp : Model.AbilityDetail.ITypeInfo {
		public enum SubType {
			None, 
			TargetBattleStyle, 
			TargetAttribute, 
			TargetAffectedState, 
			NormalAttackOnly,
		}
		public enum SubTypeValueTargetAffectedState {
			None,
			Stun,
			KnockBack,
			AutoRecover,
			Poison,
			Buf,
			Debuf,
		}
		public Model.AbilityDetail.Type Type { get; private set; }
		public Array SubTypes {
			get {
				return Enum.GetValues(typeof(SubType));
			}
		}

		public TypeInfoAttackDamageUp(Model.AbilityDetail.Type type) {
			// A wrong type is only logged; the constructor still stores it in Type.
			if (type != Model.AbilityDetail.Type.AttackDamageUp) {
				Debug.LogErrorFormat("type is not AttackDamageUp!");
			}
			Type = type;
		}
	}
}
