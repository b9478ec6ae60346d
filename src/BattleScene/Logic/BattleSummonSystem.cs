/*
 * Keeps a battle's summon point pool and summon level, and decides whether a rider can be
 * summoned, boosted or must wait out a cool time. The constructor subscribes to object creation
 * and defeat notices and registers as a consume owner, and Release undoes both. Summon goes
 * through IsSummonable and then either boosts the character already on the field or calls the
 * creator, tracking the result in summonedList until its defeat moves the unit into coolingList
 * for a timed wait. All point changes except direct restores pass through AddPoint, which clamps
 * them and refreshes the footer, while the property setters mirror point, level and maximum into
 * BattleUserState. Read and Write carry point, level, cool times and summon counts through save
 * data.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using BattleScene.UI;
using App.Model;
using BattleScene.Logic;

namespace BattleScene.Logic
{
    /// <summary>
    /// バトルにおける召還周り独自実装ロジック
    /// </summary>
    public class BattleSummonSystem : IBattleSaveDataReadWriter,
        BattleUserState.IRewardDropRateOverrider,
        BattleConsumeManager.IOwner
    {

		/// <summary>
		/// Starting summon level used by the constructor for its first level-table lookup.
		/// </summary>
		private const int DefaultLevel = 1;
        /// <summary>
        /// Backing fields for the point, level and maxPoint properties; assign through the
        /// properties so BattleUserState stays in step.
        /// </summary>
        private float _point;
        private int _level;
        private int _maxPoint;

        // 召喚可否判定のための情報
        private List<UserCharacter> summonedList = new List<UserCharacter>();        // 召喚中の者のリスト
        /// <summary>
        /// Keyed by unit id; the value is the absolute battle time (comeback cool time plus
        /// RealTotalTime) at which the entry is removed, and while a key is present IsSummonable
        /// returns WaitForCool.
        /// </summary>
        private Dictionary<long, float> coolingList = new Dictionary<long, float>(); // CT中リスト
        /// <summary>
        /// Per-unit summon counts; the first time a unit id is added here its FirstSummon abilities
        /// are activated.
        /// </summary>
        private Dictionary<long, int> summonCountMap = new Dictionary<long, int>();  // 召喚回数

        // 召喚コストダウン効果
        private List<SummonCostDownAbility> costDownAbilities = new List<SummonCostDownAbility>();

        // ドロップ率アップ能力
        private List<IBattleAbilityInstance> dropRateAbilities = new List<IBattleAbilityInstance>();

        // 召喚レベル
        private readonly int maxLevel;
        /// <summary>
        /// Level-table row for the current level, used for the point maximum, heal rate, level-up
        /// cost and defeat reward conversion.
        /// </summary>
        private App.Model.Summon currentLevel;
        private readonly BattleUserStateConstant constant;

        /// <summary>
        /// Order matters: level is set before its row is fetched, and currentLevel before maxPoint
        /// is read from it. The initial point is assigned directly, so it is not clamped to
        /// maxPoint and the footer is not refreshed here.
        /// </summary>
        public BattleSummonSystem(BattleUserStateConstant constant)
        {
            this.constant = constant;
            this.level = DefaultLevel;
            App.Model.Summon data = constant.GetSummonLevel(this.level);
            currentLevel = data;
            this.maxLevel = constant.GetMaxSummonLevel();
            this.point = constant.GetInitalSummonPoint();
            this.maxPoint = this.constant.GetSummonMaxPoint(this.currentLevel);

            Debug.Log("level :" + this.level + "/" + this.maxLevel +
                ", point " + this.point + "/" + this.maxPoint +
                " heal " + this.constant.GetSummonHealPoint(currentLevel));

            // Callbacks are registered with this instance as owner so Release can drop them all
            // with one RemoveAllCallbacks call.
            BattleConditionNotifier.Instance.AddStateCallback(this,
                BattleConditionNotifier.BattleObjectStateType.ObjectCreated, OnCharacterCreated);
            BattleConditionNotifier.Instance.AddStateCallback(this,
                BattleConditionNotifier.BattleObjectStateType.ObjectDefeated, OnCharacterDefeated);

            BattleConsumeManager.Instance.RegisterOwner(this);
        }

        private float point
        {
            get { return this._point; }
            // Every assignment is mirrored to BattleUserState.SummonCost, including the direct
            // assignments in the constructor and Read.
            set { this._point = value; BattleUserState.Instance.SummonCost = value; }
        }

        private int level
        {
            get { return this._level; }
            set { this._level = value; BattleUserState.Instance.SummonLevel = value; }
        }

        private int maxPoint
        {
            get { return this._maxPoint; }
            set { this._maxPoint = value; BattleUserState.Instance.SummonCostMax = value; }
        }

        /// <summary>
        /// Counterpart of the constructor registrations; after this the instance no longer gets
        /// notices or consume requests.
        /// </summary>
        public void Release()
        {
            BattleConsumeManager.Instance.UnregisterOwner(this);
            BattleConditionNotifier.Instance.RemoveAllCallbacks(this);
        }

        /// <summary>
        /// Fails at max level or when points are short. Example: cost 50 with 60 points leaves 10
        /// points and raises the level by one; the new maxPoint is applied afterwards without
        /// re-clamping the current points.
        /// </summary>
        public bool LevelUp()
        {
            if (level < this.maxLevel)
            {
                int consumpt = constant.GetSummonLevelUpCost(currentLevel);
                if (consumpt <= point)
                {
                    AddPoint(-consumpt);
                    SetLevel(level + 1);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The parameter shadows the property, so this.level is the property and its setter updates
        /// BattleUserState. Points are left untouched.
        /// </summary>
        private void SetLevel(int level)
        {
            this.level = level;
            currentLevel = constant.GetSummonLevel(this.level);
            this.maxPoint = constant.GetSummonMaxPoint(currentLevel);
            Debug.Log("Summon level :" + this.level + "/" + this.maxLevel +
                ", point " + this.point + "/" + this.maxPoint +
                " heal " + constant.GetSummonHealPoint(currentLevel));
        }

        /// <summary>
        /// costRate is always 0 here, so the cost comes only from the rider and the constant table.
        /// </summary>
        private int GetSummonCost(BattleRider rider)
        {
            int costRate = 0;
            return constant.GetSummonCost(rider, costRate);
        }

        // コスト関連能力取得
        public void CalcCostDownAbilities(BattleRider[] riders, int leaderIndex)
        {
            // 計算用リストをクリア
            this.costDownAbilities.Clear();
            // Reused buffer, cleared per rider so each rider's abilities are examined alone.
            List<AbilityDetail> work = new List<AbilityDetail>();
            // 召喚コストダウン関連能力のみを保持限定して保存する
            for (int i = 0; i < riders.Length; ++i)
            {
                var rider = riders[i];
                if (rider != null)
                {
                    work.Clear();
                    // 装備の能力
                    work.AddRange(rider.EmblemAbilityDetails);
                    // 基礎能力
                    work.AddRange(rider.Abilities);
                    // リーダー能力
                    if (i == leaderIndex && rider.Unit.HasLeaderAbility())
                    {
                       // The leader ability is expanded with argument 1 and only for the rider at
                       // leaderIndex.
                       var ability = rider.Unit.GetLeaderAbility();
                        if (ability != null)
                            work.AddRange(ability.GetAbilityDetail(1));
                    }

                    // 抽出
                    foreach (AbilityDetail detail in work)
                    {
                        BattleAbility.UniqueType type = new BattleAbility.UniqueType(
                            (App.Model.AbilityDetail.Type)detail.type, detail.sub_type, detail.sub_type_value
                        );

                        // Only details whose UniqueType equals the cost-down or rate-down type
                        // built with sub type and sub value 0 are kept.
                        if (type.Equals(new BattleAbility.UniqueType(App.Model.AbilityDetail.Type.SummonCostDown, 0, 0)) ||
                            type.Equals(new BattleAbility.UniqueType(App.Model.AbilityDetail.Type.SummonCostRateDown, 0, 0)))
                        {
                            // The owning rider is stored so Self and AllMemberWithoutSelf targets
                            // can be compared against it later.
                            costDownAbilities.Add(new SummonCostDownAbility(detail, rider));
                        }
                    }
                }
            }

            // 効果の適用
            foreach (var rider in riders)
            {
                // Every rider is checked against the abilities collected from the whole team, so
                // one rider's ability can lower another's cost; a rider with no matching ability
                // is skipped and its cost-down value and rate are not set in this pass.
                if (rider != null)
                {
                    var target = rider;
                    var validAbilities = costDownAbilities.FindAll(ability => ability.IsCostDown(target));
                    if (validAbilities.Count > 0)
                    {
                        // 固定値
                        List<SummonCostDownAbility> valueAbilities = validAbilities.FindAll(obj => !obj.IsRateValue);
                        // Fixed-value and rate abilities are combined separately and stored
                        // through different setters.
                        rider.SetCostDownValue(GetCostValue(valueAbilities));
                        // 値倍率
                        List<SummonCostDownAbility> rateAbilities = validAbilities.FindAll(obj => obj.IsRateValue);
                        rider.SetCostDownRate(GetCostValue(rateAbilities));
                    }
                }
            }
        }
        /// <summary>
        /// If any ability in the list is non-stacking, only the largest value is returned;
        /// otherwise values are summed. Example: values 5 and 10 with one non-stacking gives 10,
        /// both stacking gives 15; an empty list gives 0. The sort reorders the caller's list.
        /// </summary>
        private int GetCostValue(List<SummonCostDownAbility> list)
        {
            var maxEffect = list.Find(obj => obj.IsUseMaxEffect);
            int cost = 0;
            if (maxEffect != null)
            {
                list.Sort((objA, objB) => objB.CostDownValue - objA.CostDownValue);
                return list[0].CostDownValue;
            }

            list.ForEach(ability => cost += ability.CostDownValue);
            return cost;
        }

        /// <summary>
        /// 召喚コストダウン処理用空間
        /// </summary>
        private class SummonCostDownAbility
        {
            private readonly App.Model.AbilityDetail ability;
            private readonly BattleRider rider;
            public SummonCostDownAbility(App.Model.AbilityDetail ability, BattleRider rider)
            {
                this.ability = ability;
                this.rider = rider;
            }

            /// <summary>
            /// A detail with is_overlap_addition 0 makes GetCostValue use only the largest value
            /// instead of the sum.
            /// </summary>
            public bool IsUseMaxEffect { get { return this.ability.is_overlap_addition == 0; } }
            public int CostDownValue { get { return this.ability.value_1; } }
            public bool IsRateValue { get { return this.ability.type == (int)AbilityDetail.Type.SummonCostRateDown; } }
            /// <summary>
            /// 引数のライダーが対象かどうか
            /// </summary>
            public bool IsCostDown(BattleRider target)
            {
                bool valid = false;
                // Decides per target type whether target receives the cost-down; types not listed
                // leave valid false.
                switch ((AbilityDetail.TargetType)this.ability.target_type)
                {
                    case AbilityDetail.TargetType.Self:
                        valid = this.rider == target;
                        break;
                    case AbilityDetail.TargetType.BalanceMembers:
                        valid = target.Unit.battle_style == (int)Unit.BattleStyle.Balance;
                        break;
                    case AbilityDetail.TargetType.AttackMembers:
                        valid = target.Unit.battle_style == (int)Unit.BattleStyle.Atk;
                        break;
                    case AbilityDetail.TargetType.GuardMembers:
                        valid = target.Unit.battle_style == (int)Unit.BattleStyle.Def;
                        break;
                    case AbilityDetail.TargetType.ShootMembers:
                        valid = target.Unit.battle_style == (int)Unit.BattleStyle.Shooter;
                        break;
                    case AbilityDetail.TargetType.Attribute1:
                        valid = target.Unit.attribute == 1;
                        break;
                    case AbilityDetail.TargetType.Attribute2:
                        valid = target.Unit.attribute == 2;
                        break;
                    case AbilityDetail.TargetType.Attribute3:
                        valid = target.Unit.attribute == 3;
                        break;
                    case AbilityDetail.TargetType.AllMember:
                        valid = true;
                        break;
                    case AbilityDetail.TargetType.AllMemberWithoutSelf:
                        valid = this.rider != target;
                        break;
                    case AbilityDetail.TargetType.Series:
                        // Matches when the detail's target_value equals the target unit's series
                        // id; the rarity case compares the same field against rarity.
                        valid = this.ability.target_value == target.Unit.series_id;
                        break;
                    case AbilityDetail.TargetType.CharacterRarity:
                        valid = this.ability.target_value == target.Unit.rarity;
                        break;
                    case AbilityDetail.TargetType.ShowaSeries:
                        valid = Series.IsTargetSeriesShowa(target.Unit.series_id);
                        break;
                    default:
                        break;
                }
                return valid;
            }
        }

		#region SummonSystem
		/// <summary>
		/// The creator returns the spawned character, or null when nothing was created, in which
		/// case Summon returns false.
		/// </summary>
		public delegate UserCharacter OnSummonCallback (BattleRider rider);
        public delegate void OnBoostCallback(BattleRider rider);

        /// <summary>
        /// IsSummonable returns every value except Other.
        /// </summary>
        public enum SummonableState
        {
            Summonable,
            CostInsufficient,
            BoostCostInsufficient,
            Summoned,
            WaitForCool,
            Other
        }

        /// <summary>
        /// 召喚可能か判定
        /// </summary>
        /// <param name="rider"></param>
        /// <returns></returns>
        public SummonableState IsSummonable (BattleRider rider)
        {
            // Characters are matched by unit id, so at most one entry per unit is looked for.
            UserCharacter chara = summonedList.Find (target => target.GetUnitID () == rider.UnitID);

            // CT中、またはライダーが倒された際のCTの待ち状態
            if (coolingList.ContainsKey (rider.UnitID) ||
                (chara != null && chara.IsDefeat ()))
            {
				// Checked before cost: a cooling unit or a summoned character that is defeated but
				// not yet removed reports WaitForCool regardless of points.
				return SummonableState.WaitForCool;
			}

			int cost = GetSummonCost (rider);
			// Example: cost 30 with 20 points gives BoostCostInsufficient if the unit is on the
			// field, otherwise CostInsufficient.
			if (cost > point) {
                // ブースト用にはわける
				if (chara != null) {
					return SummonableState.BoostCostInsufficient;
				} else {
					return SummonableState.CostInsufficient;
				}
			}

			if (chara != null) {
				return SummonableState.Summoned;
			} else {
				return SummonableState.Summonable;
			}
		}

        /// <summary>
        /// 召喚
        /// </summary>
        /// <param name="rider"></param>
        /// <param name="creator"></param>
        /// <param name="boostCallback"></param>
        /// <param name="bIgnoreCostCheck"></param>
        /// <returns></returns>
        public bool Summon (BattleRider rider, OnSummonCallback creator, OnBoostCallback boostCallback, bool bIgnoreCostCheck = false, bool bSkipSummonCount = false)
        {
			// Summoned always takes the boost path, even with bIgnoreCostCheck; any other state
			// takes the creation path when bIgnoreCostCheck is set, which also skips the point
			// deduction.
			var summonable = IsSummonable(rider);
			if (summonable == SummonableState.Summoned) {
				// ブースト
				if (Boost (rider)) {
					boostCallback.Invoke (rider);
					return true;
				}
			} else if (summonable == SummonableState.Summonable || bIgnoreCostCheck) {
				// The cost is read before rider.Summon() runs, so the deduction uses the value at
				// this point.
				int cost = GetSummonCost (rider);

				// コストを増やす前提のコールバック
				rider.Summon ();

				//召喚
				UserCharacter chara = creator.Invoke (rider);
				if (chara != null) {
                    if (!bIgnoreCostCheck)
                    {
                        AddPoint(-cost);
                    }
					// Adding to the list, updating RiderAppearedNum and activating count-based
					// abilities must precede subscribing OnDefeated so the defeat handler can undo
					// them.
					summonedList.Add (chara);
                    BattleUserState.Instance.RiderAppearedNum = summonedList.Count;
                    OnAddRider(BattleUserState.Instance.RiderAppearedNum);
                    chara.OnPostDefeatEvent += OnDefeated;

                    if (!bSkipSummonCount)
                    {
                        // Read prefills this map, so a unit restored with a count above 0 does not
                        // trigger FirstSummon again.
                        if (!summonCountMap.ContainsKey(rider.UnitID))
                        {
                            summonCountMap.Add(rider.UnitID, 0);
                            BattleAbilityList.Instance.ActivateAbility(chara, App.Model.AbilityDetail.ConditionType.FirstSummon);
                        }
                        summonCountMap[rider.UnitID]++;
                    }
					return true;
				}
			}
			return false;
		}

		//ブースト
		private bool Boost (BattleRider rider)
		{
            // Fails without cost when the boost UI is disabled, the character is missing, HP is
            // full, or the rider cannot step up further; a boost costs the same as a summon.
            if(BattleUIManager.Instance.IsUIDisabled(BattleUIManager.UISystemType.BOOST))
            {
                return false;
            }
			int cost = GetSummonCost (rider);

			//同一IDを持つUserCharacterのHP確認
			UserCharacter chara = summonedList.Find (target => target.GetUnitID () == rider.UnitID);
			if (chara == null) {
				// 起きないはずだが・・・
				Debug.LogError ("Boost is call, but instance is not found.");
				return false;
			}

			//HPが全快でないと成功しちゃう現状の処理なので、以下の回避処理
			if (chara.GetHp () < chara.GetMaxHp ()) {
				if (rider.StepUp ()) {
					chara.Boost ();
					AddPoint (-cost);
					return true;
				} else {
					// 三段階まで上がってる
					return false;
				}
			} else {
				// HPMAX

				return false;
			}

		}

        private void OnDefeated(BattleObject obj)
        {
            UserCharacter battleChara = obj as UserCharacter;
            // The character is removed before OnRemoveRider so the deactivation loop covers only
            // the characters still on the field.
            summonedList.Remove(battleChara);
            BattleUserState.Instance.RiderAppearedNum = summonedList.Count;
            OnRemoveRider(BattleUserState.Instance.RiderAppearedNum);
            battleChara.GetRider().ResetStep();
            // The cool time becomes an absolute battle time, e.g. cool time 20 at battle time 100
            // is stored as 120.
            SetCoolingTime(battleChara.GetUnitID(), battleChara.GetComebackCoolTime() + BattleUserState.Instance.RealTotalTime);
        }

        private void SetCoolingTime(long unitID, float coolingTime){

            // Dictionary.Add throws if the unit id already has a cooling entry.
            coolingList.Add (unitID, coolingTime);
            // Removes the entry once battle time compares More than coolingTime; the callback is
            // owned by this instance and is dropped by ResetOnContinue or Release.
            BattleConditionNotifier.Instance.AddTimeCallback(this, coolingTime, (type, Time) =>
            {
                coolingList.Remove(unitID);
            }, BattleConditionNotifier.BattleConditionCompare.More);
        }

        #endregion

        #region SummonPoint
        // 召喚ポイント
        public void ResetOnContinue()
        {
            // Raises points up to the continue amount but never lowers them. Example: 10 points
            // with a continue value of 50 adds 40, still capped by maxPoint.
            var continuePoint = constant.GetSummonPointOnContinue();
            if (point < continuePoint)
            {
                AddPoint(continuePoint - point);
            }

            // Removing all time callbacks together with clearing coolingList makes every unit
            // summonable again without pending timers.
            BattleConditionNotifier.Instance.RemoveTimeCallback(this);
            coolingList.Clear();
        }

        private void OnCharacterDefeated(BattleConditionNotifier.BattleObjectStateType type, BattleObject obj)
        {
            // Retreated objects give no reward, and only rewards with receiver tag 0 add summon
            // points.
            if (!obj.IsRetreated())
            {
                IBattleReward reward = obj.GetReward();
                if (reward != null)
                {
                    // 味方のみ
                    if (reward.GetReceiverTag() == 0)
                    {
                        AddByDefeat(reward.GetSummonPoint());
                    }
                }
            }

            Character chara = obj as Character;
            if (chara != null)
            {
                // The handler is detached for every defeated character, rewarded or not, matching
                // the attach in OnCharacterCreated.
                chara.OnAbilityChanged -= OnAbilityChanged;
            }
        }

        private void OnCharacterCreated(BattleConditionNotifier.BattleObjectStateType type, BattleObject obj)
        {
            Character chara = obj as Character;
            if (chara != null)
            {
                chara.OnAbilityChanged += OnAbilityChanged;
            }
        }

        private void OnAbilityChanged(Character chara, IBattleAbilityInstance ability, bool bAcitve)
        {
            if (bAcitve)
            {
                // 能力:召喚Pt回復量UP
                if (ability.GetSrcAbility().GetUniqueType.Equals(
                    new BattleAbility.UniqueType(AbilityDetail.Type.RecoverEnergy, 0, 0)))
                {
                    // Only activation adds points, once, by the ability's total value;
                    // deactivation takes nothing back.
                    AddPoint(ability.TotalValue());
                }
            }

            // ドロップ率アップ能力
            if (ability.GetSrcAbility().GetUniqueType.Equals(
                    new BattleAbility.UniqueType(AbilityDetail.Type.OverrideRewardDropRate, 0, 0)))
            {
                if (bAcitve)
                {
                    // The overrider stays registered while at least one drop-rate ability is
                    // active and is unset when the last one ends.
                    this.dropRateAbilities.Add(ability);
                }
                else
                {
                    this.dropRateAbilities.Remove(ability);
                }

                if (this.dropRateAbilities.Count > 0)
                {
                    BattleUserState.Instance.SetRewardDropRateOverrider(this);
                }
                else
                {
                    BattleUserState.Instance.UnsetRewardDropRateOverrider();
                }
            }

        }

        public void Heal(float deltaTime)
        {
            // The rate starts at 100 and each summoned character adds its recover rate, which may
            // be negative. Example: base 2, deltaTime 0.5 and one character at -75 gives 2 × 0.5 ×
            // 25 / 100 = 0.25 points.
            int basePoint = constant.GetSummonHealPoint(currentLevel);

            // 回復量を75%下がるデバフも
            int rate = 100;
            foreach (var chara in summonedList)
            {
                rate += chara.GetEnergyRecoverRate();
            }

            AddPoint(basePoint * deltaTime * rate / 100);
        }

        public void AddByDefeat(int point)
        {
            // The raw reward is converted through the current level table before being added; the
            // button animation plays even when the pool is already full.
            int recoverPoint = constant.GetSummonPointByDefeat(currentLevel, point);
            AddPoint(recoverPoint);
            BattleUIManager.Instance.FooterModule.RideEnergyAnimationSummonButton();
        }

        // return 最後まで増やせたポイント
        private float AddPoint(float point)
        {
            float before = this.point;
            if (point > 0)
            {
                if (maxPoint - this.point > Mathf.Epsilon)
                {
                    this.point = Mathf.Min(this.point + point, maxPoint);
                }
            }
            else
            {
                this.point = Mathf.Max(this.point + point, 0);
            }
            BattleUIManager.Instance.FooterModule.UpdateSummonButton();
            return this.point - before;
        }
        #endregion

        #region  Buffs
        private void OnAddRider(int riderCount)
        {
            // Activates RiderAppeard abilities on every summoned character whose required rider
            // count is at most the new count.
            foreach (var chara in summonedList)
            {
                BattleAbilityList.Instance.ActivateAbility(chara, App.Model.AbilityDetail.ConditionType.RiderAppeard, (ability, conditionNo) =>
                {
                    return ability.GetConditionValue(conditionNo) <= riderCount;
                });
            }

            BattleFeverController.Instance.SetRiderCount(riderCount);
        }

        private void OnRemoveRider(int riderCount)
        {
            // Deactivates only the RiderAppeard abilities whose required count now exceeds the
            // rider count.
            foreach (var chara in summonedList)
            {
                BattleAbilityList.Instance.DeactivateAbility(chara, App.Model.AbilityDetail.ConditionType.RiderAppeard, (ability, conditionNo) =>
                {
                    return ability.GetConditionValue(conditionNo) > riderCount;
                });
            }

            BattleFeverController.Instance.SetRiderCount(riderCount);
        }
        #endregion

        #region SaveData

        public bool Read(BattleSaveData data)
        {
            // Points are restored directly and unclamped, then SetLevel recomputes maxPoint from
            // the restored level.
            this.point = data.summonInfo.summonCost;
            SetLevel(data.summonInfo.summonLevel);
            foreach (var character in data.charInfoList)
            {
                if (character.state == BattleSaveData.CharacterInfo.LifeState.WaitForCool)
                {
                    // Saved cool times are the absolute battle times written by Write, so they
                    // feed straight into the timer.
                    SetCoolingTime(character.unitId, character.coolTime);
                }

                if (character.summonCount > 0)
                {
                    if (!summonCountMap.ContainsKey(character.unitId))
                    {
                        summonCountMap.Add(character.unitId, character.summonCount);
                    }
                    else
                    {
                        summonCountMap[character.unitId] = character.summonCount;
                    }
                }
            }
            return true;
        }

        public bool Write(BattleSaveData data)
        {
            // Backing fields are read directly; the getters return the same values without side
            // effects.
            data.summonInfo.summonCost = this._point;
            data.summonInfo.summonLevel = this._level;
            foreach (var chara in summonedList)
            {
                // Only characters still alive are saved as Summoned; cooling units are then
                // written with their absolute end time.
                if (!chara.IsDefeat())
                {
                    data.SetCharacterLifeState(chara.GetUnitID(), BattleSaveData.CharacterInfo.LifeState.Summoned);
                }
            }

            foreach (var pair in this.coolingList)
            {
                data.SetCharacterCoolTime(pair.Key, pair.Value);
                data.SetCharacterLifeState(pair.Key, BattleSaveData.CharacterInfo.LifeState.WaitForCool);
            }

            foreach (var pair in this.summonCountMap)
            {
                data.SetCharacterSummonCount(pair.Key, pair.Value);
            }
            return true;
        }

        #endregion

        #region OverrideRewardDropCalc

        /// <summary>
        /// Returns the largest TotalValue among active drop-rate abilities, or 0 when none; the
        /// list is sorted in place.
        /// </summary>
        public int GetRewardDropRate()
        {
            if (this.dropRateAbilities.Count > 0)
            {
                dropRateAbilities.Sort((objA, objB) => objB.TotalValue() - objA.TotalValue());
                return this.dropRateAbilities[0].TotalValue();
            }

            return 0;
        }
        #endregion

        #region ConsumeManager

        /// <summary>
        /// Only summon point requests are accepted from the consume manager.
        /// </summary>
        public bool IsAvailable(BattleConsumeManager.ConsumeRequest request)
        {
            switch (request.Type)
            {
                case BattleConsumeManager.ConsumeType.SummonPoint:
                    return true;
            }

            return false;
        }

        public BattleConsumeManager.ConsumeResponse Consume(BattleConsumeManager.ConsumeRequest request)
        {
            BattleConsumeManager.ConsumeResponse response = new BattleConsumeManager.ConsumeResponse();
            response.Type = BattleConsumeManager.ConsumeType.SummonPoint;
            // The request is applied as a loss, and the actual change is negated and floored.
            // Example: request 30 with 20 points returns 20; with 12.5 points, a request of 20
            // returns 12.
            response.Value.SummonPoint = Mathf.FloorToInt(this.AddPoint(request.Value.SummonPoint * -1) * -1);
            return response;
        }

        #endregion
    }
}
