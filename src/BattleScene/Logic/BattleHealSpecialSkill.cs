/*
 * Builds and runs a heal special skill. The constructor turns the skill's recover target setting
 * into a Heal target description, and every target lookup reuses it. UpdateAreaTargets refreshes
 * the area list, availability checks and previews query Heal.FindTargets against a given area, and
 * FixedTarget stores the chosen targets in targetCache. OnExecute heals each cached target with a
 * boosted amount and then clears the cache, so each fixed list serves one execution.
 */
using App.Model;
using static BattleScene.Logic.BattleTargetUtility;
using BattleScene.UI;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BattleScene.Logic
{
    public class BattleHealSpecialSkill : BattleSpecialSkill
    {
        /// <summary>
        /// Filled by FixedTarget and set back to null at the end of OnExecute; while null,
        /// OnExecute heals nobody.
        /// </summary>
        private List<BattleObject> targetCache;
        private Heal.TargetInfo targetInfo;

        public BattleHealSpecialSkill(Character character, SpecialSkill skill, SpecialSkill skillEvolution, Func<SpecialSkill, BattleSpecialSkill> chainCreator) : base(character, skill, skillEvolution, chainCreator)
        {
            // A mismatched skill type is only logged, and construction still goes on to build the
            // target info.
            if (skill.special_skill_type != (int)SpecialSkill.SpecialSkillType.HealSkill)
            {
                Debug.LogError("skill.special_skill_type != App.Model.SpecialSkill.SpecialSkillType.HealSkill");
            }

            CreateTargetInfo(character, skill);
        }

        void CreateTargetInfo(Character character, SpecialSkill skill)
        {
            // Any recover target value that no case matches falls to default and stays None.
            Heal.RecoverTarget recover_target = Heal.RecoverTarget.None;
            switch ((SpecialSkill.RecoverTarget)skill.recover_target)
            {
                case SpecialSkill.RecoverTarget.None:
                    recover_target = Heal.RecoverTarget.None;
                    break;
                case SpecialSkill.RecoverTarget.Own:
                    recover_target = Heal.RecoverTarget.Own;
                    break;
                case SpecialSkill.RecoverTarget.AllBalance:
                    recover_target = Heal.RecoverTarget.AllBalance;
                    break;
                case SpecialSkill.RecoverTarget.AllAttack:
                    recover_target = Heal.RecoverTarget.AllAttack;
                    break;
                case SpecialSkill.RecoverTarget.AllGuard:
                    recover_target = Heal.RecoverTarget.AllGuard;
                    break;
                case SpecialSkill.RecoverTarget.AllShoot:
                    recover_target = Heal.RecoverTarget.AllShoot;
                    break;
                case SpecialSkill.RecoverTarget.AllShort:
                    recover_target = Heal.RecoverTarget.AllShort;
                    break;
                case SpecialSkill.RecoverTarget.ALlMiddle:
                    recover_target = Heal.RecoverTarget.ALlMiddle;
                    break;
                case SpecialSkill.RecoverTarget.ALlLong:
                    recover_target = Heal.RecoverTarget.ALlLong;
                    break;
                case SpecialSkill.RecoverTarget.AllCharacter:
                    recover_target = Heal.RecoverTarget.AllCharacter;
                    break;
                case SpecialSkill.RecoverTarget.AllCharacterWithoutMine:
                    recover_target = Heal.RecoverTarget.AllCharacterWithoutMine;
                    break;
                case SpecialSkill.RecoverTarget.AllObject:
                    recover_target = Heal.RecoverTarget.AllObject;
                    break;
                case SpecialSkill.RecoverTarget.AllObjectWithoutMine:
                    recover_target = Heal.RecoverTarget.AllObjectWithoutMine;
                    break;
                case SpecialSkill.RecoverTarget.Carrier:
                    recover_target = Heal.RecoverTarget.Carrier;
                    break;
                default:
                    break;
            }

            this.targetInfo = new Heal.TargetInfo(character, recover_target);
        }

        protected override void UpdateAreaTargets()
        {
            this.areaTargetCache.Clear();
            var targets = Heal.GetAreaTargets(this.targetInfo);
            // A null result leaves the area cache empty rather than failing.
            if (targets != null)
            {
                this.areaTargetCache.AddRange(targets);
            }
        }

        protected override bool OnIsAvailable(List<Character> areaTargets)
        {
            var targets = Heal.FindTargets(this.targetInfo, areaTargets);
            // A null lookup counts as unavailable, the same as an empty list.
            return targets != null ? targets.Count > 0 : false;
        }

        protected override List<BattleObject> OnPreCalcTarget(List<Character> areaTargets)
        {
            // Returns a fresh lookup for the given area and leaves targetCache untouched, so
            // previews do not change what a later execution heals.
            return Heal.FindTargets(this.targetInfo, areaTargets);
        }

        protected override List<BattleObject> GetTargetCache()
        {
            return this.targetCache;
        }

        protected override void FixedTarget()
        {
            // Targets are chosen from the area cache that UpdateAreaTargets last filled, not from
            // a caller's list.
            this.targetCache = Heal.FindTargets(this.targetInfo, this.areaTargetCache);

            base.FixedTarget();
        }

        protected override void DoExecute(BattleEffectSpecialBase effectSpecial)
        {
            // The effect argument is not used; only the leader setup is requested on the caller.
            character.SetupSpecialSkill(SetupTargetType.Leader);
        }

        protected override void OnExecute(List<Character> areaTargets, EffectObjectController damageEffect)
        {
            base.OnExecute(areaTargets, damageEffect);
            // Without a prior FixedTarget the base step still runs, but no heal is applied.
            if (targetCache == null)
            {
                return;
            }

            // Starts at 100 percent, and both SpecialSkillUp bonuses are added on top. For
            // example, bonuses of 20 and 10 give 130, and a recover_value of 500 yields floor(500
            // * 130 / 100) = 650. A negative total is clamped to 0, which makes the gain 0.
            float rate = 100f;
            rate += character.GetEffectiveValue(new BattleAbility.UniqueType(AbilityDetail.Type.SpecialSkillUp, 0, 0));
            rate += character.GetEffectiveValue(new BattleAbility.UniqueType(AbilityDetail.Type.SpecialSkillUp, 4, 0));
            int gain = Mathf.FloorToInt(skill.recover_value * Mathf.Max(0f, rate) / 100f);            
            foreach (var obj in this.targetCache)
            {
                int proc = gain;
                if (skill.recover_type == 1) //HPの割合回復
                {
                    // Here gain is read in hundredths of a percent of max HP. A gain of 650 on
                    // 2000 max HP heals 650 * 2000 / 10000 = 130, and integer division drops any
                    // remainder.
                    proc = gain * obj.GetMaxHp() / 10000;
                }

                obj.GainHeal(proc, damageEffect);
            }

            // Clearing the cache means a repeat call without a new FixedTarget heals nobody.
            this.targetCache = null;
        }

        /// <summary>
        /// Adds nothing to the base answer, so heal skills report hidden targets exactly as the
        /// base class does.
        /// </summary>
        public override bool OnIsHiddenTarget()
        {
            return base.OnIsHiddenTarget();
        }
    }
}
