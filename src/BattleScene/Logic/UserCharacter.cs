/*
 * Drives one player-side rider in battle: it wraps a BattleRider's stats, applies ability buffs to
 * them, and mirrors HP, special-skill points and slot states onto the footer slot at deckIndex.
 * Create builds and initializes it, wires HP and defeat events to the footer, and OnInitialize
 * registers emblem, deliver, leader and guild abilities. Each state update adds special points
 * over time, while a countdown in appearEffectTime blocks state requests during an appear or
 * secondary-skill pose. Round and battle hooks hide, reposition, heal and re-enable it between
 * rounds, and Read and Write carry its points, slot and appear time through save data.
 */
using UnityEngine;
using System.Collections.Generic;
using UI.Module.Battle;
using UI.Module.Rider.Common;
using System;
using BattleScene.UI;
using static BattleScene.UI.BattleEffect;
using App.Model;

namespace BattleScene.Logic
{
	public class UserCharacter : Character
		, IBattleSaveDataReadWriter
		, IBattleSpecialSkillCharacter
	{
		const float RiderCoolTimeRate = 500f;
		const float RiderAppearEffectTime = 0.5f;
		/// <summary>
		/// Fraction of max HP at or below which the footer slot shows the danger animation.
		/// </summary>
		const float RiderDangerThreshold = 0.3f;
		const float SecondarySkillPoseEffectTime = 1f;

		/// <summary>
		/// Current special points, kept between 0 and maxSpecialSkillPoint by AddSpecialPoint.
		/// </summary>
		private float specialSkillPoint;
		private int maxSpecialSkillPoint;
		private readonly BattleRider rider;
		private readonly int deckIndex;
		private readonly BattleFooterModule footer;
		private readonly bool isLeader;
		private float comebackCoolTimeCache;
		private ExType exType;
		private readonly BattleSpecialSkill specialSkill;
		private Ability secondarySkill;

		private readonly float gainSpecialPointUpRate;

		/// <summary>
		/// Availability value last pushed to the footer; Execute also refuses to run the skill
		/// unless this is true.
		/// </summary>
		private bool prevSkillAvailable;
		private bool appearCompleted;
		/// <summary>
		/// Stays -1 until SetSlotIndex is called, and is written to save data as is.
		/// </summary>
		private int slotIndex = -1;
		/// <summary>
		/// Seconds of pose left; while above epsilon IsAppearing is true and OnRequestState rejects
		/// every state change.
		/// </summary>
		private float appearEffectTime;
		/// <summary>
		/// Battle time when this rider appeared, set in OnInitialized and overwritten by Read from
		/// save data.
		/// </summary>
		private float appearedTime;

		/// <summary>
		/// Set when one of this rider's attacks clears the battle, and passed on to the battle
		/// clear effect.
		/// </summary>
		private bool isFinisher;
		private RiderAppearSettings appearSetting;

		private UserCharacter(BattleRider rider, int deckIndex, BattleFooterModule footer, RiderAppearSettings appearSetting, bool isLeader)
			: base(rider.Unit)
		{
			this.rider = rider;
			this.appearSetting = appearSetting;
			// The name joins the unit ID and the unit's object name, for example
			// "Rider[1001/xxx]".
			SetName(string.Format("Rider[{0}/{1}]", rider.UnitID, this.rider.Unit.name));
			this.deckIndex = deckIndex;
			this.footer = footer;
			this.isLeader = isLeader;

			// A unit with a special-skill point cost of zero never updates the SP gauge, because
			// AddSpecialPoint skips the division.
			maxSpecialSkillPoint = rider.Unit.special_skill_point;
			specialSkillPoint = 0.0f;

			gainSpecialPointUpRate = BattleUserState.Instance.Constant.GetSpecialPointUpRate();

			if (rider.Unit.HasBattleStyleEx())
			{
				exType = ExType.Create(rider.Unit.battle_style_ex);
			}

			if (null != rider.SpecialSkill)
			{
				specialSkill = BattleSpecialSkillFactory.CreateBattleSpecialSkill(this, rider.SpecialSkill, rider.SpecialSkillEvolution);
			}
			if (rider.Unit.HasSecondarySkill())
			{
				secondarySkill = rider.Unit.GetSecondarySkill();
			}
		}

		/// <summary>
		/// Initialize runs before the event handlers are attached, and the footer slot is then
		/// reset to summoned, full HP and empty SP.
		/// </summary>
		public static UserCharacter Create(BattleRider rider, int deckIndex, BattleFooterModule footer, RiderAppearSettings setting, bool isLeader)
		{
			var c = new UserCharacter(rider, deckIndex, footer, setting, isLeader);
			c.Initialize();
			// After defeat the slot gauges are reset to full HP and empty SP.
			c.OnPostDefeatEvent += delegate(BattleObject obj)
				{
					footer.SetSpGauge(deckIndex, 0f);
					footer.SetHpGauge(deckIndex, 1f);
				};
			// The footer HP gauge is updated on every change, but the danger animation only
			// switches when the rate crosses the threshold. With max HP 1000, going from 400 (0.4)
			// to 250 (0.25) sets Danger, and healing from 250 to 500 clears it to None.
			c.OnHpChangeEvent += delegate(BattleObject obj, int prev, int current)
				{
					float prevRate = (float)prev / (float)obj.GetMaxHp();
					float currentRate = (float)current / (float)obj.GetMaxHp();
					footer.SetHpGauge(deckIndex, currentRate);

					if (prevRate > UserCharacter.RiderDangerThreshold && currentRate <= UserCharacter.RiderDangerThreshold)
					{
						footer.SetAnimationSlot(deckIndex, BattleRiderSlotModule.BattleSlotLifeState.Danger);
					}
					else if (prevRate <= UserCharacter.RiderDangerThreshold && currentRate > UserCharacter.RiderDangerThreshold)
					{
						footer.SetAnimationSlot(deckIndex, BattleRiderSlotModule.BattleSlotLifeState.None);
					}
				};

			footer.SetCharacterSummoned(deckIndex);
			footer.SetHpGauge(deckIndex, 1f);
			footer.SetSpGauge(deckIndex, 0f);

			return c;
		}

		public void SetSlotIndex(int index)
		{
			slotIndex = index;
		}

		/// <summary>
		/// With a battle-start effect, the rider waits for its camera animation, uses a longer
		/// fixed pose time, and is placed at the camera's focus position in movie mode; without one
		/// it only gets the short appear time.
		/// </summary>
		protected override void OnSetupFormation()
		{
			var battleStartEffect = BattleUIManager.Instance.BattleEffect.GetEffectBattleStart();
			if (battleStartEffect != null)
			{
				battleStartEffect.OnBattleStartEffectEvent += OnBattleStartEffectEvent;
				appearEffectTime = 2.633f;
				SetPos(new Vector2(BattleCamera.CalcFocusOffset(null, GetBattleModel().GetPos()).x + BattleCamera.MainCamera.transform.position.x + BattleModel.CharOffset.x, GetPos().y), true);
				GetBattleModel().SetMovieMode(true);
			}
			else
			{
				appearEffectTime = RiderAppearEffectTime;
			}

			appearSetting.SetBattleModel(GetBattleModel().GetTransform().gameObject);
			appearSetting.SetSounds(rider.AppearSounds);
			BattleUIManager.Instance.BattleEffect.CreateRiderAppear(appearSetting);
			SetAnimState(BattleModelAnim.AnimationType.Pose, 8, false, null);
		}

		/// <summary>
		/// Handles only CameraAnimationComplete: it unsubscribes so this runs once, stops queuing
		/// states and sends the rider into FreeRun.
		/// </summary>
		private void OnBattleStartEffectEvent(BattleEffectBattleStart.BattleStartEffectEvent effectState)
		{
			switch (effectState)
			{
			case BattleEffectBattleStart.BattleStartEffectEvent.CameraAnimationComplete:
				{
					var battleStartEffect = BattleUIManager.Instance.BattleEffect.GetEffectBattleStart();
					battleStartEffect.OnBattleStartEffectEvent -= OnBattleStartEffectEvent;

					DisableStateQueue();
					SetState(CharacterState.FreeRun);
				}
				break;
			}
		}

		/// <summary>
		/// Every state request is dropped while the appear or secondary-skill pose countdown is
		/// running.
		/// </summary>
		protected override bool OnRequestState(CharacterState prev, CharacterState now)
		{
			if (IsAppearing())
				return false;

			return base.OnRequestState(prev, now);
		}

		/// <summary>
		/// Hands the model and appear time to the round-clear effect and hides the in-battle model;
		/// ResetOnRoundClear makes it visible again.
		/// </summary>
		public void SetupRoundClearEffect(BattleEffectRoundClear battleEffectRoundClear)
		{
			battleEffectRoundClear.SetUserCharacter(
				GetResourceUnitID(),
				GetBattleModel(),
				appearedTime
			);
			GetBattleModel().SetVisibility(false);
		}

		/// <summary>
		/// Round 1 only turns on the state queue; later rounds fire ClearRound abilities, re-check
		/// all abilities and restore HP for riders still alive.
		/// </summary>
		public void OnRoundStart(int roundNum)
		{
			if (1 < roundNum)
			{
				BattleAbilityList.Instance.ActivateAbility(this, AbilityDetail.ConditionType.ClearRound);
				BattleAbilityList.Instance.CheckAbilities();

				if (!IsDefeat())
				{
					ResetHp();
				}
			}
			else
			{
				EnableStateQueue();
			}
		}

		/// <summary>
		/// Stops all behaviour at round clear: empties the queue, interrupts to None and blocks
		/// movement until OnSetNextRound re-enables it.
		/// </summary>
		public void OnRoundClear()
		{
			DisableStateQueue();
			SetStateInterrupt(CharacterState.None);

			SetMoveEnabled(false);
		}

		public void ResetOnRoundClear(BattleIndexes carrierIndexes)
		{
			GetBattleModel().SetVisibility(true);

			ClearRequestState();

			ResetHp();

			// The new position comes from the rider's chip line, looked up against the carrier's
			// indexes.
			BattleIndexes appearIndexes = BattleAreaManager.Instance.GetAppearIndexByChipLine(GetChipLine(), carrierIndexes);
			SetPos(appearIndexes.ToPosition(), true);
		}

		/// <summary>
		/// Reverses OnRoundClear for rounds after the first; round 1 is left to the battle-start
		/// flow.
		/// </summary>
		public void OnSetNextRound(int roundNum)
		{
			if (1 < roundNum)
			{
				SetMoveEnabled(true);
				SetState(CharacterState.FreeRun);
				EnableStateQueue();
			}
		}

		/// <summary>
		/// Defeated riders are not handed to the clear effect, but every rider's model is hidden.
		/// </summary>
		public void SetupBattleClearEffect()
		{
			if (!IsDefeat())
			{
				BattleUIManager.Instance.BattleEffect.GetEffectBattleClear().SetUserCharacter(GetResourceUnitID(), GetBattleModel(), deckIndex, isFinisher);
			}
			GetBattleModel().SetVisibility(false);
		}

		/// <summary>
		/// Registers the secondary skill's level-1 ability, freezes movement and restarts the pose
		/// countdown, so state requests are refused for SecondarySkillPoseEffectTime seconds.
		/// </summary>
		public void SetupSecondarySkill()
		{
			if (!HasSecondarySkill())
			{
				return;
			}
			var owner = new SecondarySkillAbilityOwner(this, secondarySkill);
			RegisterAbilities(owner, secondarySkill.GetAbilityDetail(1));
			SetMoveEnabled(false);

			switch (GetState())
			{
			// Riders that are fighting, stunned or knocked back are sent to RunForArea; a rider in
			// None is left as is; any other state is interrupted to None.
			case CharacterState.Battle:
			case CharacterState.Stun:
			case CharacterState.PhysicalKnockBack:
				SetState(CharacterState.RunForArea);
				SetStateInterrupt(CharacterState.RunForArea);
				break;

			case CharacterState.None:
				break;

			default:
				SetStateInterrupt(CharacterState.None);
				break;
			}
			UnReserveAction();

			appearEffectTime = SecondarySkillPoseEffectTime;

			BattleUIManager.Instance.BattleEffect.CreateSecondarySkillEffect(GetBattleModel().GetTransform(), rider.AppearSounds);
			SetAnimState(BattleModelAnim.AnimationType.Pose, 8, false, null);
		}

		/// <summary>
		/// Removable riders are skipped; others are healed by their full max HP.
		/// </summary>
		public void ResetOnContinue()
		{
			if (IsRemovable())
			{
				return;
			}
			SetHeal(GetMaxHp(), HealType.Heal);
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();

			if (null != specialSkill)
			{
				specialSkill.Initilize();
				// Lets the special skill read this character's remaining-HP rate.
				remainHpRateProvider.AddAvailableOwner(specialSkill);
			}

			{
				var emblemAbilities = rider.EmblemAbilities;
				// Emblem abilities and EmblemAbilityLevels are read with the same index, and each
				// registered emblem gets an owner tied to its slot index; null slots are skipped.
				for (int i = 0; i < emblemAbilities.Count; ++i)
				{
					if (null != emblemAbilities[i])
					{
						var owner = new EmblemAbilityOwner(this, i);
						RegisterAbilities(owner, emblemAbilities[i].GetAbilityDetail(rider.EmblemAbilityLevels[i]));
					}
				}
			}

			if (null != rider.DliverAbility)
			{
				var ability = rider.DliverAbility;
				var owner = new DliverAbilityOwner(this);
				RegisterAbilities(owner, ability.GetAbilityDetail(1));
			}

			// The leader ability is only registered for the rider created with isLeader.
			if (isLeader)
			{
				if (rider.Unit.HasLeaderAbility())
				{
					var leaderAbility = rider.Unit.GetLeaderAbility();
					if (null != leaderAbility)
					{
						var owner = new LeaderAbilityOwner(this);
						RegisterAbilities(owner, leaderAbility.GetAbilityDetail(1));
					}
				}
			}

			var guildBufAbilities = BattleUserState.Instance.Constant.GetGuildBufAbilities();
			if (null != guildBufAbilities)
			{
				// Every guild buff ability gets its own owner instance.
				foreach (var ability in guildBufAbilities)
				{
					var owner = new GuildAbilityOwner(this);
					RegisterAbilities(owner, ability.GetAbilityDetail(1));
				}
			}
		}

		/// <summary>
		/// Records the appear time and fills the comeback cool time cache once abilities exist.
		/// </summary>
		protected override void OnInitialized()
		{
			base.OnInitialized();
			appearedTime = BattleUserState.Instance.RealTotalTime;
			CalcComebackCoolTime();
		}

		protected override void OnRelease()
		{
			base.OnRelease();

			if (exType != null)
			{
				exType = null;
			}

			if (specialSkill != null)
			{
				specialSkill.Release();
			}
			if (secondarySkill != null)
			{
				secondarySkill = null;
			}
		}

		protected override void OnUpdateState(float elapsedTime)
		{
			base.OnUpdateState(elapsedTime);

			// Points accrue at a constant rate per second, for example rate 2 over a 0.5 s step
			// adds 1 point.
			AddSpecialPoint(gainSpecialPointUpRate * elapsedTime);

			// On a zero-length step the footer availability is not refreshed.
			if (Mathf.Approximately(elapsedTime, 0f))
			{
				return;
			}

			UpdateSpecialSkillAvailable();
		}

		/// <summary>
		/// Decrements the pose countdown and marks the rider appeared on the frame it drops to
		/// epsilon or below; appearCompleted is never reset to false.
		/// </summary>
		protected override void OnUpdateModel(float elapsedTime)
		{
			if (IsAppearing())
			{
				appearEffectTime -= elapsedTime;
				if (!IsAppearing())
				{
					appearCompleted = true;
				}
			}
			base.OnUpdateModel(elapsedTime);
		}

		/// <summary>
		/// The footer availability flag is set every call, but the slot animation only changes when
		/// availability flips.
		/// </summary>
		void UpdateSpecialSkillAvailable()
		{
			if (IsDefeat() || IsRemovable())
			{
				return;
			}

			bool isSkillAvailable = CheckSpecialSkill();
			footer.SetIsSpecialSkillAvailable(deckIndex, isSkillAvailable);

			if (isSkillAvailable != prevSkillAvailable)
			{
				if (isSkillAvailable)
				{
					footer.SetAnimationSlot(deckIndex, BattleRiderSlotModule.BattleSlotSpecialSkillState.Possible);
				}
				else
				{
					footer.SetAnimationSlot(deckIndex, BattleRiderSlotModule.BattleSlotSpecialSkillState.None);
				}
			}
			prevSkillAvailable = isSkillAvailable;
		}

		public override int GetAffectedPriority(Character affecter)
		{
			return GetDetectedPriority();
		}

		/// <summary>
		/// Subtracting the full maximum always empties the points, because AddSpecialPoint clamps
		/// at zero.
		/// </summary>
		public void ResetSpecialPoint()
		{
			AddSpecialPoint(-maxSpecialSkillPoint);
		}

		public void ChargeMaxSpecialPoint()
		{
			AddSpecialPoint(maxSpecialSkillPoint);
		}

		/// <summary>
		/// Positive amounts fill up to the max and fire MaxSpecialSkillPoint abilities only on the
		/// step that reaches it; already-full points skip the branch, so the activation is not
		/// repeated. With max 100 and 95 points, adding 10 clamps to 100 and activates. Zero or
		/// negative amounts go to the other branch, which clamps at 0 and deactivates those
		/// abilities only if the points were full before and are below full after.
		/// </summary>
		private void AddSpecialPoint(float addPoint)
		{
			if (null == specialSkill)
			{
				return;
			}

			if (0f < addPoint)
			{
				if (maxSpecialSkillPoint - specialSkillPoint > Mathf.Epsilon)
				{
					specialSkillPoint = Mathf.Min(specialSkillPoint + addPoint, maxSpecialSkillPoint);
					if (maxSpecialSkillPoint - specialSkillPoint < Mathf.Epsilon)
						BattleAbilityList.Instance.ActivateAbility(this, AbilityDetail.ConditionType.MaxSpecialSkillPoint);
				}
			}
			else
			{
				var prevExactMax = maxSpecialSkillPoint - specialSkillPoint < Mathf.Epsilon;
				specialSkillPoint = Mathf.Max(specialSkillPoint + addPoint, 0f);
				if (prevExactMax && maxSpecialSkillPoint - specialSkillPoint > Mathf.Epsilon)
					BattleAbilityList.Instance.DeactivateAbility(this, AbilityDetail.ConditionType.MaxSpecialSkillPoint);
			}

			// The gauge ratio is skipped when the max is zero, which avoids dividing by zero.
			if (maxSpecialSkillPoint > 0)
			{
				footer.SetSpGauge(deckIndex, specialSkillPoint / maxSpecialSkillPoint);
			}
		}

		/// <summary>
		/// Heals exactly the missing HP, then fires UseBoost abilities and only those BoostLevel
		/// abilities whose condition value equals the rider's boost level.
		/// </summary>
		public void Boost()
		{
			SetHeal(GetMaxHp() - GetHp(), HealType.Heal);

			BattleAbilityList.Instance.ActivateAbility(this, AbilityDetail.ConditionType.UseBoost);

			BattleAbilityList.Instance.ActivateAbility(this, AbilityDetail.ConditionType.BoostLevel,
					(ability, conditionNo) => ability.GetConditionValue(conditionNo) == rider.GetBoostLevel()
				);
		}

		protected bool IsAppearing()
		{
			return appearEffectTime > Mathf.Epsilon;
		}

		public override bool IsAppeared()
		{
			return appearCompleted == true;
		}

		/// <summary>
		/// Available only with a special skill, on a stage with an area gauge, with points full to
		/// within epsilon, and when the skill itself reports availability.
		/// </summary>
		bool CheckSpecialSkill()
		{
			if (null == specialSkill)
			{
				return false;
			}

			// 敵がいないステージなら表示しない
			if (!BattleAreaManager.Instance.HasAreaGauge())
				return false;

			if (maxSpecialSkillPoint - specialSkillPoint > Mathf.Epsilon)
			{
				return false;
			}

			return specialSkill.IsAvailable();
		}

		/// <summary>
		/// Refreshes the footer once all special skills finish, since the points were spent on
		/// execution.
		/// </summary>
		public void OnCompletedAllSpecialSkill(IBattleSpecialSkillContext context)
		{
			UpdateSpecialSkillAvailable();
		}

		#region IBattleSpecialSkillCharacter
		/// <summary>
		/// Returns false without spending points if the rider is defeated, has no skill, was not
		/// last marked available, or the skill is unavailable; otherwise it empties the points
		/// before running the skill.
		/// </summary>
		bool IBattleSpecialSkillCharacter.Execute(IBattleSpecialSkillContext context, Action<Action> callback)
		{
			if (IsDefeat() || specialSkill == null || !prevSkillAvailable)
			{
				return false;
			}

			// 敵がいないステージなら発動できない
			if (!BattleAreaManager.Instance.HasAreaGauge())
				return false;

			if (!specialSkill.IsAvailable())
			{
				return false;
			}

			AddSpecialPoint(-(float)maxSpecialSkillPoint);

			specialSkill.ExecuteSkill(context, callback);
			return true;
		}

		BattleEffectSpecialBase IBattleSpecialSkillCharacter.Create(IBattleSpecialSkillContext context)
		{
			return BattleUIManager.Instance.BattleEffect.CreateEffectSpecial();
		}

		Character IBattleSpecialSkillCharacter.ToCharacter(IBattleSpecialSkillContext context)
		{
			return this;
		}

		bool IBattleSpecialSkillCharacter.IsUseSubCharacters(IBattleSpecialSkillContext context)
		{
			// Sub characters are used only when the cut-in is not skipped.
			return !context.IsSkipCutIn;
		}

		void IBattleSpecialSkillCharacter.OnCompleted(IBattleSpecialSkillContext context)
		{
			BattleAbilityList.Instance.ActivateAbility(this, AbilityDetail.ConditionType.DoSpecialSkill);
		}
		#endregion

		/// <summary>
		/// Marks the skill's pre-calculated targets, or hides the markers when the skill hides its
		/// targets, then fills the detail panel with a localized title built from the skill name
		/// and level.
		/// </summary>
		public void ShowSpecialSkillInfo()
		{
			if (null != specialSkill)
			{
				var effectiveTargets = specialSkill.PreCalcTarget();
				if (!specialSkill.IsHiddenTarget())
				{
					BattleUIManager.Instance.BattleEffect.ShowSpecialAreaTarget(effectiveTargets.ToArray());
				}
				else
				{
					BattleUIManager.Instance.BattleEffect.HideSpecialAreaTarget();
				}

				string title = string.Format(LocaleTextManager.Instance.GetText("DETAIL_SPECIALSKILL"), rider.SpecialSkill.name, rider.SpecialSkill.level.ToString());				
				string descriptionBase = rider.SpecialSkill.description;
				// The evolution description is empty when the rider has no skill evolution.
				BattleUIManager.Instance.SpecialSkillDetail.Setup(title, descriptionBase, (rider.SpecialSkillEvolution != null) ? rider.SpecialSkillEvolution.description : string.Empty);

				BattleUIManager.Instance.SpecialSkillDetail.Show();
			}
		}

		/// <summary>
		/// The slot shows the secondary skill as possible only when the rider has one and it has
		/// not been launched; defeated or removable riders keep their current slot state.
		/// </summary>
		public void UpdateSecondarySkillState(bool isLaunch)
		{
			if (IsDefeat() || IsRemovable())
			{
				return;
			}

			if (HasSecondarySkill() && !isLaunch)
			{
				footer.SetAnimationSlot(deckIndex, BattleRiderSlotModule.BattleSlotSecondarySkillState.Possible);
			}
			else
			{
				footer.SetAnimationSlot(deckIndex, BattleRiderSlotModule.BattleSlotSecondarySkillState.None);
			}
		}

		public bool HasSecondarySkill()
		{
			return secondarySkill != null;
		}

		public void ShowSecondarySkillInfo()
		{
			if (HasSecondarySkill())
			{
				BattleUIManager.Instance.SecondarySkillDetail.Setup(secondarySkill.name, secondarySkill.description);
				BattleUIManager.Instance.SecondarySkillDetail.Show();
			}
		}

		/// <summary>
		/// Stat getters start from the rider's base value and pass it through the buff helper for
		/// the matching ability type.
		/// </summary>
		public override int GetMaxHp()
		{
			return AddBufValue(
				new BattleAbility.UniqueType(AbilityDetail.Type.MaxHpUp, 0, 0L),
				rider.Health
			);
		}

		public override float GetSpeed()
		{
			return AddBufValue(
				new BattleAbility.UniqueType(AbilityDetail.Type.SpeedUp, 0, 0L),
				Character.GetBaseSpeed(rider.MoveSpeed)
			);
		}

		/// <summary>
		/// Adds the DetectedPriorityUp buff to the base priority; GetAffectedPriority ignores the
		/// affecter and returns this same value.
		/// </summary>
		protected override int GetDetectedPriority()
		{
			return base.GetDetectedPriority() + GetBufValue(new BattleAbility.UniqueType(AbilityDetail.Type.DetectedPriorityUp, 0, 0L));
		}

		public override int GetTag()
		{
			return 0;
		}

		protected override List<BattleObject> OnFindTargets()
		{
			return FindTargetCharacters<EnemyCharacter>();
		}

		protected override int GetConcurrentAttackCount()
		{
			int buffMatch = GetBufValue(new BattleAbility.UniqueType(AbilityDetail.Type.ConcurrentAttackUp, 0, 0L));
			return rider.ConcurrentAttack + buffMatch;
		}

		/// <summary>
		/// The rider's cool time is scaled by CoolingTimeScale before the cool-time-down buff is
		/// applied.
		/// </summary>
		protected override float GetAttackCoolTime()
		{
			return SubBufValue(
				new BattleAbility.UniqueType(AbilityDetail.Type.AttackCoolTimeDown, 0, 0L),
				rider.AttackCoolTime * CoolingTimeScale
			);
		}

		protected override float GetDefenseCoolTime()
		{
			return SubBufValue(
				new BattleAbility.UniqueType(AbilityDetail.Type.DefenseCoolTimeDown, 0, 0L),
				rider.DefenseCoolTime * CoolingTimeScale
			);
		}

		public long GetUnitID()
		{
			return rider.UnitID;
		}

		public BattleRider GetRider()
		{
			return rider;
		}

		/// <summary>
		/// The gained amount is first raised by the SpecialSkillPointUp buff, then added and
		/// clamped to the max.
		/// </summary>
		public void GainSpecialSkillPoint(int point)
		{
			point = this.AddBufValue(
				new BattleAbility.UniqueType(AbilityDetail.Type.SpecialSkillPointUp, 0, 0L),
				point);

			AddSpecialPoint(point);
		}

		/// <summary>
		/// Plays the defeat sound, and shakes the camera only when the main camera exists and has a
		/// BattleCamera component.
		/// </summary>
		protected override void OnDefeatAnimStart(float length)
		{
			BattleResourceManager.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.RiderDefeated);

			var camera = BattleCamera.MainCamera;
			if (camera != null)
			{
				var battleCamera = camera.GetComponent<BattleScene.UI.BattleCamera>();
				if (battleCamera != null)
				{
					battleCamera.Shake(BattleCamera.ShakeType.RiderDefeat);
				}
			}
		}

		protected override void OnDefeat()
		{
			base.OnDefeat();

			// The slot shows dead and clears the special-skill state; the shared rider defeat
			// count goes up once per defeat.
			footer.SetAnimationSlot(deckIndex, BattleRiderSlotModule.BattleSlotLifeState.Dead);
			footer.SetAnimationSlot(deckIndex, BattleRiderSlotModule.BattleSlotSpecialSkillState.None);

			++BattleUserState.Instance.RiderDefeatCount;
		}

		/// <summary>
		/// If this attack's defeats clear the battle, the rider is marked finisher and the clear is
		/// notified; otherwise a rider with an extra battle style may roll for an extra action.
		/// </summary>
		protected override void OnAttacked(List<BattleObject> targets, List<BattleObject> defeats)
		{
			if (BattleManager.BattleClearByDefeatCheck(defeats))
			{
				isFinisher = true;
				BattleConditionNotifier.Instance.NotifyBattleClearFixedCallback(BattleUserState.Instance.CurrentRound.condition_type);
			}
			else
			{

				if (exType == null)
				{
					return;
				}

				// The member count covers every user character, this one included, that shares
				// this rider's extra battle style.
				var members = BattleObjectList.Instance.Find<UserCharacter>(userCharacter => exType.Id == userCharacter.rider.Unit.battle_style_ex);
				var extraAction = exType.GetExtraAction(members.Count);

				// The roll is an integer from 0 to 9999, and the action fires when it is below
				// probability plus the ExtraActionRate buff. For probability 2500 with a 500 buff,
				// rolls 0 to 2999 succeed, a 30% chance.
				var prob = UnityEngine.Random.Range(0, ExtraActionRateMax);
				if (prob >= extraAction.probability + GetExtraActionRateCorrection())
				{
					return;
				}

				// 前のをリムーブしてから追加しないと副次効果を検出する ※ AREA 185
				BattleAbilityList.Instance.RemoveAbility(obj => obj.Character == this && obj.Owner.GetOwnerType() == BattleAbility.OwnerType.ExtraAction);

				var ability = extraAction.GetAbility();
				var owner = new ExtraActionAbilityOwner(this, ability);
				var abilityDetail = ability.GetAbilityDetail(1);
				RegisterAbilities(owner, abilityDetail);

				BattleUIManager.Instance.BattleEffect.CreateExtraActionEffect(
					GetBattleModel().GetTransform(),
					exType.BattleStyleEx.extra_action_effect,
					exType.BattleStyleEx.extra_action_se
				);

			}
		}

		/// <summary>
		/// Special-skill hits only check for battle clear; they never roll an extra action.
		/// </summary>
		public override void OnAttackSpecialSkill(List<BattleObject> targets, List<BattleObject> defeats)
		{
			if (BattleManager.BattleClearByDefeatCheck(defeats))
			{
				isFinisher = true;
				BattleConditionNotifier.Instance.NotifyBattleClearFixedCallback(BattleUserState.Instance.CurrentRound.condition_type);
			}
		}

		/// <summary>
		/// Turns off the movie mode set during the battle-start setup.
		/// </summary>
		public void SetNoLineShader()
		{
			GetBattleModel().SetMovieMode(false);
		}

		public override BattleAbility.OwnerTag GetAbilityOwnerTag()
		{
			return BattleAbility.OwnerTag.User;
		}

		/// <summary>
		/// Critical rate is the buffed base rate, plus the CriticalUp buff, plus a rate from the
		/// shared user state.
		/// </summary>
		public override int GetCriticalRate()
		{
			return AddBufValue(
				new BattleAbility.UniqueType(AbilityDetail.Type.CriticalRateUp, 0, 0L),
				rider.CriticalRate
				) + GetBufValue(new BattleAbility.UniqueType(AbilityDetail.Type.CriticalUp, 0, 0L))
				+ BattleUserState.Instance.GetCiriticalRate();
		}

		public override int GetAttackPower()
		{
			return AddBufValue(
				new BattleAbility.UniqueType(AbilityDetail.Type.AttackUp, 0, 0L),
				rider.Attack);
		}

		public override int GetAttackWeight()
		{
			return base.GetAttackWeight();
		}

		public override App.Model.SpecialSkill GetSpecialSkill()
		{
			return rider.SpecialSkill;
		}

		public override float GetAttackAttributeRate(int attr)
		{
			return base.GetAttackAttributeRate(attr);
		}

		public override int GetAttackAttribute()
		{
			return base.GetAttackAttribute();
		}

		public override int GetDefensePower()
		{
			return AddBufValue(
				new BattleAbility.UniqueType(AbilityDetail.Type.DefenseUp, 0, 0L),
				rider.Defense
			);
		}

		public override int GetDefenseWeight()
		{
			return base.GetDefenseWeight();
		}

		public override float GetCriticalAlleviationRate(int attr)
		{
			return base.GetCriticalAlleviationRate(attr);
		}

		public override int GetDefenseAttribute()
		{
			return base.GetDefenseAttribute();
		}

		public override float GetDamageDownRate(BattleDamageContext context)
		{
			return base.GetDamageDownRate(context);
		}

		public override int GetEffectiveValue(BattleAbility.UniqueType uniqueType)
		{
			return base.GetEffectiveValue(uniqueType);
		}

		/// <summary>
		/// The cache is only recalculated while the rider is not defeated, so a defeated rider
		/// keeps the last value.
		/// </summary>
		private void CalcComebackCoolTime()
		{
			if (!IsDefeat())
			{
				comebackCoolTimeCache = SubBufValue(new BattleAbility.UniqueType(AbilityDetail.Type.ComebackCoolTimeDown, 0, 0L), rider.RevivalCoolTime);
			}
		}

		public float GetComebackCoolTime()
		{
			return comebackCoolTimeCache;
		}

		public int GetEnergyRecoverRate()
		{
			return GetBufValue(new BattleAbility.UniqueType(AbilityDetail.Type.EnergyRecoverRateUp, 0, 0L));
		}

		int GetExtraActionRateCorrection()
		{
			return GetBufValue(new BattleAbility.UniqueType(AbilityDetail.Type.ExtraActionRate, 0, 0L));
		}

		const int ExtraActionRateMax = 10000;

		/// <summary>
		/// A ComebackCoolTimeDown ability refreshes the cached cool time, and an
		/// AddSpecialSkillPoint ability adds its total value once on attach; detaching it does not
		/// take the points back.
		/// </summary>
		public override void OnAttachAbility(IBattleAbilityInstance ability)
		{
			base.OnAttachAbility(ability);

			if (ability.GetSrcAbility().GetUniqueType.Equals(new BattleAbility.UniqueType(AbilityDetail.Type.ComebackCoolTimeDown, 0, 0L)))
			{
				CalcComebackCoolTime();
			}

			if (ability.GetSrcAbility().GetUniqueType.Equals(new BattleAbility.UniqueType(AbilityDetail.Type.AddSpecialSkillPoint, 0, 0L)))
			{
				AddSpecialPoint(ability.TotalValue());
			}
		}

		/// <summary>
		/// Only the comeback cool time is refreshed on detach.
		/// </summary>
		public override void OnDetachAbility(IBattleAbilityInstance ability)
		{
			base.OnDetachAbility(ability);

			if (ability.GetSrcAbility().GetUniqueType.Equals(new BattleAbility.UniqueType(AbilityDetail.Type.ComebackCoolTimeDown, 0, 0L)))
			{
				CalcComebackCoolTime();
			}
		}

		#region IBattleSaveDataReadWriter
		/// <summary>
		/// Looks up saved info by unit ID and returns false with an error log if none exists.
		/// Points are zeroed and then re-added so the clamp and the MaxSpecialSkillPoint activation
		/// apply; with no special skill they stay at zero.
		/// </summary>
		public bool Read(BattleSaveData data)
		{
			var charInfo = data.charInfoList.Find(info => info.unitId == rider.UnitID);
			if (charInfo == null)
			{
				Debug.LogError("character info is not found.");
				return false;
			}
			specialSkillPoint = 0;
			AddSpecialPoint(charInfo.specialSkillPoint);

			appearedTime = charInfo.appearedTime;

			rider.Read(data);

			return true;
		}
		/// <summary>
		/// Stores points, slot index and appear time under the rider's unit ID before the rider
		/// writes its own data.
		/// </summary>
		public bool Write(BattleSaveData data)
		{
			data.SetCharacterSpecialSkillPoint(rider.UnitID, specialSkillPoint);
			data.SetCharacterAppearSlotIndex(rider.UnitID, slotIndex);
			data.SetAppearedTime(rider.UnitID, appearedTime);

			rider.Write(data);

			return true;
		}
		#endregion
	}
}
