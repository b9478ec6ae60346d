/*
 * Drives one enemy's action pattern during battle. It gathers the round's tactic rows that share
 * the strategy's tactic id, sorts them by sequence, and steps through them in a loop from Update
 * while the strategy is active. The strategy's trigger type decides when it is active: Permanent
 * turns on at once, Hp and battle-rush triggers react to events, time-since triggers register
 * callbacks with BattleConditionNotifier keyed by this object, and DisplayTime is polled each
 * Update. Triggers only reserve a stop; Update carries it out once the current tactic is back in
 * its Wait state, and that resets progress to the first tactic.
 */
using App.Model;
using BattleScene.Logic;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BattleScene.Logic
{
    /// <summary>
    /// 敵発動パターン管理クラス.
    /// </summary>
    public class BattleEnemyStrategy
    {
        // --------------------------------------------------

        /// <summary>データに格納できる行動パターンの最大数。</summary>
        const int MaxTacticCount = 99;

        // --------------------------------------------------
        // Refference.

        /// <summary>戦闘中の敵キャラクター.</summary>
        private readonly EnemyCharacter enemyCharacter;

        /// <summary>制御対象の行動パターン.</summary>
        private readonly EnemyStrategy enemyStrategy;

        /// <summary>バトル用行動パターンリスト.</summary>
        private List<BattleEnemyTactic> battleEnemyTactics = new List<BattleEnemyTactic>();

        // --------------------------------------------------
        // Variable.

        /// <summary>敵行動パターンが実行可能か.</summary>
        private bool isActive = false;

        /// <summary>次回の更新で敵行動パターンを停止させるか.</summary>
        private bool isDeactivateReserved = false;

        /// <summary>現在実行中のリストの行動番号.</summary>
        private int currentTacticSequence = 0;

        // --------------------------------------------------

        /// <summary>コンストラクタ.</summary>
        /// <param name="enemy"></param>
        public BattleEnemyStrategy(EnemyCharacter enemy, EnemyStrategy strategy)
        {
            // Both references are stored before the helpers run, because CreateBattleEnemyTactics
            // and SetTrigger read enemyStrategy and enemyCharacter; with the Permanent trigger the
            // strategy is already active when the constructor returns.
            this.enemyCharacter = enemy;
            this.enemyStrategy = strategy;
            this.CreateBattleEnemyTactics();
            this.SetTrigger();
        }

        /// <summary>解放.</summary>
        public void Release()
        {
            // Time callbacks were registered with this object as the key, so they are removed
            // first, before the tactics they would drive are released.
            this.UnSetTrigger();

            foreach (var tactic in battleEnemyTactics)
            {
                tactic.Release();
            }

            battleEnemyTactics.Clear();
            battleEnemyTactics = null;
        }

        /// <summary>更新.</summary>
        /// <param name="elapsedTime"></param>
        public void Update(float elapsedTime)
        {
            // 設定がないなら実行しない.
            if (battleEnemyTactics.IsNullOrEmpty())
            {
                // An empty tactic list also keeps the indexing below and the modulo by Count at
                // the end of this method from running.
                return;
            }

            // トリガーをチェック.
            this.CheckTrigger();

            // アクティブ化していないならここで終了.
            if (this.isActive == false)
            {
                return;
            }

            // 非アクティブ予約だったら.
            if (this.isDeactivateReserved && this.battleEnemyTactics[this.currentTacticSequence].GetState() == BattleEnemyTactic.State.Wait)
            {
                // 初期化して終了.
                this.Deactivate();
                return;
            }

            // 行動パターンを実行.
            var withChange = this.battleEnemyTactics[this.currentTacticSequence].Update(elapsedTime);

            // 次の行動パターンに進めている時は、行動パターンも更新.
            if (withChange)
            {
                // The index wraps so the pattern loops: with 3 tactics, index 2 becomes 3 and then
                // 3 % 3 = 0, the first tactic again.
                ++this.currentTacticSequence;
                this.currentTacticSequence %= this.battleEnemyTactics.Count;
            }
        }

        #region Initialize.

        /// <summary>BattleEnemyTacticを作成.</summary>
        private void CreateBattleEnemyTactics()
        {
            // The tactic rows come from the current round's data, not from the strategy, so the
            // same strategy can run different tactics per round.
            var currentRound = Singleton<BattleUserState>.Instance.CurrentRound;
            if (currentRound.enemy_tactics == null || currentRound.enemy_tactics.Length == 0)
            {
                return;
            }

            // Several rows share one id; each matching row becomes one step of this pattern.
            var tactics = Array.FindAll <EnemyTactic>(currentRound.enemy_tactics, (tactic) => { return tactic.id == this.enemyStrategy.enemy_tactic_id; });
            // Above the limit nothing is added, so the list stays empty and Update never runs any
            // tactic for this strategy.
            if (tactics.Length > MaxTacticCount)
            {
                Debug.LogErrorFormat("tactic[" + this.enemyStrategy.enemy_tactic_id + "] count is too much! Max[" + BattleEnemyStrategy.MaxTacticCount + "] Count["+tactics.Length.ToString()+"]");
                return;
            }

            if (tactics.Length > 0)
            {
                foreach (var tactic in tactics)
                {
                    // Every tactic receives the same strategy sequence; its own order comes from
                    // GetSequence and is used in the sort below.
                    var battleEnemyTactic = new BattleEnemyTactic(this.enemyCharacter, tactic, this.enemyStrategy.sequence);
                    battleEnemyTactics.Add(battleEnemyTactic);
                }
            }

            // 登録順で配列に格納されておらず、sequenceでソートできないので
            // 念のため必ずsequenceでソートしているように実装しなおす.
            battleEnemyTactics.Sort((a,b) => { return a.GetSequence() - b.GetSequence(); });
        }

        #endregion

        #region Trigger

        /// <summary>トリガー設定、実行.</summary>
        private void SetTrigger()
        {
            // trigger_type is stored as an integer and cast to the enum; values outside the listed
            // cases fall to default and register nothing.
            switch ((EnemyStrategy.TriggerType)this.enemyStrategy.trigger_type)
            {
                case EnemyStrategy.TriggerType.Permanent:
                    this.Activate();
                    break;
                case EnemyStrategy.TriggerType.Hp:
                    // HP変動時のイベントを登録.
                    this.enemyCharacter.OnHpChangeEvent += (obj, prev, current) =>
                    {
                        // HP is turned into a whole percentage before comparing, e.g. HP 37 of max
                        // 120 gives 100 * 37 / 120 = 30.83, floored to 30; every HP change either
                        // activates or reserves a stop.
                        var percentage = Mathf.FloorToInt(100 * obj.GetHp() / (float)obj.GetMaxHp());
                        if (this.CheckTriggerValue(percentage))
                        {
                            this.Activate();
                        }
                        else
                        {
                            this.ReserveDeactivate();
                        }
                    };
                    break;
                // Measured from the moment this object is built, since SetTimeCallback reads
                // RealTotalTime when it is called.
                case EnemyStrategy.TriggerType.TimeSinceAppearance:
                    this.SetTimeCallback();
                    break;
                // Each start of fever mode drops the earlier time callbacks for this object and
                // counts trigger_value again from that moment; the end of fever mode changes
                // nothing.
                case EnemyStrategy.TriggerType.TimeSinceBattleRush:
                    // バトルラッシュ開始、終了時のイベントを登録.
                    Singleton<BattleFeverController>.Instance.OnChangeFeverMode += (isFeverMode) =>
                    {
                        if (isFeverMode == true)
                        {
                            Singleton<BattleConditionNotifier>.Instance.RemoveTimeCallback(this);

                            this.SetTimeCallback();
                        }
                    };
                    break;
                // DisplayTime is handled by CheckTrigger on every Update instead of here.
                case EnemyStrategy.TriggerType.DisplayTime:
                default:
                    // メインループで確認するので処理不要.
                    break;
            }
        }

        /// <summary>トリガーチェック、停止処理.</summary>
        private void UnSetTrigger()
        {
            switch ((EnemyStrategy.TriggerType)this.enemyStrategy.trigger_type)
            {
                case EnemyStrategy.TriggerType.Permanent:
                case EnemyStrategy.TriggerType.Hp:
                case EnemyStrategy.TriggerType.DisplayTime:
                    // 処理なし.
                    break;
                case EnemyStrategy.TriggerType.TimeSinceAppearance:
                case EnemyStrategy.TriggerType.TimeSinceBattleRush:
                    // CachedInstance is used and null-checked, so releasing does nothing more when
                    // no notifier is present.
                    if (Singleton<BattleConditionNotifier>.CachedInstance != null)
                    {
                        Singleton<BattleConditionNotifier>.CachedInstance.RemoveTimeCallback(this);
                    }
                    break;
                default:
                    // no operation.
                    break;
            }
        }

        /// <summary>トリガーチェック.</summary>
        private void CheckTrigger()
        {
            switch ((EnemyStrategy.TriggerType)this.enemyStrategy.trigger_type)
            {
                case EnemyStrategy.TriggerType.DisplayTime:
                    // Display time is floored to whole seconds, e.g. 12.7 becomes 12, so with the
                    // Equal operator the strategy is active only during the second whose floor
                    // matches trigger_value.
                    var triggerTime = Mathf.FloorToInt(Singleton<BattleUserState>.Instance.DisplatTime);
                    if (this.CheckTriggerValue(triggerTime))
                    {
                        // Only the inactive-to-active change calls Activate, and only an active
                        // strategy reserves a stop, so repeated polls do not flip the flags every
                        // frame.
                        if (this.isActive == false)
                        {
                            this.Activate();
                        }
                    }
                    else
                    {
                        if (this.isActive != false)
                        {
                            this.ReserveDeactivate();
                        }
                    }
                    break;

                case EnemyStrategy.TriggerType.Permanent:
                case EnemyStrategy.TriggerType.Hp:
                case EnemyStrategy.TriggerType.TimeSinceAppearance:
                case EnemyStrategy.TriggerType.TimeSinceBattleRush:
                default:
                    // no operation.
                    break;
            }
        }

        /// <summary>条件判定.</summary>
        private bool CheckTriggerValue(long value)
        {
            // Above means at least (>=), Following means at most (<=), More is strictly greater
            // and Less strictly less; an unknown operator never matches.
            switch ((EnemyStrategy.TriggerOperator)this.enemyStrategy.trigger_operator)
            {
                case EnemyStrategy.TriggerOperator.Equal:
                    return value == this.enemyStrategy.trigger_value;
                case EnemyStrategy.TriggerOperator.Above:
                    return value >= this.enemyStrategy.trigger_value;
                case EnemyStrategy.TriggerOperator.Following:
                    return value <= this.enemyStrategy.trigger_value;
                case EnemyStrategy.TriggerOperator.More:
                    return value > this.enemyStrategy.trigger_value;
                case EnemyStrategy.TriggerOperator.Less:
                    return value < this.enemyStrategy.trigger_value;
                default:
                    // no operation.
                    break;
            }

            return false;
        }

        /// <summary>時間経過ごとのコールバックメソッドを登録する.</summary>
        private void SetTimeCallback()
        {
            // Each operator is turned into a callback plus the comparison the notifier uses
            // against the target time RealTotalTime + trigger_value, e.g. appearance at 10 s with
            // trigger_value 5 gives a target of 15 s.
            BattleConditionNotifier.BattleConditionCallback<float> timeCallbackEvent = null;
            var calcTime = BattleConditionNotifier.BattleConditionCompare.Equal;

            switch ((EnemyStrategy.TriggerOperator)this.enemyStrategy.trigger_operator)
            {
                    // 等しい場合は出現してから+[値]秒
                case EnemyStrategy.TriggerOperator.Equal:
                    // Equal activates when the target time is reached and at once registers a
                    // second callback at the then-current time with More, which reserves the stop
                    // as soon as time moves past it, so the pattern is active only for a short
                    // window.
                    timeCallbackEvent = ((type, seconds) =>
                    {
                        this.Activate();

                        Singleton<BattleConditionNotifier>.Instance.AddTimeCallback(this,
                            Singleton<BattleUserState>.Instance.RealTotalTime,
                            (t, s) => { this.ReserveDeactivate(); },
                            BattleConditionNotifier.BattleConditionCompare.More);
                    });
                    calcTime = BattleConditionNotifier.BattleConditionCompare.Equal;
                    break;
                    // 以上の場合は出現から+[値]秒
                case EnemyStrategy.TriggerOperator.Above:
                    // Above and More both activate once and never reserve a stop, so the pattern
                    // keeps running from the target time on.
                    timeCallbackEvent = ((type, seconds) => { this.Activate(); });
                    calcTime = BattleConditionNotifier.BattleConditionCompare.Above;
                    break;
                    // 超過の場合は出現から+[値]秒
                case EnemyStrategy.TriggerOperator.More:
                    timeCallbackEvent = ((type, seconds) => { this.Activate(); });
                    calcTime = BattleConditionNotifier.BattleConditionCompare.More;
                    break;
                    // 以下の場合は出現から+[値]秒
                case EnemyStrategy.TriggerOperator.Following:
                    // Following and Less start active and only reserve a stop; Following uses More
                    // so it stays active at exactly the target time, while Less uses Above so it
                    // stops at that time.
                    this.Activate();
                    timeCallbackEvent = ((type, seconds) => { this.ReserveDeactivate(); });
                    calcTime = BattleConditionNotifier.BattleConditionCompare.More;
                    break;
                case EnemyStrategy.TriggerOperator.Less:
                    this.Activate();
                    timeCallbackEvent = ((type, seconds) => { this.ReserveDeactivate(); });
                    calcTime = BattleConditionNotifier.BattleConditionCompare.Above;
                    break;
                default:
                    break;
            }

            // An unknown operator leaves the callback null, so nothing is registered and this
            // trigger never fires.
            if (timeCallbackEvent != null)
            {
                // 条件通過時間の登録.
                Singleton<BattleConditionNotifier>.Instance.AddTimeCallback(
                    this,
                    Singleton<BattleUserState>.Instance.RealTotalTime + this.enemyStrategy.trigger_value,
                    timeCallbackEvent,
                    calcTime);
            }
        }

        #endregion

        // --------------------------------------------------
        // 単純な内部処理.

        /// <summary>戦略情報を有効にする.</summary>
        private void Activate()
        {
            // Clearing the reservation lets a trigger that becomes true again cancel a stop that
            // Update has not yet carried out; the tactic index is kept, so the pattern resumes
            // where it was.
            this.isActive = true;
            this.isDeactivateReserved = false;
        }

        /// <summary>戦略情報を無効にする.</summary>
        private void Deactivate()
        {
            // Only the current tactic is reset, and the index goes back to 0 so the next
            // activation starts from the first tactic in sequence order.
            this.battleEnemyTactics[this.currentTacticSequence].Reset();
            this.currentTacticSequence = 0;
            this.isActive = false;
        }

        private void ReserveDeactivate()
        {
            // Only a flag; Update performs the actual Deactivate once the current tactic is in
            // Wait.
            this.isDeactivateReserved = true;
        }

        // --------------------------------------------------
    }
}
