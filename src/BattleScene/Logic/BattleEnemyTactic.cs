/*
 * Drives one enemy tactic through a repeating timed cycle. It waits for the trigger delay,
 * optionally shows a notice effect and lets it fade, then runs a special action until that action
 * reports Executed and starts over. Update adds the elapsed time for the current state and moves
 * at most one state per call. ChangeState resets that timer, prepares the special action on entry
 * to StartSpecialAction, and reports every transition to the owning enemy character. The
 * constructor creates the special action before Reset runs.
 */
using App.Model;
using UnityEngine;

namespace BattleScene.Logic {
    public class BattleEnemyTactic {
        public enum State : int {
            Wait = 0,
            PlayNoticeEffect = 1,
            StopNoticeEffect = 2,
            StartSpecialAction = 3,
        }
        /// <summary>
        /// Seconds reserved at the end of the notice effect for its fade; the StopNoticeEffect
        /// state lasts exactly this long.
        /// </summary>
        private const int EffectFadeTimeOffset = 1;

        private readonly EnemyCharacter enemyCharacter;
        private readonly EnemyTactic enemyTactic;
        private BattleSpecialAction battleSpecialAction;

        private State state;
        private float totalStateElapsedTime;
        private readonly int noticeEffectPlayTimeWithoutFadeTime;

        public BattleEnemyTactic(EnemyCharacter enemy, EnemyTactic tactic, int strategySequence) {
            enemyCharacter = enemy;
            enemyTactic = tactic;

            // Play time minus the fade, floored at 0. Example: a notice_effect_play_time of 3
            // gives 2 seconds in PlayNoticeEffect plus 1 in StopNoticeEffect, 3 in total. A play
            // time of 1 gives 0, so PlayNoticeEffect ends on the next Update.
            noticeEffectPlayTimeWithoutFadeTime = Mathf.Max(enemyTactic.notice_effect_play_time - EffectFadeTimeOffset, 0);

            battleSpecialAction = BattleSpecialAction.CreateBattleSpecialAction(enemyCharacter, enemyTactic.special_action_id, strategySequence, GetSequence());

            if (battleSpecialAction == null) {
                //エラー
                Debug.LogErrorFormat("BattleSpecialAction is null!");
                return;
            }
            // state still holds its default Wait here, so Reset only calls ChangeState(Wait),
            // which notifies the enemy character and zeroes the timer.
            Reset();
        }

        public void Release() {
            battleSpecialAction.Release();
            battleSpecialAction = null;
        }
        
        /// <summary>
        /// Returns true only on the call where the special action is seen as Executed and the cycle
        /// goes back to Wait. Time past a threshold is not carried into the next state, because
        /// ChangeState zeroes the timer.
        /// </summary>
        public bool Update(float elapsedTime) {
            bool isExecuteAction = false;

            State nextState = state;
            totalStateElapsedTime += elapsedTime;

            switch (state) {
                case State.Wait: {
                        if (totalStateElapsedTime >= enemyTactic.trigger_wait) {
                            // A notice play time of 0 skips both notice states and goes straight
                            // to the special action.
                            if (enemyTactic.notice_effect_play_time != 0) {
                                nextState = State.PlayNoticeEffect;
                            } else {
                                nextState = State.StartSpecialAction;
                            }
                        }
                    }
                    break;
                case State.PlayNoticeEffect: {
                        if (totalStateElapsedTime >= noticeEffectPlayTimeWithoutFadeTime) {
                            nextState = State.StopNoticeEffect;
                        }
                    }
                    break;
                case State.StopNoticeEffect: {
                      if (totalStateElapsedTime >= EffectFadeTimeOffset) {
                          nextState = State.StartSpecialAction;
                      }
                    }
                    break;
                case State.StartSpecialAction: {
                        // The cycle stays in StartSpecialAction for as long as the special action
                        // has not reached Executed; there is no timeout here.
                        if (battleSpecialAction.GetState() == BattleSpecialAction.State.Executed) {
                            nextState = State.Wait;
                            isExecuteAction = true;
                        }
                    }
                    break;

            }
            if (state != nextState) {
                ChangeState(nextState);
            }
            return isExecuteAction;
        }

        public State GetState() {
            return state;
        }

        /// <summary>
        /// From PlayNoticeEffect it passes through StopNoticeEffect first, so the enemy character
        /// is told the notice ended before it sees Wait.
        /// </summary>
        public void Reset()
        {
            if(state == State.PlayNoticeEffect)
            {
                ChangeState(State.StopNoticeEffect);
            }
            ChangeState(State.Wait);
        }

        public int GetSequence() {
            return enemyTactic.sequence;
        }

        public bool IsPlayCutIn()
        {
            return enemyTactic.IsPlayCutIn();
        }

        public bool IsDisplaySpActionGauge()
        {
            return enemyTactic.IsDisplaySpActionGauge();
        }

        //予告進捗率
        public int GetNoticePercentage() {
            //0-100
            return (int)(Mathf.Lerp(0, 100, totalStateElapsedTime / noticeEffectPlayTimeWithoutFadeTime));
        }

        public EnemyTactic.MotionType GetMotionType() {
            return (EnemyTactic.MotionType)enemyTactic.motion_type;
        }

        public BattleSpecialAction GetBattleSpecialAction() {
            return battleSpecialAction;
        }

        /// <summary>
        /// Prepare is called before the new state is stored and announced to the enemy character.
        /// </summary>
        private void ChangeState(State nextState) {
            if (nextState == State.StartSpecialAction) {
                battleSpecialAction.Prepare();
            }
            state = nextState;
            enemyCharacter.OnBattleEnemyTacticStateChange(state, this);
            totalStateElapsedTime = 0;
        }
    }
}
