/*
 * Holds one unit's master-data record and derives values from its raw fields. These include
 * identity from the id's last digit, attribute colors, evolution eligibility, special skills by
 * limit-break index, scaled cooldowns, battle range and emblem slot categories. Related records
 * are fetched from the Data tables when asked for. The driver and the emblem category list are
 * cached in instance fields after the first request. Checks on start dates compare against
 * AppTime.Now, so their results can change while the same object stays alive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using App.Util;

namespace App.Model
{
	public class Unit : ModelBase
	{
		public const int MaxRarity = 7;
		private const int SpecialLimitBreakRarity = 6;
		public const int MaxSpecialLimitBreak = 1;
		public const int base_move_speed = 1700;
		public const int RaritySSSRare = 7;
		public const int RaritySSRare = 5;
		public const int RaritySRare = 4;
		public const int RarityRare = 3;

		public long id;
		public string name;
		public string description;
		public int battle_style;
		public int battle_style_ex;
		public int attribute;
		public int weight;
		public int rarity;
		public int rider_category;
		public int combo_category;
		public int detected_priority;
		public long rankup_id;
		public int exp_growth_id;
		public int health_growth_id;
		public int attack_growth_id;
		public int defense_growth_id;
		public int attack_cool_time_growth_id;
		public int defense_cool_time_growth_id;
		public int move_speed_growth_id;
		public int critical_rate_growth_id;
		public int concurrent_attack_growth_id;
		public int comeback_point;
		public int comeback_cool_time;
		public int max_level_base;
		public long evolution_id;
		public long evolution_unit_id;
		public long dliver_id;
		public int series_id;
		public long special_skill_id;
		public long special_skill_id_2;
		public long ability_id;
		public long ability_id_2;
		public long leader_ability_id;
		public int max_skillslot;
		public int slot_type_1;
		public int slot_type_2;
		public int slot_type_3;
		public int slot_type_4;
		public int boost_id;
		public int health;
		public int attack;
		public int defense;
		public int attack_cool_time;
		public int defense_cool_time;
		public int move_speed;
		public int critical_rate;
		public int concurrent_attack;
		public int gain_cash;
		public int gain_exp;
		public int gain_summon_point;
		public int gain_special_skill_point;
		public DateTime for_startdash_date;
		public DateTime final_evolve_start_date;
		public string status;
		public DateTime start_date;
		public DateTime end_date;
		public DateTime ins_date;
		public DateTime last_mod_date;
		public int deck_cost;
		public int special_skill_point;
		public int bgm_id;

		/// <summary>
		/// Drops the last decimal digit, so id 12341 (which IsEvolved reports as evolved) and id
		/// 12340 both give 12340.
		/// </summary>
		public long resource_unit_id {get{ return id - id % 10;}}

		/// <summary>
		/// Filled lazily by GetDliver and then reused.
		/// </summary>
		protected Dliver driver;
		/// <summary>
		/// Built once by GetEmblemSlotCategories from the four slot_type fields; later changes to
		/// those fields are not reflected.
		/// </summary>
		protected List<Emblem.Category> emblamCategories;
		protected static Dictionary<Unit.Attribute, Color> attributeCollors;
		/// <summary>
		/// Runs once before the type is first used and gives every Attribute member a color entry.
		/// </summary>
		static Unit ()
		{
			Dictionary<Unit.Attribute, Color> collors = new Dictionary<Unit.Attribute, Color>();
			collors.Add(Unit.Attribute.None, Color.white);
			collors.Add(Unit.Attribute.Power, new Color32(255, 0, 000, 255));
			collors.Add(Unit.Attribute.Skill, new Color32(0,    255, 22, 255));
			collors.Add(Unit.Attribute.Speed, new Color32(0,    181, 255, 255));
			collors.Add(Unit.Attribute.Stamina, new Color32(255, 218, 75, 255));
			collors.Add(Unit.Attribute.Brave, new Color32(120, 128, 135, 255));
			collors.Add(Unit.Attribute.Supremacy, new Color32(170, 22, 168, 255));
			attributeCollors = collors;
		}

		public enum Attribute { None, Power, Skill, Speed, Stamina, Brave, Supremacy }
		public enum BattleRange { Short, Middle, Long, Max }
		public enum BattleStyle { None, Atk, Def, Balance, Shooter }

		public string GetFormattedName(string replace)
		{
			return name.Replace("#n", replace);
		}

		public bool IsRare()
		{
			// Any rarity of 3 or more counts, so the 4, 5 and 7 tiers are all rare, while enemies
			// at rarity 0 are not.
			return rarity >= RarityRare;
		}

		public bool IsEvolved()
		{
			// A nonzero last digit marks an evolved unit: 1001 is evolved, 1000 is not.
			return ((id % 10) != 0);
		}

		public bool IsAttributePower()
		{
			return GetAttribute() == Unit.Attribute.Power;
		}

		public bool IsAttributeSkill()
		{
			return GetAttribute() == Unit.Attribute.Skill;
		}

		public bool IsAttributeSpeed()
		{
			return GetAttribute() == Unit.Attribute.Speed;
		}

		public bool IsBattleStyleBalance()
		{
			return (battle_style == (int)Unit.BattleStyle.Balance);
		}

		public bool IsBattleStyleAttack()
		{
			return (battle_style == (int)Unit.BattleStyle.Atk);
		}

		public bool IsBattleStyleShooter()
		{
			return (battle_style == (int)Unit.BattleStyle.Shooter);
		}

		public bool HasBattleStyleEx()
		{
			return battle_style_ex > 0;
		}

		public Unit.Attribute GetAttribute()
		{
			return (Unit.Attribute)attribute;
		}

		public Color GetAttributeColor()
		{
			// The attribute is a raw int cast to the enum, so a value outside the enum (e.g. 9)
			// has no entry and falls back to white.
			if (attributeCollors.ContainsKey(GetAttribute()))
			{
				return attributeCollors[GetAttribute()];
			}
			return Color.white;
		}

		public bool IsEnemy()
		{
			// Rarity 0 is the enemy marker.
			return rarity == 0;
		}

		public bool HasBgm()
		{
			return bgm_id > 0;
		}

		public bool HasAbility()
		{
			return ability_id > 0;
		}

		public Ability GetAbility()
		{
			return HasAbility() ? Data.Ability.GetByKey(ability_id) : null;
		}

		public bool HasLeaderAbility()
		{
			return leader_ability_id > 0;
		}

		public Ability GetLeaderAbility()
		{
			return HasLeaderAbility() ? Data.Ability.GetByKey(leader_ability_id) : null;
		}

		public bool CanSpecialSkillLimitBreak(int limitBreak)
		{
			// Limit breaks above 1 are rejected here, before GetSpecialSkillId would log an error;
			// a negative value still reaches its default branch, gets logged and yields false.
			if(MaxSpecialLimitBreak < limitBreak)
			{
				return false;
			}
			// Only rarity exactly 6 qualifies; a rarity 7 unit cannot limit-break its special
			// skill.
			if(SpecialLimitBreakRarity != rarity)
			{
				return false;
			}
			return HasSpecialSkill(limitBreak);
		}

		public long GetSpecialSkillId(int limitBreak)
		{
			// Index 0 maps to the first skill id and 1 to the second; any other index logs an
			// error and returns 0, which HasSpecialSkill reads as no skill.
			switch(limitBreak)
			{
				case 0:
					return special_skill_id;
				case 1:
					return special_skill_id_2;
				default:
					Debug.LogErrorFormat("invalid limit break no:{0}.", limitBreak);
					break;
			}
			return 0;
		}

		public bool HasSpecialSkill(int limitBreak = 0)
		{
			return GetSpecialSkillId(limitBreak) > 0;
		}

		public SpecialSkill GetSpecialSkill(int limitBreak = 0)
		{
			// Always asks for level 1, and does not check HasSpecialSkill first, so an id of 0 is
			// passed through when the skill is absent.
			return Data.SpecialSkill.GetByIDAndLevel(GetSpecialSkillId(limitBreak), 1);
		}

		public bool HasSecondarySkill()
		{
			return ability_id_2 > 0;
		}

		public Ability GetSecondarySkill()
		{
			return HasSecondarySkill() ? Data.Ability.GetByKey(ability_id_2) : null;
		}

		public EvolutionRecipe GetEvolutionRecipe()
		{
			// Also returns null when the unit is a final evolution whose start date has not yet
			// arrived.
			if(!CanEvolve())
			{
				Debug.LogErrorFormat("unit can not evolve, unit_id = {0}", id);
				return null;
			}
			return Data.EvolutionRecipe.GetByKey(evolution_id);
		}

		public Unit GetEvolvedUnit()
		{
			if(!CanEvolve())
			{
				Debug.LogErrorFormat("unit can not evolve, unit_id = {0}", id);
				return null;
			}
			return Data.Unit.GetByKey(evolution_unit_id);
		}

		public bool CanEvolve()
		{
			// Needs both evolution ids set; for a final evolution it also waits for the start
			// date, e.g. a date of tomorrow keeps this false until then.
			return evolution_id > 0 && evolution_unit_id > 0 && (!IsFinalEvolve() || final_evolve_start_date <= AppTime.Now);
		}

		public bool IsFinalEvolve()
		{
			// DateTime.MinValue serves as the "no final evolution date" marker.
			return evolution_id > 0 && evolution_unit_id > 0 && final_evolve_start_date != DateTime.MinValue;
		}

		public bool HasDliver()
		{
			return dliver_id > 0;
		}

		public Dliver GetDliver()
		{
			// The lookup runs even when dliver_id is 0, and a null result is not cached, so it is
			// retried on the next call.
			driver = driver ?? Data.Dliver.GetByKey(dliver_id);
			return driver;
		}

		public bool ForStartdash()
		{
			// An unset date (MinValue) means never; otherwise true from that moment on.
			return for_startdash_date != DateTime.MinValue && for_startdash_date <= AppTime.Now ;
		}

		public float SkillCorrection()
		{
			return 1.0f;
		}

		public float ComboCorrection()
		{
			return 1.0f;
		}
		
		public float AttackCoolTime()
		{
			float _totem_correction = 1.0f;
			// Scales by (100 - skill - combo) / 100; with both corrections at 1 the factor is
			// 0.98, so 500 becomes 490. A zero or negative result is reported as -1.
			float _value = (float)attack_cool_time * (100.0f - SkillCorrection() - ComboCorrection()) / 100.0f * _totem_correction;
			return (_value > 0.0f) ? _value : -1.0f;
		}

		public float DefenseCoolTime()
		{
			float _totem_correction = 1.0f;
			// Same scaling as AttackCoolTime, applied to defense_cool_time.
			float _value = (float)defense_cool_time * (100.0f - SkillCorrection() - ComboCorrection()) / 100.0f * _totem_correction;
			return (_value > 0.0f) ? _value : -1.0f;
		}

		public float RevivalCoolTime()
		{
			float _totem_correction = 1.0f;
			// Same scaling, applied to comeback_cool_time.
			float _value = (float)comeback_cool_time * (100.0f - SkillCorrection() - ComboCorrection()) / 100.0f * _totem_correction;
			return (_value > 0.0f) ? _value : -1.0f;
		}

		public Unit.BattleRange BattleRangeByStyle()
		{
			// Both melee styles map to Short; None and unknown values fall through to Short as
			// well, and Max is never returned.
			switch ((Unit.BattleStyle)battle_style)
			{
			case Unit.BattleStyle.Atk:
			case Unit.BattleStyle.Def:
				return Unit.BattleRange.Short;
			case Unit.BattleStyle.Balance:
				return Unit.BattleRange.Middle;
			case Unit.BattleStyle.Shooter:
				return Unit.BattleRange.Long;
			}
			return Unit.BattleRange.Short;
		}

		public int GetLevelByExp(int exp)
		{
			// Converts accumulated experience to a level using the growth table selected by
			// exp_growth_id.
			return Data.Growth.GetLevelByValue(exp_growth_id, exp);
		}

		/// <summary>
		/// slot數値から、装備できるエンブレムの属性を取得
		/// </summary>
		/// <returns>カテゴリ</returns>
		/// <param name="slot">Slot.</param>
		public Emblem.Category GetEmblemSlotCategory(int slot)
		{
			// Slots are numbered from 1, so slot 1 reads index 0; slot 0 or slot 5 returns None.
			int _index = (slot - 1);
			List<Emblem.Category> _categories = GetEmblemSlotCategories();
			if(_index < 0 || _categories.Count <= _index)
			{
				return Emblem.Category.None;
			}
			return _categories[_index ];
		}

		/// <summary>
		/// エンブレムスロットのカテゴリ取得
		/// </summary>
		/// <returns>エンブレムスロットのカテゴリ一覧.</returns>
		public List<Emblem.Category> GetEmblemSlotCategories()
		{
			if(null == emblamCategories)
			{
				// List order matches slot numbers 1 to 4, which GetEmblemSlotCategory relies on.
				emblamCategories = new List<Emblem.Category>()
				{
					Emblem.GetCategoryByType(slot_type_1),
					Emblem.GetCategoryByType(slot_type_2),
					Emblem.GetCategoryByType(slot_type_3),
					Emblem.GetCategoryByType(slot_type_4),
				};
			}
			return emblamCategories;
		}

		/// <summary>
		/// ブック表示時にdescription内の半角スペースを置換<br/>
		/// Bookで使用している LineBreakText で半角スペースが折り返しのスペースとして
		/// 認識されてしまうため、色透過タグを挿入して改行を容易にする。<br/>
		/// スペースが投下文字の場合は擬似的に _ で表示する
		/// </summary>
		/// <returns>The description replace harf space for book.</returns>
		/// <param name="backColorHexadecimal">Back color hexadecimal.</param>
		public string GetDescriptionReplaceHarfSpaceForBook(string backColorHexadecimal = "333333")
		{
			// The hex is given without '#', which the tag adds; with the default, each space
			// becomes an underscore colored 333333.
			return description.Replace(" ", string.Format("<color=#{0}>_</color>", backColorHexadecimal));
		}
	}
}
