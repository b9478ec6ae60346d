
/*
 * Ability instance that ends once the battle clock passes an expiry time. On activation it
 * registers a one-shot time callback with BattleConditionNotifier, keyed on itself. That callback
 * sets a flag that makes the instance unavailable and terminated. The expiry time is written to
 * save data.
 */
namespace BattleScene.Logic
{
    public class BattleTimeoutAbilityInstance : BattleAbilityInstance
    {
        bool bTimeout = false;
        /// <summary>
        /// -1 means the expiry is not yet fixed, so OnActivate derives it from the current time; a
        /// value passed to the constructor is kept as is.
        /// </summary>
        float expiredTime = -1;

        public BattleTimeoutAbilityInstance(BattleAbility ability, Character target)
                : base(ability, target)
        {
            expiredTime = -1;
        }

        public BattleTimeoutAbilityInstance(BattleAbility ability, Character target, float expiredTime)
            : this(ability, target)
        {
            this.expiredTime = expiredTime;
        }

        protected override void OnActivate()
        {
            if (expiredTime < 0)
            {
                // Example: RealTotalTime 30 and TermSecond 5 give expiry 35; the More test then
                // fires on the first notified time above 35.
                float now = Singleton<BattleUserState>.Instance.RealTotalTime;
                expiredTime = SrcAbility.TermSecond + now;
            }

            Singleton<BattleConditionNotifier>.Instance.AddTimeCallback(this, expiredTime,
                delegate(BattleConditionNotifier.BattleConditionType type, float time)
                {
                    bTimeout = true;
                },
                BattleConditionNotifier.BattleConditionCompare.More
                );
        }

        protected override void OnTerminate()
        {
            // Drops the pending time callback registered under this instance.
            Singleton<BattleConditionNotifier>.Instance.RemoveAllCallbacks(this);
        }

        public override bool IsAvailable()
        {
            return !bTimeout;
        }

        public override bool IsTerminated()
        {
            return bTimeout;
        }

        protected override void OnWrite(BattleSaveData.AbilityInstanceInfo info)
        {
            info.time = expiredTime;
        }
    }
}
