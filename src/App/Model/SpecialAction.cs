using UnityEngine;
using System;

namespace App.Model
{
    /// <summary>
    /// 敵の特殊行動
    /// </summary>
	public class SpecialAction : ModelBase
	{
        /// <summary>
        /// 行動の種類
        /// </summary>
        public enum SpecialActionType
        {
            /// <summary>
            /// 何もしない
            /// </summary>
            DoNothing = 0,

            /// <summary>
            /// 攻撃モード
            /// </summary>
            Attack,

            /// <summary>
            /// 回復モード
            /// </summary>
            Heal,

            /// <summary>
            /// アシスト(エフェクト)モード
            /// </summary>
            Assist,

            /// <summary>
            /// スタンバイモード
            /// </summary>
            Standby,

        }

        /// <summary>
        /// Marks the end of a chain: 0 in chain_special_action_id means no follow-up action.
        /// </summary>
        public const int ChainSpecialActionIdNone = 0;

        /// <summary>
        /// 連鎖の最大数
        /// </summary>
        public const int MaxChainCount = 8;


#region 攻撃

        /// <summary>
        /// 攻撃タイプ
        /// </summary>
        public enum AttackType
        {
            /// <summary>
            /// Damage is not computed here; attack_value is read according to this type.
            /// </summary>
            None = 0,

            /// <summary>
            /// 現在ATKである攻撃力に 「attack_value」 を乗算して 「FLOOR」 した値
            /// </summary>
            AttackRate = 1,

            /// <summary>
            /// 「attack_value」を攻撃力とする
            /// </summary>
            AttackPower = 2,

            /// <summary>
            /// マスターデータが指定している通りのダメージを与える。
            /// </summary>
            FixedDamage = 3,
        }

        /// <summary>
        /// 属性
        /// </summary>
        public enum AttackAttribute
        {
            /// <summary>
            /// DefaultAttackAction (攻撃なし)
            /// </summary>
            NoAttribute = -1,

            /// <summary>
            /// 出現元拠点の属性と同じ
            /// </summary>
            OwnAttribute = 0,

            /// <summary>
            /// マスターデータ定義通りの属性値
            /// </summary>
            FixedAttribute = 1,
        }

        /// <summary>
        /// クリティカル
        /// </summary>
        public enum AttackCritical
        {
            /// <summary>
            /// DefaultAttackAction (攻撃なし)
            /// </summary>
            NoCritical = -1,

            /// <summary>
            /// 出現元ユニットのクリティカルが乗る
            /// </summary>
            OwnCritical = 0,
        }


        /// <summary>
        /// 防御力
        /// </summary>
        public enum AttackIsDefense
        {
            /// <summary>
            /// DefaultAttackAction (攻撃なし)
            /// </summary>
            IgnoreDefense = -1,

            /// <summary>
            /// 標的側の防御力に依存して減じられる。
            /// </summary>
            UseDefense = 0,
        }


        /// <summary>
        /// ノックバック
        /// </summary>
        public enum AttackKnockBack
        {
            /// <summary>
            /// DefaultAttackAction (攻撃なし)
            /// </summary>
            NoKnockBack = -1,

            /// <summary>
            /// 出現元ユニットのノックバック値が乗る
            /// </summary>
            OwnKnockBack = 0,
        }


        /// <summary>
        /// 貫通
        /// </summary>
        public enum AttackPierce
        {
            /// <summary>
            /// 貫通なし
            /// </summary>
            NoOtherRange = 0,


            /// <summary>
            /// 近距離→遠距離
            /// </summary>
            PriorityShortToLong = 1,


            /// <summary>
            /// 近距離→中距離
            /// </summary>
            PriorityShortToMiddle = 2,


            /// <summary>
            /// 中距離→近距離
            /// </summary>
            PriorityMiddleToShort = 3,


            /// <summary>
            /// 中距離→遠距離
            /// </summary>
            PriorityMiddleToLong = 4,


            /// <summary>
            /// 遠距離→中距離
            /// </summary>
            PriorityLongToMiddle = 5,


            /// <summary>
            /// 遠距離→近距離
            /// </summary>
            PriorityLongToShort = 6,


            /// <summary>
            /// 近距離
            /// </summary>
            Short = 7,


            /// <summary>
            /// 中距離
            /// </summary>
            Middle = 8,


            /// <summary>
            /// 遠距離
            /// </summary>
            Long = 9,
        }


        /// <summary>
        /// 範囲
        /// </summary>
        public enum AttackRange
        {
            /// <summary>
            /// 範囲なし
            /// </summary>
            All = 0,


            /// <summary>
            /// 近距離
            /// </summary>
            Short = 1,


            /// <summary>
            /// 中距離
            /// </summary>
            Middle = 2,


            /// <summary>
            /// 遠距離
            /// </summary>
            Long = 3,

            /// <summary>
            /// ランダム
            /// </summary>
            Random = 4,
        }

        /// <summary>
        /// 攻撃範囲の条件指定
        /// </summary>
        public enum AttackRangeFilter
        {
            /// <summary>
            /// 指定なし
            /// </summary>
            All = 0,

            #region Attribute

            /// <summary>
            /// 彩衛の聖者属性
            /// </summary>
            AttributePower = 1,

            /// <summary>
            /// 参謀の偉人属性
            /// </summary>
            AttributeSkill = 2,

            /// <summary>
            /// 韋駄天の豪傑属性
            /// </summary>
            AttributeSpeed = 3,

            /// <summary>
            /// 威光の超人属性
            /// </summary>
            AttributeStamina = 4,

            /// <summary>
            /// 紅蓮の英傑属性
            /// </summary>
            AttributeBrave = 5,

            /// <summary>
            /// 黄昏の覇者属性
            /// </summary>
            AttributeSupremacy = 6,

            #endregion


            #region BattleStyle

            /// <summary>
            /// アタック
            /// </summary>
            BattleStyleAtk = 7,

            /// <summary>
            /// ディフェンス
            /// </summary>
            BattleStyleDef = 8,

            /// <summary>
            /// バランス
            /// </summary>
            BattleStyleBalance = 9,

            /// <summary>
            /// シューター
            /// </summary>
            BattleStyleShooter = 10,

            #endregion


            #region state

            /// <summary>
            /// スタン状態
            /// </summary>
            StateStun = 11,

            /// <summary>
            /// ノックバック状態
            /// </summary>
            StateKnockBack = 12,

            /// <summary>
            /// 回復状態
            /// </summary>
            StateHpRecovery = 13,

            /// <summary>
            /// 毒状態
            /// </summary>
            StatePoison = 14,

            /// <summary>
            /// バフ状態
            /// </summary>
            StateBuf = 15,

            /// <summary>
            /// デバフ状態
            /// </summary>
            StateDebuf = 16,

            #endregion
        }

        /// <summary>
        /// 攻撃対象
        /// </summary>
        public enum AttackTarget
        {
            /// <summary>
            /// 制限無し
            /// </summary>
            All = 0,
        }

        /// <summary>
        /// 攻撃、回復対象のソート指定
        /// </summary>
        public enum AttackTargetSortMode
        {
            /// <summary>
            /// なにもしない
            /// </summary>
            Default = 0,

            /// <summary>
            /// 残HPの降順
            /// </summary>
            DescendingOrderOfRemainingHP = 1,

            /// <summary>
            /// 最大HPの降順
            /// </summary>
            DescendingOrderOfMaxHP = 2,

            /// <summary>
            /// 彩衛の聖者属性を優先して並び替える
            /// </summary>
            PowerAttributePriority = 3,

            /// <summary>
            /// 参謀の偉人属性を優先して並び替える
            /// </summary>
            SkillAttributePriority = 4,

            /// <summary>
            /// 韋駄天の豪傑属性を優先して並び替える
            /// </summary>
            SpeedAttributePriority = 5,

            /// <summary>
            /// 威光の超人属性を優先して並び替える
            /// </summary>
            StaminaAttributePriority = 6,

            /// <summary>
            /// 紅蓮の英傑属性を優先して並び替える
            /// </summary>
            BraveAttributePriority = 7,

            /// <summary>
            /// 黄昏の覇者属性を優先して並び替える
            /// </summary>
            SupremacyAttributePriority = 8,

            /// <summary>
            /// アタックスタイルを優先して並び替える
            /// </summary>
            AttackStylePriority = 9,

            /// <summary>
            /// ディフェンススタイルを優先して並び替える
            /// </summary>
            DefenseStylePriority = 10,

            /// <summary>
            /// バランススタイルを優先して並び替える
            /// </summary>
            BalanceStylePriority = 11,

            /// <summary>
            /// シューターを優先して並び替える
            /// </summary>
            ShooterStylePriority = 12,
        }

#endregion


#region 回復

        /// <summary>
        /// 回復に使用するHP数の計算方法
        /// </summary>
        public enum RecoverType
        {

            /// <summary>
            /// 回復なし
            /// </summary>
            None = 0,


            /// <summary>
            /// ユニットの最大HPを「recover_value / 10000」倍した値
            /// </summary>
            MaxHpRate = 1,


            /// <summary>
            /// 固定回復量
            /// </summary>
            FixedHealPoint = 2,
        }


        /// <summary>
        /// 回復対象
        /// </summary>
        public enum RecoverTarget
        {
            /// <summary>
            /// 回復なし
            /// </summary>
            None = 0,


            /// <summary>
            /// 自分
            /// </summary>
            Own = 1,


            /// <summary>
            /// バランススタイル
            /// </summary>
            AllBalance = 2,


            /// <summary>
            /// アタックスタイル
            /// </summary>
            AllAttack = 3,


            /// <summary>
            /// ディフェンススタイル
            /// </summary>
            AllGuard = 4,


            /// <summary>
            /// シューター全体
            /// </summary>
            AllShoot = 5,


            /// <summary>
            /// 近距離全体
            /// </summary>
            AllShort = 6,


            /// <summary>
            /// 中距離全体
            /// </summary>
            ALlMiddle = 7,


            /// <summary>
            /// 遠距離全体
            /// </summary>
            ALlLong = 8,


            /// <summary>
            /// 自分も含む全体
            /// </summary>
            AllCharacter = 9,


            /// <summary>
            /// 自分は除く全体
            /// </summary>
            AllCharacterWithoutMine = 10,
        }

#endregion

        /// <summary>
        /// Enum-typed settings are stored as ints and must be cast to the matching enum to read
        /// them.
        /// </summary>
        public int              id;
        public string           name;

        /// <summary>
        /// どんなことをするのか。
        /// </summary>
        public int              special_action_type;
        /// <summary>
        /// 連鎖する行動のID
        /// </summary>
        public int              chain_special_action_id;


        #region 攻撃時

        /// <summary>
        /// ダメージ方法
        /// </summary>
        public int              attack_type;
        /// <summary>
        /// Meaning depends on attack_type: a rate applied to current ATK and floored, an attack
        /// power, or a fixed damage.
        /// </summary>
        public int              attack_value;
        /// <summary>
        /// Attribute, critical, knock back and defense use -1 for no attack and 0 to take the value
        /// from the source unit.
        /// </summary>
        public int              attack_attribute;
        public int              attack_critical;
        public int              attack_knock_back;
        public int              attack_is_defense;
        public int              attack_range;
        public int              attack_range_filter;
        public int              attack_target;
        public int              attack_target_sort_mode;
        public int              attack_pierce;
        public int              attack_is_stop;
        #endregion

        #region 回復

        public int              recover_type;
        /// <summary>
        /// For MaxHpRate this is divided by 10000: 2500 heals a quarter of max HP; for
        /// FixedHealPoint it is the HP healed.
        /// </summary>
        public int              recover_value;
        public int              recover_target;

#endregion

        #region 支援

        /// <summary>
        /// 支援の場合の対象アビリティID
        /// </summary>
        public long             assist_ability_id;

        #endregion

    }
}
