/*
 * Shows what final evolution requires: the current level against the max level at the base maximum
 * rank, and the special skill level against its maximum. Values are red while the requirement is
 * not met. Units without a special skill show "-" for both skill values.
 */
using App;
using App.Model;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Parts.Unit.Evolve
{
    public class FinalEvolveInfo : MonoBehaviour
    {
        [SerializeField] Text levelCurrent;
        [SerializeField] Text levelRequired;
        [SerializeField] Text specialSkillLevelCurrent;
        [SerializeField] Text specialSkillLevelRequired;

        public void UpdateView(UserRider unit)
        {
            levelCurrent.text = unit.level.ToString();
            // The level is white only when the unit is at the base maximum rank and at max level
            // for that rank; otherwise it is red.
            levelCurrent.color = unit.IsRankMaxBase() && unit.IsMaxLevel() ? Color.white : Color.red;
            // The required level is the max level at the base maximum rank, not at the unit's
            // current rank.
            levelRequired.text = unit.GetMaxLevel(UserRider.GetRankMaxBase()).ToString();
            bool hasSpecialSkill = unit.HasSpecialSkill();
            specialSkillLevelCurrent.text = hasSpecialSkill ? unit.special_skill_level.ToString() : "-";
            // The skill level is red only while the unit has a special skill that is not yet
            // maxed; the "-" shown without a skill stays white.
            specialSkillLevelCurrent.color = hasSpecialSkill && !unit.IsSpecialSkillMax() ? Color.red : Color.white;
            specialSkillLevelRequired.text = hasSpecialSkill ? unit.GetSpecialSkillMaxLevel().ToString() : "-";
        }
    }
}
