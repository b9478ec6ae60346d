/*
 * Tracks which buff and debuff abilities a character currently holds, grouped by stat kind, and
 * raises battle conditions when a group goes from empty to non-empty or back. Add and Remove find
 * an ability's group in two steps: the source ability's type picks a buff/debuff pair from
 * TargetBufDebufTypeInfoMap, then its BufType picks one side of that pair. The only mutable state
 * is the per-group lists in bufDebufLists. Changes in those lists are sent to the shared
 * BattleAbilityList instance as ActivateAbility or DeactivateAbility calls for the parent
 * character. One call covers the specific group's condition and another covers the any-buff or
 * any-debuff condition. Counts come from list lengths, so each Add needs a matching Remove for the
 * same ability.
 */
using App.Model;
using System.Collections.Generic;

namespace BattleScene.Logic
{
    /// <summary>
    /// バフ、デバフのカウンター系能力管理(バフ、デバフの種類と数を管理して、影響を受けたかどうかの
    /// タイミングで能力を発動する)
    /// </summary>
    internal class CounterAbilityManager
    {
        // 対象バフ・デバフ種類
        private enum TargetBufDebufType
        {
            /// <summary>
            /// Each value names one tracked group; every value needs a list in the constructor and
            /// an entry in ConditionTypeMap, otherwise Add or Remove throws KeyNotFoundException
            /// when an ability resolves to it.
            /// </summary>
            MaxHpUpBuf,                 // HP上昇バフ
            MaxHpDownDebuf,             // HP下降デバフ
            AttackUpBuf,                // 攻撃力上昇バフ
            AttackDownDebuf,            // 攻撃力下降デバフ
            DefenseUpBuf,               // 防御力上昇バフ
            DefenseDownDebuf,           // 防御力下降デバフ
            SpeedUpBuf,                 // スピード上昇バフ
            SpeedDownDebuf,             // スピード下降デバフ
            AttackTimeDownBuf,          // 攻撃時間下降バフ
            AttackTimeUpDebuf,          // 攻撃時間上昇デバフ
            AttackCoolTimeDownBuf,      // 攻撃クールタイム下降バフ
            AttackCoolTimeUpDebuf,      // 攻撃クールタイム上昇デバフ
            DefenseCoolTimeDownBuf,     // 防御クールタイム下降バフ
            DefenseCoolTimeUpDebuf,     // 防御クールタイム上昇デバフ
            WeightUpBuf,                // 重量アップバフ
            WeightDownDebuf,            // 重量DOWNデバフ
            /// <summary>
            /// CriticalUpBuf and CriticalDownDebuf are the group for both CriticalRateUp and
            /// CriticalUp abilities, so those two ability types share one list and one condition.
            /// </summary>
            CriticalUpBuf,              // 会心率アップバフ
            CriticalDownDebuf,          // 会心率ダウンデバフ
            ConcurrentAttackUpBuf,      // 連撃上昇バフ
            ConcurrentAttackDownDebuf,  // 連撃ダウンデバフ
            DamageDownBuf,              // ダメージカットバフ
            DamageUpDebuf,              // ダメージ増加デバフ
            HpAutoRecoveryBuf,          // HP自動回復バフ
            HpAutoDamageDebuf,          // HP自動ダメージデバフ
            /// <summary>
            /// HpRecoveryBuf and HpDamageDebuf are the group for both HpRateRecovery and
            /// FixedHpRecovery abilities, so those two ability types share one list and one
            /// condition.
            /// </summary>
            HpRecoveryBuf,              // HP回復バフ
            HpDamageDebuf,              // HPダメージデバフ
        }

        /// <summary>
        /// 対象バフ・デバフ種類情報
        /// </summary>
        private class TargetBufDebufTypeInfo
        {
            // コンストラクタ
            public TargetBufDebufTypeInfo(
                TargetBufDebufType targetBufType,
                TargetBufDebufType targetDebufType)
            {
                // Exactly two keys are stored, Buf and Debuf; an ability whose BufType is any
                // other value finds no key here and is skipped by Add and Remove.
                TargetBufTypes = new Dictionary<AbilityDetail.BufType, TargetBufDebufType>();
                TargetBufTypes.Add(AbilityDetail.BufType.Buf, targetBufType);
                TargetBufTypes.Add(AbilityDetail.BufType.Debuf, targetDebufType);
            }

            // バフ種類毎の対象バフ・デバフ種類
            public Dictionary<AbilityDetail.BufType, TargetBufDebufType>
                TargetBufTypes { get; private set; }
        }

        // 対象バフ・デバフ種類情報マップテーブル
        private static readonly
            Dictionary<AbilityDetail.Type, TargetBufDebufTypeInfo>
                TargetBufDebufTypeInfoMap
                    = new Dictionary<AbilityDetail.Type, TargetBufDebufTypeInfo>
                    {
                        // HP上昇、下降
                        {
                            AbilityDetail.Type.MaxHpUp
                            , new TargetBufDebufTypeInfo(
                                TargetBufDebufType.MaxHpUpBuf
                                , TargetBufDebufType.MaxHpDownDebuf)
                        },
                        // 攻撃力上昇、下降
                        {
                            AbilityDetail.Type.AttackUp
                            , new TargetBufDebufTypeInfo(
                                TargetBufDebufType.AttackUpBuf
                                , TargetBufDebufType.AttackDownDebuf)
                        },
                        // 防御力上昇、下降
                        {
                            AbilityDetail.Type.DefenseUp
                            , new TargetBufDebufTypeInfo(
                                TargetBufDebufType.DefenseUpBuf
                                , TargetBufDebufType.DefenseDownDebuf)
                        },
                        // スピード上昇、下降
                        {
                            AbilityDetail.Type.SpeedUp
                            , new TargetBufDebufTypeInfo(
                                TargetBufDebufType.SpeedUpBuf
                                , TargetBufDebufType.SpeedDownDebuf)
                        },
                        // 攻撃時間下降、上昇
                        {
                            AbilityDetail.Type.AttackTimeDown
                            , new TargetBufDebufTypeInfo(
                                TargetBufDebufType.AttackTimeDownBuf
                                , TargetBufDebufType.AttackTimeUpDebuf)
                        },
                        // 攻撃クールタイム下降、上昇
                        {
                            AbilityDetail.Type.AttackCoolTimeDown
                            , new TargetBufDebufTypeInfo(
                                TargetBufDebufType.AttackCoolTimeDownBuf
                                , TargetBufDebufType.AttackCoolTimeUpDebuf)
                        },
                        // 防御クールタイム下降、上昇
                        {
                            AbilityDetail.Type.DefenseCoolTimeDown
                            , new TargetBufDebufTypeInfo(
                                TargetBufDebufType.DefenseCoolTimeDownBuf
                                , TargetBufDebufType.DefenseCoolTimeUpDebuf)
                        },
                        // 重量アップ、ダウン
                        {
                            AbilityDetail.Type.WeightUp
                            , new TargetBufDebufTypeInfo(
                                TargetBufDebufType.WeightUpBuf
                                , TargetBufDebufType.WeightDownDebuf)
                        },
                        // 会心率アップ、ダウン
                        {
                            AbilityDetail.Type.CriticalRateUp
                            , new TargetBufDebufTypeInfo(
                                TargetBufDebufType.CriticalUpBuf
                                , TargetBufDebufType.CriticalDownDebuf)
                        },
                        {
                            AbilityDetail.Type.CriticalUp
                            , new TargetBufDebufTypeInfo(
                                TargetBufDebufType.CriticalUpBuf
                                , TargetBufDebufType.CriticalDownDebuf)
                        },
                        // 連撃アップ、ダウン
                        {
                            AbilityDetail.Type.ConcurrentAttackUp
                            , new TargetBufDebufTypeInfo(
                                TargetBufDebufType.ConcurrentAttackUpBuf
                                , TargetBufDebufType.ConcurrentAttackDownDebuf)
                        },
                        // ダメージカット、増加
                        {
                            AbilityDetail.Type.DamageDown
                            , new TargetBufDebufTypeInfo(
                                TargetBufDebufType.DamageDownBuf
                                , TargetBufDebufType.DamageUpDebuf)
                        },
                        // HP自動回復、ダメージ
                        {
                            AbilityDetail.Type.HpAutoRecovery
                            , new TargetBufDebufTypeInfo(
                                TargetBufDebufType.HpAutoRecoveryBuf
                                , TargetBufDebufType.HpAutoDamageDebuf)
                        },
                        // HP回復、ダメージ
                        {
                            AbilityDetail.Type.HpRateRecovery
                            , new TargetBufDebufTypeInfo(
                                TargetBufDebufType.HpRecoveryBuf
                                , TargetBufDebufType.HpDamageDebuf)
                        },
                        {
                            AbilityDetail.Type.FixedHpRecovery
                            , new TargetBufDebufTypeInfo(
                                TargetBufDebufType.HpRecoveryBuf
                                , TargetBufDebufType.HpDamageDebuf)
                        },
                    };

        // バフ、デバフ条件種類マップテーブル
        private static readonly
            Dictionary<TargetBufDebufType, AbilityDetail.ConditionType> ConditionTypeMap
                = new Dictionary<TargetBufDebufType, AbilityDetail.ConditionType>
                {
                    // HP上昇バフ
                    { TargetBufDebufType.MaxHpUpBuf
                        , AbilityDetail.ConditionType.AffectedMaxHpUpBuf }
                    // HP下降デバフ
                    , { TargetBufDebufType.MaxHpDownDebuf
                        , AbilityDetail.ConditionType.AffectedMaxHpDownDebuf }
                    // 攻撃力上昇バフ
                    , { TargetBufDebufType.AttackUpBuf
                        , AbilityDetail.ConditionType.AffectedAttackUpBuf }
                    // 攻撃力下降デバフ
                    , { TargetBufDebufType.AttackDownDebuf
                        , AbilityDetail.ConditionType.AffectedAttackDownDebuf }
                    // 防御力上昇バフ
                    , { TargetBufDebufType.DefenseUpBuf
                        , AbilityDetail.ConditionType.AffectedDefenseUpBuf }
                    // 防御力下降デバフ
                    , { TargetBufDebufType.DefenseDownDebuf
                        , AbilityDetail.ConditionType.AffectedDefenseDownDebuf }
                    // スピード上昇バフ
                    , { TargetBufDebufType.SpeedUpBuf
                        , AbilityDetail.ConditionType.AffectedSpeedUpBuf }
                    // スピード下降デバフ
                    , { TargetBufDebufType.SpeedDownDebuf
                        , AbilityDetail.ConditionType.AffectedSpeedDownDebuf }
                    // 攻撃時間下降バフ
                    , { TargetBufDebufType.AttackTimeDownBuf
                        , AbilityDetail.ConditionType.AffectedAttackTimeDownBuf }
                    // 攻撃時間上昇デバフ
                    , { TargetBufDebufType.AttackTimeUpDebuf
                        , AbilityDetail.ConditionType.AffectedAttackTimeUpDebuf }
                    // 攻撃クールタイム下降バフ
                    , { TargetBufDebufType.AttackCoolTimeDownBuf
                        , AbilityDetail.ConditionType.AffectedAttackCoolTimeDownBuf }
                    // 攻撃クールタイム上昇デバフ
                    , { TargetBufDebufType.AttackCoolTimeUpDebuf
                        , AbilityDetail.ConditionType.AffectedAttackCoolTimeUpDebuf }
                    // 防御クールタイム下降バフ
                    , { TargetBufDebufType.DefenseCoolTimeDownBuf
                        , AbilityDetail.ConditionType.AffectedDefenseCoolTimeDownBuf }
                    // 防御クールタイム上昇デバフ
                    , { TargetBufDebufType.DefenseCoolTimeUpDebuf
                        , AbilityDetail.ConditionType.AffectedDefenseCoolTimeUpDebuf }
                    // 重量アップバフ
                    , { TargetBufDebufType.WeightUpBuf
                        , AbilityDetail.ConditionType.AffectedWeightUpBuf }
                    // 重量DOWNデバフ
                    , { TargetBufDebufType.WeightDownDebuf
                        , AbilityDetail.ConditionType.AffectedWeightDownDebuf }
                    // 会心率アップバフ
                    , { TargetBufDebufType.CriticalUpBuf
                        , AbilityDetail.ConditionType.AffectedCriticalUpBuf }
                    // 会心率ダウンデバフ
                    , { TargetBufDebufType.CriticalDownDebuf
                        , AbilityDetail.ConditionType.AffectedCriticalDownDebuf }
                    // 連撃上昇バフ
                    , { TargetBufDebufType.ConcurrentAttackUpBuf
                        , AbilityDetail.ConditionType.AffectedConcurrentAttackUpBuf }
                    // 連撃ダウンデバフ
                    , { TargetBufDebufType.ConcurrentAttackDownDebuf
                        , AbilityDetail.ConditionType.AffectedConcurrentAttackDownDebuf }
                    // ダメージカットバフ
                    , { TargetBufDebufType.DamageDownBuf
                        , AbilityDetail.ConditionType.AffectedDamageDownBuf }
                    // ダメージ増加デバフ
                    , { TargetBufDebufType.DamageUpDebuf
                        , AbilityDetail.ConditionType.AffectedDamageUpDebuf }
                    // HP自動回復バフ
                    , { TargetBufDebufType.HpAutoRecoveryBuf
                        , AbilityDetail.ConditionType.AffectedHpAutoRecoveryBuf }
                    // HP自動ダメージデバフ
                    , { TargetBufDebufType.HpAutoDamageDebuf
                        , AbilityDetail.ConditionType.AffectedHpAutoDamageDebuf }
                    // HP回復バフ
                    , { TargetBufDebufType.HpRecoveryBuf
                        , AbilityDetail.ConditionType.AffectedHpRecoveryBuf }
                    // HPダメージデバフ
                    , { TargetBufDebufType.HpDamageDebuf
                        , AbilityDetail.ConditionType.AffectedHpRecoveryDebuf }
                };

        // バフ、デバフ種類毎のリスト
        private Dictionary<TargetBufDebufType, List<IBattleAbilityInstance>> bufDebufLists;
        // 親キャラクター
        private Character parent;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="parent">親キャラクター</param>
        public CounterAbilityManager(Character parent)
        {
            // One empty list per enum value, 26 in all, so the indexer lookups in Add, Remove and
            // the Has methods always find a list; a new enum value must be added here as well.
            bufDebufLists = new Dictionary<TargetBufDebufType, List<IBattleAbilityInstance>>();
            bufDebufLists.Add(TargetBufDebufType.MaxHpUpBuf, new List<IBattleAbilityInstance>());
            bufDebufLists.Add(TargetBufDebufType.MaxHpDownDebuf, new List<IBattleAbilityInstance>());
            bufDebufLists.Add(TargetBufDebufType.AttackUpBuf, new List<IBattleAbilityInstance>());
            bufDebufLists.Add(TargetBufDebufType.AttackDownDebuf, new List<IBattleAbilityInstance>());
            bufDebufLists.Add(TargetBufDebufType.DefenseUpBuf, new List<IBattleAbilityInstance>());
            bufDebufLists.Add(TargetBufDebufType.DefenseDownDebuf, new List<IBattleAbilityInstance>());
            bufDebufLists.Add(TargetBufDebufType.SpeedUpBuf, new List<IBattleAbilityInstance>());
            bufDebufLists.Add(TargetBufDebufType.SpeedDownDebuf, new List<IBattleAbilityInstance>());
            bufDebufLists.Add(TargetBufDebufType.AttackTimeDownBuf, new List<IBattleAbilityInstance>());
            bufDebufLists.Add(TargetBufDebufType.AttackTimeUpDebuf, new List<IBattleAbilityInstance>());
            bufDebufLists.Add(TargetBufDebufType.AttackCoolTimeDownBuf, new List<IBattleAbilityInstance>());
            bufDebufLists.Add(TargetBufDebufType.AttackCoolTimeUpDebuf, new List<IBattleAbilityInstance>());
            bufDebufLists.Add(TargetBufDebufType.DefenseCoolTimeDownBuf, new List<IBattleAbilityInstance>());
            bufDebufLists.Add(TargetBufDebufType.DefenseCoolTimeUpDebuf, new List<IBattleAbilityInstance>());
            bufDebufLists.Add(TargetBufDebufType.WeightUpBuf, new List<IBattleAbilityInstance>());
            bufDebufLists.Add(TargetBufDebufType.WeightDownDebuf, new List<IBattleAbilityInstance>());
            bufDebufLists.Add(TargetBufDebufType.CriticalUpBuf, new List<IBattleAbilityInstance>());
            bufDebufLists.Add(TargetBufDebufType.CriticalDownDebuf, new List<IBattleAbilityInstance>());
            bufDebufLists.Add(TargetBufDebufType.ConcurrentAttackUpBuf, new List<IBattleAbilityInstance>());
            bufDebufLists.Add(TargetBufDebufType.ConcurrentAttackDownDebuf, new List<IBattleAbilityInstance>());
            bufDebufLists.Add(TargetBufDebufType.DamageDownBuf, new List<IBattleAbilityInstance>());
            bufDebufLists.Add(TargetBufDebufType.DamageUpDebuf, new List<IBattleAbilityInstance>());
            bufDebufLists.Add(TargetBufDebufType.HpAutoRecoveryBuf, new List<IBattleAbilityInstance>());
            bufDebufLists.Add(TargetBufDebufType.HpAutoDamageDebuf, new List<IBattleAbilityInstance>());
            bufDebufLists.Add(TargetBufDebufType.HpRecoveryBuf, new List<IBattleAbilityInstance>());
            bufDebufLists.Add(TargetBufDebufType.HpDamageDebuf, new List<IBattleAbilityInstance>());

            // Used only as the character passed to ActivateAbility and DeactivateAbility.
            this.parent = parent;
        }

        /// <summary>
        /// 能力を追加
        /// </summary>
        /// <param name="ability">能力</param>
        public void Add(IBattleAbilityInstance ability)
        {
            // Abilities whose source type is not in TargetBufDebufTypeInfoMap are not counted and
            // raise nothing.
            var targetInfo = GetTargetBufDebufTypeInfo(ability);
            if (targetInfo == null)
                return;

            // Picks the buff or debuff side of the pair; a BufType with no entry in the pair also
            // returns without effect.
            var bufType = ability.GetSrcAbility().GetBufType;
            if (!targetInfo.TargetBufTypes.ContainsKey(bufType))
                return;

            var targetType = targetInfo.TargetBufTypes[bufType];

            // Both checks read the lists before the ability is added, so they describe the state
            // just before; isOff is true only when this group was empty, meaning this ability is
            // the first of its group.
            bool isOff = !HasBufDebuf(targetType);
            // hasAny covers every group on the same side, so for a buff it is false only when the
            // character holds no tracked buff of any kind.
            bool hasAny = HasAnyBufDebuf(bufType);

            // At most one of these flags can be true, since bufType is either Buf or Debuf;
            // example: with no buffs held, adding an AttackUp buff sets isOff and isAnyBufOff,
            // while isAnyDebufOff stays false.
            bool isAnyBufOff = bufType == AbilityDetail.BufType.Buf && !hasAny;
            bool isAnyDebufOff = bufType == AbilityDetail.BufType.Debuf && !hasAny;

            // The same instance added twice is stored twice and then needs two Remove calls to
            // empty its group.
            bufDebufLists[targetType].Add(ability);

            // Fires only on the empty-to-non-empty step: adding two AttackUp buffs activates
            // AffectedAttackUpBuf for the first and nothing for the second.
            if (isOff)
            {
                // Looked up only here, so every group an ability can resolve to must have a
                // ConditionTypeMap entry.
                var conditionType = ConditionTypeMap[targetType];
                (BattleAbilityList.Instance as BattleAbilityList).ActivateAbility(parent, conditionType);
            }
            // Raised after the group-specific condition, so when both apply the specific
            // activation runs first.
            if (isAnyBufOff)
            {
                (BattleAbilityList.Instance as BattleAbilityList).ActivateAbility(parent, AbilityDetail.ConditionType.AffectedAnyBufs);
            }
            // Same rule for debuffs: the first tracked debuff of any kind raises
            // AffectedAnyDebufs.
            if (isAnyDebufOff)
            {
                (BattleAbilityList.Instance as BattleAbilityList).ActivateAbility(parent, AbilityDetail.ConditionType.AffectedAnyDebufs);
            }
        }

        /// <summary>
        /// 能力を削除
        /// </summary>
        /// <param name="ability">能力</param>
        public void Remove(IBattleAbilityInstance ability)
        {
            // Finds the group exactly as Add does, so an ability skipped by Add is also skipped
            // here.
            var targetInfo = GetTargetBufDebufTypeInfo(ability);
            if (targetInfo == null)
                return;

            var bufType = ability.GetSrcAbility().GetBufType;
            if (!targetInfo.TargetBufTypes.ContainsKey(bufType))
                return;

            var targetType = targetInfo.TargetBufTypes[bufType];

            // List.Remove drops only the first matching entry and does nothing if the ability is
            // absent; the checks below still run in that case.
            bufDebufLists[targetType].Remove(ability);

            // Unlike in Add, these checks run after the change, so isOff is true when the group is
            // now empty, meaning the last ability of the group has just been removed.
            bool isOff = !HasBufDebuf(targetType);
            // For a debuff, hasAny is false when no tracked debuff of any kind remains.
            bool hasAny = HasAnyBufDebuf(bufType);

            // Example: holding one AttackUp buff and one DefenseUp buff, removing the AttackUp
            // buff sets isOff but not isAnyBufOff, because the DefenseUp list is still non-empty.
            bool isAnyBufOff = bufType == AbilityDetail.BufType.Buf && !hasAny;
            bool isAnyDebufOff = bufType == AbilityDetail.BufType.Debuf && !hasAny;

            // Mirrors the activation in Add: the group condition is deactivated when the group
            // empties.
            if (isOff)
            {
                var conditionType = ConditionTypeMap[targetType];
                (BattleAbilityList.Instance as BattleAbilityList).DeactivateAbility(parent, conditionType);
            }
            // Deactivated only when the character holds no tracked buff in any group.
            if (isAnyBufOff)
            {
                (BattleAbilityList.Instance as BattleAbilityList).DeactivateAbility(parent, AbilityDetail.ConditionType.AffectedAnyBufs);
            }
            // Deactivated only when the character holds no tracked debuff in any group.
            if (isAnyDebufOff)
            {
                (BattleAbilityList.Instance as BattleAbilityList).DeactivateAbility(parent, AbilityDetail.ConditionType.AffectedAnyDebufs);
            }
        }

        /// <summary>
        /// バフ、デバフの対象種類情報を取得
        /// </summary>
        /// <param name="ability">能力</param>
        private TargetBufDebufTypeInfo GetTargetBufDebufTypeInfo(IBattleAbilityInstance ability)
        {
            // Only the Type of the source ability's unique type is used as the key; other parts of
            // that value do not affect grouping.
            var uniqueType = ability.GetSrcAbility().GetUniqueType;
            if (TargetBufDebufTypeInfoMap.ContainsKey(uniqueType.Type))
                return TargetBufDebufTypeInfoMap[uniqueType.Type];

            // Null tells Add and Remove to skip the ability.
            return null;
        }

        /// <summary>
        /// いずれかのバフ、デバフを持っているか
        /// </summary>
        private bool HasAnyBufDebuf(AbilityDetail.BufType bufType)
        {
            // Scans the map rather than bufDebufLists directly, taking the side named by bufType
            // from each pair.
            bool ret = false;
            // Pairs shared by two ability types, such as the critical and HP recovery ones, are
            // visited twice; the repeat re-checks the same list and cannot change the result.
            foreach (var info in TargetBufDebufTypeInfoMap.Values)
            {
                if (!info.TargetBufTypes.ContainsKey(bufType))
                    continue;

                // Stops at the first non-empty list, so scanning ends as soon as a held buff or
                // debuff of that side is found.
                if (bufDebufLists[info.TargetBufTypes[bufType]].Count > 0)
                {
                    ret = true;
                    break;
                }
            }

            // False when every group on that side is empty.
            return ret;
        }

        /// <summary>
        /// バフ、デバフを持っているかどうか
        /// </summary>
        private bool HasBufDebuf(TargetBufDebufType bufDebufType)
        {
            bool ret = false;
            // Relies on the constructor having created a list for every enum value; the indexer
            // would throw otherwise.
            if (bufDebufLists[bufDebufType].Count > 0)
            {
                // 持っている
                ret = true;
            }
            return ret;
        }
    }
}
