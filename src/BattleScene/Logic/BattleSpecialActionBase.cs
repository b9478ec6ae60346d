/*
 * Builds and runs enemy special actions. A static factory finds the action by id in the current
 * round's special_actions and picks a subclass by its type. The constructor builds the whole chain
 * at once by calling that factory for chain_special_action_id with the chain count raised by one,
 * so each action holds at most one successor. Prepare, Execute and Release then walk the chain
 * from head to tail, with OnExecute and OnRelease as the subclass hooks.
 */
namespace BattleScene.Logic
{
    /// <summary>
    /// スペシャルアクション基底クラス.
    /// An enemy tactic owns one; Prepare arms it, Execute runs it and its chained actions, and
    /// the tactic reads Executed to move on.
    /// </summary>
    public abstract class BattleSpecialAction
    {
        public enum State
        {
            None,
            Prepared,
            Executed,
        }

        protected readonly EnemyCharacter enemyCharacter;
        protected readonly App.Model.SpecialAction specialAcition;
        protected readonly int strategySequence;
        protected readonly int tacticSequence;
        /// <summary>
        /// Depth in the chain: 0 for the head made by CreateBattleSpecialAction, one more for each
        /// chained action below it.
        /// </summary>
        protected readonly int chainCount;

        /// <summary>
        /// Stays null when the chain id is the none value, the chain hit its limit, or the factory
        /// found no action for the id.
        /// </summary>
        private BattleSpecialAction chainAction;
        private State state = State.None;

        protected BattleSpecialAction(EnemyCharacter enemy, App.Model.SpecialAction spAction, int strategySequence, int tacticSequence, int chainCount)
        {
            this.enemyCharacter = enemy;
            this.specialAcition = spAction;
            this.strategySequence = strategySequence;
            this.tacticSequence = tacticSequence;
            this.chainCount = chainCount;

            // 連鎖アクション.
            if (spAction.chain_special_action_id != App.Model.SpecialAction.ChainSpecialActionIdNone)
            {
                // If MaxChainCount were 3, actions at depths 0, 1 and 2 get built and the one at
                // depth 2 logs this error instead of making a fourth; a chain pointing back to an
                // earlier id is cut off the same way.
                if (chainCount + 1 < App.Model.SpecialAction.MaxChainCount)
                {
                    this.chainAction = Create(enemy, spAction.chain_special_action_id, strategySequence, tacticSequence, chainCount + 1);
                }
                else
                {
                    UnityEngine.Debug.LogError("special action chain is too long! Max[" + App.Model.SpecialAction.MaxChainCount + "]");
                }
            }
        }

        /// <summary>スペシャルアクションを生成する.</summary>
        public static BattleSpecialAction CreateBattleSpecialAction(EnemyCharacter enemy, int specialActionId, int strategySequence, int tacticSequence)
        {
            return Create(enemy, specialActionId, strategySequence, tacticSequence, 0);
        }

        private static BattleSpecialAction Create(EnemyCharacter enemy, int specialActionId, int strategySequence, int tacticSequence, int chainCount)
        {
            // Only the current round's actions are searched; with no round or no list every id is
            // reported as not found.
            var round = Singleton<BattleUserState>.Instance.CurrentRound;
            App.Model.SpecialAction spAction = null;
            if (round != null && round.special_actions != null)
            {
                spAction = System.Array.Find(round.special_actions, action => action.id == specialActionId);
            }
            if (spAction == null)
            {
                UnityEngine.Debug.LogError("SpecialAction[" + specialActionId + "] is not found!");
                // A null from a chained lookup just ends the chain in the caller's constructor.
                return null;
            }

            switch ((App.Model.SpecialAction.SpecialActionType)spAction.special_action_type)
            {
                case App.Model.SpecialAction.SpecialActionType.Attack:
                    return new BattleSpecialActionAttack(enemy, spAction, strategySequence, tacticSequence, chainCount);
                case App.Model.SpecialAction.SpecialActionType.Heal:
                    return new BattleSpecialActionHeal(enemy, spAction, strategySequence, tacticSequence, chainCount);
                case App.Model.SpecialAction.SpecialActionType.Assist:
                    return new BattleSpecialActionAssist(enemy, spAction, strategySequence, tacticSequence, chainCount);
                case App.Model.SpecialAction.SpecialActionType.Standby:
                    return new BattleSpecialActionStandBy(enemy, spAction, strategySequence, tacticSequence, chainCount);
                // Any other type value, including one the enum does not define, gets the
                // do-nothing action, so it still passes through Prepare and Execute.
                default:
                    return new BattleSpecialActionDoNothing(enemy, spAction, strategySequence, tacticSequence, chainCount);
            }
        }

        public State GetState()
        {
            return this.state;
        }

        public App.Model.SpecialAction GetSpecialAction()
        {
            return this.specialAcition;
        }

        /// <summary>実行準備.</summary>
        public void Prepare()
        {
            // Calling Prepare again after Execute puts the state back to Prepared, for this action
            // and its whole chain.
            this.state = State.Prepared;
            if (this.chainAction != null)
            {
                this.chainAction.Prepare();
            }
        }

        /// <summary>このアクションと連鎖アクションを実行する.</summary>
        public void Execute(BattleScene.UI.EffectObjectController damageEffect)
        {
            // This action's effect runs before its successor's, and the state turns Executed only
            // after the whole chain has returned; an exception thrown here leaves the state
            // unchanged.
            OnExecute(damageEffect);
            if (this.chainAction != null)
            {
                this.chainAction.Execute(damageEffect);
            }
            this.state = State.Executed;
        }

        public void Release()
        {
            if (this.chainAction != null)
            {
                // The successor is released and dropped before this action's own OnRelease runs,
                // so a second Release call skips the chain.
                this.chainAction.Release();
                this.chainAction = null;
            }
            OnRelease();
        }

        protected abstract void OnExecute(BattleScene.UI.EffectObjectController damageEffect);

        protected virtual void OnRelease()
        {
        }
    }

    /// <summary>スペシャルアクション-何もしない.</summary>
    public class BattleSpecialActionDoNothing : BattleSpecialAction
    {
        public BattleSpecialActionDoNothing(EnemyCharacter enemy, App.Model.SpecialAction spAction, int strategySequence, int tacticSequence, int chainCount)
            : base(enemy, spAction, strategySequence, tacticSequence, chainCount)
        {
        }

        protected override void OnExecute(BattleScene.UI.EffectObjectController damageEffect)
        {
        }
    }
}
