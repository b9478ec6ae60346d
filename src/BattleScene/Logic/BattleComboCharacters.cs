/*
 * Models a combo: a group of deck members that together cast one special skill. The constructor
 * takes the skill from combo master data at a fixed level and maps each combo member entry to a
 * deck slot, storing those slots in SeqIndexes; the first entry is the leader. SetUserCharacters
 * supplies the live characters and creates or releases the skill built around the leader. Crit,
 * weight, attribute and damage rate come from the leader, while HP and attack power are summed
 * over members. A nested provider gives that skill a remaining-HP rate, and Initilize must precede
 * Release.
 */
using System.Collections.Generic;
using App;
using BattleScene.UI;
using UI.Module.Common;

namespace BattleScene.Logic
{
    /// <summary>
    /// コンボスキルを使うキャラクター.
    /// </summary>
    public class BattleComboCharacters : IBattleSpecialSkillCharacter, BattleDamageContext.IAttacable
    {
        /// <summary>コンボスペシャルスキルの強化なし、LVなし.</summary>
        private const int ComboSpecialSkillLevel = 1;
        /// <summary>
        /// Position in SeqIndexes that identifies the leader.
        /// </summary>
        private const int LeaderSeqIndex = 0;

        public readonly int ComboId;
        public readonly App.Model.SpecialSkill SpecialSkill;
        /// <summary>
        /// One deck slot index per combo member entry, in combo order.
        /// </summary>
        public readonly int[] SeqIndexes;

        private readonly long skillId;
        private readonly App.Model.Unit[] units;
        private List<App.Model.ComboMember> comboMemberList;
        private UserCharacter[] userCharacters;
        private BattleSpecialSkill battleSpecialSkill;
        /// <summary>
        /// Created in Initilize and dropped in Release.
        /// </summary>
        private RemainedHpRateProvider remainHpRateProvider;

        public BattleComboCharacters(int comboId, App.Model.Unit[] units)
        {
            ComboId = comboId;
            skillId = Data.Combo.GetByKey(ComboId).special_skill_id;
            SpecialSkill = Data.SpecialSkill.GetByIDAndLevel(skillId, ComboSpecialSkillLevel);
            this.units = units;
            comboMemberList = Data.ComboMember.GetByKey(ComboId);

            SeqIndexes = new int[comboMemberList.Count];

            // For each member entry the first matching non-null unit slot wins. For example,
            // member entries [X,Y] with X in slot 1 and Y in slot 3 give [1,3]. An entry that
            // matches no slot keeps the default 0, which points to slot 0.
            for (int seqIndex = 0; seqIndex < SeqIndexes.Length; ++seqIndex)
            {
                for (int unitIndex = 0; unitIndex < this.units.Length; ++unitIndex)
                {
                    if (units[unitIndex] != null)
                    {
                        if (Data.ComboMember.IsIncludeComboMember(comboMemberList[seqIndex], units[unitIndex].resource_unit_id))
                        {
                            SeqIndexes[seqIndex] = unitIndex;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers the HP-rate provider; Release expects this call to have run first.
        /// </summary>
        public void Initilize()
        {
            remainHpRateProvider = new RemainedHpRateProvider(this);
            remainHpRateProvider.Initilize();
        }

        public void Release()
        {
            remainHpRateProvider.Release();
            remainHpRateProvider = null;
        }

        /// <summary>
        /// The array is indexed by deck slot. The skill is created once, when a leader exists and
        /// no skill exists yet. It is released when the leader slot becomes null, and left alone
        /// otherwise.
        /// </summary>
        public void SetUserCharacters(UserCharacter[] userCharacters)
        {
            this.userCharacters = userCharacters;
            var leaderCharacter = GetComboLeader();
            if (leaderCharacter != null && this.battleSpecialSkill == null)
            {
                this.battleSpecialSkill = BattleSpecialSkillFactory.CreateBattleSpecialSkill(leaderCharacter, this);
                if (this.battleSpecialSkill != null)
                {
                    this.battleSpecialSkill.Initilize();
                }
            }
            else if (leaderCharacter == null && this.battleSpecialSkill != null)
            {
                this.battleSpecialSkill.Release();
                this.battleSpecialSkill = null;
            }
        }

        /// <summary>
        /// False when no skill has been built or the area gauge is empty.
        /// </summary>
        public bool CheckSpecialSkill()
        {
            if (battleSpecialSkill == null)
            {
                return false;
            }
            if (!Singleton<BattleAreaManager>.Instance.HasAreaGauge())
            {
                return false;
            }
            return this.battleSpecialSkill.IsAvailable();
        }

        /// <summary>
        /// True when every combo slot appears in holderIndexes; extra holders are allowed. For
        /// example, SeqIndexes [1,3] matches [0,1,3] (2 of 2) but not [1].
        /// </summary>
        public bool IsMatch(int[] holderIndexes)
        {
            int matchCount = 0;
            for (int i = 0; i < SeqIndexes.Length; ++i)
            {
                for (int j = 0; j < holderIndexes.Length; ++j)
                {
                    if (SeqIndexes[i] == holderIndexes[j])
                    {
                        matchCount++;
                        break;
                    }
                }
            }
            return matchCount == SeqIndexes.Length;
        }

        /// <summary>指定したデッキインデックスがコンボに含まれているかどうか</summary>
        public bool IsIncludeComboMember(int deckIndex)
        {
            for (int i = 0; i < SeqIndexes.Length; ++i)
            {
                if (SeqIndexes[i] == deckIndex)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the holders that are not combo slots, in their original order; for example,
        /// [0,1,3] against [1,3] gives [0].
        /// </summary>
        public int[] RemoveSameIndex(int[] holderIndexes)
        {
            var list = new List<int>();
            for (int i = 0; i < holderIndexes.Length; ++i)
            {
                bool isFind = false;
                for (int j = 0; j < SeqIndexes.Length; ++j)
                {
                    if (holderIndexes[i] == SeqIndexes[j])
                    {
                        isFind = true;
                        break;
                    }
                }
                if (!isFind)
                {
                    list.Add(holderIndexes[i]);
                }
            }
            return list.ToArray();
        }

        /// <summary>不足メンバーリストを取得</summary>
        public List<App.Model.ComboMember> GetShortageMemberList(int[] holderIndexes)
        {
            // A null holderIndexes counts every member as missing.
            var result = new List<App.Model.ComboMember>();
            for (int seqIndex = 0; seqIndex < SeqIndexes.Length; ++seqIndex)
            {
                if (holderIndexes == null || !System.Array.Exists(holderIndexes, (index) => index == SeqIndexes[seqIndex]))
                {
                    result.Add(comboMemberList[seqIndex]);
                }
            }
            return result;
        }

        /// <summary>
        /// Requires SetUserCharacters to have been called; returns null when the leader slot is
        /// empty.
        /// </summary>
        private UserCharacter GetComboLeader()
        {
            return userCharacters[SeqIndexes[LeaderSeqIndex]];
        }

        #region IBattleSpecialSkillCharacter implements
        bool IBattleSpecialSkillCharacter.Execute(IBattleSpecialSkillContext context, System.Action<System.Action> callback)
        {
            // 対象のユニットがいないと発動不可
            foreach (var seqIndex in SeqIndexes)
            {
                if (userCharacters[seqIndex] == null || userCharacters[seqIndex].IsDefeat())
                {
                    return false;
                }
            }
            if (!Singleton<BattleAreaManager>.Instance.HasAreaGauge())
            {
                return false;
            }

            if (!battleSpecialSkill.IsAvailable())
            {
                return false;
            }

            // コンボ必殺技のspecial_pointをリセット
            foreach (var seqIndex in SeqIndexes)
            {
                userCharacters[seqIndex].ResetSpecialPoint();
            }

            BattleUserState.Instance.SetUseComboCount(this.ComboId);

            this.battleSpecialSkill.ExecuteSkill(context, callback);

            return true;
        }

        BattleEffectSpecialBase IBattleSpecialSkillCharacter.Create(IBattleSpecialSkillContext context)
        {
            // Uses the combo-specific effect keyed by ComboId.
            return Singleton<BattleUIManager>.Instance.BattleEffect.CreateEffectCombo(ComboId);
        }

        bool IBattleSpecialSkillCharacter.IsUseSubCharacters(IBattleSpecialSkillContext context)
        {
            return false;
        }

        /// <summary>
        /// A combo has no single Character to return.
        /// </summary>
        public Character ToCharacter(IBattleSpecialSkillContext context)
        {
            return null;
        }

        /// <summary>
        /// Each present member activates its combo-skill abilities; empty slots are skipped.
        /// </summary>
        public void OnCompleted(IBattleSpecialSkillContext context)
        {
            // ここでアビリティを発動.
            foreach (var seqIndex in SeqIndexes)
            {
                if (userCharacters[seqIndex] != null)
                {
                    BattleAbilityList.Instance.ActivateAbility(userCharacters[seqIndex], App.Model.AbilityDetail.ConditionType.DoComboSpecialSkill);
                }
            }
        }

        /// <summary>
        /// Shows target markers unless the skill hides them, then fills and shows the detail panel.
        /// It stops with a log when no skill exists or comboInfo belongs to another combo.
        /// </summary>
        public void ShowSpecialSkillInfo(CardComboUIController.CardComboInfomation comboInfo)
        {
            if (battleSpecialSkill == null)
            {
                UnityEngine.Debug.LogErrorFormat("battleSpecialSkill is null!");
                return;
            }

            if (comboInfo == null || comboInfo.ComboId != ComboId)
            {
                UnityEngine.Debug.LogErrorFormat("invalid comboInformation!");
                return;
            }

            // ターゲットの表示
            var list = battleSpecialSkill.PreCalcTarget();
            if (!battleSpecialSkill.IsHiddenTarget())
            {
                Singleton<BattleUIManager>.Instance.BattleEffect.ShowSpecialAreaTarget(list.ToArray());
            }
            else
            {
                Singleton<BattleUIManager>.Instance.BattleEffect.HideSpecialAreaTarget();
            }
            // The localized format receives the skill name and level.
            var skillName = string.Format(Singleton<LocaleTextManager>.Instance.GetText("DETAIL_SPECIALSKILL"), SpecialSkill.name, SpecialSkill.level.ToString());
            var detailText = SpecialSkill.description;

            Singleton<BattleUIManager>.Instance.SpecialSkillDetail.Setup(skillName, detailText, null, comboInfo);
            Singleton<BattleUIManager>.Instance.SpecialSkillDetail.Show();
        }
        #endregion

        /// <summary>
        /// Sum over present members, with empty slots adding 0; for example, 300 + 200 gives 500.
        /// </summary>
        public int GetHp()
        {
            int count = 0;
            foreach (var seqIndex in SeqIndexes)
            {
                if (userCharacters[seqIndex] != null)
                {
                    count += userCharacters[seqIndex].GetHp();
                }
            }
            return count;
        }

        public int GetMaxHp()
        {
            int count = 0;
            foreach (var seqIndex in SeqIndexes)
            {
                if (userCharacters[seqIndex] != null)
                {
                    count += userCharacters[seqIndex].GetMaxHp();
                }
            }
            return count;
        }

        /// <summary>
        /// The leader's rate, or 0 when there is no leader.
        /// </summary>
        public int GetCriticalRate()
        {
            var leaderCharacter = GetComboLeader();
            if (leaderCharacter != null)
            {
                return leaderCharacter.GetCriticalRate();
            }
            return 0;
        }

        /// <summary>
        /// Attack power is summed over present members like HP.
        /// </summary>
        public int GetAttackPower()
        {
            int attack = 0;
            foreach (var seqIndex in SeqIndexes)
            {
                if (userCharacters[seqIndex] != null)
                {
                    attack += userCharacters[seqIndex].GetAttackPower();
                }
            }
            return attack;
        }

        public int GetAttackWeight()
        {
            var leaderCharacter = GetComboLeader();
            if (leaderCharacter != null)
            {
                return leaderCharacter.GetAttackWeight();
            }
            return 0;
        }

        public App.Model.SpecialSkill GetSpecialSkill()
        {
            return this.SpecialSkill;
        }

        /// <summary>
        /// Falls back to a neutral multiplier of 1.0 when there is no leader.
        /// </summary>
        public float GetAttackAttributeRate(int attr)
        {
            var leaderCharacter = GetComboLeader();
            if (leaderCharacter != null)
            {
                return leaderCharacter.GetAttackAttributeRate(attr);
            }
            return 1.0f;
        }

        public int GetAttackAttribute()
        {
            var leaderCharacter = GetComboLeader();
            if (leaderCharacter != null)
            {
                return leaderCharacter.GetAttackAttribute();
            }

            // Falls back to the None attribute.
            return (int)App.Model.Unit.Attribute.None;
        }

        #region IBattleDamageContextAttacable implements
        public int GetBaseDamageRate(int baseRate, BattleDamageContext context)
        {
            var leaderCharacter = GetComboLeader();
            if (leaderCharacter != null)
            {
                return leaderCharacter.GetBaseDamageRate(baseRate, context);
            }
            // With no leader the base rate is returned unchanged.
            return baseRate;
        }

        public int GetEffectiveValue(BattleAbility.UniqueType uniqueType)
        {
            var leaderCharacter = GetComboLeader();
            if (leaderCharacter != null)
            {
                return leaderCharacter.GetEffectiveValue(uniqueType);
            }
            // With no leader the effective value is 0.
            return 0;
        }
        #endregion

        /// <summary>
        /// Registered with the state rate manager so that this combo's skill can scale by the
        /// members' remaining HP.
        /// </summary>
        private class RemainedHpRateProvider : BattleStateRateManager.IBattleStateRateProvider
        {
            private BattleComboCharacters parent;

            public RemainedHpRateProvider(BattleComboCharacters parent)
            {
                this.parent = parent;
            }

            public void Initilize()
            {
                BattleStateRateManager.Instance.RegisterProvider(this);
            }

            public void Release()
            {
                BattleStateRateManager.Instance.UnregisterProvider(this);
            }

            public bool IsAvailable(App.Model.BattleStateRate rate, BattleStateRateManager.IBattleStateRateOwner owner)
            {
                // Answers only for this combo's own skill and only for the remaining-HP rate type.
                if (object.ReferenceEquals(owner, parent.battleSpecialSkill) && rate.type == (int)App.Model.BattleStateRate.Type.RemainedHpRate)
                {
                    return true;
                }
                return false;
            }

            public float GetBaseRate(int filter_type, long filter_value)
            {
                // Filter arguments are ignored. Members at 300/500 and 200/500 give 500/1000 =
                // 0.5.
                return ((float)parent.GetHp() / (float)parent.GetMaxHp());
            }
        }
    }
}
