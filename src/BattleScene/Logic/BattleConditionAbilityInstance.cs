/*
 * Ties the instance's lifetime to its source ability: usable while SrcAbility.IsActive is true.
 */
namespace BattleScene.Logic
{
    public class BattleConditionAbilityInstance : BattleAbilityInstance
    {
        public BattleConditionAbilityInstance(BattleAbility ability, Character target) : base(ability, target)
        {
        }

        public override bool IsAvailable()
        {
            return SrcAbility.IsActive;
        }

        /// <summary>
        /// Exact inverse of IsAvailable, so an inactive source ability ends this instance.
        /// </summary>
        public override bool IsTerminated()
        {
            return !SrcAbility.IsActive;
        }
    }
}
