/*
 * Single-use ability instance: once consumed, it is unavailable and reports itself terminated.
 */
namespace BattleScene.Logic
{
    public class BattleOnceAbilityInstance : BattleAbilityInstance
    {
        private bool bUse = false;
        public BattleOnceAbilityInstance(BattleAbility ability, Character target) : base(ability, target)
        {
        }

        public override bool IsAvailable()
        {
            return !bUse;
        }

        /// <summary>
        /// Flipping bUse is the only state change, so availability and termination switch together.
        /// </summary>
        protected override void OnConsume()
        {
            bUse = true;
        }

        public override bool IsTerminated()
        {
            return bUse;
        }
    }
}
