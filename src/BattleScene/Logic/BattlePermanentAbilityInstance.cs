/*
 * Ability instance that is always available and never terminates, whatever its source ability's
 * state or consumption.
 */
namespace BattleScene.Logic
{
    public class BattlePermanentAbilityInstance : BattleAbilityInstance
    {
        public BattlePermanentAbilityInstance(BattleAbility ability, Character target) : base(ability, target)
        {
        }

        public override bool IsAvailable()
        {
            return true;
        }

        public override bool IsTerminated()
        {
            return false;
        }
    }
}
