using System;

namespace BattleScene.Logic
{
	/// <summary>
	/// 必殺技生成: builds the BattleSpecialSkill subclass that matches a skill's type, for a
	/// character or for a combo led by a character. Chained skills are built the same way.
	/// </summary>
	public static class BattleSpecialSkillFactory
	{
		public static BattleSpecialSkill CreateBattleSpecialSkill(Character character, App.Model.SpecialSkill skill, App.Model.SpecialSkill skillEvolution)
		{
			return Create(character, skill, skillEvolution, null, App.Model.Combo.ComboIdNone);
		}

		/// <summary>
		/// A combo's skill is used by its leader, and the combo attacks with its combined stats.
		/// </summary>
		public static BattleSpecialSkill CreateBattleSpecialSkill(Character leader, BattleComboCharacters combo)
		{
			return Create(leader, combo.SpecialSkill, null, combo, combo.ComboId);
		}

		private static BattleSpecialSkill Create(Character character, App.Model.SpecialSkill skill, App.Model.SpecialSkill skillEvolution,
			BattleDamageContext.IAttacable attacable, int comboId)
		{
			if (skill == null)
			{
				return null;
			}

			Func<App.Model.SpecialSkill, BattleSpecialSkill> chainCreator = (chain) => Create(character, chain, null, attacable, comboId);

			switch ((App.Model.SpecialSkill.SpecialSkillType)skill.special_skill_type)
			{
				case App.Model.SpecialSkill.SpecialSkillType.AttackSkill:
					return new BattleAttackSpecialSkill(character, skill, skillEvolution, chainCreator, attacable);
				case App.Model.SpecialSkill.SpecialSkillType.HealSkill:
					return new BattleHealSpecialSkill(character, skill, skillEvolution, chainCreator);
				case App.Model.SpecialSkill.SpecialSkillType.SupportSkill:
					return new BattleAssistSpecialSkill(character, skill, skillEvolution, chainCreator, comboId);
				default:
					UnityEngine.Debug.LogError("unknown special_skill_type : " + skill.special_skill_type);
					return null;
			}
		}
	}
}
