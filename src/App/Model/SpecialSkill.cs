/*
 * Describes one special skill level: attack, recovery and chaining settings. Most settings are
 * stored as ints and read through the nested enums, whose numbers must match the stored values.
 * Among the attack flags, -1 disables a behavior and 0 uses the unit's own value. A skill can
 * point to a chained skill by id and level, and ChainSpecialSkillPreTarget casts the stored
 * pre-target into PreCalcFindTarget.
 */
using System;

namespace App.Model
{
    public class SpecialSkill : ModelBase
    {
        /// <summary>
        /// special_skill_type holds these numbers.
        /// </summary>
        public enum SpecialSkillType
        {
            None = 0,
            AttackSkill = 1,
            HealSkill = 2,
            SupportSkill = 3,
        }

        public enum AttackType
        {
            None = 0,
            AttackRate = 1,
            AttackPower = 2,
            FixedDamage = 3,
        }

        public enum AttackRange
        {
            All = 0,
            Short = 1,
            Middle = 2,
            Long = 3,
            Random = 4,
        }

        public enum AttackAttribute
        {
            /// <summary>
            /// Here -1 means no attribute, 0 the unit's own attribute and 1 a fixed one.
            /// </summary>
            NoAttribute = -1,
            OwnAttribute = 0,
            FixedAttribute = 1,
        }

        /// <summary>
        /// The critical, knock-back and defense enums share one convention: -1 switches the
        /// behavior off or ignores it, and 0 keeps the unit's own behavior.
        /// </summary>
        public enum AttackCritical
        {
            NoCritical = -1,
            OwnCritical = 0,
        }

        public enum AttackKnockBack
        {
            NoKnockBack = -1,
            OwnKnockBack = 0,
        }

        public enum AttackIsDefense
        {
            IgnoreDefense = -1,
            UseDefense = 0,
        }

        /// <summary>
        /// Numbered in blocks: 1–6 filter by attribute, 7–10 by battle style and 11–16 by state,
        /// with 0 applying no filter.
        /// </summary>
        public enum AttackRangeFilter
        {
            All = 0,

            AttributePower = 1,
            AttributeSkill = 2,
            AttributeSpeed = 3,
            AttributeStamina = 4,
            AttributeBrave = 5,
            AttributeSupremacy = 6,

            BattleStyleAtk = 7,
            BattleStyleDef = 8,
            BattleStyleBalance = 9,
            BattleStyleShooter = 10,

            StateStun = 11,
            StateKnockBack = 12,
            StateHpRecovery = 13,
            StatePoison = 14,
            StateBuf = 15,
            StateDebuf = 16,
        }

        public enum AttackTarget
        {
            All = 0,
        }

        public enum AttackTargetSortMode
        {
            /// <summary>
            /// 0 keeps the default order; 1–2 sort by HP, 3–8 prefer an attribute and 9–12 prefer a
            /// battle style.
            /// </summary>
            Default = 0,

            DescendingOrderOfRemainingHP = 1,
            DescendingOrderOfMaxHP = 2,

            // 属性優先
            PowerAttributePriority = 3,
            SkillAttributePriority = 4,
            SpeedAttributePriority = 5,
            StaminaAttributePriority = 6,
            BraveAttributePriority = 7,
            SupremacyAttributePriority = 8,

            // 戦闘タイプ優先
            AttackStylePriority = 9,
            DefenseStylePriority = 10,
            BalanceStylePriority = 11,
            ShooterStylePriority = 12,
        }

        /// <summary>
        /// 1–6 name a pair of ranges in priority order, 7–9 a single range, and 0 no other range.
        /// </summary>
        public enum AttackPierce
        {
            NoOtherRange = 0,
            PriorityShortToLong = 1,
            PriorityShortToMiddle = 2,
            PriorityMiddleToShort = 3,
            PriorityMiddleToLong = 4,
            PriorityLongToMiddle = 5,
            PriorityLongToShort = 6,
            Short = 7,
            Middle = 8,
            Long = 9,
        }

        public enum RecoverType
        {
            None = 0,
            MaxHpRate = 1,
            FixedHealPoint = 2,
        }

        public enum RecoverTarget
        {
            None = 0,
            Own = 1,            // 自分
            AllBalance = 2,     // バランス型
            AllAttack = 3,      // アタック型
            AllGuard = 4,       // ガード型
            AllShoot = 5,       // シュート型
            AllShort = 6,       // 近型
            ALlMiddle = 7,      // 中型
            ALlLong = 8,        // 遠型
            AllCharacter = 9,   // 味方キャラクター全員
            AllCharacterWithoutMine = 10,    // 自分以外の味方キャラクター全員
            AllObject = 11,     // 味方オブジェクト全員
            AllObjectWithoutMine = 12,     // 自分以外の味方オブジェクト全員
            Carrier = 13,       // 自分が触っているキャリア
        }

        /// <summary>
        /// Read through ChainSpecialSkillPreTarget from chain_special_skill_pre_target.
        /// </summary>
        public enum PreCalcFindTarget
        {
            Base = 0,
            Chain = 1,
        }

        /// <summary>
        /// 0 stands for no chained skill and no assist ability in the id fields.
        /// </summary>
        public const long ChainSpecialSkillIdNone = 0;
        public const long AssistAbilityIdNone = 0;
        public const int MaxChainCount = 8;

        public long id;
        public int level;
        public string name;
        public int special_skill_type;
        public int weight;
        public long chain_special_skill_id;
        public int chain_special_skill_level;
        public int chain_special_skill_pre_target;
        /// <summary>
        /// Each attack_* int holds the matching enum value; for example, attack_range 3 is
        /// AttackRange.Long.
        /// </summary>
        public int attack_type;
        public int attack_value;
        public int attack_attribute;
        public int attack_critical;
        public int attack_knock_back;
        public int attack_is_defense;
        public int attack_range;
        public int attack_range_filter;
        public int attack_target;
        public int attack_target_sort_mode;
        public int attack_pierce;
        public int attack_is_stop;
        public int recover_type;
        public int recover_value;
        public int recover_target;
        public long assist_ability_id;
        public int battle_state_rate_id;
        public int consumed_summon_point;
        public string description;

        public bool HasBattleStateRate()
        {
            // Any non-zero id, negative included, counts as having a battle state rate.
            return battle_state_rate_id != 0;
        }

        public PreCalcFindTarget ChainSpecialSkillPreTarget
        {
            get
            {
                // Unchecked cast: values other than 0 or 1 give a PreCalcFindTarget with no named
                // member.
                return (PreCalcFindTarget)chain_special_skill_pre_target;
            }
        }
    }
}
