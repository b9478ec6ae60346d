/*
 * Holds the progress of one battle: elapsed time and the clock shown on screen, summon cost and
 * level, area gauge flags, drop counts, defeat and reward-drop lists, combo usage and damage dealt
 * to the rival. The displayed time is recomputed whenever RealTotalTime is set, the round start is
 * marked or the base time is reset. It either follows real time or counts down from the battle
 * time limit or the round's condition value. Those calls read Constant.Battle and, unless the lose
 * time limit applies, CurrentRound. Read and Write copy the counters to and from BattleSaveData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BattleScene.Logic
{
    /**
     * モードごとにインスタンスが異なる情報をまとめたクラスです.
     * 経過時間、エリアゲージの有無、
     * 召喚コスト、ドロップ数などです.
     */
    public class BattleUserState : Singleton<BattleUserState>, IBattleSaveDataReadWriter
    {
        public enum AreaGaugeType
        {
            USER_SHORT,		// 短距離自軍
            USER_MIDDLE,	// 中距離自軍
            USER_LONG,		// 長距離自軍
            ENEMY_SHORT,	// 短距離敵軍
            ENEMY_MIDDLE,	// 中距離敵軍
            ENEMY_LONG,		// 長距離敵軍
            MAX
        }

        public interface IRewardDropRateOverrider
        {
            int GetRewardDropRate();
        }

        public BattleUserState()
        {
            // Assigns the backing field rather than RealTotalTime, so no display-time update runs
            // while Constant and CurrentRound are still unset.
            _realTotalTime = 0f;
            displayTime = 0f;
            displatBaseTime = 0f;
            roundStartTime = 0f;
            SummonCost = 0;
            SummonLevel = 0;
            // Resets every flag up to MAX; AreaGaugeType values double as array indices.
            for (int i = 0; i < (int)AreaGaugeType.MAX; i++)
            {
                areaGauge[i] = false;
            }
            DropRainbow = DropGold = DropSilver = DropCopper = DropIron = 0;
            SupportUsedCount = 0;
            RiderDefeatCount = 0;
            TotalCarrierDamage = 0;
            ContinueCount = 0;
            rivalHpDamage = 0;
            RivalRoundDamage = 0;
            // Read adds saved combos into this dictionary, so it must start empty.
            UseComboCount = new Dictionary<int, int>();
        }

        /** 静的データ */
        public BattleUserStateConstant Constant
        {
            get;
            set;
        }

        /** 召喚コスト */
        public float SummonCost
        {
            get;
            set;
        }

        /** 召喚コスト最大値 */
        public int SummonCostMax
        {
            get;
            set;
        }

        /** 召喚レベル */
        public int SummonLevel
        {
            get;
            set;
        }

        /** 現在ラウンド */
        public int CurrentRoundNum { get; set; }

        public App.Model.Round CurrentRound { get; set; }

        /** ライダーを倒した数 */
        public int RiderDefeatCount { get; set; }

        /** キャリアーが与えたダメージ量 */
        public int TotalCarrierDamage { get; set; }

        /** 支援スキルが使われた数 */
        public int SupportUsedCount { get; set; }

        /** 与えたダメージの最大値 */
        public int MaxAttackDamage
        {
            get;
            private set;
        }

        /** コンティニューカウント */
        public int ContinueCount { get; set; }

        // リザルト画面表示用
        public long[] GetDefeatedEnemies()
        {
            // ToArray returns a copy, so callers cannot alter the stored list.
            return defeatedList.ToArray();
        }

        public void ClearDefeatedEnemies()
        {
            defeatedList.Clear();
        }

        public void AddRewardDropedEnemy(long id)
        {
            rewardDropList.Add(id);
        }

        public long[] GetRewardDropedEnemies()
        {
            return rewardDropList.ToArray();
        }

        public void ClearRewardDropedEnemies()
        {
            rewardDropList.Clear();
        }

        public void UpdateMaxAttackDamage(int damage)
        {
            // Keeps the largest damage seen; smaller values leave it unchanged.
            MaxAttackDamage = Mathf.Max(MaxAttackDamage, damage);
        }

        /// <summary>
        /// Adds the rival's max HP to the accumulated damage, capped at Rival.health, and records
        /// it as this round's damage; does nothing when there is no rival. Example: health 1000,
        /// accumulated 800 and maxHp 300 give min(1100, 1000) = 1000.
        /// </summary>
        public void DefeatRival(int maxHp)
        {
            if (Constant.Rival != null)
            {
                rivalHpDamage = Mathf.Min(rivalHpDamage + maxHp, Constant.Rival.health);
                RivalRoundDamage = maxHp;
            }
        }

        public int GetRivalRemainedHp()
        {
            if (Constant.Rival == null)
            {
                Debug.LogError("Rival is not found.");
                return 0;
            }
            // Example: health 1000, defeated_health 200 and accumulated damage 500 leave 300; the
            // result never drops below 0.
            return Mathf.Max(Constant.Rival.health - Constant.Rival.defeated_health - rivalHpDamage, 0);
        }

        public int RivalRoundDamage
        {
            get;
            private set;
        }

        /** ボーナス数(大当たり) */
        public int DropRainbow
        {
            get;
            set;
        }

        /** ボーナス数(当たり) */
        public int DropGold
        {
            get;
            set;
        }

        /** ボーナス数(中当たり) */
        public int DropSilver
        {
            get;
            set;
        }

        /** ボーナス数(小当たり) */
        public int DropCopper
        {
            get;
            set;
        }

        /** ボーナス数(外れ) */
        public int DropIron
        {
            get;
            set;
        }

        /// <summary>
        /// An installed overrider takes precedence; otherwise the rate comes from Constant, looked
        /// up by RiderAppearedNum.
        /// </summary>
        public int GetRewardDropRate()
        {
            if (dropRateOverrider == null)
            {
                return Constant.GetDropRateByRiderNum(RiderAppearedNum);
            }
            return dropRateOverrider.GetRewardDropRate();
        }

        public void SetRewardDropRateOverrider(IRewardDropRateOverrider overrider)
        {
            dropRateOverrider = overrider;
        }

        public void UnsetRewardDropRateOverrider()
        {
            dropRateOverrider = null;
        }

        public int GetCiriticalRate()
        {
            return Constant.GetCriticalRateByRiderNum(RiderAppearedNum);
        }


        /** ラウンド毎の初期出現ライダー数 */
        public int RiderAppearedNum
        {
            get;
            set;
        }

        /** ラウンド毎の初期出現雑魚モブ数 */
        public int LesserEnemy
        {
            get;
            set;
        }

        /** ラウンド毎の初期出現ボスorライバル数 */
        public int BossAndRivalEnemy
        {
            get;
            set;
        }

        /** 出現しなかったライバル */
        public int NotAppearanceRivalEnemy
        {
            get;
            set;
        }

        /** 出現しなかったシークレットボス */
        public int NotAppearanceSecretBossEnemy
        {
            get;
            set;
        }

        /** 発動したコンボを記録する */
        public void SetUseComboCount(int comboId)
        {
            // Reads the current count (0 for an unseen id), removes the old entry and adds it back
            // with count + 1, so the first use records 1.
            int count = 0;
            if (UseComboCount.TryGetValue(comboId, out count))
            {
                UseComboCount.Remove(comboId);
            }
            ++count;
            UseComboCount.Add(comboId, count);
        }

        /**
         * 利用した可能性がある全コンボIDを取得する.
         * @return コンボIDの配列
         */
        public int[] GetUseComboIds()
        {
            // Keys here and Values in GetUseComboCounts come from the same unchanged dictionary,
            // so the two arrays line up index for index; Write stores them as a pair and Read
            // re-joins them by index.
            int[] dest = new int[UseComboCount.Count];
            UseComboCount.Keys.CopyTo(dest, 0);
            return dest;
        }

        /**
         * 利用した可能性がある全コンボの使用回数を取得する.
         * @return 使用回数の配列
         */
        public int[] GetUseComboCounts()
        {
            int[] dest = new int[UseComboCount.Count];
            UseComboCount.Values.CopyTo(dest, 0);
            return dest;
        }

        public bool GetAreaGauge(AreaGaugeType type)
        {
            int index = (int)type;
            // Rejects casts outside the enum range, including MAX itself, with an error log and
            // false.
            if (index < 0 || index >= (int)AreaGaugeType.MAX)
            {
                Debug.LogError("Out of length.");
                return false;
            }
            return areaGauge[index];
        }

        public void SetAreaGauge(AreaGaugeType type, bool bExist)
        {
            int index = (int)type;
            if (index < 0 || index >= (int)AreaGaugeType.MAX)
            {
                Debug.LogError("Out of length.");
                return;
            }
            areaGauge[index]=bExist;
        }

        /** 実際の経過時間 */
        public float RealTotalTime
        {
            get
            {
                return _realTotalTime;
            }
            set
            {
                // Every time change refreshes the displayed time.
                _realTotalTime = value;
                UpdateDisplayTime();
            }
        }
        /** 画面に表示する用の経過し時間 */
        public float DisplatTime
        {
            get
            {
                return displayTime;
            }
        }

        /**
         * 残す時間の起点を表示用経過し時間に設定します.
         */
        public void ResetDisplayBaseTime()
        {
            // The countdown base moves only when the lose time limit is in use; the displayed time
            // is refreshed either way.
            if (IsUseLoseTimeLimit())
            {
                displatBaseTime = RealTotalTime;
            }
            UpdateDisplayTime();
        }

        /**
         * ラウンド開始時間を更新.
         */
        public void SetRondStartTime()
        {
            // GetRoundRemainTime measures the round countdown from this point.
            roundStartTime = RealTotalTime;
            UpdateDisplayTime();
        }

        /**
         * 表示用の時間を更新.
         */
        private void UpdateDisplayTime()
        {
            // Shows real elapsed time unless a countdown applies, and the lose time limit takes
            // precedence over the round's limit. Example: time_limit 180, RealTotalTime 100 and
            // base 40 show 180 - 60 = 120.
            displayTime = RealTotalTime;
            if (IsDisplayCountDownTime())
            {
                if (IsUseLoseTimeLimit())
                {
                    displayTime = Mathf.Max(Constant.Battle.time_limit - (displayTime - displatBaseTime), 0f);
                }
                else
                {
                    displayTime = GetRoundRemainTime();
                }
            }
        }

        public float GetRoundRemainTime()
        {
            // Example: condition_value 60, RealTotalTime 100 and round start 70 leave 30; the
            // result is clamped at 0 once time runs out.
            return Mathf.Max(CurrentRound.condition_value - (RealTotalTime - roundStartTime), 0f);
        }

        /**
         * 表示する時間が、カウントダウンの差分値に限るか否か.
         */
        public bool IsDisplayCountDownTime()
        {
            //残り時間のどちらか。
            return IsUseLoseTimeLimit() || IsUseWinTimeLimit();
        }

        /**
         * 敗北時間制限判定.
         */
        private bool IsUseLoseTimeLimit()
        {
            return (Constant.Battle.lose_condition == 2||
                Constant.Battle.lose_condition == 3);
        }

        /**
         * 時間制勝利可否判定.
         */
        private bool IsUseWinTimeLimit()
        {
            return (CurrentRound.condition_type == 5 ||
                CurrentRound.condition_type == 6 ||
                CurrentRound.condition_type == 7);
        }

        // リザルト画面表示用
        public void AddDefeatedEnemy(long id)
        {
            defeatedList.Add(id);
        }

        /// <summary>
        /// Assigns _realTotalTime directly, so displayTime is not recomputed until the time is next
        /// set. Combo entries go in through Dictionary.Add, which throws on an id already present,
        /// and comboCounts must be at least as long as comboIds.
        /// </summary>
        public bool Read(BattleSaveData data)
        {
            displatBaseTime = data.userInfo.displayBaseTime;
            _realTotalTime = data.userInfo.realTotalTime;
            DropIron = data.userInfo.dropIron;
            DropCopper = data.userInfo.dropCopper;
            DropSilver = data.userInfo.dropSilver;
            DropGold = data.userInfo.dropGold;
            DropRainbow = data.userInfo.dropRainbow;
            MaxAttackDamage = data.userInfo.maxAttackDamage;
            RiderDefeatCount = data.userInfo.riderDefeatCount;
            rivalHpDamage = data.userInfo.rivalHpDamage;
            SupportUsedCount = data.userInfo.supportUsedCount;
            TotalCarrierDamage = data.userInfo.totalCarrirDamage;

            for (int i = 0; i < data.userInfo.comboIds.Length; ++i)
            {
                UseComboCount.Add(
                    data.userInfo.comboIds[i],
                    data.userInfo.comboCounts[i]
                );
            }

            return true;
        }

        /// <summary>
        /// Writes combo usage as two index-aligned arrays from GetUseComboIds and
        /// GetUseComboCounts.
        /// </summary>
        public bool Write(BattleSaveData data)
        {
            data.userInfo.displayBaseTime = displatBaseTime;
            data.userInfo.dropIron = DropIron;
            data.userInfo.dropCopper = DropCopper;
            data.userInfo.dropSilver = DropSilver;
            data.userInfo.dropGold = DropGold;
            data.userInfo.dropRainbow = DropRainbow;
            data.userInfo.maxAttackDamage = MaxAttackDamage;
            data.userInfo.riderDefeatCount = RiderDefeatCount;
            data.userInfo.rivalHpDamage = rivalHpDamage;
            data.userInfo.supportUsedCount = SupportUsedCount;
            data.userInfo.totalCarrirDamage = TotalCarrierDamage;
            data.userInfo.comboIds = GetUseComboIds();
            data.userInfo.comboCounts = GetUseComboCounts();

            return true;
        }

        /// <summary>
        /// The initializer length must equal MAX or the code does not compile, so a new gauge type
        /// needs another entry here.
        /// </summary>
        private bool[] areaGauge = new bool[(int)AreaGaugeType.MAX]
        {
            false, false, false,
            false, false, false,
        };
        private float _realTotalTime;
        /// <summary>
        /// Start point of the lose-limit countdown; ResetDisplayBaseTime moves it and Read restores
        /// it.
        /// </summary>
        private float displatBaseTime;
        private float displayTime;
        private float roundStartTime;
        // リザルト画面表示用
        private List<long> defeatedList = new List<long>();
        private List<long> rewardDropList = new List<long>();
        /// <summary>
        /// Damage dealt to the rival across rounds, capped at its health by DefeatRival.
        /// </summary>
        private int rivalHpDamage;
        /// <summary>
        /// Maps each combo id to its number of uses.
        /// </summary>
        private Dictionary<int, int> UseComboCount;
        /// <summary>
        /// Null means the drop rate comes from Constant.
        /// </summary>
        private IRewardDropRateOverrider dropRateOverrider;
    }
}
