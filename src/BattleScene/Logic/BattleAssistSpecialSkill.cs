/*
 * Implements a support-type special skill whose effect is a set of abilities rather than direct
 * damage. On initialization it loads the ability named by the skill's assist ability id and
 * registers that ability's details, at the skill's level, with the shared ability list under an
 * owner object of its own. Availability, preview and the fixed target cache all come from joining
 * the targets that the ability list reports for each registered ability. On execution, if targets
 * were fixed, it activates only the abilities held by that owner for the assist condition, asks
 * the ability list to re-check, and then clears the cache.
 */
using System;
using System.Collections.Generic;
using BattleScene.UI;
using UnityEngine;

namespace BattleScene.Logic
{
    /// <summary>アシストスキル管理クラス.</summary>
    public class BattleAssistSpecialSkill : BattleSpecialSkill
    {
        /// <summary>
        /// Stays null when the ability lookup fails, which makes OnExecute skip activation;
        /// otherwise it is the Owner that the activation filter compares against.
        /// </summary>
        private SpecialSkillAbilityOwner abilityOwner;
        /// <summary>
        /// Filled by RegisterAbilities; if it stays empty, FindTargets returns null and the skill
        /// is never available.
        /// </summary>
        private List<BattleAbility> battleAbilityList = new List<BattleAbility>();
        /// <summary>
        /// Set by FixedTarget and read once by OnExecute, which then clears it.
        /// </summary>
        private List<BattleObject> targetCache;
        private int comboId;

        public BattleAssistSpecialSkill(
            Character character,
            App.Model.SpecialSkill skill,
            App.Model.SpecialSkill skillEvolution,
            Func<App.Model.SpecialSkill, BattleSpecialSkill> chainCreator,
            int comboId)
            : base(character, skill, skillEvolution, chainCreator)
        {
            // A mismatched type is only logged; construction continues.
            if ((App.Model.SpecialSkill.SpecialSkillType)skill.special_skill_type != App.Model.SpecialSkill.SpecialSkillType.SupportSkill)
            {
                Debug.LogError("skill.special_skill_type != App.Model.SpecialSkill.SpecialSkillType.SupportSkill");
            }

            this.comboId = comboId;
        }

        /// <summary>
        /// Abilities are registered before the base initialization runs.
        /// </summary>
        protected override void OnInitilize()
        {
            var ability = App.Data.Ability.GetByKey(this.skill.assist_ability_id);
            if (ability != null)
            {
                abilityOwner = new SpecialSkillAbilityOwner(this.character, this.skill);
                var abilityDetailList = ability.GetAbilityDetail(skill.level);
                RegisterAbilities(abilityOwner, abilityDetailList);
            }
            else
            {
                Debug.LogErrorFormat("Ability[" + this.skill.assist_ability_id + "] is not found!");
            }
            base.OnInitilize();
        }

        /// <summary>
        /// A null list is a no-op. Entries whose condition is not the assist condition are logged
        /// and skipped. Area-limited entries are kept only when value_2 equals the current stage's
        /// area id.
        /// </summary>
        private void RegisterAbilities(BattleAbility.IOwner owner, List<App.Model.AbilityDetail> list)
        {
            if (list == null)
            {
                return;
            }

            foreach (var abilityDetail in list)
            {
                if (abilityDetail.condition_type != (int)App.Model.AbilityDetail.ConditionType.DoAssistSpecialSkill)
                {
                    Debug.LogErrorFormat("AbilityDetail which is set by [special_skill::assist_ability_id] must be [condition_type=" + App.Model.AbilityDetail.ConditionType.DoAssistSpecialSkill + "]!");
                    continue;
                }
                if (abilityDetail.IsAreaLimitedAbility() && abilityDetail.value_2 != BattleUserState.Instance.Constant.Stage.area_id)
                {
                    continue;
                }

                // The returned handle is kept so that targets can later be looked up for each
                // ability.
                var ability = BattleAbilityList.Instance.AddAbility(owner, abilityDetail, this.character);
                this.battleAbilityList.Add(ability);
            }
        }

        /// <summary>
        /// Rebuilds the area cache from the targets of every registered ability; a character
        /// reported by two abilities is added twice.
        /// </summary>
        protected override void UpdateAreaTargets()
        {
            areaTargetCache.Clear();
            foreach (var ability in battleAbilityList)
            {
                List<Character> targetList = BattleAbilityList.Instance.GetTargets(ability);
                areaTargetCache.AddRange(targetList);
            }
        }

        /// <summary>
        /// The area targets passed in are ignored; the skill is available once any registered
        /// ability reports at least one target.
        /// </summary>
        protected override bool OnIsAvailable(List<Character> areaTargets)
        {
            List<BattleObject> targetList = FindTargets();

            return targetList != null && targetList.Count > 0;
        }

        protected override List<BattleObject> OnPreCalcTarget(List<Character> areaTargets)
        {
            return FindTargets();
        }

        protected override List<BattleObject> GetTargetCache()
        {
            return targetCache;
        }

        /// <summary>
        /// Captures targets before the base step, which may rely on GetTargetCache.
        /// </summary>
        protected override void FixedTarget()
        {
            targetCache = FindTargets();
            base.FixedTarget();
        }
            
        /// <summary>
        /// Only the caster is set up as leader; no target is marked, unlike attack skills.
        /// </summary>
        protected override void DoExecute(BattleEffectSpecialBase effectSpecial)
        {
            this.character.SetupSpecialSkill(SetupTargetType.Leader);
        }

        protected override void OnExecute(List<Character> areaTargets, EffectObjectController damageEffect)
        {
            base.OnExecute(areaTargets, damageEffect);

            // Null when FixedTarget was not called or no abilities are registered; in that case
            // nothing activates.
            if (targetCache == null)
            {
                return;
            }

            if (abilityOwner != null)
            {
                // The predicate limits activation to abilities this skill registered, so other
                // owners' abilities with the same condition do not fire.
                BattleAbilityList.Instance.ActivateAbility(this.character, App.Model.AbilityDetail.ConditionType.DoAssistSpecialSkill, (ability, conditionNo) =>
                {
                    return ability.Owner == abilityOwner;
                }
                );
                BattleAbilityList.Instance.CheckAbilities();
            }

            targetCache = null;
        }

        /// <summary>
        /// Returns null when no abilities are registered, otherwise every ability's targets in
        /// order. For example, abilities reporting 2 and 3 characters yield 5 entries, with
        /// duplicates kept.
        /// </summary>
        private List<BattleObject> FindTargets()
        {
            List<BattleObject> targetList = null;
            foreach (var ability in battleAbilityList)
            {
                List<Character> target = BattleAbilityList.Instance.GetTargets(ability);
                List<BattleObject> targetListTemp = target.ConvertAll(new Converter<Character, BattleObject>(obj => obj));
                if (targetList == null)
                {
                    targetList = targetListTemp;
                }
                else
                {
                    targetList.AddRange(targetListTemp);
                }
            }

            return targetList;
        }

        public override bool OnIsHiddenTarget()
        {
            return base.OnIsHiddenTarget();
        }
    }
}
