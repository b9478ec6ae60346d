/*
 * Wraps one owned rider record (raw fields such as level, rank, skill and emblem ids) and derives
 * its caps, growth state, stats and emblem slots from it, using the master Unit looked up by
 * unit_id. Most checks combine level, rank and special-skill tests that read the cached Unit and
 * tables under Data. Deck, favorite and emblem ownership come from UserData instead. Emblem slots
 * are numbered from 1: GetEmblems reads slots 1 to 4 through GetEmblem, and the equip and unequip
 * paths change both the UserEmblem objects and emblem_ids. Static helpers rank riders for
 * recommendation and build a fresh rider from master data.
 */
using App.Model.UnitUpdate;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace App.Model {
	public class UserRider : ModelBase {
		/// <summary>
		/// Divisor used by resource_unit_id to clear the last decimal digit of unit_id.
		/// </summary>
		private const int CONVERT_UNIT_ID_KEY = 10;
		/// <summary>
		/// is_protected must equal this value for IsProtected to be true; any other value counts as
		/// unprotected.
		/// </summary>
		public const int ProtectedEnable = 1;
		/// <summary>
		/// Added to the level cap once for each rank above 1 in GetMaxLevel.
		/// </summary>
		public const int RankDiffMaxLevel = 10;
		public int id;
		public long unit_id;
		public int exp;
		public int level;
		public int special_skill_level;
		public int special_skill_evolve;
		public long evolution_special_skill_candidate_id;
		public long evolution_special_skill_id;
		public int dliver_growth_tree_num;
		public int dliver_level;
		public int rank;
		/// <summary>
		/// Emblem id per slot, where array index 0 holds slot 1 and 0 marks an empty slot;
		/// CreateFromUnit sizes it to 4, and UpdateEmblems replaces it with one entry per
		/// dictionary item.
		/// </summary>
		public int[] emblem_ids;
		public int is_protected;
		public DateTime ins_date;
		/// <summary>
		/// When non-null, GetEmblem returns entries from this array instead of resolving emblem_ids
		/// through UserData.Emblem.
		/// </summary>
		public UserEmblem[] user_emblems;
		private Unit _unit;

		public Unit unit {
			get {
				// Resolved on first access and then kept, so after changing unit_id the cache must
				// be dropped with ClearUnitCache or the old Unit is still returned.
				if(_unit == null) {
					_unit = Data.Unit.GetByKey(unit_id);
				}
				return _unit;
			}
		}

		/// <summary>
		/// The skill id, whether a skill exists and the plus-sign label all depend on this count.
		/// </summary>
		public int SpecialSkillLimitBreak {
			get {
				return special_skill_evolve;
			}
			set {
				special_skill_evolve = value;
			}
		}

		public void ClearUnitCache() {
			_unit = null;
		}

		public bool IsSelectedFavorite {
			get;
			set;
		}

		public enum RecommandType {
			All,
			Atk,
			Def,
			Speed,
		}

		/// <summary>
		/// Final rank ceiling from the constant table, with 0 passed as the fallback.
		/// </summary>
		public static int GetRankMax() {
			return Data.Constant.GetIntValue("unit_rank_max_last", 0);
		}

		/// <summary>
		/// Ceiling before the final stage; GetCurrentMaxRank uses it while rank is below it, then
		/// switches to GetRankMax.
		/// </summary>
		public static int GetRankMaxBase() {
			return Data.Constant.GetIntValue("unit_rank_max", 0);
		}

		public long resource_unit_id {
			get {
				// Example: unit_id 10123 gives 10120. CanMigrateLimitedEmblem only moves emblems
				// between riders that share this value.
				return unit_id - unit_id % CONVERT_UNIT_ID_KEY;
			}
		}

		/// <summary>
		/// 全てが規定値まで育っているか
		/// </summary>
		public bool IsAllMax() {
			// Level must be at the cap for the current rank and rank at the final cap. The rider
			// must also either have no special skill, or have one at max level with no further
			// limit-break step, checked at the current count plus 1.
			return IsMaxLevel() && IsMaxRank() && (!HasSpecialSkill() || (!unit.CanSpecialSkillLimitBreak(SpecialSkillLimitBreak + 1) && IsSpecialSkillMax()));
		}

		/// <summary>
		/// スキルが限界突破可能かどうか
		/// </summary>
		public bool CanSpecialSkillLimitBreak() {
			// True only when the unit defines the next limit-break step and the current skill is
			// already at max level.
			return unit.CanSpecialSkillLimitBreak(SpecialSkillLimitBreak + 1) && IsSpecialSkillMax();
		}

		public bool HasSpecialSkill() {
			return unit.HasSpecialSkill(SpecialSkillLimitBreak);
		}

		public bool HasSpecialSkillEvolution() {
			return evolution_special_skill_id > 0;
		}

		public bool HasSpecialSkillEvolutionCandidate() {
			return evolution_special_skill_candidate_id > 0;
		}

		public bool IsSpecialSkillMax() {
			// With no skill this is false, so the 0 from GetSpecialSkillMaxLevel never counts as
			// maxed.
			return HasSpecialSkill() && special_skill_level >= GetSpecialSkillMaxLevel();
		}

		public int GetSpecialSkillMaxLevel() {
			return HasSpecialSkill()
					? Data.SpecialSkill.GetMaxLevel(unit.GetSpecialSkillId(SpecialSkillLimitBreak))
					: 0;
		}

		/// <summary>
		/// スペシャルスキルの情報を取得
		/// </summary>
		/// <returns>データなしならnull</returns>
		public SpecialSkill GetSpecialSkill() {
			if(HasSpecialSkill()) {
				return Data.SpecialSkill.GetByIDAndLevel(unit.GetSpecialSkillId(SpecialSkillLimitBreak), special_skill_level);
			} else {
				return null;
			}
		}

		public SpecialSkill GetSpecialSkillEvolution() {
			if(!HasSpecialSkillEvolution()) {
				return null;
			}
			// Evolution skills are always looked up at level 1, whatever special_skill_level is.
			return Data.SpecialSkill.GetByIDAndLevel(evolution_special_skill_id, 1);
		}

		public SpecialSkill GetSpecialSkillEvolutionCandidate() {
			if(!HasSpecialSkillEvolutionCandidate()) {
				return null;
			}
			return Data.SpecialSkill.GetByIDAndLevel(evolution_special_skill_candidate_id, 1);
		}

		public string GetSpecialSkillLimitBreakLabel() {
			StringBuilder sb = new StringBuilder();
			// Example: a limit-break count of 2 gives "++", and 0 appends nothing.
			for(var i = 0; i < SpecialSkillLimitBreak; ++i) {
				sb.Append("+");
			}
			return sb.ToString();
		}

		public bool IsSelectDliverGrowthTree() {
			// 0 means no growth tree has been chosen.
			return dliver_growth_tree_num > 0;
		}

		private long GetDliverGrowthId() {
			var dliver = unit.GetDliver();
			// Without a dliver the growth id is 0, and the growth tables are then queried with 0.
			return dliver != null ? dliver.GetGrowthTreeId(dliver_growth_tree_num) : 0;
		}

		public int GetDliverGrowthMaxLevel() {
			return Data.DliverGrowth.GetGrowthMaxLevel(GetDliverGrowthId());
		}

		public bool IsDliverGrowthMaxLevel() {
			return dliver_level >= GetDliverGrowthMaxLevel();
		}

		public DliverGrowth GetDliverGrowth(int dliverLevel) {
			return Data.DliverGrowth.GetByIDAndLevel(GetDliverGrowthId(), dliverLevel);
		}

		public DliverGrowth GetDliverGrowth() {
			return GetDliverGrowth(dliver_level);
		}

		/// <summary>
		/// 欠片を強化できるかどうか
		/// </summary>
		public bool CanDliverEnhance() {
			// Needs both a dliver on the unit and a chosen tree before the level cap is checked.
			if(!unit.HasDliver() || !IsSelectDliverGrowthTree()) {
				return false;
			}
			return !IsDliverGrowthMaxLevel();
		}

		/// <summary>
		/// ランク考慮した最大レベルを取得
		/// </summary>
		/// <returns>最大レベル</returns>
		public int GetMaxLevel() {
			return GetMaxLevel(rank);
		}

		/// <summary>
		/// ランク指定の最大レベルを取得
		/// </summary>
		/// <param name="targetRank">> 0</param>
		/// <returns>指定ランクのレベル上限</returns>
		public int GetMaxLevel(int targetRank) {
			// Example: max_level_base 40 at rank 3 gives 40 + 2 * 10 = 60, and rank 1 gives the
			// base of 40.
			return unit.max_level_base + ((targetRank - 1) * RankDiffMaxLevel);
		}

		/// <summary>
		/// レベルが最大に達しているか
		/// </summary>
		public bool IsMaxLevel() {
			return level >= GetMaxLevel();
		}

		/// <summary>
		/// 現在のランクが到達できる最大ランク
		/// </summary>
		public bool IsMaxRank() {
			return rank >= GetRankMax();
		}

		/// <summary>
		/// ランクが限界まで達しているか
		/// </summary>
		public bool IsRankMaxBase() {
			// Equality only, unlike IsRankLessThanMaxBase, so a rank above the base cap makes this
			// false.
			return rank == GetRankMaxBase();
		}

		public bool IsRankLessThanMaxBase() {
			return rank < GetRankMaxBase();
		}

		/// <summary>
		/// 何か強化できるかどうか
		/// </summary>
		public bool CanEnhance() {
			// A fully grown rider still counts as enhanceable if another rider holds a limited
			// emblem that could move to it.
			return !IsAllMax() || IsExistMigrateLimitedEmblem();
		}

		/// <summary>
		/// 装備できる移動系の限定装備があるか
		/// </summary>
		public bool IsExistMigrateLimitedEmblem() {
			// Skips limited emblems already on this rider and returns at the first one that can
			// migrate.
			foreach(var userEmblem in UserData.Emblem.GetList().Where(ue => ue.Emblem.IsLimited() && ue.rider_id != id)) {
				if(CanMigrateLimitedEmblem(userEmblem)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// this に指定の限定エンブレムを装備できるか
		/// </summary>
		public bool CanMigrateLimitedEmblem(UserEmblem from, int currentCnt = 0) {
			if(!from.Emblem.IsLimited()) {
				return false;
			}
			UserRider owner;
			// An emblem without an owner, or with an owner missing from UserData.Unit, cannot
			// migrate.
			if(!from.HasOwner() || !UserData.Unit.TryGetById((int)from.rider_id, out owner)) {
				return false;
			}
			if(resource_unit_id != owner.resource_unit_id) {
				return false;
			}
			// Emblems stay put while their current owner is protected or in a deck.
			if(owner.IsProtected() || owner.IsInDeck()) {
				return false;
			}
			var emblem = GetEmblem(from.slot_no);
			// Allowed when the target slot is empty, or holds a non-limited emblem, or holds the
			// same limited emblem that is not at max level for currentCnt.
			if(emblem == null || !emblem.Emblem.IsLimited() || (emblem.emblem_id == from.emblem_id && !emblem.IsMaxLevel(currentCnt))) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// 進化できるかどうか
		/// </summary>
		public bool CanEvolve() {
			if(!unit.CanEvolve()) {
				return false;
			}
			// Evolutions before the final one need only unit.CanEvolve.
			if(!unit.IsFinalEvolve()) {
				return true;
			}
			// The final evolution also needs max level, rank at the base cap, and a maxed skill
			// with no limit break pending; a unit with no special skill fails IsSpecialSkillMax.
			return IsMaxLevel() && IsRankMaxBase() && IsSpecialSkillMax() && !CanSpecialSkillLimitBreak();
		}

		public bool IsEvolveLevelShortage() {
			return unit.CanEvolve() && !IsMaxLevel();
		}

		/// <summary>
		/// 消費できるかどうか
		/// </summary>
		public bool CanCousume() {
			return !IsProtected() && !IsInDeck();
		}

		/// <summary>
		/// Finds the first slot whose category is All or matches the emblem's category, and that is
		/// empty or holds a non-limited emblem that ee does not match. Jump emblems and riders on
		/// patrol get no slot.
		/// </summary>
		public bool TryGetSlotNoCanEquipEmblemOnTutorial(EmblemEquip ee, out int slotNo) {
			slotNo = 0;
			if(IsInPatrol()) {
				return false;
			}
			if(ee.IsDummy || ee.GetCount() == 0 || ee.IsAllEquiped()) {
				return false;
			}
			if(ee.emblem.GetCategory() == Emblem.Category.Jump) {
				return false;
			}
			var slotNo_ = 0;
			foreach(var emblemSlotCategory in unit.GetEmblemSlotCategories()) {
				// Incremented before use, so the first slot found is 1, matching GetEmblem's
				// numbering.
				slotNo_++;
				if(emblemSlotCategory != Emblem.Category.All && emblemSlotCategory != ee.emblem.GetCategory()) {
					continue;
				}
				var userEmblem = GetEmblem(slotNo_);
				if(userEmblem != null) {
					if(userEmblem.Emblem.IsLimited() || ee.IsMatch(userEmblem)) {
						continue;
					}
				}
				slotNo = slotNo_;
				return true;
			}
			return false;
		}

		/// <summary>
		/// エンブレムを装備できるかどうか
		/// 対応するカテゴリを持っていなければfalse
		/// </summary>
		public bool CanEquipEmblem(Emblem emblem) {
			return emblem.CanEquip(unit.id);
		}

		/// <summary>
		/// 解除できるエンブレムがあるか
		/// </summary>
		public bool CanUneuipEmblems() {
			// Limited emblems are ignored, since UnequipEmblems never removes them.
			return GetEmblems().Any(e => e != null && !e.Emblem.IsLimited());
		}

		/// <summary>
		/// エンブレムを並び順を考えた上で全て解除する
		/// また、これを実行する前に CanUneuipEmblems で判定を行うこと。
		/// </summary>
		public void UnequipEmblems() {
			// Iterates the list built by GetEmblems, so zeroing entries in emblem_ids inside
			// UnequipEmblem does not change the loop.
			foreach(var ue in GetEmblems().Where(e => e != null && !e.Emblem.IsLimited())) {
				UnequipEmblem(ue.id);
			}
		}

		/// <summary>
		/// ユニットレベルアップに対して、現在の経験値の割合
		/// </summary>
		public int GetExpRate() {
			// A rider at max level reports a full 100.
			if(IsMaxLevel()) {
				return 100;
			}
			var minExp = Data.Growth.GetValueByKeys((int)unit.exp_growth_id, level);
			var maxExp = Data.Growth.GetValueByKeys((int)unit.exp_growth_id, level + 1);
			// When the table holds 0 for the next level, the rate is 0.
			if(maxExp == 0) {
				return 0;
			}
			var exp = (float)(this.exp - minExp);
			var range = (float)(maxExp - minExp);

			// Example: minExp 100, maxExp 200 and exp 150 give 50 / 100 * 100 = 50.
			return Mathf.FloorToInt((exp / range) * 100);
		}

		public int GetMaterialExp(UserRider baseUnit) {
			var exp_n = Data.Constant.GetFloatValue("unit_enhance_exp_n", 0f);
			var exp_m = Data.Constant.GetFloatValue("unit_enhance_exp_m", 0f);
			var exp_x = Data.Constant.GetFloatValue("unit_enhance_exp_x", 0f);
			// Example: exp_n 10, exp_m 1.5 and level 4 give 10 * 8 = 80. A material in the same
			// category as baseUnit is then multiplied by exp_x.
			var exp = exp_n * Mathf.Pow(level, exp_m);
			var coefficient = (unit.rider_category == baseUnit.unit.rider_category) ? exp_x : 1;

			return Mathf.RoundToInt(exp * coefficient);
		}

		public int GetMaterialSpecialSkellLevelupWeight(UserRider baseUnit) {
			if(!baseUnit.HasSpecialSkill()) {
				return 0;		// スキルなしの場合は上昇確率なし
			}
			var isSameCategory = unit.rider_category == baseUnit.unit.rider_category;
			// The probability comes from the table keyed by the same-category flag and this
			// material's rarity, not the base unit's.
			return Data.SkillLevelUp.GetByKeys(isSameCategory, unit.rarity).probability;
		}

		public int CaclSellCash() {
			var sell_m = Data.Constant.GetFloatValue("unit_sell_m", 0f);
			var sell_n = Data.Constant.GetFloatValue("unit_sell_n", 0f);
			// Example: sell_n 2, rarity 3, level 4 and sell_m 1 give round(2 * 3 * 4) = 24.
			var cash = (int)Mathf.RoundToInt(sell_n * unit.rarity * Mathf.Pow(level, sell_m));

			return cash;
		}

		public bool IsFavorite() {
			// An id of 0 on either side never matches, so a rider with id 0 is never the favorite.
			if(id == 0 || UserData.OwnUser.favorite_id == 0) {
				return false;
			}
			return id == UserData.OwnUser.favorite_id;
		}

		public bool IsProtected() {
			return is_protected == ProtectedEnable;
		}

		public bool IsInDeck() {
			return UserData.Deck.IsInDeck(id);
		}

		public bool IsLeader() {
			return UserData.Deck.IsLeader(id);
		}

		public bool IsInPatrol() {
			return UserData.Deck.IsInPatrol(id);
		}

		public static IOrderedEnumerable<UserRider> Recommand(List<UserRider> riderList, RecommandType recommandType, RecommandCoefficient coefficient) {
			// Highest score first; scores are computed when the ordered sequence is enumerated.
			return riderList.OrderByDescending(rider => GetRecommandData(rider, recommandType, coefficient));
		}

		/// <summary>
		/// レコメンド値を取得
		/// レコメンド係数を基に値を算出する。
		/// </summary>
		static float GetRecommandData(UserRider rider, RecommandType recommandType, RecommandCoefficient coefficient) {
			if(rider == null) {
				Debug.LogError("rider is null.");
				return 0f;
			}

			switch(recommandType) {
			case RecommandType.All:
				// Each stat is divided by its own coefficient before summing, so stats of
				// different sizes add on a common scale.
				return rider.GetHp() / (float)coefficient.hp + rider.GetAttack() / (float)coefficient.attack + rider.GetMoveSpeed() / (float)coefficient.move_speed;
			case RecommandType.Atk:
				return rider.GetAttack() / (float)coefficient.attack;
			case RecommandType.Def:
				return rider.GetHp() / (float)coefficient.hp;
			case RecommandType.Speed:
				return rider.GetMoveSpeed() / (float)coefficient.move_speed;
			default:
				Debug.LogErrorFormat("invalid recommand type:{0}", recommandType);
				break;
			}
			return 0;
		}

		public UserRider Clone() {
			// MemberwiseClone copies shallowly, so emblem_ids, user_emblems and the cached Unit
			// are shared with the original.
			return MemberwiseClone() as UserRider;
		}

		public float CalcBaseRating() {
			// Example: attack 100, hp 1000 and speed 50 give 100 + 100 + 15 = 215.
			return ((GetAttack() * 1.0f) + (GetHp() * 0.1f) + (GetMoveSpeed() * 0.3f));
		}

		public float CalcAbilityRating() {
			var ability = unit.GetAbility();
			return ability != null ? ability.rating : 0.0f;
		}

		public float CalcEmblemRating() {
			var value = 0.0f;
			foreach(var emblem in GetEmblems()) {
				if(emblem != null) {
					value += emblem.CalcAbilityRating();
				}
			}
			return value;
		}

		/// <summary>
		/// HPを取得
		/// </summary>
		public int GetHp() {
			// Base stat plus growth at the current level, plus the dliver bonus at dliver_level
			// once a tree is chosen; GetAttack and GetMoveSpeed follow the same pattern.
			var hp = unit.health + GetGrowthValue(unit.health_growth_id);
			if(unit.HasDliver() && IsSelectDliverGrowthTree()) {
				hp += GetDliverGrowth().health;
			}
			return hp;
		}

		/// <summary>
		/// 攻撃力を取得
		/// </summary>
		public int GetAttack() {
			var atk = unit.attack + GetGrowthValue(unit.attack_growth_id);
			if(unit.HasDliver() && IsSelectDliverGrowthTree()) {
				atk += GetDliverGrowth().attack;
			}
			return atk;
		}

		/// <summary>
		/// 防御力を取得
		/// </summary>
		public int GetDefense() {
			return unit.defense + GetGrowthValue(unit.defense_growth_id);
		}

		/// <summary>
		/// 攻撃クールタイムを取得
		/// </summary>
		public int GetAttackCoolTime() {
			return unit.attack_cool_time + GetGrowthValue(unit.attack_cool_time_growth_id);
		}

		/// <summary>
		/// 防御クールタイムを取得
		/// </summary>
		public int GetDefenseCoolTime() {
			return unit.defense_cool_time + GetGrowthValue(unit.defense_cool_time_growth_id);
		}

		/// <summary>
		/// 移動速度を取得
		/// </summary>
		public int GetMoveSpeed() {
			var speed = unit.move_speed + GetGrowthValue(unit.move_speed_growth_id);
			if(unit.HasDliver() && IsSelectDliverGrowthTree()) {
				speed += GetDliverGrowth().speed;
			}
			return speed;
		}

		/// <summary>
		/// クリティカル率を取得
		/// </summary>
		public int GetCriticalRate() {
			return unit.critical_rate + GetGrowthValue(unit.critical_rate_growth_id);
		}

		/// <summary>
		/// 連撃数を取得
		/// </summary>
		public int GetConcurrentAttack() {
			return unit.concurrent_attack + GetGrowthValue(unit.concurrent_attack_growth_id);
		}

		protected int GetGrowthValue(long growthId) {
			// Growth values are read from the table for the current level, with the id cast to
			// int.
			return Data.Growth.GetValueByKeys((int)growthId, level);
		}

		/// <summary>
		/// エンブレムをもっているかどうか
		/// </summary>
		/// <returns>true: エンブレムを１つでももっている。</returns>
		public bool HasEmblem() {
			return GetEmblems().Any(m => m != null);
		}

		/// <summary>
		/// フルスロットのすべてのエンブレムを持っている場合はtrue
		/// </summary>
		public bool HasFullEmblems() {
			return GetEmblems().All(m => m != null);
		}

		/// <summary>
		/// 限定エンブレムを装備しているか
		/// </summary>
		public bool HasLimitedEmblem() {
			return GetEmblems().Any(m => m != null && m.Emblem.IsLimited());
		}

		/// <summary>
		/// 有効期限付きエンブレムを装備しているか
		/// </summary>
		public bool HasExpirationEmblem() {
			return GetEmblems().Any(m => m != null && m.Emblem.HasExpiration());
		}

		/// <summary>
		/// idx 番目のエンブレムを取得
		/// スロットの個数指定ではなくインデックス指定であるため注意
		/// </summary>
		/// <param name="idx">スロットのインデックス</param>
		public UserEmblem GetEmblem(int idx) {
			// idx starts at 1, so slot 1 reads array index 0; an idx past the array length returns
			// null.
			if(idx > emblem_ids.Length) {
				return null;
			}
			// Preset user_emblems take priority over resolving emblem ids.
			if(user_emblems != null) {
				return user_emblems[idx - 1];
			}
			var id = emblem_ids[idx - 1];
			if(id == 0) {
				return null;
			}
			return UserData.Emblem.FindById(id);
		}

		public void UpdateEmblems(Dictionary<int, UserEmblem> newEmblems) {
			// Unequips every current emblem first, so emblems are not left attached to old slots.
			foreach(var em in GetEmblems()) {
				if(em != null) {
					em.Unequip();
				}
			}

			var ids = new List<int>();
			foreach(var ue in newEmblems) {
				var id = 0;
				if(ue.Value != null) {
					// The key is passed as the slot number, while ids are appended in the
					// dictionary's enumeration order.
					ue.Value.Equip((int)ue.Key, this);
					id = ue.Value.id;
				}
				ids.Add(id);
			}
			emblem_ids = ids.ToArray();
		}

		/// <summary>
		/// エンブレムを解除
		/// </summary>
		public void UnequipEmblem(int emblemId) {
			var ue = GetEmblems().FirstOrDefault(e => e != null && e.id == emblemId);
			if(ue == null) {
				return;
			}
			// The slot is read before Unequip and then used to clear the matching emblem_ids
			// entry.
			var i = ue.slot_no;
			ue.Unequip();
			emblem_ids[i - 1] = 0;
		}

		public List<UserEmblem> GetEmblems() {
			// Always four entries, with null for each empty slot.
			return new List<UserEmblem> {
		GetEmblem(1),
		GetEmblem(2),
		GetEmblem(3),
		GetEmblem(4)
	  };
		}

		public void OnRemove() {
			foreach(var m in GetEmblems()) {
				if(m == null) {
					continue;
				}
				// Limited emblems are deleted from user data rather than returned, while the
				// others are only unequipped.
				if(m.Emblem.IsLimited()) {
					UserData.Emblem.Remove(m);
				} else {
					m.Unequip();
				}
			}
		}

		public static UserRider CreateFromUnit(Unit unitData, int level = 1) {
			if(unitData == null) {
				return null;
			}
			var rider = new UserRider();
			rider.level = level;
			// Four empty slots, matching the four that GetEmblems reads.
			rider.emblem_ids = new int[4];
			rider.unit_id = unitData.id;
			// Setting the cache here means the unit getter does not look up unit_id later.
			rider._unit = unitData;
			if(unitData.HasSpecialSkill(0)) {
				// Skill level starts at 1 only when the unit has a skill at limit-break count 0;
				// otherwise it stays 0.
				rider.special_skill_level = 1;
			}
			return rider;
		}

		/// <summary>
		/// ランクアップ可能な回数を取得
		/// </summary>
		public int GetCanRankupNum() {
			// Example: rank 3 with a base cap of 5 gives 2 rank-ups.
			return GetCurrentMaxRank() - rank;
		}

		/// <summary>
		/// 現在のランク限界を取得
		/// </summary>
		public int GetCurrentMaxRank() {
			// Below the base cap the limit is the base cap; at or above it, the limit is the final
			// cap.
			return IsRankLessThanMaxBase() ? GetRankMaxBase() : GetRankMax();
		}
	}
}
