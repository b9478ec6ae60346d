/*
 * Implements an attack-type special skill. The constructor builds one damage context from the
 * skill's attack fields and converts its range, filter, sort and pierce settings into a
 * TargetInfo. Area targets, availability checks, preview and fixed targets are all computed by
 * BattleTargetUtility.Attack from that TargetInfo. At execution the fixed targets are re-checked:
 * members that became untargetable are replaced from the area where possible, each remaining
 * target is damaged through GainDamage, and the caster receives the full target list together with
 * the subset that was actually damaged. The cache is cleared afterwards, so FixedTarget must run
 * again before the next execution.
 */
using System;
using System.Collections.Generic;
using static BattleScene.Logic.BattleTargetUtility.Attack;
using BattleScene.UI;

namespace BattleScene.Logic
{
    /// <summary>攻撃スペシャルスキルクラス.</summary>
    public class BattleAttackSpecialSkill : BattleSpecialSkill
    {
        /// <summary>
        /// Built once in the constructor and shared by every hit in OnExecute.
        /// </summary>
        private BattleDamageContext skillContext;
        /// <summary>
        /// Built once from master data; every target query uses it.
        /// </summary>
        private TargetInfo targetInfo;
        /// <summary>
        /// List of fixed targets; null until FixedTarget runs and again after OnExecute.
        /// </summary>
        private List<Character> targetCache;

        public BattleAttackSpecialSkill(
            Character character,
            App.Model.SpecialSkill skill,
            App.Model.SpecialSkill skillEvolution,
            Func<App.Model.SpecialSkill, BattleSpecialSkill> chainCreator,
            BattleDamageContext.IAttacable attacable)
            : base(character, skill, skillEvolution, chainCreator)
        {
            // A mismatched type is only logged; the object is still built.
            if ((App.Model.SpecialSkill.SpecialSkillType)skill.special_skill_type != App.Model.SpecialSkill.SpecialSkillType.AttackSkill)
            {
                UnityEngine.Debug.LogError("skill.special_skill_type != App.Model.SpecialSkill.SpecialSkillType.AttackSkill");
            }
            // When attacable is null the character itself is the attacker. An attack_is_defense
            // value of zero passes true for that flag.
            skillContext = new BattleDamageContext(
                    attacable != null ? attacable : character,
                    BattleDamageContext.DamageType.SpecialAttack,
                    (BattleDamageContext.DamageCalcType)skill.attack_type,
                    skill.attack_value,
                    this,
                    skill.battle_state_rate_id,
                    (BattleDamageContext.CriticalType)skill.attack_critical,
                    (skill.attack_is_defense == 0),
                    (BattleDamageContext.KnockBackType)skill.attack_knock_back,
                    skill.attack_is_stop,
                    (BattleDamageContext.AttributeType)skill.attack_attribute,
                    false
                );

            CreateTargetInfo(character, skill);
        }

        /// <summary>
        /// Converts master-data enums into the BattleTargetUtility.Attack equivalents. Any value
        /// without a case keeps the default set here: All range, All filter, Default sort,
        /// NoOtherRange pierce.
        /// </summary>
        private void CreateTargetInfo(Character character, App.Model.SpecialSkill skill)
        {
            var targetTag = BattleManager.BattleObjectTags.Enemy;
            AttackRange range = AttackRange.All;
            AttackRangeFilter rangeFilter = AttackRangeFilter.All;
            AttackTargetSortMode targetSortMode = AttackTargetSortMode.Default;
            // The target count is passed through unchanged.
            int targetNum = skill.attack_target;
            AttackPierce pierceType = AttackPierce.NoOtherRange;

            // Replaces the Enemy default with the caster's own tag.
            targetTag = (BattleManager.BattleObjectTags)character.GetTag();

            // Values without a case leave range at All.
            switch ((App.Model.SpecialSkill.AttackRange)skill.attack_range)
            {
                case App.Model.SpecialSkill.AttackRange.All:
                    range = BattleTargetUtility.Attack.AttackRange.All;
                    break;
                case App.Model.SpecialSkill.AttackRange.Random:
                    range = BattleTargetUtility.Attack.AttackRange.Random;
                    break;
                case App.Model.SpecialSkill.AttackRange.Short:
                    range = BattleTargetUtility.Attack.AttackRange.Short;
                    break;
                case App.Model.SpecialSkill.AttackRange.Middle:
                    range = BattleTargetUtility.Attack.AttackRange.Middle;
                    break;
                case App.Model.SpecialSkill.AttackRange.Long:
                    range = BattleTargetUtility.Attack.AttackRange.Long;
                    break;
            }

            // Values without a case leave the filter at All.
            switch ((App.Model.SpecialSkill.AttackRangeFilter)skill.attack_range_filter)
            {
                case App.Model.SpecialSkill.AttackRangeFilter.All:
                    rangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.All;
                    break;

                case App.Model.SpecialSkill.AttackRangeFilter.AttributePower:
                    rangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.AttributePower;
                    break;
                case App.Model.SpecialSkill.AttackRangeFilter.AttributeSkill:
                    rangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.AttributeSkill;
                    break;
                case App.Model.SpecialSkill.AttackRangeFilter.AttributeSpeed:
                    rangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.AttributeSpeed;
                    break;
                case App.Model.SpecialSkill.AttackRangeFilter.AttributeStamina:
                    rangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.AttributeStamina;
                    break;
                case App.Model.SpecialSkill.AttackRangeFilter.AttributeBrave:
                    rangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.AttributeBrave;
                    break;
                case App.Model.SpecialSkill.AttackRangeFilter.AttributeSupremacy:
                    rangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.AttributeSupremacy;
                    break;

                case App.Model.SpecialSkill.AttackRangeFilter.BattleStyleAtk:
                    rangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.BattleStyleAtk;
                    break;
                case App.Model.SpecialSkill.AttackRangeFilter.BattleStyleDef:
                    rangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.BattleStyleDef;
                    break;
                case App.Model.SpecialSkill.AttackRangeFilter.BattleStyleBalance:
                    rangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.BattleStyleBalance;
                    break;
                case App.Model.SpecialSkill.AttackRangeFilter.BattleStyleShooter:
                    rangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.BattleStyleShooter;
                    break;

                case App.Model.SpecialSkill.AttackRangeFilter.StateStun:
                    rangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.StateStun;
                    break;
                case App.Model.SpecialSkill.AttackRangeFilter.StateKnockBack:
                    rangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.StateKnockBack;
                    break;
                case App.Model.SpecialSkill.AttackRangeFilter.StateHpRecovery:
                    rangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.StateHpRecovery;
                    break;
                case App.Model.SpecialSkill.AttackRangeFilter.StatePoison:
                    rangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.StatePoison;
                    break;
                case App.Model.SpecialSkill.AttackRangeFilter.StateBuf:
                    rangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.StateBuf;
                    break;
                case App.Model.SpecialSkill.AttackRangeFilter.StateDebuf:
                    rangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.StateDebuf;
                    break;
            }

            // Values without a case leave the sort mode at Default.
            switch ((App.Model.SpecialSkill.AttackTargetSortMode)skill.attack_target_sort_mode)
            {
                case App.Model.SpecialSkill.AttackTargetSortMode.Default:
                    targetSortMode = AttackTargetSortMode.Default;
                    break;
                case App.Model.SpecialSkill.AttackTargetSortMode.DescendingOrderOfRemainingHP:
                    targetSortMode = AttackTargetSortMode.DescendingOrderOfRemainingHP;
                    break;
                case App.Model.SpecialSkill.AttackTargetSortMode.DescendingOrderOfMaxHP:
                    targetSortMode = AttackTargetSortMode.DescendingOrderOfMaxHP;
                    break;
                case App.Model.SpecialSkill.AttackTargetSortMode.PowerAttributePriority:
                    targetSortMode = AttackTargetSortMode.PowerAttributePriority;
                    break;
                case App.Model.SpecialSkill.AttackTargetSortMode.SkillAttributePriority:
                    targetSortMode = AttackTargetSortMode.SkillAttributePriority;
                    break;
                case App.Model.SpecialSkill.AttackTargetSortMode.SpeedAttributePriority:
                    targetSortMode = AttackTargetSortMode.SpeedAttributePriority;
                    break;
                case App.Model.SpecialSkill.AttackTargetSortMode.StaminaAttributePriority:
                    targetSortMode = AttackTargetSortMode.StaminaAttributePriority;
                    break;
                case App.Model.SpecialSkill.AttackTargetSortMode.BraveAttributePriority:
                    targetSortMode = AttackTargetSortMode.BraveAttributePriority;
                    break;
                case App.Model.SpecialSkill.AttackTargetSortMode.SupremacyAttributePriority:
                    targetSortMode = AttackTargetSortMode.SupremacyAttributePriority;
                    break;

                case App.Model.SpecialSkill.AttackTargetSortMode.AttackStylePriority:
                    targetSortMode = AttackTargetSortMode.AttackStylePriority;
                    break;
                case App.Model.SpecialSkill.AttackTargetSortMode.DefenseStylePriority:
                    targetSortMode = AttackTargetSortMode.DefenseStylePriority;
                    break;
                case App.Model.SpecialSkill.AttackTargetSortMode.BalanceStylePriority:
                    targetSortMode = AttackTargetSortMode.BalanceStylePriority;
                    break;
                case App.Model.SpecialSkill.AttackTargetSortMode.ShooterStylePriority:
                    targetSortMode = AttackTargetSortMode.ShooterStylePriority;
                    break;
            }

            // Values without a case leave pierce at NoOtherRange.
            switch ((App.Model.SpecialSkill.AttackPierce)skill.attack_pierce)
            {
                case App.Model.SpecialSkill.AttackPierce.NoOtherRange:
                    pierceType = BattleTargetUtility.Attack.AttackPierce.NoOtherRange;
                    break;
                case App.Model.SpecialSkill.AttackPierce.PriorityShortToLong:
                    pierceType = BattleTargetUtility.Attack.AttackPierce.PriorityShortToLong;
                    break;
                case App.Model.SpecialSkill.AttackPierce.PriorityShortToMiddle:
                    pierceType = BattleTargetUtility.Attack.AttackPierce.PriorityShortToMiddle;
                    break;
                case App.Model.SpecialSkill.AttackPierce.PriorityMiddleToShort:
                    pierceType = BattleTargetUtility.Attack.AttackPierce.PriorityMiddleToShort;
                    break;
                case App.Model.SpecialSkill.AttackPierce.PriorityMiddleToLong:
                    pierceType = BattleTargetUtility.Attack.AttackPierce.PriorityMiddleToLong;
                    break;
                case App.Model.SpecialSkill.AttackPierce.PriorityLongToMiddle:
                    pierceType = BattleTargetUtility.Attack.AttackPierce.PriorityLongToMiddle;
                    break;
                case App.Model.SpecialSkill.AttackPierce.PriorityLongToShort:
                    pierceType = BattleTargetUtility.Attack.AttackPierce.PriorityLongToShort;
                    break;
                case App.Model.SpecialSkill.AttackPierce.Short:
                    pierceType = BattleTargetUtility.Attack.AttackPierce.Short;
                    break;
                case App.Model.SpecialSkill.AttackPierce.Middle:
                    pierceType = BattleTargetUtility.Attack.AttackPierce.Middle;
                    break;
                case App.Model.SpecialSkill.AttackPierce.Long:
                    pierceType = BattleTargetUtility.Attack.AttackPierce.Long;
                    break;
            }

            targetInfo = new TargetInfo(targetTag, range, rangeFilter, targetSortMode, targetNum, pierceType);
        }

        /// <summary>
        /// A null result from the utility leaves the area cache empty rather than failing.
        /// </summary>
        protected override void UpdateAreaTargets()
        {
            areaTargetCache.Clear();
            var targetList = BattleTargetUtility.Attack.GetAreaTargets(targetInfo);
            if (targetList != null)
            {
                areaTargetCache.AddRange(targetList);
            }
        }

        /// <summary>
        /// Available when at least one target is found within the given area targets.
        /// </summary>
        protected override bool OnIsAvailable(List<Character> areaTargets)
        {
            List<Character> targets = BattleTargetUtility.Attack.FindTargets(targetInfo, areaTargets, null);

            return targets != null && targets.Count > 0;
        }

        /// <summary>
        /// Preview only; the result is converted to BattleObject and not stored.
        /// </summary>
        protected override List<BattleObject> OnPreCalcTarget(List<Character> areaTargets)
        {
            return BattleTargetUtility.Attack.FindTargets(targetInfo, areaTargets, null).ConvertAll(new Converter<Character, BattleObject>(obj => obj));
        }

        /// <summary>
        /// Returns a fresh converted copy on each call, or null when no targets are fixed.
        /// </summary>
        protected override List<BattleObject> GetTargetCache()
        {
            return targetCache == null ? null : targetCache.ConvertAll(new Converter<Character, BattleObject>(obj => obj));
        }

        /// <summary>
        /// Reads the area cache instead of a parameter, so UpdateAreaTargets must have filled it
        /// first.
        /// </summary>
        protected override void FixedTarget()
        {
            targetCache = BattleTargetUtility.Attack.FindTargets(targetInfo, areaTargetCache, null);
            base.FixedTarget();
        }

        /// <summary>
        /// Marks the caster as leader and the first Character in the attack target list as the
        /// target.
        /// </summary>
        protected override void DoExecute(BattleEffectSpecialBase effectSpecial)
        {
            this.character.SetupSpecialSkill(SetupTargetType.Leader);

            // 範囲内対象リストから前方の敵を取得
            var target = GetTargetList(App.Model.SpecialSkill.SpecialSkillType.AttackSkill).Find(obj => !(obj as Character == null)) as Character;
            if (target != null)
            {
                target.SetupSpecialSkill(SetupTargetType.Target);
            }
            else
            {
                // Having no target is only logged; execution continues.
                UnityEngine.Debug.LogError("BattleAttaclSpecialSkill Error Not Have Target");
            }
        }

        protected override void OnExecute(List<Character> areaTargets, EffectObjectController damageEffect)
        {
            base.OnExecute(areaTargets, damageEffect);

            // Nothing is damaged when targets were never fixed.
            if (targetCache == null)
            {
                return;
            }

            // リストに死亡指定されているキャラが入っていたら置き換えを行う
            var notTargetCharacter = targetCache.FindAll(obj => !obj.IsTargetable());
            if (notTargetCharacter != null && notTargetCharacter.Count > 0)
            {
                // Replacement candidates are targetable area members that are not already in the
                // cache. If none exist, the untargetable entries stay in the list.
                var changeTarget = BattleTargetUtility.Attack.FindTargets(targetInfo, areaTargets.FindAll((obj) => obj != null && obj.IsTargetable() && !targetCache.Contains(obj)), null);
                if (changeTarget != null && changeTarget.Count > 0)
                {
                    for (int i = 0; i < notTargetCharacter.Count; ++i)
                    {
                        targetCache.Remove(notTargetCharacter[i]);
                    }

                    // Adds at most as many replacements as were removed. For example, with cache
                    // [A,B,C], B untargetable and candidates [D,E]: the list becomes [A,C] and
                    // then [A,C,D]. Replacements go to the end, which can change which target is
                    // first.
                    int changeLength = changeTarget.Count > notTargetCharacter.Count ? notTargetCharacter.Count : changeTarget.Count;
                    for (int i = 0; i < changeLength; ++i)
                    {
                        targetCache.Add(changeTarget[i]);
                    }
                }
            }

            // ダメージ処理
            List<BattleObject> damageList = new List<BattleObject>();
            foreach (var target in targetCache)
            {
                // The shared effect object is flagged as the main target only while the first list
                // entry is hit.
                damageEffect.isMainTarget = ( target == targetCache[0] );
                // Only targets for which GainDamage returns true are counted as damaged.
                if (character.GainDamage(target, skillContext, damageEffect))
                {
                    damageList.Add(target);
                }
            }

            // The caster receives every target along with the damaged subset.
            character.OnAttackSpecialSkill(
                targetCache.ConvertAll(obj => (BattleObject)obj),
                damageList);

            targetCache = null;
        }

        /// <summary>
        /// Middle-range attacks always hide the target display; other ranges defer to the base.
        /// </summary>
        public override bool OnIsHiddenTarget()
        {
            if (skill.attack_range == (int)App.Model.SpecialSkill.AttackRange.Middle)
            {
                return true;
            }
            return base.OnIsHiddenTarget();
        }
    }
}
