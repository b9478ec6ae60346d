/*
 * Four kinds of enemy special action share the BattleSpecialAction base: standby, attack, heal and
 * assist. Each constructor checks that the master row's special_action_type matches its class and
 * then prepares everything it needs from that row, so OnExecute only reuses the prepared data.
 * Attack and heal both select targets in two stages through BattleTargetUtility, first an area
 * list and then a narrowed target list, and stop quietly when either is null. Attack applies
 * damage and then reports all targets and the subset that took damage to the enemy. Assist
 * registers ability details with BattleAbilityList under its own owner object at construction and
 * later fires only those abilities by matching that owner.
 */
namespace BattleScene.Logic
{
    // ----------------------------------------------------

    /// <summary>スペシャルアクション-スタンバイ.</summary>
    public class BattleSpecialActionStandBy : BattleSpecialAction
    {
        // --------------------------------------------------

        /// <summary>コンストラクタ.</summary>
        public BattleSpecialActionStandBy(EnemyCharacter enemy, App.Model.SpecialAction spAction, int strategySequence, int tacticSequence, int chainCount)
            : base(enemy, spAction, strategySequence, tacticSequence, chainCount)
        {
            // A type mismatch is only logged; construction continues and the action still runs
            // with this row.
            if (this.specialAcition.special_action_type != (int)App.Model.SpecialAction.SpecialActionType.Standby)
            {
                UnityEngine.Debug.LogError("special_action_type != Standby");
            }
        }

        // --------------------------------------------------

        /// <summary>このアクションを実行する.</summary>
        protected override void OnExecute(BattleScene.UI.EffectObjectController damageEffect)
        {
            // Standby has no targets or data of its own; the enemy character performs the whole
            // effect.
            this.enemyCharacter.SetStandBy();
        }
    }

    // ----------------------------------------------------

    /// <summary>スペシャルアクション-攻撃.</summary>
    public class BattleSpecialActionAttack : BattleSpecialAction
    {
        // --------------------------------------------------

        BattleDamageContext damageContext;
        /// <summary>
        /// Both the damage context and the target info are built once in the constructor and reused
        /// on every execution of this action.
        /// </summary>
        BattleTargetUtility.Attack.TargetInfo targetInfo;

        // --------------------------------------------------

        /// <summary>コンストラクタ.</summary>
        public BattleSpecialActionAttack(EnemyCharacter enemy, App.Model.SpecialAction spAction, int strategySequence, int tacticSequence, int chainCount)
            : base(enemy, spAction, strategySequence, tacticSequence, chainCount)
        {
            if (this.specialAcition.special_action_type != (int)App.Model.SpecialAction.SpecialActionType.Attack)
            {
                UnityEngine.Debug.LogError("special_action_type != Attack");
            }

            // Integer fields of the row are cast straight to the damage enums; the flag built from
            // attack_is_defense is true only when that field is 0, and the null, 0 and closing
            // false are fixed values for every special attack.
            this.damageContext = new BattleDamageContext(
                this.enemyCharacter, BattleDamageContext.DamageType.SpecialAction,
                (BattleDamageContext.DamageCalcType)this.specialAcition.attack_type, this.specialAcition.attack_value,
                null, 0,
                (BattleDamageContext.CriticalType)this.specialAcition.attack_critical, this.specialAcition.attack_is_defense == 0,
                (BattleDamageContext.KnockBackType)this.specialAcition.attack_knock_back,
                this.specialAcition.attack_is_stop,
                (BattleDamageContext.AttributeType)this.specialAcition.attack_attribute,
                false);

            // Called last so the target info is built after the type check and damage context.
            this.CreateTargetInfo(enemy, spAction);
        }

        /// <summary>ターゲット情報を生成する.</summary>
        /// <param name="enemy"></param>
        /// <param name="spAction"></param>
        private void CreateTargetInfo(EnemyCharacter enemy, App.Model.SpecialAction spAction)
        {
            // These are the defaults that remain when a row value matches no case below; searchTag
            // is replaced by the enemy's own tag just after.
            var searchTag = BattleManager.BattleObjectTags.Enemy;
            var attackRange = BattleTargetUtility.Attack.AttackRange.All;
            var attackRangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.All;
            var attackTargetSortMode = BattleTargetUtility.Attack.AttackTargetSortMode.Default;
            // The number of targets is taken as given from the row, without any mapping.
            var targetNumber = spAction.attack_target;
            var attackPierce = BattleTargetUtility.Attack.AttackPierce.NoOtherRange;

            // The search tag comes from the acting enemy's GetTag, so the same action data
            // searches relative to whichever side this enemy is on.
            searchTag = (BattleManager.BattleObjectTags)enemy.GetTag();
            // Each switch maps a model enum value to the BattleTargetUtility enum of the same name
            // one to one; an unmatched value keeps the default set above, e.g. an unknown range
            // stays All.
            switch ((App.Model.SpecialAction.AttackRange)spAction.attack_range)
            {
                case App.Model.SpecialAction.AttackRange.All:       attackRange = BattleTargetUtility.Attack.AttackRange.All; break;
                case App.Model.SpecialAction.AttackRange.Random:    attackRange = BattleTargetUtility.Attack.AttackRange.Random; break;
                case App.Model.SpecialAction.AttackRange.Short:     attackRange = BattleTargetUtility.Attack.AttackRange.Short; break;
                case App.Model.SpecialAction.AttackRange.Middle:    attackRange = BattleTargetUtility.Attack.AttackRange.Middle; break;
                case App.Model.SpecialAction.AttackRange.Long:      attackRange = BattleTargetUtility.Attack.AttackRange.Long; break;
                default:
                    break;
            }
            // Unlike the other switches, the filter is read through the stored specialAcition
            // rather than the spAction parameter.
            switch ((App.Model.SpecialAction.AttackRangeFilter)this.specialAcition.attack_range_filter)
            {
                case App.Model.SpecialAction.AttackRangeFilter.All:                 attackRangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.All; break;
                case App.Model.SpecialAction.AttackRangeFilter.AttributePower:      attackRangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.AttributePower; break;
                case App.Model.SpecialAction.AttackRangeFilter.AttributeSkill:      attackRangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.AttributeSkill; break;
                case App.Model.SpecialAction.AttackRangeFilter.AttributeSpeed:      attackRangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.AttributeSpeed; break;
                case App.Model.SpecialAction.AttackRangeFilter.AttributeStamina:    attackRangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.AttributeStamina; break;
                case App.Model.SpecialAction.AttackRangeFilter.AttributeBrave:      attackRangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.AttributeBrave; break;
                case App.Model.SpecialAction.AttackRangeFilter.AttributeSupremacy:  attackRangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.AttributeSupremacy; break;
                case App.Model.SpecialAction.AttackRangeFilter.BattleStyleAtk:      attackRangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.BattleStyleAtk; break;
                case App.Model.SpecialAction.AttackRangeFilter.BattleStyleDef:      attackRangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.BattleStyleDef; break;
                case App.Model.SpecialAction.AttackRangeFilter.BattleStyleBalance:  attackRangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.BattleStyleBalance; break;
                case App.Model.SpecialAction.AttackRangeFilter.BattleStyleShooter:  attackRangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.BattleStyleShooter; break;
                case App.Model.SpecialAction.AttackRangeFilter.StateStun:           attackRangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.StateStun; break;
                case App.Model.SpecialAction.AttackRangeFilter.StateKnockBack:      attackRangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.StateKnockBack; break;
                case App.Model.SpecialAction.AttackRangeFilter.StateHpRecovery:     attackRangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.StateHpRecovery; break;
                case App.Model.SpecialAction.AttackRangeFilter.StatePoison:         attackRangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.StatePoison; break;
                case App.Model.SpecialAction.AttackRangeFilter.StateBuf:            attackRangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.StateBuf; break;
                case App.Model.SpecialAction.AttackRangeFilter.StateDebuf:          attackRangeFilter = BattleTargetUtility.Attack.AttackRangeFilter.StateDebuf; break;
                default:
                    break;
            }
            // Unmatched sort modes fall back to Default, i.e. no special ordering is requested.
            switch ((App.Model.SpecialAction.AttackTargetSortMode)spAction.attack_target_sort_mode)
            {
                case App.Model.SpecialAction.AttackTargetSortMode.Default:                          attackTargetSortMode = BattleTargetUtility.Attack.AttackTargetSortMode.Default; break;
                case App.Model.SpecialAction.AttackTargetSortMode.DescendingOrderOfRemainingHP:     attackTargetSortMode = BattleTargetUtility.Attack.AttackTargetSortMode.DescendingOrderOfRemainingHP; break;
                case App.Model.SpecialAction.AttackTargetSortMode.DescendingOrderOfMaxHP:           attackTargetSortMode = BattleTargetUtility.Attack.AttackTargetSortMode.DescendingOrderOfMaxHP; break;
                case App.Model.SpecialAction.AttackTargetSortMode.PowerAttributePriority:           attackTargetSortMode = BattleTargetUtility.Attack.AttackTargetSortMode.PowerAttributePriority; break;
                case App.Model.SpecialAction.AttackTargetSortMode.SkillAttributePriority:           attackTargetSortMode = BattleTargetUtility.Attack.AttackTargetSortMode.SkillAttributePriority; break;
                case App.Model.SpecialAction.AttackTargetSortMode.SpeedAttributePriority:           attackTargetSortMode = BattleTargetUtility.Attack.AttackTargetSortMode.SpeedAttributePriority; break;
                case App.Model.SpecialAction.AttackTargetSortMode.StaminaAttributePriority:         attackTargetSortMode = BattleTargetUtility.Attack.AttackTargetSortMode.StaminaAttributePriority; break;
                case App.Model.SpecialAction.AttackTargetSortMode.BraveAttributePriority:           attackTargetSortMode = BattleTargetUtility.Attack.AttackTargetSortMode.BraveAttributePriority; break;
                case App.Model.SpecialAction.AttackTargetSortMode.SupremacyAttributePriority:       attackTargetSortMode = BattleTargetUtility.Attack.AttackTargetSortMode.SupremacyAttributePriority; break;
                case App.Model.SpecialAction.AttackTargetSortMode.AttackStylePriority:              attackTargetSortMode = BattleTargetUtility.Attack.AttackTargetSortMode.AttackStylePriority; break;
                case App.Model.SpecialAction.AttackTargetSortMode.DefenseStylePriority:             attackTargetSortMode = BattleTargetUtility.Attack.AttackTargetSortMode.DefenseStylePriority; break;
                case App.Model.SpecialAction.AttackTargetSortMode.BalanceStylePriority:             attackTargetSortMode = BattleTargetUtility.Attack.AttackTargetSortMode.BalanceStylePriority; break;
                case App.Model.SpecialAction.AttackTargetSortMode.ShooterStylePriority:             attackTargetSortMode = BattleTargetUtility.Attack.AttackTargetSortMode.ShooterStylePriority; break;
                default:
                    break;
            }
            // Unmatched pierce values keep NoOtherRange.
            switch ((App.Model.SpecialAction.AttackPierce)spAction.attack_pierce)
            {
                case App.Model.SpecialAction.AttackPierce.NoOtherRange:             attackPierce = BattleTargetUtility.Attack.AttackPierce.NoOtherRange; break;
                case App.Model.SpecialAction.AttackPierce.PriorityShortToLong:      attackPierce = BattleTargetUtility.Attack.AttackPierce.PriorityShortToLong; break;
                case App.Model.SpecialAction.AttackPierce.PriorityShortToMiddle:    attackPierce = BattleTargetUtility.Attack.AttackPierce.PriorityShortToMiddle; break;
                case App.Model.SpecialAction.AttackPierce.PriorityMiddleToShort:    attackPierce = BattleTargetUtility.Attack.AttackPierce.PriorityMiddleToShort; break;
                case App.Model.SpecialAction.AttackPierce.PriorityMiddleToLong:     attackPierce = BattleTargetUtility.Attack.AttackPierce.PriorityMiddleToLong; break;
                case App.Model.SpecialAction.AttackPierce.PriorityLongToMiddle:     attackPierce = BattleTargetUtility.Attack.AttackPierce.PriorityLongToMiddle; break;
                case App.Model.SpecialAction.AttackPierce.PriorityLongToShort:      attackPierce = BattleTargetUtility.Attack.AttackPierce.PriorityLongToShort; break;
                case App.Model.SpecialAction.AttackPierce.Short:                    attackPierce = BattleTargetUtility.Attack.AttackPierce.Short; break;
                case App.Model.SpecialAction.AttackPierce.Middle:                   attackPierce = BattleTargetUtility.Attack.AttackPierce.Middle; break;
                case App.Model.SpecialAction.AttackPierce.Long:                     attackPierce = BattleTargetUtility.Attack.AttackPierce.Long; break;
                default:
                    break;
            }

            // The six values are bundled in the order TargetInfo expects: tag, range, filter, sort
            // mode, target count, pierce.
            this.targetInfo = new BattleTargetUtility.Attack.TargetInfo(
                searchTag,
                attackRange,
                attackRangeFilter,
                attackTargetSortMode,
                targetNumber,
                attackPierce);
        }

        /// <summary>このアクションを実行する.</summary>
        protected override void OnExecute(BattleScene.UI.EffectObjectController damageEffect)
        {
            // Candidates are first gathered for the area and then narrowed to the final targets; a
            // null at either stage ends the action without reporting an attack.
            var areaTargets = BattleTargetUtility.Attack.GetAreaTargets(this.targetInfo);
            if (areaTargets == null)
            {
                return;
            }

            var targets = BattleTargetUtility.Attack.FindTargets(this.targetInfo, areaTargets, null);
            if (targets == null)
            {
                return;
            }

            // GainDamage returns whether the target was actually damaged, so this list can be
            // smaller than the target list.
            System.Collections.Generic.List<BattleObject> damagedObjects = new System.Collections.Generic.List<BattleObject>();
            foreach (var target in targets)
            {
                if (this.enemyCharacter.GainDamage(target, this.damageContext, damageEffect))
                {
                    damagedObjects.Add(target);
                }
            }

            // All selected targets, converted into a new BattleObject list, are reported together
            // with the damaged subset, so the enemy can tell selected targets from those actually
            // hit.
            this.enemyCharacter.OnAttackSpecialAction(targets.ConvertAll(obj => { return (BattleObject)obj; }), damagedObjects);
        }
    }

	// ----------------------------------------------------

    /// <summary>スペシャルアクション-回復.</summary>
    public class BattleSpecialActionHeal : BattleSpecialAction
    {
        // --------------------------------------------------

        BattleTargetUtility.Heal.TargetInfo targetInfo;

        // --------------------------------------------------

        /// <summary>コンストラクタ.</summary>
        public BattleSpecialActionHeal(EnemyCharacter enemy, App.Model.SpecialAction spAction, int strategySequence, int tacticSequence, int chainCount)
            : base(enemy, spAction, strategySequence, tacticSequence, chainCount)
        {
            // A mismatch is only logged; the heal still builds its target info and runs.
            if (this.specialAcition.special_action_type != (int)App.Model.SpecialAction.SpecialActionType.Heal)
            {
                UnityEngine.Debug.LogError("special_action_type != Heal");
            }

            this.CreateTargetInfo(enemy, spAction);
        }

        /// <summary>ターゲット情報を生成する.</summary>
        /// <param name="enemy"></param>
        /// <param name="spAction"></param>
        private void CreateTargetInfo(Character enemy, App.Model.SpecialAction spAction)
        {
            // None is the fallback when recover_target has no matching case.
            var recoverTarget = BattleTargetUtility.Heal.RecoverTarget.None;
            switch ((App.Model.SpecialAction.RecoverTarget)spAction.recover_target)
            {
                case App.Model.SpecialAction.RecoverTarget.None:                recoverTarget = BattleTargetUtility.Heal.RecoverTarget.None; break;
                case App.Model.SpecialAction.RecoverTarget.Own:                 recoverTarget = BattleTargetUtility.Heal.RecoverTarget.Own; break;
                case App.Model.SpecialAction.RecoverTarget.AllBalance:          recoverTarget = BattleTargetUtility.Heal.RecoverTarget.AllBalance; break;
                case App.Model.SpecialAction.RecoverTarget.AllAttack:           recoverTarget = BattleTargetUtility.Heal.RecoverTarget.AllAttack; break;
                case App.Model.SpecialAction.RecoverTarget.AllGuard:            recoverTarget = BattleTargetUtility.Heal.RecoverTarget.AllGuard; break;
                case App.Model.SpecialAction.RecoverTarget.AllShoot:            recoverTarget = BattleTargetUtility.Heal.RecoverTarget.AllShoot; break;
                case App.Model.SpecialAction.RecoverTarget.AllShort:            recoverTarget = BattleTargetUtility.Heal.RecoverTarget.AllShort; break;
                case App.Model.SpecialAction.RecoverTarget.ALlMiddle:           recoverTarget = BattleTargetUtility.Heal.RecoverTarget.ALlMiddle; break;
                case App.Model.SpecialAction.RecoverTarget.ALlLong:             recoverTarget = BattleTargetUtility.Heal.RecoverTarget.ALlLong; break;
                case App.Model.SpecialAction.RecoverTarget.AllCharacter:        recoverTarget = BattleTargetUtility.Heal.RecoverTarget.AllCharacter; break;
                case App.Model.SpecialAction.RecoverTarget.AllCharacterWithoutMine: recoverTarget = BattleTargetUtility.Heal.RecoverTarget.AllCharacterWithoutMine; break;
                default:
                    break;
            }

            // The acting character is stored with the choice so that the Own and "without mine"
            // modes can refer to it.
            this.targetInfo = new BattleTargetUtility.Heal.TargetInfo(enemy, recoverTarget);
        }

        /// <summary>このアクションを実行する.</summary>
        protected override void OnExecute(BattleScene.UI.EffectObjectController damageEffect)
        {
            // Same two-stage selection as the attack; a null at either stage means nobody is
            // healed.
            var areaTargets = BattleTargetUtility.Heal.GetAreaTargets(this.targetInfo);
            if (areaTargets == null)
            {
                return;
            }

            var targets = BattleTargetUtility.Heal.FindTargets(this.targetInfo, areaTargets);
            if (targets == null)
            {
                return;
            }

            foreach (var target in targets)
            {
                // The value is recomputed per target because a rate depends on each target's own
                // max HP.
                var recoverValue = this.specialAcition.recover_value;
                if (this.specialAcition.recover_type == (int)App.Model.SpecialAction.RecoverType.MaxHpRate)
                {
                    // 最大HPの割合で回復.
                    recoverValue = this.specialAcition.recover_value * target.GetMaxHp() / 10000;
                }
                // With MaxHpRate the value is in ten-thousandths of max HP, e.g. recover_value
                // 2500 on a target with max HP 8000 gives 2500 * 8000 / 10000 = 2000; otherwise
                // recover_value is used as a fixed amount.
                target.GainHeal(recoverValue, damageEffect);
            }
        }
    }

    // ----------------------------------------------------

	/// <summary>スペシャルアクション-アシストスキル.</summary>
    public class BattleSpecialActionAssist : BattleSpecialAction
    {
        // --------------------------------------------------

        private const int SpecialActionAbilityOwnerId = 8000;

        /// <summary>効果実行用のオーナー.</summary>
        private SpecialActionAbilityOwner abilityOwner;

        // --------------------------------------------------

        /// <summary>コンストラクタ.</summary>
        public BattleSpecialActionAssist(EnemyCharacter enemy, App.Model.SpecialAction spAction, int strategySequence, int tacticSequence, int chainCount)
            : base(enemy, spAction, strategySequence, tacticSequence, chainCount)
        {
            // A mismatch is only logged; the ability lookup and registration still follow.
            if (this.specialAcition.special_action_type != (int)App.Model.SpecialAction.SpecialActionType.Assist)
            {
                UnityEngine.Debug.LogError("special_action_type != Assist");
            }

            // The ability is looked up by the row's assist_ability_id; when it is missing the
            // constructor returns before the owner is created.
            var ability = App.Data.Ability.GetByKey(spAction.assist_ability_id);
            if (ability == null)
            {
                UnityEngine.Debug.LogErrorFormat("Ability[" + spAction.assist_ability_id + "] is not found!");
                return;
            }

            // A separate owner object per action instance, built from the strategy and tactic
            // sequences, is what later ties the registered abilities to this action.
            this.abilityOwner = new SpecialActionAbilityOwner(this.enemyCharacter, this.specialAcition, this.strategySequence, this.tacticSequence);

            // The level-1 details are given; RegisterAbilities keeps the DoAssistSpecialSkill ones.
            var details = ability.GetAbilityDetail(1);
            // Registration happens once at construction, so the abilities are already in
            // BattleAbilityList before the first execution.
            this.RegisterAbilities(this.abilityOwner, details);
        }

        /// <summary>特技詳細情報からBattleAbilityを作成して登録する.</summary>
        private void RegisterAbilities(BattleAbility.IOwner owner, System.Collections.Generic.List<App.Model.AbilityDetail> list)
        {
            // A null detail list registers nothing, while the owner still exists, so executing
            // then fires no ability.
            if (list == null)
            {
                return;
            }

            foreach (var detail in list)
            {
                // Only DoAssistSpecialSkill details can be fired by OnExecute; any other condition
                // type is logged and skipped rather than registered.
                if (detail.condition_type != (int)App.Model.AbilityDetail.ConditionType.DoAssistSpecialSkill)
                {
                    UnityEngine.Debug.LogErrorFormat("AbilityDetail which is set by [special_action::assist_ability_id] must be [condition_type=" + App.Model.AbilityDetail.ConditionType.DoAssistSpecialSkill + "]!");
                    continue;
                }

				// ステージの戦場制限フィルター.
				if (detail.IsAreaLimitedAbility())
                {
					// An area-limited detail is kept only when its value_2 equals the current
					// stage's area_id; otherwise it is skipped and never registered.
					if (detail.value_2 != Singleton<BattleUserState>.Instance.Constant.Stage.area_id)
                    {
						continue;
                    }
				}

                // 登録.
                Singleton<BattleAbilityList>.Instance.AddAbility(owner, detail, this.enemyCharacter);
            }
        }

        /// <summary>このアクションを実行する.</summary>
        protected override void OnExecute(BattleScene.UI.EffectObjectController damageEffect)
        {
            // Activation then passes a filter comparing each ability's Owner with this action's
            // abilityOwner by reference, so only abilities this instance registered fire, even
            // when the enemy holds other DoAssistSpecialSkill abilities; CheckAbilities runs after
            // activation to apply the resulting changes.
            if (this.abilityOwner == null)
            {
                return;
            }

            // アビリティを発動.
            Singleton<BattleAbilityList>.Instance.ActivateAbility(this.enemyCharacter,
                App.Model.AbilityDetail.ConditionType.DoAssistSpecialSkill,
                (ability, conditionNo) => ability.Owner == this.abilityOwner);

            // アビリティの変化チェック.
            Singleton<BattleAbilityList>.Instance.CheckAbilities();
        }
    }

    // --------------------------------------------------
}
