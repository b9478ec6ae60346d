/*
 * Master data for one enemy placement in a round: which unit spawns, when, where, with what
 * reward, and how its stats differ from the unit master. The unit master is resolved lazily from
 * unit_id. Each scaled stat multiplies the master's base value by a rate in which 10000 means 1x.
 * The stat properties fall back to fixed values when the master is missing. Attribute, AbilityId
 * and ConcurrentAttack return the master's value when their field holds the -1 sentinel. The Is*
 * helpers classify the type field, grouping strong lessers with lessers, the secret boss with
 * bosses and GvgRival with rivals.
 */
using System;
using UnityEngine;

namespace App.Model
{
    /// <summary>
    /// 〔Master Data Model 〕
    /// ラウンド情報のユニット配置情報（ユニットの種類、座標、ステータス補正値など）
    /// サーバーは「 /master/loadall/round 」の形
    /// ・ 「 round 」の中に「 round_unit 」（出現ユニットの情報）が含まれている
    /// √ Round 0..* RoundUnit
    /// </summary>
    public class RoundUnit : ModelBase
    {
        /// <summary>
        /// マスターデータ側で属性の上書きをしない場合の値
        /// </summary>
        public const int NoOverrideAttribute = -1;

        /// <summary>
        /// マスターデータ側でアビリティの上書きをしない場合の値
        /// </summary>
        public const long NoOverrideAbilityID = -1;

        /// <summary>
        /// マスターデータ側で攻撃回数の上書きをしない場合の値
        /// </summary>
        public const int NoOverrideConcurrentAttack = -1;

        /// <summary>
        /// 出現条件
        /// </summary>
        public enum SpawnCondition
        {
            /// <summary>
            /// 座標到達
            /// 最初に出現するユニットならばゲーム開始時。
            /// </summary>
            Position = 1,

            /// <summary>
            /// タイム指定
            /// 「 SpawnValue 」で指定。開戦後の最短秒数指定
            /// </summary>
            Time = 2,

            /// <summary>
            /// 撃破で出現
            /// </summary>
            Defeat = 3,

            /// <summary>
            /// ユニット出現から時間
            /// 指定ユニットが出現してから指定時間経過で出現
            /// </summary>
            TimeSinceAppear = 4,
            
            /// <summary>
            /// ユニット撃破から時間
            /// 指定ユニットが撃破されてから指定時間経過で出現
            /// </summary>
            TimeSinceDefeat = 5,
        }

        /// <summary>
        /// 出現するユニットの属性
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// 雑魚
            /// </summary>
            Lesser = 0,

            /// <summary>
            /// 拠点
            /// </summary>
            Base = 1,

            /// <summary>
            /// ボス
            /// </summary>
            Boss = 2,

            /// <summary>
            /// ライバル
            /// </summary>
            Rival = 3,

            /// <summary>
            /// 強い雑魚
            /// </summary>
            StrongLesser = 4,

            /// <summary>
            /// ラセモン騎士団戦ライバル
            /// </summary>
            GvgRival = 5,

            /// <summary>
            /// ？？？
            /// </summary>
            SecretBoss = 6
        }

        /// <summary>
        /// マスターのID
        /// </summary>
        public long             id;

        /// <summary>
        /// ID を指定する対象物での識別ユニーク性のみ保証。
        /// </summary>
        public int              round_unit_seq;

        /// <summary>
        /// このユニットが属するラウンドのID
        /// </summary>
        public int              round_id;

        /// <summary>
        /// マスター Unit ID
        /// </summary>
        public long             unit_id;

        /// <summary>
        /// ゲーム開始時に出現するか、別のユニットが倒されたら出現するか、ゲーム開始後に一定時間後か
        /// </summary>
        public int              spawn_condition;

        /// <summary>
        /// SpawnCondition  で指定した条件を満たしたか判定する際の数値
        /// 数値は紐付いている条件によりユニットIDだったり秒数だったり変化します。
        /// </summary>
        public long             spawn_value;

        /// <summary>
        /// 判定する際の2つ目の数値
        /// </summary>
        public int              spawn_value_2;



        /// <summary>
        /// このユニットを倒すと獲得できる報酬データ
        /// </summary>
        public Reward           reward;

        /// <summary>
        /// 青箱などの報酬箱はこちら
        /// </summary>
        public RewardBox        reward_box;

        #region Unit直接指定
        // 以下 Unit 直接指定（基本的にはその Unit マスターを参照してください。）
        /// <summary>
        /// ユニット属性
        /// 敵の役割
        /// </summary>
        public int              type;

        /// <summary>
        /// HP増加率 - Unit.health(基礎値)に乗算する値
        /// 10000 で 1 倍
        /// </summary>
        public int              health_rate;

        /// <summary>
        /// ATK増加率 - Unit.attack(基礎値)に乗算する値
        /// </summary>
        public int              attack_rate;


        /// <summary>
        /// DEF増加率 - Unit.defense(基礎値)に乗算する値
        /// </summary>
        public int              defense_rate;


        /// <summary>
        /// クリティカル増加率 - Unit.critical(基礎値)に乗算する値
        /// </summary>
        public int              critical_rate;

        /// <summary>
        /// 獲得召喚P増加率 - Unit.gain_summon_point(基礎値)に乗算する値
        /// </summary>
        public int              summon_point_rate;

        /// <summary>
        /// 攻撃間隔増加率 - Unit.attack_cool_time(基礎値)に乗算する値
        /// </summary>
        public int              attack_cool_time_rate;

        /// <summary>
        /// 再出現間隔増加率 - Unit.defense_cool_time(基礎値)に乗算する値
        /// </summary>
        public int              defense_cool_time_rate;



        /// <summary>
        /// ユニットのマスターの属性をこの値に上書きする｡
        /// </summary>
        public int              attribute;

        /// <summary>
        /// ユニットのマスターのアビリティをこの値に上書きする｡
        /// </summary>
        public long             ability_id;

        /// <summary>
        /// 攻撃回数。
        /// </summary>
        public int              concurrent_attack;
        #endregion

        /// <summary>
        /// Passed through as-is; no property here scales them.
        /// </summary>
        public int              gain_cash;
        public int              gain_exp;
        /// <summary>
        /// Placement coordinates as given by the master data; nothing in this class converts them.
        /// </summary>
        public int              vertical_position;
        public int              horizontal_position;
        /// <summary>
        /// Percent scale read through ModelScale, where 100 means normal size.
        /// </summary>
        public int              model_scale;
        public int              enemy_strategy_id;

		
        /// <summary>
        /// unit_id で一致したユニットマスター
        /// </summary>
        private Unit unitMaster;

        /// <summary>
        /// Cached after the first successful Data.Unit lookup. If unit_id has no master, every
        /// access queries again and returns null.
        /// </summary>
        public Unit unit
        {
            get
            {
                if (this.unitMaster == null)
                {
                    this.unitMaster = Data.Unit.GetByKey(this.unit_id);
                }
                return this.unitMaster;
            }
        }


        /// <summary>
        /// Rounds down, so base 333 at rate 15000 gives 499.5 and returns 499.
        /// </summary>
        private int CalcParamInt(int baseValue, int rate)
        {
            return Mathf.FloorToInt(CalcParam(baseValue, rate));
        }
        /// <summary>
        /// rate is in ten-thousandths: 10000 leaves the base unchanged, 5000 halves it and 0 gives
        /// zero. The division happens in float, so very large bases can lose precision before
        /// flooring.
        /// </summary>
        private float CalcParam(int baseValue, int rate)
        {
            return (float)rate / 10000f * baseValue;
        }


        /// <summary>
        /// Example: master health 1200 with health_rate 15000 gives 1800. With no master, the unit
        /// gets 1 HP instead of failing.
        /// </summary>
        public int health
        {
            get
            {
                if (this.unit == null)
                {
                    return 1;
                }
                return this.CalcParamInt(this.unit.health, health_rate);
            }
        }
        /// <summary>
        /// Same scaling with attack_rate; a missing master yields 1.
        /// </summary>
        public int attack
        {
            get
            {
                if (this.unit == null)
                {
                    return 1;
                }
                return this.CalcParamInt(this.unit.attack, attack_rate);
            }
        }

        /// <summary>
        /// Same scaling with defense_rate; a missing master yields 1.
        /// </summary>
        public int defense
        {
            get
            {
                if (this.unit == null)
                {
                    return 1;
                }
                return this.CalcParamInt(this.unit.defense, defense_rate);
            }
        }

        public float speed
        {
            get
            {
                if (this.unit == null)
                {
                    return 1f;
                }
                // Speed is not scaled by any rate. It adds a flat 1700 to the master's move_speed,
                // so 300 becomes 2000.
                return this.unit.move_speed + 1700;
            }
        }

        public float attack_cool_time
        {
            get
            {
                if (this.unit == null)
                {
                    return 1f;
                }
                // Kept as a float without flooring, so fractional cool times survive; master 2 at
                // rate 15000 gives 3.0.
                return this.CalcParam(this.unit.attack_cool_time, this.attack_cool_time_rate);
            }
        }

        public float defense_cool_time
        {
            get
            {
                if (this.unit == null)
                {
                    return 1f;
                }
                // Same as attack_cool_time but with defense_cool_time_rate.
                return this.CalcParam(this.unit.defense_cool_time, this.defense_cool_time_rate);
            }
        }

        public int critical
        {
            get
            {
                if (this.unit == null)
                {
                    return 0;
                }
                // The base here is the master's critical_rate field, scaled again by this row's
                // critical_rate. A missing master gives 0 critical.
                return this.CalcParamInt(this.unit.critical_rate, critical_rate);
            }
        }

        public int gain_summon_point
        {
            get
            {
                if (this.unit == null)
                {
                    return 0;
                }
                // A missing master gives 0 summon points rather than 1, unlike the combat stats.
                return this.CalcParamInt(this.unit.gain_summon_point, summon_point_rate);
            }
        }

        public int gain_special_skill_point
        {
            get
            {
                if (this.unit == null)
                {
                    return 0;
                }
                // Passed through from the master with no rate applied.
                return this.unit.gain_special_skill_point;
            }
        }

        /// <summary>
        /// RoundUnitの指定属性がユニットの物か上書き後の物かを判定して答える
        /// </summary>
        public int Attribute
        {
            get
            {
                // 指定してない場合
                if (this.attribute == NoOverrideAttribute)
                {
                    // -1 means keep the master's attribute. This path reads unit without a null
                    // check, so unit_id must resolve whenever no override is set.
                    return this.unit.attribute;
                }

                return this.attribute;
            }
        }

        /// <summary>
        /// RoundUnitの指定アビリティがユニットの物か上書き後の物かを判定して答える
        /// </summary>
        public long AbilityId
        {
            get
            {
                // 指定してない場合
                if (this.ability_id == NoOverrideAbilityID)
                {
                    // Same sentinel rule as Attribute, using NoOverrideAbilityID. 0 or any other
                    // value is taken as an explicit override.
                    return this.unit.ability_id;
                }

                return this.ability_id;
            }
        }

        /// <summary>
        /// RoundUnitの指定攻撃回数がユニットの物か上書き後の物かを判定して答える
        /// </summary>
        public int ConcurrentAttack
        {
            get
            {
                // 指定してない場合
                if (this.concurrent_attack == NoOverrideConcurrentAttack)
                {
                    // Same rule for the attack count. An override of 0 is returned as 0, not
                    // replaced by the master's value.
                    return this.unit.concurrent_attack;
                }

                return this.concurrent_attack;
            }
        }

        /// <summary>
        /// 報酬箱の中身を持っているかのチェック
        /// </summary>
        /// <returns></returns>
        public bool HasReward()
        {
            // Checks only the reward box and its item; the plain reward field is not considered.
            return this.reward_box != null && this.reward_box.item != null;
        }

        /// <summary>
        /// 雑魚
        /// </summary>
        /// <returns></returns>
        public bool IsLesser()
        {
            // StrongLesser also counts as lesser, so test IsStrongLesser first when the two need
            // different handling.
            return this.type == (int)Type.Lesser || this.type == (int)Type.StrongLesser;
        }

        /// <summary>
        /// 強い雑魚
        /// </summary>
        /// <returns></returns>
        public bool IsStrongLesser()
        {
            return this.type == (int)Type.StrongLesser;
        }

        /// <summary>
        /// 拠点
        /// </summary>
        /// <returns></returns>
        public bool IsCarry()
        {
            // True only for Type.Base.
            return this.type == (int)Type.Base;
        }

        /// <summary>
        /// ボスユニット
        /// </summary>
        /// <returns></returns>
        public bool IsBoss()
        {
            // SecretBoss counts as a boss here; IsSecretBoss separates it out.
            return this.type == (int)Type.Boss || this.type == (int)Type.SecretBoss;
        }
        public bool IsSecretBoss()
        {
            return this.type == (int)Type.SecretBoss;
        }

        /// <summary>
        /// ライバルか
        /// </summary>
        /// <returns></returns>
        public bool IsRival()
        {
            // GvgRival also counts as a rival; IsGvgRival below isolates it.
            return (this.type == (int)RoundUnit.Type.Rival || this.type == (int)RoundUnit.Type.GvgRival);
        }

        /// <summary>
        /// ラセモン騎士団戦ライバルか
        /// </summary>
        /// <returns></returns>
        public bool IsGvgRival()
        {
            return (this.type == (int)RoundUnit.Type.GvgRival);
        }

        public float ModelScale
        {
            get
            {
                // Converts percent to a factor, with a floor at normal size: 150 gives 1.5, while
                // 100, 50 or 0 all give 1. Master data therefore cannot shrink a model below its
                // base size.
                return this.model_scale <= 100 ? 1f : this.model_scale / 100f;
            }
        }


    }
}
