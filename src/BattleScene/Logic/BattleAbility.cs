/*
 * Models one ability instance in battle: it wraps an AbilityDetail record, decides which
 * characters the ability applies to and whether its effect lasts, and keeps per-condition flags,
 * cumulative counters and an invocation count that are written to and read back from
 * BattleSaveData under a string key. CreateUniqueKey builds that key by joining the owner's tag,
 * tag id, type, type id and type key with the detail id and level, using dots, and the static
 * parsers read segments back by position. LoseOwner clears the owner and prefixes the key with the
 * zombe prefix, after which IsApplicableTo returns false. CreateZombeAbilityFromUKey rebuilds such
 * an ability from the key alone, and RestoreZombeAbility strips the prefix and binds a new owner
 * and character. The four owner classes at the end take their key segments from a character and,
 * on defeat, remove the matching ability from the BattleAbilityList singleton.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using App.Model;
using static App.Model.Unit;

namespace BattleScene.Logic
{
    public class BattleAbility : IBattleSaveDataReadWriter
    {
        /// <summary>
        /// 無オーナーを示すキーの接頭辞
        /// </summary>
        private const string ZombePrefix = "zombe";

        private readonly AbilityDetail abilityDetail;   // アビリティ詳細
        /// <summary>
        /// Null means the ability is zombe: IsZombe, IsApplicableTo and ToString all test this
        /// field.
        /// </summary>
        private IOwner owner;                           // 逆参照
        private Character character;                    // 所持キャラクター
        /// <summary>
        /// Set in the constructor and changed only by LoseOwner (adds the prefix) and
        /// RestoreZombeAbility (removes it); Read and Write use it as the save lookup key.
        /// </summary>
        private string uniqueKey;                       // ユニークキー

        // どの条件が重複可能かの情報テーブル
        private static readonly Dictionary<AbilityDetail.ConditionType, ConditionTypeInfo> ConditionTypeInfoMap =
            new Dictionary<AbilityDetail.ConditionType, ConditionTypeInfo>()
            {
                {AbilityDetail.ConditionType.Permanent,                  new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },

                //キャラクター
                {AbilityDetail.ConditionType.LessHpRate,                 new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.LessHpValue,                new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.MaxSpecialSkillPoint,       new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.DefeatMember,               new ConditionTypeInfo(IsDuplicatable: true,  IsCumulative: false) },
                {AbilityDetail.ConditionType.FirstSummon,                new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },

                // 戦場
                {AbilityDetail.ConditionType.UseBoost,                   new ConditionTypeInfo(IsDuplicatable: true,  IsCumulative: false) },
                {AbilityDetail.ConditionType.BoostLevel,                 new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.ClearRound,                 new ConditionTypeInfo(IsDuplicatable: true,  IsCumulative: false) },
                {AbilityDetail.ConditionType.DefeatEnemy,                new ConditionTypeInfo(IsDuplicatable: true,  IsCumulative: false) },
                {AbilityDetail.ConditionType.RiderAppeard,               new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },

                // バトル中
                {AbilityDetail.ConditionType.DoSpecialSkill,             new ConditionTypeInfo(IsDuplicatable: true, IsCumulative: false) },
                {AbilityDetail.ConditionType.DoComboSpecialSkill,        new ConditionTypeInfo(IsDuplicatable: true, IsCumulative: false) },
                {AbilityDetail.ConditionType.DoAssistSpecialSkill,       new ConditionTypeInfo(IsDuplicatable: true, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedStun,               new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedKnockBack,          new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },

                {AbilityDetail.ConditionType.AffectedMaxHpUpBuf,            new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedMaxHpDownDebuf,        new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedAttackUpBuf,           new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedAttackDownDebuf,       new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedDefenseUpBuf,          new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedDefenseDownDebuf,      new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedSpeedUpBuf,            new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedSpeedDownDebuf,        new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedAttackTimeDownBuf,     new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedAttackTimeUpDebuf,     new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedAttackCoolTimeDownBuf, new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedAttackCoolTimeUpDebuf, new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedDefenseCoolTimeDownBuf,new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedDefenseCoolTimeUpDebuf,new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedWeightUpBuf,           new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedWeightDownDebuf,       new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedCriticalUpBuf,         new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedCriticalDownDebuf,     new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedConcurrentAttackUpBuf, new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedConcurrentAttackDownDebuf,new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedDamageDownBuf,         new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedDamageUpDebuf,         new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedHpAutoRecoveryBuf,     new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedHpAutoDamageDebuf,     new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedAnyBufs,               new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedAnyDebufs,             new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedHpRecoveryBuf,         new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.AffectedHpRecoveryDebuf,       new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },

                {AbilityDetail.ConditionType.DefeatSelf,                    new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.DefeatMemberCount,             new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: true) },
                {AbilityDetail.ConditionType.DefeatEnemyCount,              new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: true) },
                {AbilityDetail.ConditionType.DoSpecialAction,               new ConditionTypeInfo(IsDuplicatable: true, IsCumulative: false) },
                {AbilityDetail.ConditionType.LessInvocationCount,           new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.MoreHpRate,                    new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
                {AbilityDetail.ConditionType.MoreHpValue,                   new ConditionTypeInfo(IsDuplicatable: false, IsCumulative: false) },
            };

        /// <summary>
        /// Condition numbers: 0 selects the main condition and slot 0 of the two arrays below, and
        /// 1 selects the additional condition and slot 1. GetConditionType and GetConditionValue
        /// treat any value other than 0, this one included, as the additional condition.
        /// </summary>
        public const int ConditionNoAll      = -1;
        public const int ConditionNoNoraml   = 0;
        public const int ConditionNoAdditional = 1;
        /// <summary>
        /// The readonly modifier fixes only the array reference, so Read and RestoreZombeAbility
        /// overwrite the contents in place.
        /// </summary>
        public readonly bool[] IsConditions;    // 各条件が成立したか
        /// <summary>
        /// This class only stores, saves and resets these counts. In ConditionTypeInfoMap only
        /// DefeatMemberCount and DefeatEnemyCount are marked cumulative.
        /// </summary>
        public readonly int[] ConditionCumulativeValues; // 各条件の累積 DefeatMemberCount等で使用
        /// <summary>
        /// Reset to 0 in the constructor and in RestoreZombeAbility. It is saved by Write and taken
        /// over unconditionally by Read.
        /// </summary>
        public int invocationCount;             // 発動カウント

        #region コンストラクタ
        /// <summary>
        /// With an owner, the key is built from it and uKey is ignored. Without an owner, the
        /// caller's uKey is kept exactly, which is how CreateZombeAbilityFromUKey keeps the
        /// prefixed key. The character may be null, and IsApplicableTo then returns false.
        /// </summary>
        public BattleAbility(IOwner owner, AbilityDetail abilityDetail, Character character, string uKey = "")
        {
            this.owner = owner;
            this.abilityDetail = abilityDetail;
            this.character = character;

            // An ability starts inactive; inside this class only Read and RestoreZombeAbility
            // change the flag.
            IsActive = false;

            // Both arrays have two slots, one for the main condition and one for the additional
            // one. Read copies a saved array only when its length is also 2.
            IsConditions = new bool[2];
            ConditionCumulativeValues = new int[2];

            invocationCount = 0;

            // オーナーが存在するなら、キー生成
            if (this.owner != null)
            {
                uniqueKey = CreateUniqueKey(this.owner, this.abilityDetail);
            }
            else
            {
                uniqueKey = uKey;
            }
        }
        #endregion

        #region プロパティとメソッド

        // 有効化しているか
        public bool IsActive { get; set; }
        public IOwner Owner { get { return owner; } }
        public Character Character { get { return character; } }
        /// <summary>
        /// True exactly when owner is null, that is after LoseOwner or for an ability built without
        /// an owner.
        /// </summary>
        public bool IsZombe { get { return (owner == null); } }

        /// <summary>
        /// The detail stores the type as a number; this cast is what IsContinuousEffect and
        /// GetUniqueType switch on.
        /// </summary>
        private AbilityDetail.Type Type { get { return (AbilityDetail.Type)abilityDetail.type; } }

        public int FirstValue  { get { return abilityDetail.value_1; } }
        public int SecondValue { get { return abilityDetail.value_2; } }

        private int SubType { get { return abilityDetail.sub_type; } }
        private long SubTypeValue { get { return abilityDetail.sub_type_value; } }
        public AbilityDetail.OverlapAddition OverlapAddition { get { return (AbilityDetail.OverlapAddition)abilityDetail.is_overlap_addition; } }
        public bool IsOverlapSelf { get { return abilityDetail.IsOverlapSelf(); } }

        public AbilityDetail.TargetType TargetType { get { return (AbilityDetail.TargetType)abilityDetail.target_type; } }

        public AbilityDetail.ConditionType GetConditionType(int conditionNo) { return (AbilityDetail.ConditionType)((conditionNo == ConditionNoNoraml) ? abilityDetail.condition_type : abilityDetail.additional_condition_type); }
        public int GetConditionValue(int conditionNo) { return (conditionNo == ConditionNoNoraml) ? abilityDetail.condition_value : abilityDetail.additional_condition_value; }

        public int TargetValue { get { return abilityDetail.target_value; } }

        /// <summary>
        /// Non-continuous effects report NextOnce whatever term_type holds, so one-shot types such
        /// as RecoverEnergy never expose a timed term.
        /// </summary>
        public AbilityDetail.TermType TermType { get { return IsContinuousEffect() ? (AbilityDetail.TermType)abilityDetail.term_type : AbilityDetail.TermType.NextOnce; } }
        public int TermSecond { get { return abilityDetail.term_second; } }
        public AbilityDetail.EffectId EffectId { get { return (AbilityDetail.EffectId)abilityDetail.effect_id;  } }

        public int BattleStateRateId { get { return abilityDetail.battle_state_rate_id; } }

        public AbilityDetail.BufType GetBufType { get { return abilityDetail.GetBufType(); } } // バフ･デバフの種別取得用

        /// <summary>
        /// Groups type, sub type and sub type value into one struct. Unlike GetUniqueKey, it
        /// carries nothing about the owner or the detail id.
        /// </summary>
        public UniqueType GetUniqueType { get { return new UniqueType(Type, abilityDetail.sub_type, abilityDetail.sub_type_value); } }

        /// <summary>
        /// Looks up the condition type of the given slot in ConditionTypeInfoMap. A type missing
        /// from the table logs an error and counts as not duplicatable. In the table, only
        /// DefeatMember, UseBoost, ClearRound, DefeatEnemy, DoSpecialSkill, DoComboSpecialSkill,
        /// DoAssistSpecialSkill and DoSpecialAction are duplicatable.
        /// </summary>
        public bool IsDeplicable(int conditionNo) {
            if (!ConditionTypeInfoMap.ContainsKey(GetConditionType(conditionNo)))
            {
                Debug.LogErrorFormat("ConditionType[" + GetConditionType(conditionNo) + "] is not registered at ConditionTypeInfoMap!");
                return false;
            }
            // テーブルから重複条件判定を取得
            return ConditionTypeInfoMap[GetConditionType(conditionNo)].IsDuplicatable;
        }
        #endregion

        #region アビリティ効果の対象か
        /// <summary>
        /// isSameTag is computed once. Ally target types then require the target to share the
        /// holding character's tag, and enemy types require a different tag, and each case adds its
        /// own test. Example: a MiddleAreaEnemies ability applies to a target only when their tags
        /// differ and the target's range is Middle.
        /// </summary>
        public bool IsApplicableTo(Character target)
        {
            // オーナーを持たないアビリティは対象外
            if (owner == null)
            {
                return false;
            }

            // Checked separately from owner because an owned ability can still be constructed with
            // a null character.
            if (this.character == null)
            {
                return false;
            }

            // 同じ陣営同士かどうか．ゲストとメンバーで使用するパターンもあるのでthis.characterで判定
            bool isSameTag = (this.character.GetTag() == target.GetTag());

            switch (TargetType)
            {
                // Self compares the target with the holding character using ==, and no tag test is
                // applied.
                case AbilityDetail.TargetType.Self: return this.character == target;

                //チームカラー
                case AbilityDetail.TargetType.BalanceMembers:   return target.GetStyle() == BattleStyle.Balance   && isSameTag;
                case AbilityDetail.TargetType.AttackMembers:    return target.GetStyle() == BattleStyle.Atk       && isSameTag;
                case AbilityDetail.TargetType.GuardMembers:     return target.GetStyle() == BattleStyle.Def       && isSameTag;
                case AbilityDetail.TargetType.ShootMembers:     return target.GetStyle() == BattleStyle.Shooter   && isSameTag;

                //属性
                case AbilityDetail.TargetType.Attribute1:       return target.GetAttackAttribute() == 1 && isSameTag;
                case AbilityDetail.TargetType.Attribute2:       return target.GetAttackAttribute() == 2 && isSameTag;
                case AbilityDetail.TargetType.Attribute3:       return target.GetAttackAttribute() == 3 && isSameTag;
                
                //固有値
                case AbilityDetail.TargetType.AllMember:            return isSameTag;
                // Same as AllMember but excludes the holding character itself.
                case AbilityDetail.TargetType.AllMemberWithoutSelf: return this.character != target && isSameTag;
                case AbilityDetail.TargetType.ShortAreaEnemies:     return target.GetRange() == BattleRange.Short  && !isSameTag;
                case AbilityDetail.TargetType.MiddleAreaEnemies:    return target.GetRange() == BattleRange.Middle && !isSameTag;
                case AbilityDetail.TargetType.LongAreaEnemies:      return target.GetRange() == BattleRange.Long   && !isSameTag;
                case AbilityDetail.TargetType.AllEnemy:             return !isSameTag;
                // Series and CharacterRarity compare against target_value, the same number
                // TargetValue exposes.
                case AbilityDetail.TargetType.Series:               return target.GetSeriesId() == abilityDetail.target_value && isSameTag;
                case AbilityDetail.TargetType.CharacterRarity:      return target.GetRarity() == abilityDetail.target_value && isSameTag;
                case AbilityDetail.TargetType.ShowaSeries:          return Series.IsTargetSeriesShowa(target.GetSeriesId()) && isSameTag;
            }

            // Any target type not handled above applies to no one.
            return false;
        }
        #endregion
        #region 継続される効果かどうか
        /// <summary>
        /// The listed stat-style types return true and the five one-shot types return false. Any
        /// type not listed falls through to true, so a new type counts as continuous unless it is
        /// added to the false group.
        /// </summary>
        public bool IsContinuousEffect()
        {
            switch (Type)
            {
                // 継続効果
                case AbilityDetail.Type.MaxHpUp:
                case AbilityDetail.Type.AttackUp:
                case AbilityDetail.Type.DefenseUp:
                case AbilityDetail.Type.SpeedUp:
                case AbilityDetail.Type.AttackTimeDown:
                case AbilityDetail.Type.AttackCoolTimeDown:
                case AbilityDetail.Type.DefenseCoolTimeDown:
                case AbilityDetail.Type.ComebackCoolTimeDown:
                case AbilityDetail.Type.WeightUp:
                case AbilityDetail.Type.CriticalRateUp:
                case AbilityDetail.Type.ConcurrentAttackUp:
                case AbilityDetail.Type.SummonCostDown:
                case AbilityDetail.Type.SpecialSkillUp:
                case AbilityDetail.Type.SpecialSkillPointUp:
                case AbilityDetail.Type.UserExpUp:
                case AbilityDetail.Type.DamageDown:
                case AbilityDetail.Type.HpAutoRecovery:
                case AbilityDetail.Type.DeckCostDown:
                case AbilityDetail.Type.RivalDamageUp:
                case AbilityDetail.Type.LesserDamageUp:
                case AbilityDetail.Type.BossDamageUp:
                case AbilityDetail.Type.DetectedPriorityUp:
                // Matched through a numeric cast, it is grouped with the continuous types like the
                // named cases around it.
                case (AbilityDetail.Type)37: // DecelerationStepUp
                case AbilityDetail.Type.ExtraActionRate:
                    return true;

                // 発動時対象
                case AbilityDetail.Type.RecoverEnergy:
                case AbilityDetail.Type.AddSpecialSkillPoint:
                case AbilityDetail.Type.ClearBufDebuf:
                case AbilityDetail.Type.HpRateRecovery:
                case AbilityDetail.Type.FixedHpRecovery:
                    return false;
            }
            // Unlisted types default to continuous, which also makes TermType read term_type for
            // them.
            return true;
        }
        #endregion

        #region ToString
        /// <summary>
        /// Builds debug text. Because it calls IsDeplicable for both slots, formatting an ability
        /// whose condition type is missing from ConditionTypeInfoMap also logs an error. An
        /// ownerless ability shows "Zombe" as its owner.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[BattleAbility: Owner={0}, IsActive={1}, IsCondition[0]={2}, IsCondition[1]={3}, invocationCount={4},",
                Owner != null ? Owner.ToString() : "Zombe", IsActive, IsConditions[0], IsConditions[1], invocationCount)
                + string.Format(" ConditionCumulativeValue[0]={0}, ConditionCumulativeValue[1]={1},", ConditionCumulativeValues[0], ConditionCumulativeValues[1])
                + string.Format(" Type={0}, FirstValue={1}, SecondValue={2}, SubType={3}, SubTypeValue={4}, OverlapAddition={5}, OverlapSelf={6},",
                Type, FirstValue, SecondValue, SubType, SubTypeValue, OverlapAddition, IsOverlapSelf)
                + string.Format(" ConditionType={0}, ConditionValue={1}, AdditionalConditionType={2}, AdditionalConditionValue={3},",
                GetConditionType(ConditionNoNoraml), GetConditionValue(ConditionNoNoraml), GetConditionType(ConditionNoAdditional), GetConditionValue(ConditionNoAdditional))
                + string.Format(" TargetType={0}, TargetValue={1} TermType={2}, TermSecond={3}, IsDuplicable[0]={4}, IsDuplicable[1]={5}]",
                TargetType, TargetValue, TermType, TermSecond, IsDeplicable(ConditionNoNoraml), IsDeplicable(ConditionNoAdditional));
        }
        #endregion

        #region ユニークキー情報取得
        /// <summary>
        /// Includes the zombe prefix when the owner is lost, so a zombe ability saves and reads
        /// under the prefixed key.
        /// </summary>
        public string GetUniqueKey()
        {
            return uniqueKey;
        }

        /// <summary>
        /// Removes the first ZombePrefix.Length characters without checking them, so it is only
        /// meaningful on a prefixed key. For "zombe.user.5.unitability.0..1001.3" it returns
        /// ".user.5.unitability.0..1001.3", the same form CreateUniqueKey builds.
        /// </summary>
        public string GetUniqueKeyWithoutZombe()
        {
            return uniqueKey.Remove(0, ZombePrefix.Length);
        }
        #endregion

        #region オーナー紐づけを失う
        /// <summary>
        /// Drops the owner link but keeps the character reference, the condition state and the
        /// invocation count. Only the key changes, gaining the prefix, so later saves use the zombe
        /// key.
        /// </summary>
        public void LoseOwner()
        {
            owner = null;
            uniqueKey = ZombePrefix.ToLower() + uniqueKey;
        }
        #endregion
        #region ユニークキー解析
        /// <summary>
        /// Index 0 of the dot-split key is empty for keys from CreateUniqueKey and holds the prefix
        /// after LoseOwner. A null or empty key logs an error and yields false.
        /// </summary>
        public static bool IsZombeAbilityUKey(string uKey) { return (GetUniqueKeyParam(uKey, UniqueKeyParam.IsZombe) == ZombePrefix.ToLower()); }

        /// <summary>
        /// Rebuilds an ownerless ability from a saved zombe key. Segments 6 and 7 give the detail
        /// id and level: "zombe.user.5.unitability.0..1001.3" yields id 1001 and level 3.
        /// long.Parse and int.Parse throw on a non-numeric segment.
        /// </summary>
        public static BattleAbility CreateZombeAbilityFromUKey(string uKey)
        {
            if (!IsZombeAbilityUKey(uKey))
            {
                Debug.LogError("[" + uKey + "] is not zombe ability ID");
                return null;
            }

            long detailId = long.Parse(GetUniqueKeyParam(uKey, UniqueKeyParam.AbilityDetailId));
            int detailLevel = int.Parse(GetUniqueKeyParam(uKey, UniqueKeyParam.AbilityDetailLevel));

            // The detail must still exist for this id and level pair; if it does not, the error is
            // logged and no ability is created.
            AbilityDetail detail = App.Data.AbilityDetail.GetByKeys(detailId, detailLevel);
            if (detail == null)
            {
                Debug.LogError("[" + uKey + "] is not restored.");
                return null;
            }

            // The key passes through unchanged, so the new ability is zombe, Read can match it to
            // the entry saved under the same key, and it applies to no one until
            // RestoreZombeAbility runs.
            return new BattleAbility(null, detail, null, uKey);
        }

        /// <summary>
        /// Its lowercased member name becomes key segment 1; IsRemovableZombeAbility compares that
        /// segment with User.
        /// </summary>
        public enum OwnerTag
        {
            User,
            Enemy,
            Support,
        }
        /// <summary>
        /// Its lowercased member name becomes key segment 3.
        /// </summary>
        public enum OwnerType
        {
            UnitAbility,
            LeaderAbility,
            GuildAbility,
            Emblem,
            Dliver,
            ExtraAction,
            SpecialSkill,
            SecondarySkill,
            SpecialAction,
        }

        /// <summary>
        /// Each member's numeric value is the index of its segment after Split('.'), so this order
        /// must match the concatenation order in CreateUniqueKey. IsZombe is 0 because every built
        /// key starts with a dot.
        /// </summary>
        private enum UniqueKeyParam
        {
            IsZombe,
            OwnerTag,
            OwnerTagId,
            OwnerType,
            OwnerTypeId,
            OwnerTypeUniqueKey,
            AbilityDetailId,
            AbilityDetailLevel,
        };

        /// <summary>
        /// Each value is lowercased and preceded by a dot. Tag User, tag id 5, type UnitAbility,
        /// type id 0, an empty type key, detail 1001 and level 3 give
        /// ".user.5.unitability.0..1001.3". No segment may contain a dot, or the positional indexes
        /// in UniqueKeyParam shift. A null owner logs an error and returns an empty key.
        /// </summary>
        public static string CreateUniqueKey(IOwner owner, AbilityDetail abilityDetail)
        {
            if (owner == null)
            {
                Debug.LogErrorFormat("owner is null!");
                return string.Empty;
            }

            return "."
                + owner.GetOwnerTag().ToString().ToLower() + "."
                + owner.GetOwnerTagId().ToString().ToLower() + "."
                + owner.GetOwnerType().ToString().ToLower() + "."
                + owner.GetOwnerTypeId().ToString().ToLower() + "."
                + owner.GetOwnerTypeUniqueKey().ToLower() + "."
                + abilityDetail.id.ToString().ToLower() + "."
                + abilityDetail.level.ToString().ToLower();
        }

        /// <summary>
        /// Splits the whole key on every call. Asking for an index past the last segment throws
        /// IndexOutOfRangeException; for example, a key with fewer than eight segments fails for
        /// AbilityDetailLevel.
        /// </summary>
        private static string GetUniqueKeyParam(string uKey, UniqueKeyParam param)
        {
            if (string.IsNullOrEmpty(uKey))
            {
                Debug.LogErrorFormat("uKey is empty!");
                return string.Empty;
            }

            string[] param_splited = uKey.Split('.');
            return param_splited[(int)param];
        }

        /// <summary>
        /// Reads segment 1 of the current key. That segment is the tag whether or not the prefix is
        /// present, because the prefix only fills segment 0. User-tagged abilities are kept, and
        /// enemy and support ones count as removable.
        /// </summary>
        public bool IsRemovableZombeAbility()
        {
            if (GetUniqueKeyParam(this.uniqueKey, UniqueKeyParam.OwnerTag) == OwnerTag.User.ToString().ToLower())
            {
                return false;
            }

            return true;
        }

        #endregion

        #region オーナーを失った能力を復元

        /// <summary>
        /// Re-binds a zombe ability to a new owner and character and starts it over. The key only
        /// loses its prefix and is not rebuilt from the new owner, so it keeps the segments it had
        /// when the owner was lost.
        /// </summary>
        public void RestoreZombeAbility(IOwner owner, Character character)
        {
            if (!IsZombeAbilityUKey(uniqueKey))
            {
                Debug.LogError("[" + uniqueKey + "] is not zombe ability ID");
                return;
            }

            // Stripping the prefix first turns the key back into the dotted form, so later saves
            // no longer look like zombe entries.
            uniqueKey = GetUniqueKeyWithoutZombe();

            this.owner = owner;
            this.character = character;
            IsActive = false;

            // Clears both condition slots and the cumulative counts, so nothing gathered before
            // the owner was lost carries over; a later Read can still load saved values.
            for (var i = 0; i < IsConditions.Length; ++i) { IsConditions[i] = false; }

            for (var i = 0; i < ConditionCumulativeValues.Length; ++i) { ConditionCumulativeValues[i] = 0; }

            invocationCount = 0;
        }
        #endregion

        #region 累積可能な能力かどうか
        /// <summary>
        /// Only DefeatMemberCount and DefeatEnemyCount are cumulative in the table, and no entry is
        /// both cumulative and duplicatable. Unregistered types log an error and return false. The
        /// table is a collection initializer, so a repeated key would throw when the class is first
        /// used.
        /// </summary>
        public static bool IsCumulativeConditionType(AbilityDetail.ConditionType conditionType)
        {
            if (!ConditionTypeInfoMap.ContainsKey(conditionType))
            {
                Debug.LogErrorFormat("ConditionType[" + conditionType + "] is not registered at ConditionTypeInfoMap!");
                return false;
            }
            // テーブルから累積可能判定を取得
            return ConditionTypeInfoMap[conditionType].IsCumulative;
        }
        #endregion

        #region 発動情報構造体
        /// <summary>
        /// An immutable value that groups an ability's type with its sub type and sub type value.
        /// The two None constants are the defaults when only the type is given.
        /// </summary>
        public struct UniqueType
        {
            public const int SubTypeNone = 0;
            public const long SubTypeValueNone = 0L;

            public readonly AbilityDetail.Type Type;
            public readonly int SubType;
            public readonly long SubTypeValue;
            public UniqueType(AbilityDetail.Type type, int subType = SubTypeNone, long subTypeValue = SubTypeValueNone)
            {
                Type = type;
                SubType = subType;
                SubTypeValue = subTypeValue;
            }
        }
        #endregion

        #region アビリティのオーナー情報インターフェース
        /// <summary>
        /// Supplies the five owner segments of the unique key and a callback for a defeated
        /// character. The constructor calls the five getters once, through CreateUniqueKey.
        /// </summary>
        public interface IOwner
        {
            OwnerTag GetOwnerTag();
            long GetOwnerTagId();

            OwnerType GetOwnerType();
            long GetOwnerTypeId();
            string GetOwnerTypeUniqueKey();

            void OnCharacterDefeat(BattleAbility ability, Character character);
        }

        #endregion

        #region 条件タイプ情報
        /// <summary>
        /// Holds the two flags kept for each condition type in ConditionTypeInfoMap, read by
        /// IsDeplicable and IsCumulativeConditionType.
        /// </summary>
        private class ConditionTypeInfo
        {
            public readonly bool IsDuplicatable;    // 重複可能判定
            public readonly bool IsCumulative;      // 累積可能判定

            public ConditionTypeInfo(bool IsDuplicatable, bool IsCumulative)
            {
                this.IsDuplicatable = IsDuplicatable;
                this.IsCumulative = IsCumulative;
            }
        }

        #endregion
        #region 能力カウント回数やオンオフ情報の読み書き
        /// <summary>
        /// Restores state from the first saved entry whose uKey equals this ability's current key,
        /// so a zombe ability matches only an entry saved under its prefixed key. Each array is
        /// copied only when the saved array exists and has the same length; otherwise it keeps its
        /// current values. The active flag and invocation count are always taken. Returns false
        /// when no entry matches, leaving state unchanged.
        /// </summary>
        public bool Read(BattleSaveData data)
        {
            string uKey = GetUniqueKey();

            BattleSaveData.AbilityInfo ability = data.abilityInfoList.Find(delegate (BattleSaveData.AbilityInfo item)
            {
                return (item.uKey == uKey);
            });

            if (ability != null)
            {
                IsActive = ability.active;

                if (ability.condition != null)
                {
                    if (IsConditions.Length == ability.condition.Length)
                    {
                        ability.condition.CopyTo(IsConditions, 0);
                    }
                }

                if (ability.conditionCumulativeValues != null)
                {
                    if (ConditionCumulativeValues.Length == ability.conditionCumulativeValues.Length)
                    {
                        ability.conditionCumulativeValues.CopyTo(ConditionCumulativeValues, 0);
                    }
                }

                invocationCount = ability.invocationCount;
                return true;
            }

            return false;
        }
        /// <summary>
        /// Appends a new entry holding copies of both arrays, so later changes to this ability do
        /// not alter the saved data. It does not look for an existing entry with the same key;
        /// after two writes, Read uses the first one. It always returns true.
        /// </summary>
        public bool Write(BattleSaveData data)
        {
            BattleSaveData.AbilityInfo info = new BattleSaveData.AbilityInfo();

            // UniqueKey
            info.uKey = GetUniqueKey();

            // Instance
            info.active = IsActive;
            // condition
            info.condition = new bool[IsConditions.Length];
            IsConditions.CopyTo(info.condition, 0);

            info.conditionCumulativeValues = new int[ConditionCumulativeValues.Length];
            ConditionCumulativeValues.CopyTo(info.conditionCumulativeValues, 0);

            // invocationCount
            info.invocationCount = invocationCount;

            data.abilityInfoList.Add(info);
            return true;
        }
        #endregion
    }
}
namespace BattleScene.Logic
{
	/// <summary>
	/// Owner for Dliver abilities. Tag and tag id come from the character, the type id is 0 and the
	/// type key is empty. Keys from such owners therefore differ only by the character's tag values
	/// and the detail id and level.
	/// </summary>
	public class DliverAbilityOwner : BattleAbility.IOwner
	{
		/// <summary>
		/// Read only when GetOwnerTag or GetOwnerTagId is called, which CreateUniqueKey does at
		/// ability construction.
		/// </summary>
		private readonly Character character;

		public DliverAbilityOwner(Character character)
		{
			this.character = character;
		}

		public BattleAbility.OwnerTag GetOwnerTag()
		{
			return character.GetAbilityOwnerTag();
		}

		public long GetOwnerTagId()
		{
			return character.GetAbilityOwnerTagId();
		}

		public BattleAbility.OwnerType GetOwnerType()
		{
			return BattleAbility.OwnerType.Dliver;
		}

		public long GetOwnerTypeId()
		{
			return 0;
		}

		public string GetOwnerTypeUniqueKey()
		{
			return string.Empty;
		}

		public void OnCharacterDefeat(BattleAbility ability, Character character)
		{
			// Removes from the BattleAbilityList singleton every entry that is this same ability
			// instance and is owned by this owner object.
			Singleton<BattleAbilityList>.Instance.RemoveAbility(obj => obj.Owner == this && obj == ability);
		}
	}

	/// <summary>
	/// Same key behaviour as DliverAbilityOwner, but the owner type segment is GuildAbility, so a
	/// guild ability and a Dliver ability with the same character and detail still get different
	/// keys.
	/// </summary>
	public class GuildAbilityOwner : BattleAbility.IOwner
	{
		private readonly Character character;

		public GuildAbilityOwner(Character character)
		{
			this.character = character;
		}

		public BattleAbility.OwnerTag GetOwnerTag()
		{
			return character.GetAbilityOwnerTag();
		}

		public long GetOwnerTagId()
		{
			return character.GetAbilityOwnerTagId();
		}

		public BattleAbility.OwnerType GetOwnerType()
		{
			return BattleAbility.OwnerType.GuildAbility;
		}

		public long GetOwnerTypeId()
		{
			return 0;
		}

		public string GetOwnerTypeUniqueKey()
		{
			return string.Empty;
		}

		public void OnCharacterDefeat(BattleAbility ability, Character character)
		{
			// Removes only entries that are both this ability and owned by this instance, so other
			// abilities of the same character are kept.
			Singleton<BattleAbilityList>.Instance.RemoveAbility(obj => obj.Owner == this && obj == ability);
		}
	}

	/// <summary>
	/// Identical to the other owners apart from the LeaderAbility type segment; its tag and tag id
	/// also come from the character.
	/// </summary>
	public class LeaderAbilityOwner : BattleAbility.IOwner
	{
		private readonly Character character;

		public LeaderAbilityOwner(Character character)
		{
			this.character = character;
		}

		public BattleAbility.OwnerTag GetOwnerTag()
		{
			return character.GetAbilityOwnerTag();
		}

		public long GetOwnerTagId()
		{
			return character.GetAbilityOwnerTagId();
		}

		public BattleAbility.OwnerType GetOwnerType()
		{
			return BattleAbility.OwnerType.LeaderAbility;
		}

		public long GetOwnerTypeId()
		{
			return 0;
		}

		public string GetOwnerTypeUniqueKey()
		{
			return string.Empty;
		}

		public void OnCharacterDefeat(BattleAbility ability, Character character)
		{
			Singleton<BattleAbilityList>.Instance.RemoveAbility(obj => obj.Owner == this && obj == ability);
		}
	}

	/// <summary>
	/// Owner for unit abilities; UnitAbility becomes segment 3 of the key, and the type id and type
	/// key are fixed at 0 and empty like the other owners.
	/// </summary>
	public class UnitAbilityOwner : BattleAbility.IOwner
	{
		private readonly Character character;

		public UnitAbilityOwner(Character character)
		{
			this.character = character;
		}

		public BattleAbility.OwnerTag GetOwnerTag()
		{
			return character.GetAbilityOwnerTag();
		}

		public long GetOwnerTagId()
		{
			return character.GetAbilityOwnerTagId();
		}

		public BattleAbility.OwnerType GetOwnerType()
		{
			return BattleAbility.OwnerType.UnitAbility;
		}

		public long GetOwnerTypeId()
		{
			return 0;
		}

		public string GetOwnerTypeUniqueKey()
		{
			return string.Empty;
		}

		public void OnCharacterDefeat(BattleAbility ability, Character character)
		{
			// Same removal rule as the other owners: it matches on both this owner instance and
			// this exact ability.
			Singleton<BattleAbilityList>.Instance.RemoveAbility(obj => obj.Owner == this && obj == ability);
		}
	}
}
