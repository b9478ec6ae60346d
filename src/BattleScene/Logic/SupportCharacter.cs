using System;
using System.Collections.Generic;
using App.Model;
using BattleScene.UI;

namespace BattleScene.Logic
{
	/// <summary>
	/// 援護キャラ: a support rider waiting beside the area gauge. It takes no part in the fight
	/// (never a target, never attacks); its only act is its special skill, started by the
	/// support button. A newer support character replaces it through RemoveByRefresh.
	/// </summary>
	public class SupportCharacter : Character, IBattleSpecialSkillCharacter
	{
		private readonly BattleRider rider;
		private readonly BattleSpecialSkill specialSkill;
		private BattleSpecialSkillEngine engine;
		private bool isRemovedByRefresh;

		private SupportCharacter(BattleRider rider)
			: base(rider.Unit)
		{
			this.rider = rider;
			SetName(string.Format("Support[{0}/{1}]", rider.UnitID, rider.Unit.name));

			if (null != rider.SpecialSkill)
			{
				specialSkill = BattleSpecialSkillFactory.CreateBattleSpecialSkill(this, rider.SpecialSkill, rider.SpecialSkillEvolution);
			}
		}

		public static SupportCharacter Create(BattleRider rider)
		{
			var c = new SupportCharacter(rider);
			c.Initialize();
			return c;
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();
			if (null != specialSkill)
			{
				specialSkill.Initilize();
				remainHpRateProvider.AddAvailableOwner(specialSkill);
			}
		}

		protected override void OnRelease()
		{
			base.OnRelease();
			if (specialSkill != null)
			{
				specialSkill.Release();
			}
		}

		/// <summary>
		/// The skill can only be used where the area gauge exists, as for the deck riders.
		/// </summary>
		public bool IsSpecialSkillAvailable()
		{
			if (IsRemovable() || specialSkill == null)
			{
				return false;
			}
			if (!BattleAreaManager.Instance.HasAreaGauge())
			{
				return false;
			}
			return specialSkill.IsAvailable();
		}

		/// <summary>
		/// Runs the support skill: onUsed is called when it starts, onCompleted after its effect
		/// and hit have finished.
		/// </summary>
		public void Execute(Action onUsed, Action onCompleted)
		{
			engine = new BattleSpecialSkillEngine((context) =>
			{
				if (onCompleted != null)
				{
					onCompleted();
				}
			});
			engine.AddSpecialSkill(this, true);
			if (onUsed != null)
			{
				onUsed();
			}
			engine.Execute();
		}

		/// <summary>
		/// Taken out of the battle on the next object-list update.
		/// </summary>
		public void RemoveByRefresh()
		{
			isRemovedByRefresh = true;
		}

		public override bool IsRemovable()
		{
			return isRemovedByRefresh || base.IsRemovable();
		}

		public override bool IsTargetable()
		{
			return false;
		}

		public override bool IsAppeared()
		{
			return false;
		}

		public override int GetTag()
		{
			return (int)BattleManager.BattleObjectTags.UserRider;
		}

		public override BattleAbility.OwnerTag GetAbilityOwnerTag()
		{
			return BattleAbility.OwnerTag.Support;
		}

		public override int GetMaxHp()
		{
			return rider.Health;
		}

		public override int GetCriticalRate()
		{
			return rider.CriticalRate;
		}

		public override int GetAttackPower()
		{
			return rider.Attack;
		}

		public override int GetDefensePower()
		{
			return rider.Defense;
		}

		public override App.Model.SpecialSkill GetSpecialSkill()
		{
			return rider.SpecialSkill;
		}

		#region IBattleSpecialSkillCharacter
		bool IBattleSpecialSkillCharacter.Execute(IBattleSpecialSkillContext context, Action<Action> callback)
		{
			if (!IsSpecialSkillAvailable())
			{
				return false;
			}
			specialSkill.ExecuteSkill(context, callback);
			return true;
		}

		BattleEffectSpecialBase IBattleSpecialSkillCharacter.Create(IBattleSpecialSkillContext context)
		{
			return BattleUIManager.Instance.BattleEffect.CreateEffectSpecial();
		}

		bool IBattleSpecialSkillCharacter.IsUseSubCharacters(IBattleSpecialSkillContext context)
		{
			return false;
		}

		Character IBattleSpecialSkillCharacter.ToCharacter(IBattleSpecialSkillContext context)
		{
			return this;
		}

		void IBattleSpecialSkillCharacter.OnCompleted(IBattleSpecialSkillContext context)
		{
		}
		#endregion
	}
}
