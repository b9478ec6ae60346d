/*
 * Represents one deck: its slot array of rider IDs, leader, patrol flag and battle BGM. Rider IDs
 * resolve to UserRider objects through UserData.Unit into a lazily built cache, and that cache
 * stays index-aligned with rider_ids. Methods that change slots either patch the cache in place
 * (Change, Swap, RemoveAtIndex) or drop it so it is rebuilt (Reset, Restore, Edit, Refresh). The
 * MaxRarity, MaxLevel, NumUnits, SameAttr and SameType properties hold valid values only after
 * CalcDeckInfo has run. CalcRating is static and works on any rider array.
 */
using System;
using System.Linq;
using UnityEngine;

namespace App.Model
{
    /// <summary>
    /// デッキ情報。
    /// </summary>
    public class Deck : ModelBase
    {
        /// <summary>
        /// Slot count that NewDeck gives a fresh deck.
        /// </summary>
        public const int MaxRiderNum = 7;
        /// <summary>
        /// Minimum unit rarity at which a rider can unlock an extra BGM through a shared
        /// combo_category in CanUseBgm.
        /// </summary>
        private const int ThresholdRarity = 7;

        /// <summary>
        /// デッキのID。
        /// </summary>
        public int deck_id;
        
        /// <summary>
        /// 巡回中フラグ。
        /// </summary>
        public int searching;
        
        /// <summary>
        /// リーダーロードのID。
        /// </summary>
        public int leader_id;

        /// <summary>
        /// デッキに編成されたユニットのID。
        /// </summary>
        public int[] rider_ids;

        /// <summary>
        /// 最大レアリティ。デッキ再計算メソッド経由でアクセスすること。
        /// </summary>
        public int MaxRarity { get; private set; }

        /// <summary>
        /// 最大レベル。デッキ再計算メソッド経由でアクセスすること。
        /// </summary>
        public int MaxLevel { get; private set; }
        
        /// <summary>
        /// ユニット数。デッキ再計算メソッド経由でアクセスすること。
        /// </summary>
        public int NumUnits { get; private set; }
        
        /// <summary>
        /// 同一属性。デッキ再計算メソッド経由でアクセスすること。
        /// </summary>
        public int SameAttr { get; private set; }

        /// <summary>
        /// バトルタイプ。デッキ再計算メソッド経由でアクセスすること。
        /// </summary>
        public int SameType { get; private set; }

        /// <summary>
        /// デッキのID -1
        /// </summary>
        public int DeckIndex { get { return deck_id - 1; } }

        /// <summary>
        /// Treats a missing slot array as zero slots, so loops bounded by RidersLen do nothing on
        /// such a deck.
        /// </summary>
        public int RidersLen { get { return rider_ids != null ? rider_ids.Length : 0; } }

        /// <summary>
        /// The copy gets its own rider_ids array, so editing its slots leaves this deck unchanged.
        /// Its rider cache starts empty and is resolved again on first access.
        /// </summary>
        public App.Model.Deck Copy()
        {
            var deck = new App.Model.Deck()
            {
                deck_id = this.deck_id,
                searching = this.searching,
                leader_id = this.leader_id,
                rider_ids = new int[this.RidersLen]
            };

            Array.Copy(this.rider_ids, deck.rider_ids, this.RidersLen);

            return deck;
        }

        /// <summary>
        /// Zeroes every slot and drops the cache. leader_id is left as it is.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < RidersLen; i++)
            {
                this.rider_ids[i] = 0;
            }
            riders = null;
        }

        /// <summary>
        /// Reloads slot IDs from the stored deck at list position deck_id - 1 in UserData.Deck.
        /// That is a position lookup, not a search by ID. Nothing changes if that deck is missing
        /// or has no slots.
        /// </summary>
        public void Restore()
        {
            var srcDeck = UserData.Deck.GetByIndex(this.deck_id - 1);
            if (srcDeck == null || srcDeck.RidersLen == 0) { return; }

            Array.Copy(srcDeck.rider_ids, this.rider_ids, this.RidersLen);
            riders = null;
        }

        /// <summary>
        /// Cache of resolved riders, one entry per slot. Null means it must be rebuilt on the next
        /// Riders access.
        /// </summary>
        private UserRider[] riders;

        public UserRider[] Riders
        {
            get
            {
                // Empty slots (ID 0) stay null. Every other ID is resolved through
                // UserData.Unit.FindById.
                if (riders == null)
                {
                    riders = new UserRider[rider_ids.Length];
                    for (int i = 0; i < rider_ids.Length; i++)
                    {
                        var riderID = rider_ids[i];
                        if (riderID == 0)
                        {
                            riders[i] = null;
                            continue;
                        }

                        riders[i] = UserData.Unit.FindById(riderID);
                    }
                }

                return riders;
            }
        }

        /// <summary>
        /// 対象のデッキインデックスのカードを更新する
        /// </summary>
        /// <param name="index">対象のデッキインデックス</param>
        /// <param name="newRider">変更するカード</param>
        public bool Change(int index, UserRider newRider, out bool isSameCategory)
        {
            isSameCategory = false;

            if (!CheckIndex(index) ||
                newRider == null)
            {
                return false;
            }

            UserRider rider = Riders[index];
            if (rider != null &&
                rider.id == newRider.id)
            {
                return false;
            }

            if (rider == null ||
                rider.unit.combo_category != newRider.unit.combo_category)
            {
                if (IsExistSameCategory(newRider))
                {
                    isSameCategory = true;
                    return false;
                }
            }

            rider_ids[index] = newRider.id;
            // Writes into the cached array directly, so no rebuild is needed.
            Riders[index] = newRider;
            return true;
        }

        /// <summary>
        /// 新しくデッキを作る
        /// </summary>
        /// <param name="deckId"></param>
        /// <returns></returns>
        public static Deck NewDeck(int deckId)
        {
            // All MaxRiderNum slots start empty (0), with no leader and not on patrol.
            return new Deck() { deck_id = deckId, rider_ids = new int[MaxRiderNum] };
        }

        /// <summary>
        /// 指定のIDがリーダーかを返す。
        /// </summary>
        /// <returns></returns>
        public bool IsLeader(int riderID)
        {
            // A leader_id of 0 means no leader, so IsLeader(0) is false.
            if (rider_ids == null || leader_id == 0) { return false; }

            return leader_id == riderID;
        }

        /// <summary>
        /// 指定したユニットがこのデッキのメンバーか
        /// </summary>
        /// <param name="unitId"> ユニットID</param>
        /// <returns></returns>
        public bool IsMember(int unitId)
        {
            // Empty slots (0) never match, so IsMember(0) is false.
            return rider_ids != null && rider_ids.Any(id => id != 0 && id == unitId);
        }

        /// <summary>
        /// デッキが空かどうかを返す。
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            // True when every slot is 0, including when there are zero slots.
            foreach (var id in rider_ids)
            {
                if (id != 0) { return false; }
            }

            return true;
        }

        /// <summary>
        /// 指定のデッキ情報からデッキのレアリティとレベルを再計算する。
        /// </summary>
        public void CalcDeckInfo()
        {
            int tmp = 0;
            NumUnits = tmp;
            MaxRarity = tmp;
            MaxLevel = tmp;
            tmp = -1;
            SameType = tmp;
            SameAttr = tmp;
            var riders = Riders;

            foreach (var rider in riders)
            {
                if (rider == null) { continue; }

                if (rider.unit == null)
                {
                    Debug.LogWarning("rider.unit is null.");
                    continue;
                }

                if (rider.level > MaxLevel)
                {
                    MaxLevel = rider.level;
                }

                if (rider.unit.rarity > MaxRarity)
                {
                    MaxRarity = rider.unit.rarity;
                }

                if (SameAttr == -1)
                {
                    SameAttr = rider.unit.attribute;
                }
                else if (SameAttr != rider.unit.attribute)
                {
                    SameAttr = 0;
                }

                if (SameType == -1)
                {
                    SameType = rider.unit.battle_style;
                }
                else if (SameType != rider.unit.battle_style)
                {
                    SameType = 0;
                }

                ++NumUnits;
            }

            // With no counted riders, the -1 sentinel is replaced by 0 so callers never see it.
            if (NumUnits == 0)
            {
                tmp = 0;
                SameType = tmp;
                SameAttr = tmp;
            }
        }

        /// <summary>
        /// レーティング算出
        /// </summary>
        /// <param name="riders">ユニットデータ</param>
        /// <returns>レーティング</returns>
        public static int CalcRating(UserRider[] riders, bool isDeckEdit = false)
        {
            if (riders == null || riders.Length == 0)
            {
                if (!isDeckEdit)
                {
                    Debug.LogError("riders is null or empty.");
                }
                return 0;
            }

            float baseSum = 0.0f;
            float abilitySum = 0.0f;
            float emblemSum = 0.0f;
            foreach (var rider in riders)
            {
                if (rider != null)
                {
                    baseSum += rider.CalcBaseRating();
                    abilitySum += rider.CalcAbilityRating();
                    emblemSum += rider.CalcEmblemRating();
                }
            }
            var coef = 1.0f;
            // Slot 0 is treated as the leader, matching how Edit sets leader_id.
            var leaderRider = riders[0];
            if (leaderRider != null)
            {
                var ability = leaderRider.unit.GetLeaderAbility();
                if (ability != null)
                {
                    coef = ability.rating;
                }
            }
            else if (!isDeckEdit)
            {
                Debug.LogError("leader does not exists.");
            }

            var result = Mathf.FloorToInt((baseSum + abilitySum + emblemSum) * coef);

            Debug.LogFormat("{0} = ({1} + {2} + {3}) * {4}", result, baseSum, abilitySum, emblemSum, coef);
            return result;
        }

        /// <summary>
        /// デッキ編成データの再設定を行う
        /// ※引数の配列の１要素目をリーダーとみなして設定する
        /// </summary>
        /// <param name="list"></param>
        public void Edit(UserRider[] list)
        {
            for (int i = 0; i < RidersLen; i++)
            {
                UserRider rider = list[i];

                if (rider != null)
                {
                    rider_ids[i] = rider.id;
                }
                else
                {
                    rider_ids[i] = 0;
                }
            }

            leader_id = rider_ids[0];
            riders = null;
        }

        /// <summary>
        /// 巡回中かどうかを返す。
        /// </summary>
        /// <returns></returns>
        public bool IsInPatrol()
        {
            // Only the value 1 counts as on patrol.
            return searching == 1;
        }

        /// <summary>
        /// 指定のロードを取得する。
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public UserRider GetRiderByID(int id)
        {
            if (rider_ids == null || id == 0) { return null; }

            foreach (var rider_id in rider_ids)
            {
                if (rider_id == id)
                {
                    return UserData.Unit.FindById(id);
                }
            }

            return null;
        }

        /// <summary>
        /// 指定のインデックスの位置のロードを対象に編成を交換する
        /// インデックスは0からスタート
        /// </summary>
        /// <param name="srcIndex">交換元ロードのインデックス</param>
        /// <param name="destIndex">交換先ロードのインデックス</param>
        public bool Swap(int srcIndex, int destIndex)
        {
            if (!CheckIndex(srcIndex) || !CheckIndex(destIndex))
            {
                return false;
            }

            var srcUnitId = rider_ids[srcIndex];
            var srcUnit = Riders[srcIndex];

            if (srcUnitId == 0 || srcUnit == null)
            {
                return false;
            }

            rider_ids[srcIndex] = rider_ids[destIndex];
            rider_ids[destIndex] = srcUnitId;

            Riders[srcIndex] = Riders[destIndex];
            Riders[destIndex] = srcUnit;

            return true;
        }

        /// <summary>
        /// ユニットが含まれているか
        /// </summary>
        /// <param name="unitId"> ユニットID </param>
        /// <returns></returns>
        public bool IsInDeck(int unitId)
        {
            foreach (var rider_id in rider_ids)
            {
                if (rider_id == unitId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears both the slot ID and its cache entry. leader_id is not touched.
        /// </summary>
        public void RemoveAtIndex(int index)
        {
            if (!CheckIndex(index))
            {
                return;
            }

            rider_ids[index] = 0;
            Riders[index] = null;
        }

        /// <summary>
        /// Only the upper bound is checked. Indexes at or above RidersLen log an error and are
        /// rejected.
        /// </summary>
        private bool CheckIndex(int index)
        {
            if (index >= RidersLen)
            {
                Debug.LogErrorFormat("index out of range {0}.", index);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sums deck_cost over slots whose rider and unit both resolve. Empty slots add nothing.
        /// </summary>
        public int GetTotalCost()
        {
            var costSum = 0;
            UserRider[] riders = Riders;
            for (int i = 0; i < riders.Length; ++i)
            {
                UserRider rider = riders[i];
                if (rider != null && rider.unit != null)
                {
                    costSum += rider.unit.deck_cost;
                }
            }

            return costSum;
        }

        /// <summary>
        /// Checks every occupied slot, including a slot that is about to be replaced. That is why
        /// Change skips this check when the replaced rider has the same category.
        /// </summary>
        public bool IsExistSameCategory(UserRider unit)
        {
            return Riders.Any(u => u != null && u.unit.combo_category == unit.unit.combo_category);
        }

        /// <summary>
        /// Call this after rider_ids or the user's unit data change outside this class, so Riders
        /// resolves again.
        /// </summary>
        public void Refresh()
        {
            riders = null;
        }

        /// <summary>
        /// 現在のバトル用BGMを取得する
        /// </summary>
        public Bgm GetCurrentBgm()
        {
            if (CanUseBgm())
            {
                return bgm_id == 0 ? Data.Bgm.GetDefaultBgm() : Data.Bgm.GetByKey(bgm_id);
            }

            Debug.LogWarningFormat("Deck#{0} can't use this BGM[{1}]", DeckIndex, bgm_id);
            return Data.Bgm.GetDefaultBgm();
        }

        /// <summary>
        /// BGMが任意ガチャBGMで装備者がいない場合はBGM設定不可
        /// </summary>
        public void TakeConsistencyOfDeckBGM()
        {
            if (!CanUseBgm())
            {
                this.bgm_id = 0;
            }
        }

        /// <summary>
        /// バトル用BGMID
        /// </summary>
        public int bgm_id;

        /// <summary>
        /// 利用可能なBGMかどうか
        /// </summary>
        public bool CanUseBgm()
        {
            // An unset BGM (0) is always allowed.
            return bgm_id == 0 ||
                   CanUseBgm(Data.Bgm.GetByKey(bgm_id));
        }

        /// <summary>
        /// 指定のBGMが利用できるかどうか
        /// </summary>
        /// <param name="bgm">プレイヤーの所持している対象BGM</param>
        /// <returns></returns>
        public bool CanUseBgm(Bgm bgm)
        {
            if (bgm.IsDefault()) { return true; }
            if (bgm.IsExBgm())
            {
                if (Riders.Any(rider => rider != null && rider.unit.bgm_id == bgm.id))
                {
                    return true;
                }

                var hasBgmUnits = UserData.Unit.GetHaveExBgmUnit(bgm.id);
                foreach (var rider in Riders)
                {
                    if (rider != null && rider.unit.rarity >= ThresholdRarity &&
                        hasBgmUnits.Any(unit => unit.unit.combo_category == rider.unit.combo_category))
                    {
                        return true;
                    }
                }
            }
            else
            {
                return Riders.Any(rider => rider != null && rider.unit.series_id == bgm.series_id);
            }

            return false;
        }
    }
}
