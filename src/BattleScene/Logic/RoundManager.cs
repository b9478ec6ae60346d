/*
 * Runs a battle's rounds as a state machine that the caller polls through Update. SetNextRound
 * advances the round counter, and OnSetup then registers the round's win condition: time, goal
 * line and base destruction go through the condition notifier, while boss and enemy defeat go
 * through the enemy creator's event. OnSetup then starts the enemies and plays a start effect, and
 * the tutorial manager's callback moves the state to Round. Each win handler only sets RoundClear.
 * The next Update runs RoundClear, which tears down callbacks and, when more rounds remain, chains
 * clear effects and a fade before reaching RoundEnd, where Update notifies the round clear. Only
 * the round number goes into and comes back from battle save data.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BattleScene.Logic
{
    /// <summary>
    /// Acts as its own save-data reader and writer, so Read can already run inside the constructor
    /// when an aborted-battle file exists.
    /// </summary>
    public class RoundManager : IBattleSaveDataReadWriter
    {
        /// <summary>
        /// Values Update hands back: WaitForStart while the start effect and tutorial run, Running
        /// during play, WaitForNext while clear effects run, and Cleared both before the first
        /// round is set and at round end.
        /// </summary>
        public enum RoundUpdateState
        {
            WaitForStart,
            Running,
            WaitForNext,
            Cleared,
        }

        /// <summary>
        /// Order of progress: RountInit (constructor), RoundStart (OnSetup), Round
        /// (OnRoundStarted), RoundClear (any win handler), RoundClearWait (RoundClear), RoundEnd
        /// (OnRoundCleared).
        /// </summary>
        private enum RoundState
        {
            RountInit,
            RoundStart,
            Round,
            RoundClear,
            RoundClearWait,
            RoundEnd
        }

        /// <summary>
        /// roundNum counts rounds already set up. With maxRoundNum 3 it goes 1, 2, 3, and
        /// HasNextRound turns false after the third SetNextRound.
        /// </summary>
        private readonly int maxRoundNum;
        private EnemyCharacterCreator enemyCreator = new EnemyCharacterCreator();
        private BattleScene.UI.BattleEffectBattleState stateEffect = null;
        private RoundState state = RoundState.RoundStart;
        private App.Model.Round currentData = null;
        private int roundNum = 0;
        private UI.BattleEffect.BattleFadePlate fadePlate;

        public RoundManager(int roundNum, BattleScene.UI.BattleEffectBattleState stateEffect)
        {
            maxRoundNum = roundNum;
            this.stateEffect = stateEffect;
            // Until the first SetNextRound call, Update reports Cleared in this state.
            state = RoundState.RountInit;

            // 再開時のデータ復元
            if (Singleton<BattleSaveDataController>.Instance.IsAbortedFile())
            {
                // This instance is passed as the reader. Its Read below restores only roundNum, so
                // a resumed battle counts on from the saved round.
                Singleton<BattleSaveDataController>.Instance.Read(this);
            }
        }

        /// <summary>
        /// 次ラウンドがあるかどうか
        /// </summary>
        /// <returns>true: 次ラウンドあり, false: 次ラウンドなし</returns>
        public bool HasNextRound()
        {
            // For example, maxRoundNum 3 and roundNum 2 gives true; after the third round, 3 < 3
            // gives false.
            return roundNum < maxRoundNum;
        }

        /// <summary>
        /// 次ラウンドへ
        /// </summary>
        public void SetNextRound(App.Model.Round nextRound, float offsetTime)
        {
            // Calls past the last round only log an error; currentData, roundNum and state stay
            // unchanged.
            if (roundNum < maxRoundNum)
            {
                currentData = nextRound;
                // The increment comes before OnSetup, so the user state, header text and tutorial
                // all see the 1-based number of the round being started.
                roundNum++;
                OnSetup(currentData, offsetTime);
            }
            else
            {
                UnityEngine.Debug.LogError("SetNextRound is called, but this battle has not next round. ("+ roundNum + "/" + maxRoundNum + ")");
            }
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        public void Release()
        {
            // Runs before enemyCreator is nulled, because OnCleanup releases the creator through
            // that field.
            OnCleanup();
            stateEffect = null;
            enemyCreator = null;

            // A fade plate exists only if a round-clear fade started and the next OnSetup has not
            // yet removed it.
            if(fadePlate!=null)
            {
                fadePlate.DoRemove();
                fadePlate = null;
            }
        }

        /// <summary>
        /// コンティニュー時のリセット
        /// </summary>
        public void ResetOnContinue()
        {
            // enemyCreator is nulled by Release, so this must be called before Release.
            enemyCreator.ResetOnContinue();
        }

        /// <summary>
        /// Releases the enemies and drops every notifier callback registered with this instance as
        /// owner (time, goal line and state). It is called from both Release and RoundClear.
        /// </summary>
        private void OnCleanup()
        {
            if(enemyCreator != null)
            {
                enemyCreator.Release();
            }
            Singleton<BattleConditionNotifier>.Instance.RemoveAllCallbacks(this);
        }

        /// <summary>
        /// ラウンドの開始処理
        /// </summary>
        /// <param name="round"></param>
        private void OnSetup(App.Model.Round round, float offsetTime)
        {
            // currentData was assigned by SetNextRound just before this call, so it is the same
            // object as the round parameter.
            Singleton<BattleUserState>.Instance.CurrentRound = currentData;
            Singleton<BattleUserState>.Instance.CurrentRoundNum = roundNum;
            Singleton<BattleUserState>.Instance.SetRondStartTime();
            Singleton<UI.BattleUIManager>.Instance.HeaderModule.UpdateRoundText();
            BattleConditionNotifier notifier = Singleton<BattleConditionNotifier>.Instance;
            // Each case wires one route to RoundClear; the OrTimeLimit cases wire two, and
            // whichever fires first removes the other in its handler.
            switch((App.Model.Round.WinCondition)round.condition_type)
            {
            case App.Model.Round.WinCondition.TimeLimit:
                // 制限時間を超えている
                float time = round.condition_value + offsetTime;
                // The threshold is shifted by offsetTime. A limit of 60 with an offset of 15 fires
                // once the notifier's time is more than 75.
                notifier.AddTimeCallback(this, time, OnClaerByTimeUp, BattleConditionNotifier.BattleConditionCompare.More);
                break;

            case App.Model.Round.WinCondition.DistancePass:
                // ゴールラインを超えている
                int goalLine = round.condition_value;
                // condition_value is used directly as the goal line index.
                notifier.AddGoalLineCallback(this, goalLine, OnClearByGoalLine);
                break;

            case App.Model.Round.WinCondition.BaseDestruction:
                // 敵拠点を破壊している
                notifier.AddStateCallback(this, BattleConditionNotifier.BattleObjectStateType.ObjectDefeated, OnDefeatBase);
                break;

            case App.Model.Round.WinCondition.BossDefeat:
                // The creator raises several event types, so OnDefeatBoss reacts only to
                // AllBossDefeated.
                enemyCreator.OnEvent += this.OnDefeatBoss;
                break;

            case App.Model.Round.WinCondition.EnemiesDefeat:
                enemyCreator.OnEvent += this.OnDefeatEnemies;
                break;

            // OnClaerByTimeUp unsubscribes OnDefeatEnemies, and OnDefeatEnemies removes the time
            // callback, so only the first of the two clears the round.
            case App.Model.Round.WinCondition.EnemiesDefeatOrTimeLimit:
                enemyCreator.OnEvent += this.OnDefeatEnemies;
                time = round.condition_value + offsetTime;
                notifier.AddTimeCallback(this, time, OnClaerByTimeUp, BattleConditionNotifier.BattleConditionCompare.More);
                break;

            case App.Model.Round.WinCondition.BossDefeatOrTimeLimit:
                enemyCreator.OnEvent += this.OnDefeatBoss;
                time = round.condition_value + offsetTime;
                notifier.AddTimeCallback(this, time, OnClaerByTimeUp, BattleConditionNotifier.BattleConditionCompare.More);
                break;
            }

            enemyCreator.Initialize(round, offsetTime);

            // Update now reports WaitForStart and does not tick enemies until OnRoundStarted runs.
            this.state = RoundState.RoundStart;

            // The black fade plate from the previous round's clear sequence stays in place until
            // the next round is set up, and is removed here.
            if(fadePlate != null)
            {
                fadePlate.DoRemove();
                fadePlate = null;
            }

            Singleton<BattleResourceManager>.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.RoundStart);
            // The chain runs start effect, then the tutorial manager, then OnRoundStarted. The
            // lambda's state parameter is the effect state, not the field.
            stateEffect.Play(UI.BattleEffectBattleState.EffectState.RoundStart, (state) =>
            {
                Singleton<BattleTutorialManager>.Instance.OnRoundStart(roundNum, OnRoundStarted);
            });
        }

        /// <summary>
        /// Only the Round state ticks enemies. RoundEnd remains the state, so each later Update
        /// call in it repeats the area release and the round-clear notification until SetNextRound
        /// runs.
        /// </summary>
        public RoundUpdateState Update(float elapsedTime)
        {
            switch (state)
            {
                case RoundState.RountInit:
                    return RoundUpdateState.Cleared;

                case RoundState.RoundStart:
                    return RoundUpdateState.WaitForStart;

                case RoundState.Round:
                    // enemyCreator is null after Release.
                    if (enemyCreator != null)
                    {
                        enemyCreator.Update(elapsedTime);
                    }
                    return RoundUpdateState.Running;

                case RoundState.RoundClear:
                    // RoundClear leaves this state (RoundClearWait or RoundEnd), so it runs only
                    // once per clear.
                    RoundClear();
                    return RoundUpdateState.WaitForNext;

                case RoundState.RoundClearWait:
                    return RoundUpdateState.WaitForNext;

                case RoundState.RoundEnd:
                    Singleton<BattleAreaManager>.Instance.ReleaseAreaByRoundClear();
                    Singleton<BattleConditionNotifier>.Instance.NotifyRoundClearCallback(roundNum);
                    return RoundUpdateState.Cleared;

                default:
                    Debug.LogError("Detects Illigal round state.");
                    return RoundUpdateState.Cleared;
            }
        }

        private void OnRoundStarted()
        {
            this.state = RoundState.Round;
            Singleton<BattleGameTimeController>.Instance.RevertSwitchedSpeed();
        }

        /// <summary>
        /// Ends the clear sequence; reached directly on the final round, or from the fade-out
        /// completion on earlier rounds.
        /// </summary>
        private void OnRoundCleared()
        {
            Debug.Log("Round Cleared.");
            Singleton<UI.BattleUIManager>.Instance.BattleEffect.DestroyEffectRoundClear();
            state = RoundState.RoundEnd;
        }

        private void RoundClear()
        {
            Singleton<UI.BattleUIManager>.Instance.FooterModule.CancelSpecialSkill();
            Singleton<BattleGameTimeController>.Instance.SpeedType = BattleGameTimeController.GameSpeedType.UIStop;

            //ラウンドに関わる処理
            enemyCreator.OnRoundClear();
            // Removing all notifier callbacks here stops a remaining condition, such as a pending
            // time limit, from setting RoundClear again.
            OnCleanup();

            // Only surviving characters play the round-clear pose and later receive the clear
            // effect.
            List<UserCharacter> userCharacters = Singleton<BattleObjectList>.Instance.Find<UserCharacter>(delegate (UserCharacter target)
            {
                return !target.IsDefeat();
            });
            foreach (UserCharacter character in userCharacters)
            {
                //state moveに見せて待機モーションを再生
                character.OnRoundClear();
            }
            // Set before branching, so Update returns WaitForNext while the asynchronous effects
            // below run.
            this.state = RoundState.RoundClearWait;
            // Only intermediate rounds get the clear effect and fade. With 3 rounds, roundNum 3
            // skips straight to OnRoundCleared.
            if (roundNum < maxRoundNum)
            {
                Singleton<UI.BattleUIManager>.Instance.BattleEffect.SetGaugeVisible(false);
                Singleton<BattleResourceManager>.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.RoundClear);
                // Once the end effect finishes, a round-clear effect is built, survivors and all
                // carriers are attached to it, its camera is set, and its completion leads to
                // OnPlayEffectRoundClear.
                stateEffect.Play(UI.BattleEffectBattleState.EffectState.RoundEnd, delegate (UI.BattleEffectBattleState.EffectState state)
                {
                    UI.BattleEffectRoundClear battleEffectRoundClear = Singleton<UI.BattleUIManager>.Instance.BattleEffect.CreateEffectRoundClear();
                    // This list was captured before the effect started, so it is not re-filtered
                    // here.
                    foreach (UserCharacter character2 in userCharacters)
                    {
                        character2.SetupRoundClearEffect(battleEffectRoundClear);
                    }
                    List<UserCarrier> userCarriers = Singleton<BattleObjectList>.Instance.Find<UserCarrier>();
                    foreach (UserCarrier carrier in userCarriers)
                    {
                        carrier.SetupRoundClearEffect(battleEffectRoundClear);
                    }
                    battleEffectRoundClear.SetCamera();
                    battleEffectRoundClear.PlayEffectRoundClear(delegate
                    {
                        OnPlayEffectRoundClear(battleEffectRoundClear);
                    });
                });
            }
            else
            {
                OnRoundCleared();
            }
        }

        void OnPlayEffectRoundClear(UI.BattleEffectRoundClear battleEffectRoundClear)
        {
            // After the tutorial step, a 2-second black fade-out runs on the ForeFront canvas. On
            // completion it unsets the effect camera, shows the gauge again and calls
            // OnRoundCleared.
            Singleton<BattleTutorialManager>.Instance.OnRoundClear(roundNum, () =>
            {
                //--暗転
                UI.BattleEffect.BattleFadeSettings fadeSetting = new UI.BattleEffect.BattleFadeSettings();
                fadeSetting.SetData(Color.black, 2.0f, UI.BattleEffect.BattleFadeSettings.FadeType.Out, () =>
                {
                    battleEffectRoundClear.UnsetCamera();
                    Singleton<UI.BattleUIManager>.Instance.BattleEffect.SetGaugeVisible(true);
                    OnRoundCleared();
                },
                false, Singleton<SceneManager>.Instance.GetCanvas(CanvasLabel.ForeFront));
                // The plate is kept in the field so the next OnSetup or Release can remove it.
                fadePlate = Singleton<UI.BattleUIManager>.Instance.BattleEffect.CreateFadePlate(fadeSetting);
                fadePlate.DoStart();
                //--暗転ここまで
            });
        }

        private void OnClaerByTimeUp(BattleConditionNotifier.BattleConditionType type, float seconds)
        {
            // A time-up is ignored once a battle-clear effect exists.
            if(Singleton<UI.BattleUIManager>.Instance.BattleEffect.GetEffectBattleClear()==null)
            {
                // For combined conditions, the defeat handler is unsubscribed so a later defeat
                // event cannot clear the round a second time.
                switch((App.Model.Round.WinCondition)Singleton<BattleUserState>.Instance.CurrentRound.condition_type)
                {
                case App.Model.Round.WinCondition.EnemiesDefeatOrTimeLimit:
                    enemyCreator.OnEvent -= this.OnDefeatEnemies;
                    break;

                case App.Model.Round.WinCondition.BossDefeatOrTimeLimit:
                    enemyCreator.OnEvent -= this.OnDefeatBoss;
                    break;
                }
                state = RoundState.RoundClear;
            }
        }

        private void OnClearByGoalLine(BattleConditionNotifier.BattleConditionType type, int index)
        {
            state = RoundState.RoundClear;
        }

        private void OnDefeatBoss(EnemyCharacterCreator.EventType type)
        {
            if (type == EnemyCharacterCreator.EventType.AllBossDefeated)
            {
                // Only the combined condition registered a time callback; removing it stops a
                // later time-up from clearing again.
                if((App.Model.Round.WinCondition)Singleton<BattleUserState>.Instance.CurrentRound.condition_type == App.Model.Round.WinCondition.BossDefeatOrTimeLimit)
                {
                    Singleton<BattleConditionNotifier>.Instance.RemoveTimeCallback(this);
                }

                state = RoundState.RoundClear;
            }
        }

        private void OnDefeatBase(BattleConditionNotifier.BattleObjectStateType type, BattleObject obj)
        {
            // Only objects this creator reports as its carriers count as the base; other defeated
            // objects are ignored.
            if (enemyCreator.IsCarrier(obj))
            {
                state = RoundState.RoundClear;
            }
        }

        private void OnDefeatEnemies(EnemyCharacterCreator.EventType type)
        {
            // Other event types from the creator are ignored.
            if (type == EnemyCharacterCreator.EventType.AllEnemiesDefeated)
            {
                if ((App.Model.Round.WinCondition)Singleton<BattleUserState>.Instance.CurrentRound.condition_type == App.Model.Round.WinCondition.EnemiesDefeatOrTimeLimit)
                {
                    Singleton<BattleConditionNotifier>.Instance.RemoveTimeCallback(this);
                }

                state = RoundState.RoundClear;
            }
        }

        /// <summary>
        /// Only roundNum is restored; state and currentData are left for SetNextRound to set. Both
        /// Read and Write always return true.
        /// </summary>
        public bool Read(BattleSaveData data)
        {
            roundNum = data.battleInfo.currentRoundNum;
            return true;
        }

        public bool Write(BattleSaveData data)
        {
            data.battleInfo.currentRoundNum = roundNum;
            return true;
        }

        public string GetDebugInfo()
        {
            // For example, "Round [Round] RivalCount [2]" when two units of the current round are
            // rivals.
            string info = "Round [" + state + "]";
            if (currentData != null)
            {
                int rivalNum = 0;
                foreach (var unit in currentData.round_units)
                {
                    if (unit != null && unit.IsRival() == true)
                    {
                        rivalNum++;
                    }
                }
                info = info + " RivalCount [" + rivalNum + "]";
            }
            return info;
        }
    }
}
