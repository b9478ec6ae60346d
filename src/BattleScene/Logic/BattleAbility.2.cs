using Manager;
using Master;
using Models;
using Views.Battle.Presenter;

namespace BattleScene.Logic
{
	/// <summary>
	/// Ability owner for the Dliver source; tag and tag id come from the wrapped character.
	/// </summary>
	public class DliverAbilityOwner : BattleAbility.IOwner
	{
		private readonly Character character;

		public DliverAbilityOwner(Character character)
		{
			this.character = character;
		}

		public BattleAbility.OwnerTag GetOwnerTag()
		{
			// Read from the character on every call, not captured at construction.
			return character.GetAbilityOwnerTag();
		}

		public long GetOwnerTagId()
		{
			return character.GetAbilityOwnerTagId();
		}

		public BattleAbility.OwnerType GetOwnerType()
		{
			return BattleAbility.OwnerType.Dliver;
		}

		public long GetOwnerTypeId()
		{
			// Always 0, and the key below is always empty: nothing beyond OwnerType identifies
			// this owner kind.
			return 0;
		}

		public string GetOwnerTypeUniqueKey()
		{
			return string.Empty;
		}

		public void OnCharacterDefeat(BattleAbility ability, Character character)
		{
			// Matches the owner by reference as well as the ability, so only an ability registered
			// with this exact owner object is removed; another owner wrapping the same character
			// leaves it in place.
			Singleton<BattleAbilityList>.Instance.RemoveAbility(obj => obj.Owner == this && obj == ability);
		}
	}

	public class GuildAbilityOwner : BattleAbility.IOwner
	{
		private readonly Character character;

		public GuildAbilityOwner(Character character)
		{
			this.character = character;
		}

		public BattleAbility.OwnerTag GetOwnerTag()
		{
			return character.GetAbilityOwnerTag();
		}

		public long GetOwnerTagId()
		{
			return character.GetAbilityOwnerTagId();
		}

		public BattleAbility.OwnerType GetOwnerType()
		{
			return BattleAbility.OwnerType.GuildAbility;
		}

		public long GetOwnerTypeId()
		{
			return 0;
		}

		public string GetOwnerTypeUniqueKey()
		{
			return string.Empty;
		}

		public void OnCharacterDefeat(BattleAbility ability, Character character)
		{
			// Same removal rule as DliverAbilityOwner.OnCharacterDefeat.
			Singleton<BattleAbilityList>.Instance.RemoveAbility(obj => obj.Owner == this && obj == ability);
		}
	}

	public class LeaderAbilityOwner : BattleAbility.IOwner
	{
		private readonly Character character;

		public LeaderAbilityOwner(Character character)
		{
			this.character = character;
		}

		public BattleAbility.OwnerTag GetOwnerTag()
		{
			return character.GetAbilityOwnerTag();
		}

		public long GetOwnerTagId()
		{
			return character.GetAbilityOwnerTagId();
		}

		public BattleAbility.OwnerType GetOwnerType()
		{
			return BattleAbility.OwnerType.LeaderAbility;
		}

		public long GetOwnerTypeId()
		{
			return 0;
		}

		public string GetOwnerTypeUniqueKey()
		{
			return string.Empty;
		}

		public void OnCharacterDefeat(BattleAbility ability, Character character)
		{
			// Same removal rule as DliverAbilityOwner.OnCharacterDefeat.
			Singleton<BattleAbilityList>.Instance.RemoveAbility(obj => obj.Owner == this && obj == ability);
		}
	}

	public class UnitAbilityOwner : BattleAbility.IOwner
	{
		private readonly Character character;

		public UnitAbilityOwner(Character character)
		{
			this.character = character;
		}

		public BattleAbility.OwnerTag GetOwnerTag()
		{
			return character.GetAbilityOwnerTag();
		}

		public long GetOwnerTagId()
		{
			return character.GetAbilityOwnerTagId();
		}

		public BattleAbility.OwnerType GetOwnerType()
		{
			return BattleAbility.OwnerType.UnitAbility;
		}

		public long GetOwnerTypeId()
		{
			return 0;
		}

		public string GetOwnerTypeUniqueKey()
		{
			return string.Empty;
		}

		public void OnCharacterDefeat(BattleAbility ability, Character character)
		{
			// Same removal rule as DliverAbilityOwner.OnCharacterDefeat.
			Singleton<BattleAbilityList>.Instance.RemoveAbility(obj => obj.Owner == this && obj == ability);
		}
	}
}
