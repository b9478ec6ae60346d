/*
 * Battle-start state-rate record. GetValue turns a measured value into a correction factor using
 * the row's expression type, offsets and rate, then clamps it between min_value and max_value. The
 * enums name the stored int codes for type, filter_type and expression_type.
 */
using System;
using UnityEngine;

namespace App.Model
{
    /// <summary>
    /// バトル開始時の戦況に応じた、能力補正値の算出に使用するデータを取り扱うクラス
    /// </summary>
    public class BattleStateRate : ModelBase
    {
        public const int BattleStateRateIdNone = 0;

        /// <summary>
        /// 戦線配置プレイヤー数での影響度判定タイプ
        /// </summary>
        public enum AppearedRiderNumFilterType : int
        {
            None = 0,
            Attribute = 1,
        }

        /// <summary>
        /// 補正値変動量の計算タイプ
        /// </summary>
        public enum ExpressionType : int
        {
            ProportionalIncreasing = 0, //比例 変動量(rate_offset + work_value) * rate + base_offset 変動値が増えた分だけ比例して増加
            ProportianalDecreasing = 1, //反比例 変動量(rate_offset - work_value) * rate + base_offset	変動値が増えた分だけ比例して減少
        };

        /// <summary>
        /// 戦況の判定タイプ
        /// </summary>
        public enum Type : int
        {
            RemainedHpRate = 0,     //投入ユニットHP残量
            RideEnergyRate = 1,		//得たライドエナジーが計算式設定値の何倍か
            ConsumedRideEnergyRate = 2,	//消費したライドエナジーが計算式設定値の何倍か
            AppearedRiderNum = 3,	//戦線に配置されたプレイヤーユニットの数
            AppearedEnemyNum = 4,	//戦線に配置されたエネミーの数を参照する
        };

        public int id;                          //ID
        public int type;                        //戦況の判定タイプ
        public int filter_type;                 //戦線配置プレイヤー数での影響度判定タイプ
        public long filter_value;               //戦線配置プレイヤー数での影響度判定結果
        public int expression_type;             //補正値変動量の計算タイプ
        public float rate_offset;               //補正値変動量の計算に使用するオフセット
        public float rate;                      //補正値変動量の計算に使用する割合
        public float base_offset;               //補正値変動量の計算に使用する、補正値に影響を与えないオフセット値
        public float min_value;                 //天秤補正値の最小値
        public float max_value;                 //天秤補正値の最大値

        /// <summary>
        ///ExpressionType 計算結果の値を返す
        /// </summary>
        public float GetValue( float value )
        {
            // expression_type is an int, so any code outside the two enum members lands on
            // default.
            switch ( (ExpressionType) expression_type )
            {
                //比例
                case ExpressionType.ProportionalIncreasing:
                    // Worked example: rate_offset 1, value 2, rate 0.5 and base_offset 0.1 give (1
                    // + 2) * 0.5 + 0.1 = 1.6, which is then clamped to the min/max range.
                    return Mathf.Clamp( ( rate_offset + value ) * rate + base_offset, min_value, max_value );

                //反比例
                case ExpressionType.ProportianalDecreasing:
                    // The same inputs give (1 - 2) * 0.5 + 0.1 = -0.4, so a min_value of 0 would
                    // raise it to 0.
                    return Mathf.Clamp( ( rate_offset - value ) * rate + base_offset, min_value, max_value );

                 default:
                    // Unknown codes return 0 without clamping, even if 0 lies outside min_value
                    // and max_value.
                    return 0;
            }
        }
    }
}
