/*
 * Represents one ability entry as a serializable model whose integer fields the methods cast to
 * the nested enums, for example type as AbilityDetail.Type. The static GetTypeInfo maps a Type to
 * an ITypeInfo object that lists that type's allowed sub-type values. The instance helpers decide
 * buff kind, support use and area limits by testing the raw fields against enum numbers.
 */
using System;

namespace App.Model
{
	[Serializable]
	public class AbilityDetail : ModelBase
	{
		public enum ConditionType
		{
			Permanent = 0,
			LessHpRate = 1,
			LessHpValue = 2,
			MaxSpecialSkillPoint = 3,
			DefeatMember = 4,
			FirstSummon = 5,
			UseBoost = 6,
			BoostLevel = 7,
			ClearRound = 8,
			DefeatEnemy = 9,
			RiderAppeard = 10,
			DoSpecialSkill = 11,
			DoComboSpecialSkill = 12,
			DoAssistSpecialSkill = 13,
			AffectedStun = 14,
			AffectedKnockBack = 15,
			AffectedMaxHpUpBuf = 16,
			AffectedMaxHpDownDebuf = 17,
			AffectedAttackUpBuf = 18,
			AffectedAttackDownDebuf = 19,
			AffectedDefenseUpBuf = 20,
			AffectedDefenseDownDebuf = 21,
			AffectedSpeedUpBuf = 22,
			AffectedSpeedDownDebuf = 23,
			AffectedAttackTimeDownBuf = 24,
			AffectedAttackTimeUpDebuf = 25,
			AffectedAttackCoolTimeDownBuf = 26,
			AffectedAttackCoolTimeUpDebuf = 27,
			AffectedDefenseCoolTimeDownBuf = 28,
			AffectedDefenseCoolTimeUpDebuf = 29,
			AffectedWeightUpBuf = 30,
			AffectedWeightDownDebuf = 31,
			AffectedCriticalUpBuf = 32,
			AffectedCriticalDownDebuf = 33,
			AffectedConcurrentAttackUpBuf = 34,
			AffectedConcurrentAttackDownDebuf = 35,
			AffectedDamageDownBuf = 36,
			AffectedDamageUpDebuf = 37,
			AffectedHpAutoRecoveryBuf = 38,
			AffectedHpAutoDamageDebuf = 39,
			AffectedAnyBufs = 40,
			AffectedAnyDebufs = 41,
			AffectedHpRecoveryBuf = 42,
			AffectedHpRecoveryDebuf = 43,
			DefeatSelf = 44,
			DefeatMemberCount = 45,
			DefeatEnemyCount = 46,
			DoSpecialAction = 47,
			LessInvocationCount = 48,
			MoreHpRate = 49,
			MoreHpValue = 50
		}

		public enum TargetType
		{
			None = 0,
			Self = 1,
			BalanceMembers = 2,
			AttackMembers = 3,
			GuardMembers = 4,
			ShootMembers = 5,
			Attribute1 = 6,
			Attribute2 = 7,
			Attribute3 = 8,
			AllMember = 9,
			AllMemberWithoutSelf = 10,
			ShortAreaEnemies = 11,
			MiddleAreaEnemies = 12,
			LongAreaEnemies = 13,
			AllEnemy = 14,
			Series = 15,
			CharacterRarity = 16,
			ShowaSeries = 17
		}

		public enum TermType
		{
			Defeat = 0,
			Timeout = 1,
			NextOnce = 2,
			InCondition = 3
		}

		public enum Type
		{
			None = 0,
			MaxHpUp = 1,
			AttackUp = 2,
			DefenseUp = 3,
			SpeedUp = 4,
			AttackTimeDown = 5,
			AttackCoolTimeDown = 6,
			DefenseCoolTimeDown = 7,
			ComebackCoolTimeDown = 8,
			WeightUp = 9,
			CriticalRateUp = 10,
			ConcurrentAttackUp = 11,
			SummonCostDown = 12,
			SpecialSkillUp = 13,
			SpecialSkillPointUp = 14,
			UserExpUp = 15,
			DamageDown = 16,
			HpAutoRecovery = 17,
			DeckCostDown = 18,
			RivalDamageUp = 19,
			LesserDamageUp = 20,
			BossDamageUp = 21,
			RecoverEnergy = 22,
			EnergyRecoverRateUp = 23,
			SummonCostRateDown = 24,
			OverrideRewardDropRate = 25,
			AddSpecialSkillPoint = 26,
			CriticalUp = 27,
			StunGuard = 28,
			StunResistant = 29,
			KnockBackGuard = 30,
			KnockBackResistant = 31,
			AttackDamageUp = 32,
			ClearBufDebuf = 33,
			HpRateRecovery = 34,
			FixedHpRecovery = 35,
			DetectedPriorityUp = 36,
			/// <summary>
			/// The number 37 is not defined, so a stored type of 37 casts to an unnamed Type, and
			/// GetTypeInfo returns null for it.
			/// </summary>
			ExtraActionRate = 38,
			/// <summary>
			/// TypeMax has no case in GetTypeInfo or GetBufType, so it yields null and
			/// BufType.None.
			/// </summary>
			TypeMax = 100
		}

		public enum BufType
		{
			None = 0,
			Buf = 1,
			Debuf = 2
		}

		public enum OverlapAddition
		{
			UseMaxEffect = 0,
			AddValue = 1
		}

		public enum EffectId
		{
			NoEffect = 0,
			LoopEffectAUpOrange = 1,
			LoopEffectAUpRed = 2,
			LoopEffectAUpGreen = 3,
			LoopEffectAUpPurple = 4,
			LoopEffectAUpBlue = 5,
			LoopEffectAUpYellow = 6,
			LoopEffectAUpLightBlue = 7,
			LoopEffectADownOrange = 8,
			LoopEffectADownRed = 9,
			LoopEffectADownGreen = 10,
			LoopEffectADownPurple = 11,
			LoopEffectADownBlue = 12,
			LoopEffectADownYellow = 13,
			LoopEffectADownLightBlue = 14,
			LoopEffectBUpOrange = 15,
			LoopEffectBUpRed = 16,
			LoopEffectBUpGreen = 17,
			LoopEffectBUpPurple = 18,
			LoopEffectBUpBlue = 19,
			LoopEffectBUpYellow = 20,
			LoopEffectBUpLightBlue = 21,
			LoopEffectBDownOrange = 22,
			LoopEffectBDownRed = 23,
			LoopEffectBDownGreen = 24,
			LoopEffectBDownPurple = 25,
			LoopEffectBDownBlue = 26,
			LoopEffectBDownYellow = 27,
			LoopEffectBDownLightBlue = 28,
			HealEffect = 29,
			AutoRecover = 30,
			StunEffect = 31,
			AuraEffectRed = 32,
			AuraEffectGreen = 33,
			AuraEffectPurple = 34,
			AuraEffectBlue = 35,
			AuraEffectYellow = 36,
			AuraEffectWhite = 37,
			AuraEffectLightBlue = 38,
			AuraEffectOrange = 39
		}

		/// <summary>
		/// TypeInfoNoSubType, TypeInfoDamageDown, TypeInfoSpecialSkillUp and TypeInfoClearBufDebuf
		/// implement this; each returns Enum.GetValues of its own nested SubType enum, in declared
		/// order.
		/// </summary>
		public interface ITypeInfo
		{
			Type Type { get; }

			Array SubTypes { get; }
		}

		public long id;

		public int level;

		/// <summary>
		/// Holds an AbilityDetail.Type number, which GetTypeInfo, IsAreaLimitedAbility and
		/// GetBufType all read.
		/// </summary>
		public int type;

		public int sub_type;

		public long sub_type_value;

		/// <summary>
		/// The sign of this value decides Buf versus Debuf in GetBufType.
		/// </summary>
		public int value_1;

		/// <summary>
		/// A nonzero value here makes the three damage-up types area limited in
		/// IsAreaLimitedAbility.
		/// </summary>
		public int value_2;

		public int battle_state_rate_id;

		public int is_overlap_addition;

		public int is_overlap_self;

		public int condition_type;

		public int condition_value;

		public int additional_condition_type;

		public int additional_condition_value;

		public int target_type;

		public int target_value;

		public int term_type;

		public int term_second;

		public int effect_id;

		/// <summary>
		/// Any positive number counts as true in IsAvailableOnSupport; zero or a negative number
		/// counts as false.
		/// </summary>
		public int available_on_support;

		public const int MaxStunGuardRate = 100;

		public const int MaxKnockBackGuardRate = 100;

		public const float MinStunValueOnResistant = 1f;

		public const float MinKnockBackValueOnResistant = 1f;

		/// <summary>
		/// Builds a new object on every call. Most types share TypeInfoNoSubType, which offers only
		/// the single None sub type, while SpecialSkillUp, DamageDown and AttackDamageUp each get a
		/// class with its own sub-type list.
		/// </summary>
		public static ITypeInfo GetTypeInfo(Type type)
		{
			switch (type)
			{
			case Type.None:
			case Type.MaxHpUp:
			case Type.AttackUp:
			case Type.DefenseUp:
			case Type.SpeedUp:
			case Type.AttackTimeDown:
			case Type.AttackCoolTimeDown:
			case Type.DefenseCoolTimeDown:
			case Type.ComebackCoolTimeDown:
			case Type.WeightUp:
			case Type.CriticalRateUp:
			case Type.ConcurrentAttackUp:
			case Type.SummonCostDown:
			case Type.SpecialSkillPointUp:
			case Type.UserExpUp:
			case Type.HpAutoRecovery:
			case Type.DeckCostDown:
			case Type.RivalDamageUp:
			case Type.LesserDamageUp:
			case Type.BossDamageUp:
			case Type.RecoverEnergy:
			case Type.EnergyRecoverRateUp:
			case Type.SummonCostRateDown:
			case Type.OverrideRewardDropRate:
			case Type.AddSpecialSkillPoint:
			case Type.CriticalUp:
			case Type.StunGuard:
			case Type.StunResistant:
			case Type.KnockBackGuard:
			case Type.KnockBackResistant:
			case Type.HpRateRecovery:
			case Type.FixedHpRecovery:
			case Type.DetectedPriorityUp:
			case Type.ExtraActionRate:
				return new TypeInfoNoSubType(type);
			case Type.SpecialSkillUp:
				return new TypeInfoSpecialSkillUp(type);
			case Type.DamageDown:
				return new TypeInfoDamageDown(type);
			case Type.AttackDamageUp:
				return new TypeInfoAttackDamageUp(type);
			}
			// ClearBufDebuf, TypeMax and undefined numbers such as 37 reach this line and return
			// null, so callers must handle a null ITypeInfo.
			return null;
		}

		public int GetDispValue1()
		{
			// Returns the stored number unchanged, with no scaling for display.
			return value_1;
		}

		public int GetDispValue2()
		{
			return value_2;
		}

		public bool IsAreaLimitedAbility()
		{
			// Types 19, 20 and 21 are RivalDamageUp, LesserDamageUp and BossDamageUp. For example,
			// type 20 with value_2 of 3 is area limited, while the same type with value_2 of 0 is
			// not.
			if (type == 19 && value_2 != 0)
			{
				return true;
			}
			if (type == 20 && value_2 != 0)
			{
				return true;
			}
			if (type == 21 && value_2 != 0)
			{
				return true;
			}
			return false;
		}

		public bool IsAvailableOnSupport()
		{
			return available_on_support > 0;
		}

		public bool IsOverlapSelf()
		{
			// Uses the same rule as available_on_support: only a positive number means true.
			return is_overlap_self > 0;
		}

		public BufType GetBufType()
		{
			// Only the listed stat and recovery types can be a buff or debuff; others, such as
			// SummonCostDown or UserExpUp, return None whatever value_1 holds.
			switch ((Type)type)
			{
			case Type.MaxHpUp:
			case Type.AttackUp:
			case Type.DefenseUp:
			case Type.SpeedUp:
			case Type.AttackTimeDown:
			case Type.AttackCoolTimeDown:
			case Type.DefenseCoolTimeDown:
			case Type.WeightUp:
			case Type.CriticalRateUp:
			case Type.ConcurrentAttackUp:
			case Type.DamageDown:
			case Type.HpAutoRecovery:
			case Type.HpRateRecovery:
			case Type.FixedHpRecovery:
			case Type.CriticalUp:
				// Zero counts as a buff, so AttackUp with value_1 of 0 is Buf, and with -10 it is
				// Debuf.
				if (value_1 >= 0)
				{
					return BufType.Buf;
				}
				return BufType.Debuf;
			}
			return BufType.None;
		}

		public ITypeInfo GetTypeInfo()
		{
			// Casts the stored int without a range check, so an unknown number gets null from the
			// static overload.
			return GetTypeInfo((Type)type);
		}
	}

}
