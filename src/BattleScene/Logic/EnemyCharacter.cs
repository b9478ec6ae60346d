using System;
using System.Collections.Generic;
using UnityEngine;
using App.Model;
using BattleScene.UI;

namespace BattleScene.Logic
{
	/// <summary>
	/// Enemy-side battle fighter built from a round's RoundUnit (lessers, bosses, rivals and the
	/// enemy base). Its parameters are the unit master scaled by the RoundUnit rates; it runs the
	/// enemy strategies of the round and gives its reward to the user side when defeated.
	/// </summary>
	public class EnemyCharacter : Character, IBattleReward
	{
		private readonly RoundUnit roundUnit;
		private bool isDefeatAnimStarted;
		private bool isRemoveForce;
		private bool isLastDefeatedEnemyFocused;
		private float appearedTime;

		private EnemyCharacter(RoundUnit roundUnit)
			: base(roundUnit.unit)
		{
			this.roundUnit = roundUnit;
			SetName(string.Format("Enemy[{0}/{1}]", roundUnit.round_unit_seq, roundUnit.unit_id));
		}

		/// <summary>
		/// Builds and initializes the enemy (its model comes with it), moves it to its RoundUnit
		/// position and places it in formation.
		/// </summary>
		public static EnemyCharacter Create(RoundUnit roundUnit, BattleIndexes indexes)
		{
			var enemy = new EnemyCharacter(roundUnit);
			enemy.Initialize();
			enemy.SetPos(indexes.ToPosition(), true);
			enemy.SetupFormation(indexes);
			return enemy;
		}

		public RoundUnit GetRoundUnit()
		{
			return roundUnit;
		}

		public long GetEnemyID()
		{
			return roundUnit.id;
		}

		public int GetRoundUnitSeq()
		{
			return roundUnit.round_unit_seq;
		}

		public int GetEnemyStrategyId()
		{
			return roundUnit.enemy_strategy_id;
		}

		public bool IsBoss()
		{
			return roundUnit.IsBoss();
		}

		public bool IsRival()
		{
			return roundUnit.IsRival();
		}

		public bool IsCarry()
		{
			return roundUnit.IsCarry();
		}

		public bool IsLesser()
		{
			return roundUnit.IsLesser();
		}

		public float GetAppearedTime()
		{
			return appearedTime;
		}

		#region Lifecycle

		protected override void OnInitialized()
		{
			base.OnInitialized();
			appearedTime = BattleUserState.Instance.RealTotalTime;
			Singleton<BattleEnemyStrategyManager>.Instance.Add(this);
		}

		protected override void OnUpdateState(float elapsedTime)
		{
			base.OnUpdateState(elapsedTime);

			if (IsDefeat())
			{
				return;
			}
			Singleton<BattleEnemyStrategyManager>.Instance.UpdateStrategies(this, elapsedTime);
		}

		protected override void OnDefeat()
		{
			base.OnDefeat();

			Singleton<BattleEnemyStrategyManager>.Instance.Remove(this);

			if (IsRetreated())
			{
				return;
			}

			var userState = BattleUserState.Instance;
			userState.AddDefeatedEnemy(roundUnit.id);
			if (roundUnit.IsRival())
			{
				userState.DefeatRival(GetMaxHp());
			}
			DropReward();
		}

		protected override void OnRelease()
		{
			if (Singleton<BattleEnemyStrategyManager>.CachedInstance != null)
			{
				Singleton<BattleEnemyStrategyManager>.CachedInstance.Remove(this);
			}
			base.OnRelease();
		}

		/// <summary>
		/// The reward box drops when a roll on the 10000 scale is below the current drop rate.
		/// </summary>
		private void DropReward()
		{
			if (!roundUnit.HasReward())
			{
				return;
			}
			var userState = BattleUserState.Instance;
			if (UnityEngine.Random.Range(0, 10000) >= userState.GetRewardDropRate())
			{
				return;
			}
			userState.AddRewardDropedEnemy(roundUnit.id);
			switch (roundUnit.reward_box.GetBoxType())
			{
				case RewardBox.BoxType.Iron:   userState.DropIron++;   break;
				case RewardBox.BoxType.Bronze: userState.DropCopper++; break;
				case RewardBox.BoxType.Silver: userState.DropSilver++; break;
				case RewardBox.BoxType.Gold:   userState.DropGold++;   break;
				default:                       userState.DropRainbow++; break;
			}
		}

		protected override void OnDefeatAnimStart(float length)
		{
			isDefeatAnimStarted = true;
		}

		protected override void OnDefeatAnimSkip()
		{
			isDefeatAnimStarted = true;
		}

		public bool IsDefeatAnimStarted()
		{
			return isDefeatAnimStarted;
		}

		/// <summary>
		/// A defeated enemy left out of the battle-clear effect is removed without waiting for its
		/// defeat animation.
		/// </summary>
		public void SetRemoveForce()
		{
			isRemoveForce = true;
		}

		public override bool IsRemovable()
		{
			return base.IsRemovable() || (IsDefeat() && isRemoveForce);
		}

		public void SetIsLastDefeatedEnemyFocused()
		{
			isLastDefeatedEnemyFocused = true;
		}

		public bool IsLastDefeatedEnemyFocused()
		{
			return isLastDefeatedEnemyFocused;
		}

		public void SetupBattleClearEffect(BattleEffectBattleClear.EnemyLoseType type)
		{
			BattleUIManager.Instance.BattleEffect.GetEffectBattleClear().SetEnemyCharacter(this, GetBattleModel(), type);
			GetBattleModel().SetVisibility(false);
		}

		#endregion

		#region Special action

		/// <summary>
		/// Called by a tactic on each of its state changes: the notice effect is shown while it
		/// counts down, and the special action is run when it starts.
		/// </summary>
		public void OnBattleEnemyTacticStateChange(BattleEnemyTactic.State state, BattleEnemyTactic tactic)
		{
			switch (state)
			{
				case BattleEnemyTactic.State.PlayNoticeEffect:
					GetBattleModel().PlaySpecialActionNoticeEffect(tactic);
					break;

				case BattleEnemyTactic.State.StopNoticeEffect:
					GetBattleModel().StopSpecialActionNoticeEffect(tactic);
					break;

				case BattleEnemyTactic.State.StartSpecialAction:
					ExecuteSpecialAction(tactic);
					break;
			}
		}

		private void ExecuteSpecialAction(BattleEnemyTactic tactic)
		{
			var action = tactic.GetBattleSpecialAction();
			if (action == null || IsDefeat())
			{
				return;
			}
			ReserveSpecialAction();
			if (tactic.GetMotionType() != EnemyTactic.MotionType.None)
			{
				SetAnimState(BattleModelAnim.AnimationType.Special, AnimPrioritySpecialAction, false);
			}
			action.Execute(null);
			UnReserveSpecialAction();
		}

		#endregion

		#region Parameters

		public override int GetTag()
		{
			return (int)BattleManager.BattleObjectTags.Enemy;
		}

		public override bool IsLeftDirection()
		{
			return true;
		}

		public override BattleAbility.OwnerTag GetAbilityOwnerTag()
		{
			return BattleAbility.OwnerTag.Enemy;
		}

		protected override long GetAbilityID()
		{
			return roundUnit.AbilityId;
		}

		public override float GetModelScale()
		{
			return roundUnit.ModelScale;
		}

		public override int GetMaxHp()
		{
			return AddBufValue(new BattleAbility.UniqueType(AbilityDetail.Type.MaxHpUp, 0, 0L), roundUnit.health);
		}

		/// <summary>
		/// The enemy base holds its place; every other enemy advances at its unit speed.
		/// </summary>
		public override float GetSpeed()
		{
			if (roundUnit.IsCarry())
			{
				return 0f;
			}
			return AddBufValue(new BattleAbility.UniqueType(AbilityDetail.Type.SpeedUp, 0, 0L), Character.GetBaseSpeed(roundUnit.speed));
		}

		/// <summary>
		/// Riders in reach come first; with none, the user carrier is attacked once it is within
		/// the enemy's carrier search length.
		/// </summary>
		protected override List<BattleObject> OnFindTargets()
		{
			var targets = FindTargetCharacters<UserCharacter>();
			if (targets.Count == 0)
			{
				var carrier = Singleton<BattleObjectList>.Instance.Find<UserCarrier>().Find(obj => obj.IsTargetable() && !obj.IsDefeat());
				if (carrier != null && SearchForCarrier(BattleIndexes.CreateFrom(carrier.GetPos()).IndexX))
				{
					targets.Add(carrier);
				}
			}
			return targets;
		}

		protected override int GetConcurrentAttackCount()
		{
			return roundUnit.ConcurrentAttack + GetBufValue(new BattleAbility.UniqueType(AbilityDetail.Type.ConcurrentAttackUp, 0, 0L));
		}

		protected override float GetAttackCoolTime()
		{
			return SubBufValue(new BattleAbility.UniqueType(AbilityDetail.Type.AttackCoolTimeDown, 0, 0L), roundUnit.attack_cool_time * CoolingTimeScale);
		}

		protected override float GetDefenseCoolTime()
		{
			return SubBufValue(new BattleAbility.UniqueType(AbilityDetail.Type.DefenseCoolTimeDown, 0, 0L), roundUnit.defense_cool_time * CoolingTimeScale);
		}

		public override int GetCriticalRate()
		{
			return AddBufValue(new BattleAbility.UniqueType(AbilityDetail.Type.CriticalRateUp, 0, 0L), roundUnit.critical)
				+ GetBufValue(new BattleAbility.UniqueType(AbilityDetail.Type.CriticalUp, 0, 0L));
		}

		public override int GetAttackPower()
		{
			return AddBufValue(new BattleAbility.UniqueType(AbilityDetail.Type.AttackUp, 0, 0L), roundUnit.attack);
		}

		public override int GetDefensePower()
		{
			return AddBufValue(new BattleAbility.UniqueType(AbilityDetail.Type.DefenseUp, 0, 0L), roundUnit.defense);
		}

		public override int GetAttackAttribute()
		{
			return roundUnit.Attribute;
		}

		public override int GetDefenseAttribute()
		{
			return roundUnit.Attribute;
		}

		#endregion

		#region IBattleReward

		public override IBattleReward GetReward()
		{
			return this;
		}

		/// <summary>
		/// The defeat reward always goes to the user side (tag 0).
		/// </summary>
		public int GetReceiverTag()
		{
			return (int)BattleManager.BattleObjectTags.UserRider;
		}

		public int GetSummonPoint()
		{
			return roundUnit.gain_summon_point;
		}

		public int GetSpecialSkillPoint()
		{
			return roundUnit.gain_special_skill_point;
		}

		#endregion
	}
}
