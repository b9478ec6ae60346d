/*
 * Selects which characters an attack or heal action affects during battle. Attack resolution runs
 * in stages. GetAreaTargets takes the opposing side's targetable characters. FindTargetsByRange
 * narrows them to one battle range, applies an attribute, style or state filter, and sorts them.
 * FindTargets then takes the requested count, either at random or from the front of the sorted
 * list, and fills empty slots from other ranges according to the pierce setting. Heal resolution
 * searches the caster's own side and picks by style, range or object group.
 */
using System.Collections.Generic;
using UnityEngine;
using App.Model;
using static App.Model.Unit;

namespace BattleScene.Logic
{
    /// <summary>
    /// 원거리 여부 등 공격/치유 대상 찾기.
    /// 일원화하여 관리하기 위함.
    /// </summary>
    public static class BattleTargetUtility
    {
        #region Attack target resolver

        /// <summary>
        /// Attack-side resolver. Its methods keep no state and work only on the lists and
        /// TargetInfo passed in. A precomputed areaTargets or rangeTargets list can therefore be
        /// handed to FindTargets again instead of searching a second time.
        /// </summary>
        public static class Attack
        {
            /// <summary>
            /// 어택 대상 찾기.
            /// 주요 매개변수 목록 : 대상 수, 원거리 조건, 속성/상태 조건, 대상 정렬 방식
            /// </summary>
            /// <param name="info">대상을 검색하기 위한 기본 정보가 담긴 클래스</param>
            /// <param name="areaTargets">프로세스 중복을 제거하기 위해 원거리 조건을 거치기 전에 사전 검색한 대상들을 넣는 리스트</param>
            /// <param name="rangeTargets">프로세스 중복을 제거하기 위해 원거리 조건으로 거른 대상들을 넣는 리스트. 속성/상태 조건을 걸러낼 때도 사용 됨</param>
            /// <returns>최종적으로 구해진 대상들을 담은 리스트</returns>
            public static List<Character> FindTargets(TargetInfo info, List<Character> areaTargets, List<Character> rangeTargets = null)
            {
                List<Character> targets = null;

                // 원거리 조건을 거치지 않은 상태이면 원거리 조건으로 걸러낸다.
                if (rangeTargets == null)
                    rangeTargets = FindTargetsByRange(info, areaTargets);

                // A TargetNum of zero (AttackTargetNumAll) means every range-matched target is
                // hit, whatever Range or Pierce say. The list is copied, so later changes to the
                // result leave rangeTargets untouched.
                if (info.TargetNum == AttackTargetNumAll)
                {
                    targets = new List<Character>(rangeTargets);
                }
                else
                {
                    targets = new List<Character>();
                    if (info.Range == AttackRange.Random)
                    {
                        // With nothing to choose from, an empty list is returned here, because
                        // indexing the empty rangeTargets below would throw.
                        if (rangeTargets.Count == 0)
                            return targets;

                        int length = rangeTargets.Count;
                        // Each of the TargetNum picks is independent, and Unity's integer
                        // Random.Range excludes the upper bound. The same character can therefore
                        // be picked more than once: for example, TargetNum 3 over 2 candidates
                        // always yields 3 entries, some of them repeated.
                        for (int i = 0; i < info.TargetNum; i++)
                        {
                            var n = Random.Range(0, length);
                            targets.Add(rangeTargets[n]);
                        }
                    }
                    else
                    {
                        // Non-random ranges take targets from the front of the already sorted
                        // list, so the sort mode decides who is hit first.
                        int restTargetNum = info.TargetNum;

                        if (rangeTargets.Count > 0)
                        {
                            // Takes the smaller of what is available and what is requested. For
                            // example, 2 candidates with TargetNum 4 adds both and leaves
                            // restTargetNum at 2.
                            int targetCount = (rangeTargets.Count < restTargetNum) ? rangeTargets.Count : restTargetNum;
                            targets.AddRange(rangeTargets.GetRange(0, targetCount));
                            // restTargetNum now counts the open slots. Pierce fills them only when
                            // Range is not All, at least one slot is open, and Pierce is not
                            // NoOtherRange. With Range All, rangeTargets already held candidates
                            // of every range.
                            restTargetNum -= targetCount;
                        }

                        // 빈 칸이 있는 경우 관통 적용 원거리 대상을 찾는다.
                        if (info.Range != AttackRange.All && restTargetNum > 0 && info.Pierce != AttackPierce.NoOtherRange)
                            AddPiercedTargets(targets, info, areaTargets, restTargetNum);
                    }
                }

                return targets;
            }

            /// <summary>
            /// Returns the targetable members of the side opposing the attacker: a UserRider owner
            /// searches the enemy list and an Enemy owner searches the user list. Any other tag, or
            /// a null list from BattleAreaManager, gives null. Passing that null on to FindTargets
            /// would throw when the list is copied or filtered.
            /// </summary>
            public static List<Character> GetAreaTargets(TargetInfo info)
            {
                List<Character> areaTargets = null;
                if (info.OwnerTag == BattleManager.BattleObjectTags.UserRider)
                    areaTargets = BattleAreaManager.Instance.GetEnemyList();
                else if (info.OwnerTag == BattleManager.BattleObjectTags.Enemy)
                    areaTargets = BattleAreaManager.Instance.GetUserList();

                if (areaTargets == null)
                    return null;

                return areaTargets.FindAll((target) => (target.IsTargetable()));
            }

            /// <summary>
            /// Public entry that uses the TargetInfo's own Range. Its result can be passed to
            /// FindTargets as rangeTargets so one range search serves several calls.
            /// </summary>
            public static List<Character> FindTargetsByRange(TargetInfo info, List<Character> areaTargets)
            {
                return FindTargetsByRange(info, info.Range, areaTargets);
            }

            /// <summary>
            /// Shared by FindTargets and the pierce handling. targetRange may differ from
            /// info.Range, but the filter and sort mode always come from info, so pierced targets
            /// are filtered and ordered like the main ones. The result is always a new list, never
            /// areaTargets itself.
            /// </summary>
            private static List<Character> FindTargetsByRange(TargetInfo info, AttackRange targetRange, List<Character> areaTargets)
            {
                List<Character> rangeTargets = null;

                // All and Random keep every area target, whatever its range; with Random,
                // FindTargets picks among them later.
                if (targetRange == AttackRange.All || targetRange == AttackRange.Random)
                {
                    rangeTargets = new List<Character>(areaTargets);
                }
                else
                {
                    // The Short initial value is only a fallback. All and Random are handled
                    // above, so every remaining AttackRange value has a case below.
                    BattleRange range = BattleRange.Short;
                    switch (targetRange)
                    {
                        case AttackRange.Short:
                            range = BattleRange.Short;
                            break;
                        case AttackRange.Middle:
                            range = BattleRange.Middle;
                            break;
                        case AttackRange.Long:
                            range = BattleRange.Long;
                            break;
                    }

                    // Targetability is checked again here, together with the range match.
                    rangeTargets = areaTargets.FindAll((obj) => (obj.IsTargetable() && obj.GetRange() == range));
                }

                rangeTargets = FindTargetsAttackRangeFilter(rangeTargets, info.RangeFilter);
                // Sorting happens in place and after filtering, so FindTargets and
                // AddPiercedTargets can take the leading entries as the highest-priority targets.
                SortTargets(rangeTargets, info.SortMode);

                return rangeTargets;
            }

            /// <summary>
            /// Narrows candidates by one condition: defense attribute, battle style or a status
            /// state. AttackRangeFilter.All, or any value without a case, leaves match null, and
            /// the input list itself is returned rather than a copy.
            /// </summary>
            private static List<Character> FindTargetsAttackRangeFilter(List<Character> rangeTargets, AttackRangeFilter filter)
            {
                System.Predicate<Character> match = null;

                // The attribute enum is cast to int to compare it with GetDefenseAttribute. This
                // filter tests the defense attribute, while UnitAttributeSort orders by the attack
                // attribute.
                System.Func<Character, Unit.Attribute, bool> attributeTest = (obj, attr) => (obj.GetDefenseAttribute() == (int)attr);
                System.Func<Character, BattleStyle, bool> battleStileTest = (obj, style) => (obj.GetStyle() == style);
                switch (filter)
                {
                    case AttackRangeFilter.AttributePower: match = (obj) => attributeTest(obj, Unit.Attribute.Power); break;
                    case AttackRangeFilter.AttributeSkill: match = (obj) => attributeTest(obj, Unit.Attribute.Skill); break;
                    case AttackRangeFilter.AttributeSpeed: match = (obj) => attributeTest(obj, Unit.Attribute.Speed); break;
                    case AttackRangeFilter.AttributeStamina: match = (obj) => attributeTest(obj, Unit.Attribute.Stamina); break;
                    case AttackRangeFilter.AttributeBrave: match = (obj) => attributeTest(obj, Unit.Attribute.Brave); break;
                    case AttackRangeFilter.AttributeSupremacy: match = (obj) => attributeTest(obj, Unit.Attribute.Supremacy); break;
                    case AttackRangeFilter.BattleStyleAtk: match = (obj) => battleStileTest(obj, BattleStyle.Atk); break;
                    case AttackRangeFilter.BattleStyleDef: match = (obj) => battleStileTest(obj, BattleStyle.Def); break;
                    case AttackRangeFilter.BattleStyleBalance: match = (obj) => battleStileTest(obj, BattleStyle.Balance); break;
                    case AttackRangeFilter.BattleStyleShooter: match = (obj) => battleStileTest(obj, BattleStyle.Shooter); break;
                    case AttackRangeFilter.StateStun: match = (obj) => (obj.IsStunned()); break;
                    case AttackRangeFilter.StateKnockBack: match = (obj) => (obj.IsKnockBack()); break;
                    // StateHpRecovery and StatePoison both call IsHpRecovery, passing true for
                    // recovery and false for poison.
                    case AttackRangeFilter.StateHpRecovery: match = (obj) => (obj.IsHpRecovery(true)); break;
                    case AttackRangeFilter.StatePoison: match = (obj) => (obj.IsHpRecovery(false)); break;
                    case AttackRangeFilter.StateBuf: match = (obj) => (obj.IsBufState(AbilityDetail.BufType.Buf)); break;
                    case AttackRangeFilter.StateDebuf: match = (obj) => (obj.IsBufState(AbilityDetail.BufType.Debuf)); break;

                    default:
                        break;
                }

                if (match == null)
                    return rangeTargets;

                // Only a real filter builds a new list, and targets that are not targetable are
                // dropped again at this point.
                return rangeTargets.FindAll((obj) => (obj.IsTargetable() && match(obj)));
            }

            /// <summary>
            /// Fills up to count open slots from other ranges after the main range ran short. Each
            /// range is searched afresh from areaTargets with the same filter and sort, and its
            /// leading entries are appended after those FindTargets already added. Example:
            /// PriorityShortToLong with 2 open slots, 1 short candidate and 3 long candidates adds
            /// the short one, then the first long one.
            /// </summary>
            private static void AddPiercedTargets(List<Character> targets, TargetInfo info, List<Character> areaTargets, int count)
            {
                switch (info.Pierce)
                {
                    case AttackPierce.PriorityShortToLong:
                    case AttackPierce.PriorityShortToMiddle:
                    case AttackPierce.PriorityMiddleToShort:
                    case AttackPierce.PriorityMiddleToLong:
                    case AttackPierce.PriorityLongToMiddle:
                    case AttackPierce.PriorityLongToShort:
                        {
                            var range = GetFirstTargetRange(info.Pierce);
                            var targetList1 = FindTargetsByRange(info, range, areaTargets);
                            int targetCount = (targetList1.Count < count) ? targetList1.Count : count;
                            targets.AddRange(targetList1.GetRange(0, targetCount));
                            count -= targetCount;

                            // The second range is searched only while slots remain after the first
                            // one.
                            if (count > 0)
                            {
                                range = GetSecondTargetRange(info.Pierce);
                                var targetList2 = FindTargetsByRange(info, range, areaTargets);
                                targetCount = (targetList2.Count < count) ? targetList2.Count : count;
                                targets.AddRange(targetList2.GetRange(0, targetCount));
                            }
                        }
                        break;
                    // Single-range pierce values search just one extra range, which
                    // GetFirstTargetRange maps to the matching AttackRange.
                    case AttackPierce.Short:
                    case AttackPierce.Middle:
                    case AttackPierce.Long:
                        {
                            var range = GetFirstTargetRange(info.Pierce);
                            var targetList = FindTargetsByRange(info, range, areaTargets);
                            int targetCount = (targetList.Count < count) ? targetList.Count : count;
                            targets.AddRange(targetList.GetRange(0, targetCount));
                        }
                        break;

                    // NoOtherRange reaches this case only through a direct call, since FindTargets
                    // skips piercing for it. The error is logged and no targets are added.
                    default:
                        Debug.LogError("Unexpected pierce type is detected. " + info.Pierce);
                        break;
                }
            }

            /// <summary>
            /// Maps a pierce value to the range searched first: the leading range of a Priority
            /// value, or the single range of Short, Middle or Long.
            /// </summary>
            private static AttackRange GetFirstTargetRange(AttackPierce pierceType)
            {
                switch (pierceType)
                {
                    case AttackPierce.PriorityShortToLong:
                    case AttackPierce.PriorityShortToMiddle:
                    case AttackPierce.Short:
                        return AttackRange.Short;

                    case AttackPierce.PriorityMiddleToShort:
                    case AttackPierce.PriorityMiddleToLong:
                    case AttackPierce.Middle:
                        return AttackRange.Middle;

                    case AttackPierce.PriorityLongToMiddle:
                    case AttackPierce.PriorityLongToShort:
                    case AttackPierce.Long:
                        return AttackRange.Long;
                }

                // NoOtherRange and unknown values log an error and fall back to Short.
                Debug.LogError("Unexpected pierce type is passed. " + pierceType);
                return AttackRange.Short;
            }

            /// <summary>
            /// Maps a Priority pierce value to its trailing range; for example,
            /// PriorityMiddleToLong gives Long. Single-range values give the same range as
            /// GetFirstTargetRange, though AddPiercedTargets never asks for a second range for
            /// them.
            /// </summary>
            private static AttackRange GetSecondTargetRange(AttackPierce pierceType)
            {
                switch (pierceType)
                {
                    case AttackPierce.PriorityMiddleToShort:
                    case AttackPierce.PriorityLongToShort:
                    case AttackPierce.Short:
                        return AttackRange.Short;

                    case AttackPierce.PriorityShortToMiddle:
                    case AttackPierce.PriorityLongToMiddle:
                    case AttackPierce.Middle:
                        return AttackRange.Middle;

                    case AttackPierce.PriorityShortToLong:
                    case AttackPierce.PriorityMiddleToLong:
                    case AttackPierce.Long:
                        return AttackRange.Long;
                }

                Debug.LogError("Unexpected pierce type is passed. " + pierceType);
                return AttackRange.Short;
            }

            /// <summary>
            /// Sorts in place. Every mode with a case breaks ties by ascending FormationNumber, so
            /// with distinct formation numbers the order is fully determined even though List.Sort
            /// is not stable.
            /// </summary>
            private static void SortTargets(List<Character> targets, AttackTargetSortMode sortMode)
            {
                switch (sortMode)
                {
                    case AttackTargetSortMode.Default:
                        targets.Sort((objA, objB) => (objA.FormationNumber - objB.FormationNumber));
                        break;
                    case AttackTargetSortMode.DescendingOrderOfRemainingHP:
                        // Subtracting A's HP from B's gives descending order. With A at 50 HP and
                        // B at 80, the result is 30, so B comes first; equal HP falls back to
                        // formation order.
                        targets.Sort((objA, objB) =>
                        {
                            int result = objB.GetHp() - objA.GetHp();
                            return (result != 0) ? result : objA.FormationNumber - objB.FormationNumber;
                        });
                        break;
                    case AttackTargetSortMode.DescendingOrderOfMaxHP:
                        targets.Sort((objA, objB) =>
                        {
                            int result = objB.GetMaxHp() - objA.GetMaxHp();
                            return (result != 0) ? result : objA.FormationNumber - objB.FormationNumber;
                        });
                        break;
                    // Attribute and style priority modes move matching characters to the front and
                    // keep formation order inside each group, using the helpers at the bottom of
                    // the outer class.
                    case AttackTargetSortMode.PowerAttributePriority:
                        UnitAttributeSort(targets, Unit.Attribute.Power);
                        break;
                    case AttackTargetSortMode.SkillAttributePriority:
                        UnitAttributeSort(targets, Unit.Attribute.Skill);
                        break;
                    case AttackTargetSortMode.SpeedAttributePriority:
                        UnitAttributeSort(targets, Unit.Attribute.Speed);
                        break;
                    case AttackTargetSortMode.StaminaAttributePriority:
                        UnitAttributeSort(targets, Unit.Attribute.Stamina);
                        break;
                    case AttackTargetSortMode.BraveAttributePriority:
                        UnitAttributeSort(targets, Unit.Attribute.Brave);
                        break;
                    case AttackTargetSortMode.SupremacyAttributePriority:
                        UnitAttributeSort(targets, Unit.Attribute.Supremacy);
                        break;
                    case AttackTargetSortMode.AttackStylePriority:
                        UnitStyleSort(targets, BattleStyle.Atk);
                        break;
                    case AttackTargetSortMode.DefenseStylePriority:
                        UnitStyleSort(targets, BattleStyle.Def);
                        break;
                    case AttackTargetSortMode.BalanceStylePriority:
                        UnitStyleSort(targets, BattleStyle.Balance);
                        break;
                    case AttackTargetSortMode.ShooterStylePriority:
                        UnitStyleSort(targets, BattleStyle.Shooter);
                        break;
                    // An unknown sort mode leaves the list in its incoming order.
                    default:
                        break;
                }
            }

            #region Field

            /// <summary>
            /// Sentinel TargetNum meaning every range-matched target; FindTargets compares
            /// info.TargetNum against it.
            /// </summary>
            private const int AttackTargetNumAll = 0;

            #endregion

            #region Internal class

            /// <summary>
            /// Immutable search parameters for one attack. OwnerTag picks the opposing side in
            /// GetAreaTargets. Range, RangeFilter and SortMode shape FindTargetsByRange, while
            /// TargetNum and Pierce control how many targets are taken and how gaps are filled.
            /// </summary>
            public class TargetInfo
            {
                public readonly BattleManager.BattleObjectTags OwnerTag;
                public readonly AttackRange Range;
                public readonly AttackRangeFilter RangeFilter;
                public readonly AttackTargetSortMode SortMode;
                public readonly int TargetNum;
                public readonly AttackPierce Pierce;

                public TargetInfo(BattleManager.BattleObjectTags ownerTag, AttackRange range, AttackRangeFilter rangeFilter, AttackTargetSortMode sortMode, int targetNum, AttackPierce pierce)
                {
                    this.OwnerTag = ownerTag;
                    this.Range = range;
                    this.RangeFilter = rangeFilter;
                    this.SortMode = sortMode;
                    this.TargetNum = targetNum;
                    this.Pierce = pierce;
                }
            }

            #region Enum


            /// <summary>
            /// Controls how FindTargets fills slots left empty after the main range. It is
            /// consulted only when Range is Short, Middle or Long.
            /// </summary>
            public enum AttackPierce
            {
                /// <summary>
                /// Leaves open slots empty.
                /// </summary>
                NoOtherRange,
                /// <summary>
                /// Priority values name a first and a second range to draw from in that order; for
                /// example, PriorityShortToLong searches Short, then Long.
                /// </summary>
                PriorityShortToLong,
                PriorityShortToMiddle,
                PriorityMiddleToShort,
                PriorityMiddleToLong,
                PriorityLongToMiddle,
                PriorityLongToShort,
                /// <summary>
                /// Short, Middle and Long draw from that single range only.
                /// </summary>
                Short,
                Middle,
                Long,
            }

            /// <summary>
            /// Random keeps candidates of all ranges and picks among them with possible repeats,
            /// instead of taking the sorted leaders.
            /// </summary>
            public enum AttackRange
            {
                All,
                Short,
                Middle,
                Long,
                Random
            }


            /// <summary>
            /// All applies no filter. Each other value keeps only candidates with that defense
            /// attribute, battle style or state.
            /// </summary>
            public enum AttackRangeFilter
            {
                All,

                AttributePower,
                AttributeSkill,
                AttributeSpeed,
                AttributeStamina,
                AttributeBrave,
                AttributeSupremacy,

                BattleStyleAtk,
                BattleStyleDef,
                BattleStyleBalance,
                BattleStyleShooter,

                StateStun,
                StateKnockBack,
                StateHpRecovery,
                StatePoison,
                StateBuf,
                StateDebuf,
            }

            /// <summary>
            /// Order in which FindTargetsByRange ranks candidates; the leaders are taken first when
            /// TargetNum limits the count.
            /// </summary>
            public enum AttackTargetSortMode
            {
                Default,
                DescendingOrderOfRemainingHP,
                DescendingOrderOfMaxHP,

                PowerAttributePriority,
                SkillAttributePriority,
                SpeedAttributePriority,
                StaminaAttributePriority,
                BraveAttributePriority,
                SupremacyAttributePriority,

                AttackStylePriority,
                DefenseStylePriority,
                BalanceStylePriority,
                ShooterStylePriority,
            }

            #endregion

            #endregion
        }

        #endregion

        #region Heal target resolver

        /// <summary>
        /// Heal-side resolver. Unlike Attack, it searches the caster's own side and has no count
        /// limit, sorting or randomness.
        /// </summary>
        public static class Heal
        {
            /// <summary>
            /// 치유 대상 찾기
            /// </summary>
            /// <param name="info">대상을 검색하기 위한 기본 정보가 담긴 클래스</param>
            /// <param name="areaTargets">치유 범위 조건을 거치기 전에 사전에 검색한 대상을 담은 리스트</param>
            /// <returns>최종적으로 구해진 대상들을 담은 리스트</returns>
            public static List<BattleObject> FindTargets(TargetInfo info, List<Character> areaTargets)
            {
                List<BattleObject> targets = null;

                // Non-targetable characters are dropped up front, so every list-based case below
                // sees only targetable allies. FindAll builds a new list, so the caller's list is
                // not changed.
                areaTargets = areaTargets.FindAll((obj) => obj.IsTargetable() == true);
                switch (info.Target)
                {
                    // Own returns only the caster from TargetInfo, without checking targetability
                    // or whether the caster is in areaTargets.
                    case RecoverTarget.Own:
                        targets = new List<BattleObject>
                        {
                            info.Character
                        };
                        break;
                    // Style and range cases keep the matching allies and upcast them to
                    // BattleObject, the element type of the result.
                    case RecoverTarget.AllBalance:
                        targets = areaTargets.FindAll((obj) => obj.GetStyle() == BattleStyle.Balance)
                            .ConvertAll((Character obj) => obj as BattleObject);
                        break;
                    case RecoverTarget.AllAttack:
                        targets = areaTargets.FindAll((obj) => obj.GetStyle() == BattleStyle.Atk)
                            .ConvertAll((Character obj) => obj as BattleObject);
                        break;
                    case RecoverTarget.AllGuard:
                        targets = areaTargets.FindAll((obj) => obj.GetStyle() == BattleStyle.Def)
                            .ConvertAll((Character obj) => obj as BattleObject);
                        break;
                    case RecoverTarget.AllShoot:
                        targets = areaTargets.FindAll((obj) => obj.GetStyle() == BattleStyle.Shooter)
                            .ConvertAll((Character obj) => obj as BattleObject);
                        break;
                    case RecoverTarget.AllShort:
                        targets = areaTargets.FindAll((obj) => obj.GetRange() == BattleRange.Short)
                            .ConvertAll((Character obj) => obj as BattleObject);
                        break;
                    case RecoverTarget.ALlMiddle:
                        targets = areaTargets.FindAll((obj) => obj.GetRange() == BattleRange.Middle)
                            .ConvertAll((Character obj) => obj as BattleObject);
                        break;
                    case RecoverTarget.ALlLong:
                        targets = areaTargets.FindAll((obj) => obj.GetRange() == BattleRange.Long)
                            .ConvertAll((Character obj) => obj as BattleObject);
                        break;
                    // AllCharacter keeps every targetable ally, including the caster when present.
                    case RecoverTarget.AllCharacter:
                        targets = areaTargets.ConvertAll((Character obj) => obj as BattleObject);
                        break;
                    case RecoverTarget.AllCharacterWithoutMine:
                        targets = areaTargets.ConvertAll((Character obj) => obj as BattleObject);
                        // Remove drops the first entry equal to the caster and does nothing if the
                        // caster is not in the list.
                        targets.Remove(info.Character);
                        break;
                    case RecoverTarget.AllObject:
                        targets = areaTargets.ConvertAll((Character obj) => obj as BattleObject);
                        // The Object cases append whatever BattleObjectList.Instance.Find(2)
                        // returns after the characters.
                        targets.AddRange(BattleObjectList.Instance.Find(2));
                        break;
                    case RecoverTarget.AllObjectWithoutMine:
                        targets = areaTargets.ConvertAll((Character obj) => obj as BattleObject);
                        targets.Remove(info.Character);
                        targets.AddRange(BattleObjectList.Instance.Find(2));
                        break;
                    // Carrier, None and any unknown value return the Find(2) result alone, without
                    // any characters.
                    case RecoverTarget.Carrier:
                    default:
                        targets = BattleObjectList.Instance.Find(2);
                        break;
                }

                return targets;
            }

            /// <summary>
            /// Returns targetable characters on the caster's own side: a UserRider caster searches
            /// the user list and an Enemy caster the enemy list, the reverse of
            /// Attack.GetAreaTargets. Other tags or a null list give null, and Heal.FindTargets
            /// would throw on that null when it calls FindAll.
            /// </summary>
            public static List<Character> GetAreaTargets(TargetInfo info)
            {
                List<Character> areaTargets = null;

                if (info.GetTag() == BattleManager.BattleObjectTags.UserRider)
                    areaTargets = BattleAreaManager.Instance.GetUserList();
                else if (info.GetTag() == BattleManager.BattleObjectTags.Enemy)
                    areaTargets = BattleAreaManager.Instance.GetEnemyList();

                if (areaTargets == null)
                    return null;

                return areaTargets.FindAll((target) => (target.IsTargetable()));
            }

            /// <summary>
            /// Heal parameters: the acting character and the group to recover.
            /// </summary>
            public class TargetInfo
            {
                #region Field

                public readonly RecoverTarget Target;
                public readonly Character Character;

                #endregion

                public TargetInfo(Character character, RecoverTarget target)
                {
                    this.Character = character;
                    this.Target = target;
                }

                /// <summary>
                /// Casts the character's tag to BattleObjectTags so GetAreaTargets can compare it
                /// with UserRider and Enemy.
                /// </summary>
                public BattleManager.BattleObjectTags GetTag()
                {
                    return (BattleManager.BattleObjectTags)this.Character.GetTag();
                }
            }

            /// <summary>
            /// None has no case in FindTargets and falls through to the default path together with
            /// Carrier.
            /// </summary>
            public enum RecoverTarget
            {
                None,
                Own,
                AllBalance,
                AllAttack,
                AllGuard,
                AllShoot,
                AllShort,
                ALlMiddle,
                ALlLong,
                AllCharacter,
                AllCharacterWithoutMine,
                AllObject,
                AllObjectWithoutMine,
                Carrier
            }
        }

        #endregion

        #region Private method

        /// <summary>
        /// Moves characters whose attack attribute equals the given one to the front, and orders
        /// each group by ascending FormationNumber. Example: if A matches and B does not, the
        /// result is -1 and A comes first; if both match or neither does, formation 2 goes before
        /// formation 5.
        /// </summary>
        private static void UnitAttributeSort(List<Character> targets, Unit.Attribute attribute)
        {
            targets.Sort((objA, objB) =>
            {
                if ((objA.GetAttackAttribute() == (int)attribute) != (objB.GetAttackAttribute() == (int)attribute))
                    return (objA.GetAttackAttribute() == (int)attribute) ? -1 : 1;
                else
                    return (objA.FormationNumber - objB.FormationNumber);
            });
        }

        /// <summary>
        /// Orders like UnitAttributeSort but by battle style: characters with the matching style
        /// lead, and formation number orders each group.
        /// </summary>
        private static void UnitStyleSort(List<Character> targets, BattleStyle Style)
        {
            targets.Sort((objA, objB) =>
            {
                if ((objA.GetStyle() == Style) != (objB.GetStyle() == Style))
                    return (objA.GetStyle() == Style) ? -1 : 1;
                else
                    return (objA.FormationNumber - objB.FormationNumber);
            });
        }

        #endregion
    }
}
