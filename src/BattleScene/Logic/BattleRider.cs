/*
 * Turns a rider's master unit, level, special skill, emblems and optional dliver growth into
 * battle values, and tracks its boost step during a battle. The constructor works out level-scaled
 * stats once in GrowthedParameters, copies and sorts the boost table, and gathers the skill and
 * ability lists. Summon, StepUp and Read each refresh currentBoost and nextCost from boostStep.
 * Health, Attack, Defense and Cost read those fields fresh on every access. Write and Read save
 * and restore only the boost step, keyed by unit id.
 */
using System.Collections.Generic;
using UnityEngine;
using App;
using App.Model;

namespace BattleScene.Logic
{
	public class BattleRider : IBattleSaveDataReadWriter
	{
		/// <summary>
		/// Steps are 1-based; step 1 is the unboosted state, and its summon_point is the first
		/// summon cost.
		/// </summary>
		private const int	DefaultStep = 1;
		
		private readonly Unit				riderUnit;				// ライダー本体
		private readonly List<Boost>		boostTable;				// 強化ステップごとの情報リスト
		private readonly int				maxBoostStep;			// 現在の強化状態とMAXステップ
		private readonly SpecialSkill		skill;					// ライダー特殊技
		private readonly SpecialSkill		skillEvolution;			// ライダー特殊技進化 ※ モンスターの場合は通常必殺技Lv5となる

		private readonly List<Ability>			emblemAbilities;		// 紋章アビリティ
		private readonly List<int>				emblemAbilityLevels;	// 紋章アビリティレベル
		private readonly List<AbilityDetail>	emblemAbilityDetails;	// 紋章アビリティ効果
		private readonly List<AbilityDetail>	abilities;				// ライダーアビリティ効果
		private readonly Ability				dliverAbility;			// ディライバーアビリティ

		/// <summary>
		/// Holds the step 1 summon cost until Summon or a step change; after that it holds the
		/// summon_point of the step after the current one, or 0 at the top step.
		/// </summary>
		private int			nextCost;				// 次ステップのコスト
		private int			initialCost;			// 初期状態でのコスト
		
		private int			costDownValue;			// ツリー解放によって削減されるコスト
		private int			costDownRateValue;		// ツリー解放によって上昇するコスト削減率（％
		private	int			boostStep = DefaultStep;// 現在のステップ
		/// <summary>
		/// Boost entry for boostStep; it is null only when the table has no entry for that step.
		/// </summary>
		private Boost		currentBoost;
		private GrowthedParameters	parameters;
		
		/// <summary>
		/// 付与されている紋章
		/// </summary>
		public List<Ability>	EmblemAbilities{get{return emblemAbilities;}}
		
		/// <summary>
		/// 付与されている紋章のレベル
		/// </summary>
		public List<int>		EmblemAbilityLevels{get{return emblemAbilityLevels;}}
		
		/// <summary>
		/// 付与されている紋章のアビリティ情報
		/// </summary>
		public List<AbilityDetail>		EmblemAbilityDetails{get{return emblemAbilityDetails;}}

		/// <summary>
		/// ディライバーアビリティ
		/// </summary>
		public Ability		DliverAbility{get{return dliverAbility;}}
		
		/// <summary>
		/// アビリティ情報
		/// </summary>
		public List<AbilityDetail>		Abilities{get{return abilities;}}

		private readonly List<SeProperty> appearSounds = new List<SeProperty>();
		public List<SeProperty> AppearSounds{get{return appearSounds;}}

		/// <summary>
		/// コスト軽減値
		/// </summary>
		public void SetCostDownValue( int costDown )
		{
			// Cost and InitialSummonCost read this on every access, so a change takes effect at
			// once.
			costDownValue = costDown;
		}
		
		/// <summary>
		/// コスト軽減率
		/// </summary>
		public void SetCostDownRate( int costDownRate )
		{
			costDownRateValue = costDownRate;
		}

		public BattleRider( UserRider rider ) : this(
			rider.unit,
			rider.level,
			rider.special_skill_level,
			rider.SpecialSkillLimitBreak,
			rider.GetSpecialSkillEvolution(),
			rider.GetEmblems(),
			rider.unit.HasDliver() && rider.IsSelectDliverGrowthTree() ? rider.GetDliverGrowth() : null
			)
		{
		}

		/// <summary>
		/// ライダーインスタンス生成
		/// </summary>
		public BattleRider(Unit unit, int level, int skill_level, int skill_limit_break, SpecialSkill specialSkillEvolution, List<UserEmblem> emblems, DliverGrowth dliver)
		{
			riderUnit = unit;
			BoostData boostData = Data.Boost;
			// Stats are fixed here for this level and dliver; boost steps later scale them by
			// ratio in Health, Attack and Defense.
			parameters = new GrowthedParameters(unit,level,dliver);
			List<Boost> table = boostData.GetByKey(unit.boost_id);
			if( table == null )
			{
				Debug.LogError("Boost Table is not found : id " + unit.boost_id );	
			}
			// The master table is copied before sorting, so the shared data keeps its own order.
			boostTable = new List<Boost>(table);
			// The entry count is taken as the top step, so steps must run from 1 to Count with no
			// gaps; the loop below only logs a gap and carries on.
			maxBoostStep = boostTable.Count;
			
			boostTable.Sort( (Boost boostA, Boost boostB) => { return boostA.step - boostB.step;  } );
			
			for( int boostIndex = 0; boostIndex < maxBoostStep; boostIndex ++ )
			{
				if( boostTable[boostIndex].step != boostIndex + 1 )
				{
					Debug.LogError("boost table is lacked. table["+boostIndex + "].step = "+ boostTable[boostIndex].step);
				}
			}
			
			// boostStep is still DefaultStep here, so initialCost and nextCost both start as the
			// step 1 summon cost.
			currentBoost = GetBoost(boostStep);
			initialCost = currentBoost.summon_point;
			nextCost = initialCost;

			// ライダー特殊技
			if( skill_level > 0 )
			{
				// With skill level 0, neither the skill nor its evolution is set, so both
				// properties return null.
				skill = Data.SpecialSkill.GetByIDAndLevel( unit.GetSpecialSkillId(skill_limit_break), skill_level );
				skillEvolution = specialSkillEvolution;
			}
			
			abilities = new List<AbilityDetail>();
			Ability ability = Data.Ability.GetByKey(unit.ability_id);
			if( ability != null )
			{
				// The unit's own ability is always read at level 1.
				abilities.AddRange(ability.GetAbilityDetail(1));	
			}
			emblemAbilities = new List<Ability>();
			emblemAbilityLevels = new List<int>();
			emblemAbilityDetails = new List<AbilityDetail>();
			// Abilities and levels stay index-aligned with the emblem list, but details skip
			// unusable emblems, so that list can be shorter.
			if( emblems != null )
			{
				emblemAbilities.AddRange (GetEmblemAbilities(emblems.ToArray()));
				emblemAbilityLevels.AddRange(GetEmblemAbilityLevels(emblems.ToArray()));
				emblemAbilityDetails.AddRange ( GetEmblemAbilityDetails(emblems.ToArray()) );
			}
			if( dliver != null && dliver.HasAbility() )
			{
				dliverAbility = dliver.GetAbility();
			}

			UnitEffect effect = Data.UnitEffect.GetByKey( unit.resource_unit_id );
			// Appear sounds come from the appear effect object of the unit effect, looked up among
			// assets the resource manager has already loaded; nothing is added if any link is
			// missing.
			if( effect != null && !string.IsNullOrEmpty(effect.appear) )
			{
				EffectObject obj = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffectObject( effect.appear );
				if( obj != null )
				{
					appearSounds.AddRange(obj.se);
				}
			}
		}


		/// <summary>
		/// Null actions add nothing, and neither do actions whose ability id is not found.
		/// </summary>
		public static List<AbilityDetail> GetExtraActionAbilityDetails( ExtraAction[] extraActions )
		{
			List<AbilityDetail> details = new List<AbilityDetail>();

			foreach( ExtraAction action in extraActions )
			{
				if( action == null )
					continue;
				
				Ability ability = Data.Ability.GetByKey( action.ability_id );	

				if( ability == null )
					continue;

				// シリーズ追加EXアビリティはレアリティは関係なく、必ず一基のみ
				details.AddRange( ability.GetAbilityDetail(1) );
			}

			return details;
		}
		
		/// <summary>
		/// Adds one entry per emblem, with null where the emblem, its master or its ability is
		/// missing, so the result lines up with the input array.
		/// </summary>
		public static List<Ability> GetEmblemAbilities( UserEmblem[] emblems )
		{
			List<Ability> abilities = new List<Ability>();

			foreach( UserEmblem emblem in emblems )
			{
				Ability ability = null;

				if( emblem != null )
				{
					Emblem emblemMaster = emblem.Emblem;
					if(emblemMaster != null)
					{
						ability = Data.Ability.GetByKey( emblemMaster.ability_id );
					}
				}	

				abilities.Add(ability);
			}
			return abilities;
		}

		public static List<int> GetEmblemAbilityLevels( UserEmblem[] emblems )
		{
			List<int> levels = new List<int>();

			foreach( UserEmblem emblem in emblems )
			{
				// A null emblem counts as level 1, so the list stays at one entry per emblem.
				int level = emblem != null ? emblem.level : 1;
				levels.Add( level );
			}
			return levels;
		}

		public static List<AbilityDetail> GetEmblemAbilityDetails( UserEmblem[] emblems )
		{
			List<AbilityDetail> details = new List<AbilityDetail>();

			foreach( UserEmblem emblem in emblems )
			{
				if( emblem == null )
					continue;

				Emblem emblemMaster = emblem.Emblem;
				if(emblemMaster == null)
					continue;

				Ability ability = Data.Ability.GetByKey( emblemMaster.ability_id );
				if( ability == null )
					continue;

				// Unlike the two methods above, this one skips missing emblems; each ability it
				// finds adds its whole detail list for the emblem's level.
				details.AddRange( ability.GetAbilityDetail(emblem.level) );
			}

			return details;
		}

		public void Summon()
		{
			// Moves Cost from the step 1 summon price to the price of the next step.
			currentBoost = GetBoost(boostStep);	//現在のステップ強化情報
			nextCost = GetNextCost();	//次のステップ強化実施時の必要コスト			
		}

		/// <summary>
		///強化可能か確認し、可能なら実施する。
		/// </summary>
		/// <returns>成功したかどうか</returns>
		public bool StepUp()
		{
			// Example with three steps: the first call moves from 1 to 2, the second from 2 to 3,
			// and a third returns false and leaves the step unchanged.
			if( boostStep < maxBoostStep )
			{
				SetBoostStep( boostStep + 1 );
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// 戦闘中断復帰時の強化度設定
		/// </summary>
		private void SetBoostStep( int boostStep )
		{
			// Used by StepUp and Read. currentBoost and nextCost must be refreshed together with
			// the step, or the stat and cost properties would still use the old step.
			this.boostStep = boostStep;
			currentBoost = GetBoost(this.boostStep);	//現在のステップ強化情報
			nextCost = GetNextCost();	//次のステップ強化実施時の必要コスト			
		}
		
		private int GetNextCost()
		{
			// At the top step there is no next entry, so the cost falls to 0.
			Boost up = GetBoost(boostStep + 1);
			if( up != null )
			{
				return up.summon_point;
			}
			return 0;
		}

		//一度召喚したら強化度は戻らないので、，ゲーム終了、スコア報告時に使われる。
		public void ResetStep()
		{
			// Unlike Summon, this sets nextCost back to the step 1 summon price, which needs a
			// step 1 entry in the table.
			boostStep = 1;
			currentBoost = GetBoost(boostStep);
			nextCost = currentBoost.summon_point;
		}
		
		public int GetBoostLevel()
		{
			// Zero-based: step 1 reports level 0.
			return boostStep - 1;
		}

		/// <summary>
		/// stepからBoostを引っ張るみんな固定。
		/// </summary>
		private Boost GetBoost( int step )
		{
			// Returns null when no entry has that step; the stat properties then fall back to an
			// unscaled ratio.
			return boostTable.Find(boost =>
			{
				return boost.step == step;
			});
		}

		/// <summary>
		/// コスト
		/// </summary>
		public int Cost
		{
			get
			{
				// The flat cut comes first, clamped at 0, then the percent cut, and the result is
				// floored. Example: nextCost 33, cut 5 and rate 20 give 28 * 80 / 100 = 22.4,
				// which floors to 22.
				return Mathf.FloorToInt( Mathf.Max(nextCost - costDownValue,0) * (100-costDownRateValue) / 100.0f );
			}
		}
		
		/// <summary>
		/// HP
		/// </summary>
		public int Health
		{
			get
			{
				// The ratio is in 1/10000 units, so 10000 means no change. Example: health 1000
				// with ratio 15000 gives 1500.
				int ratio = 10000;
				if( currentBoost != null )
				{
					ratio = currentBoost.health;
				}
				return Mathf.FloorToInt( parameters.health * ratio /10000.0f );
			}
		}
		
		/// <summary>
		/// 攻撃力
		/// </summary>
		public int Attack
		{
			get
			{
				int ratio = 10000;
				if( currentBoost != null )
				{
					ratio = currentBoost.attack;
				}
				
				// Attack is also multiplied by the series rate from the battle constants. Example:
				// attack 1000, rate 1.1 and ratio 12000 give 1000 * 1.1 * 1.2 = 1320.
				float rate = Singleton<BattleUserState>.Instance.Constant.GetFavoriteSeriesAttackUpRate(riderUnit.series_id);
				return Mathf.FloorToInt( parameters.attack * rate * (ratio /10000.0f) );
			}
		}
		
		/// <summary>
		/// 防御力
		/// </summary>
		public int Defense
		{
			get
			{
				int ratio = 10000;
				if( currentBoost != null )
				{
					ratio = currentBoost.defense;
				}
				return Mathf.FloorToInt( parameters.defense * ratio /10000.0f );
			}
		}

		/// <summary>
		/// インターバル攻撃時間
		/// </summary>
		public int AttackCoolTime
		{
			get 
			{
				return parameters.attack_cool_time; 
			} 
		}
		
		/// <summary>
		/// インターバル防御時間
		/// </summary>
		public int DefenseCoolTime
		{
			get 
			{
				return parameters.defense_cool_time; 
			} 
		}
		
		/// <summary>
		/// 移動速度
		/// </summary>
		public int MoveSpeed
		{
			get 
			{
				return parameters.move_speed; 
			} 
		}

		/// <summary>
		/// クリティカル率
		/// </summary>
		public int CriticalRate
		{
			get 
			{
				return parameters.critical_rate; 
			} 
		}

		/// <summary>
		/// 攻撃時の付加ダメージ数
		/// </summary>
		public int ConcurrentAttack
		{
			get 
			{
				return parameters.concurrent_attack; 
			} 
		}

		/// <summary>
		/// ユニットマスターID
		/// </summary>
		public long UnitID
		{
			get
			{
				return riderUnit.id;	
			}
		}
		
		/// <summary>
		/// ユニット
		/// </summary>
		public App.Model.Unit Unit
		{
			get
			{
				return riderUnit;	
			}
		}
		
		/// <summary>
		/// 再召喚までのクールタイム
		/// </summary>
		public float RevivalCoolTime
		{
			get
			{
				// The unit's value is divided by 1000 here, so 5000 becomes 5.0.
				return ((float)riderUnit.RevivalCoolTime())/1000.0f;	
			}
		}

		/// <summary>
		/// 召喚コスト
		/// </summary>
		public int InitialSummonCost
		{
			get
			{
				// Only the flat cut applies here, not the percent rate that Cost uses. Example: 30
				// with a cut of 5 gives 25.
				return Mathf.Max( initialCost - costDownValue, 0 );	
			}
		}
		
		/// <summary>
		/// 必殺技
		/// </summary>
		public SpecialSkill SpecialSkill
		{
			get
			{
				return skill;	
			}
		}

		/// <summary>
		/// 必殺技進化
		/// </summary>
		public SpecialSkill SpecialSkillEvolution
		{
			get
			{
				return skillEvolution;
			}
		}

		/// <summary>
		/// 戦闘中断復帰
		/// </summary>
		public bool Read(BattleSaveData data)
		{
			// Looks up the entry that Write stored under this unit id.
			BattleSaveData.CharacterInfo info = data.charInfoList.Find(item => 
			{ 
				return item.unitId == UnitID; 
			}	
			);
			if( info == null )
			{
				Debug.LogError("character info is not found.");	
				return false;
			}
			SetBoostStep( info.boostStep);
			
			return true;
		}
		
		public bool Write(BattleSaveData data)
		{
			// Only the boost step is saved.
			data.SetCharacterBoostStep(UnitID, boostStep );
			return true;
		}
		
		/// <summary>
		/// Each stat is the master value plus the growth value for the given level, with dliver
		/// bonuses added last.
		/// </summary>
		private class GrowthedParameters
		{
			private readonly App.Model.Unit	unit;
			private readonly int			level;
			
			public readonly int		exp;
			public readonly int		health;
			public readonly int		attack;
			public readonly int		defense;
			public readonly int		attack_cool_time;
			public readonly int		defense_cool_time;
			public readonly int		move_speed;
			public readonly int		critical_rate;
			public readonly int		concurrent_attack;

			public GrowthedParameters(App.Model.Unit unit, int level, DliverGrowth dliver)
			{
				this.unit = unit;
				this.level = level;
				this.exp = GetValue( unit.exp_growth_id );
				this.health = unit.health + GetValue( unit.health_growth_id );
				this.attack = unit.attack + GetValue( unit.attack_growth_id );
				this.defense = unit.defense + GetValue( unit.defense_growth_id ); 
				// Growth lowers cool times instead of raising them, and the result is clamped so
				// it never goes below 0.
				this.attack_cool_time = Mathf.Max( unit.attack_cool_time - GetValue( unit.attack_cool_time_growth_id ),0) ;
				this.defense_cool_time = Mathf.Max( unit.defense_cool_time - GetValue( unit.defense_cool_time_growth_id ), 0);
				this.move_speed = unit.move_speed + 1700 + GetValue(unit.move_speed_growth_id);
				this.critical_rate = unit.critical_rate + GetValue(unit.critical_rate_growth_id);
				this.concurrent_attack = unit.concurrent_attack + GetValue(unit.concurrent_attack_growth_id);
				
				// ディライバー ステータスアップ
				if( dliver != null )
				{
					// Dliver bonuses apply only to health, attack and move speed.
					this.health += dliver.health;
					this.attack += dliver.attack;
					this.move_speed += dliver.speed;
				}
			}

			private int GetValue( long id )
			{
				List<Growth> growths = App.Data.Growth.GetByKey(id);
				// Picks the growth row for this level; a level with no row adds 0.
				Growth g = growths.Find( (Growth obj) => obj.level == level );
				if( g != null )
					return g.value;
				return 0;
			}

			public override string ToString()
			{
				return 
					"[" + unit.id + "/" + unit.name + "]" +
					"HP " + health + "(" + unit.health + ")" + 
					"ATK " + attack + "(" + unit.attack + ")" + 
					"DEF " + defense + "(" + unit.defense + ")" + 
					"ACT " + attack_cool_time + "(" + unit.attack_cool_time + ")" + 
					"DCT " + defense_cool_time + "(" + unit.defense_cool_time + ")" + 
					"MOV " + move_speed + "(" + unit.move_speed + ")" + 
					"CRT " + critical_rate + "(" + unit.critical_rate + ")" +
					"COA" + concurrent_attack + "(" + unit.concurrent_attack + ")";
			}
		}

		public string GetDebugInfo()
		{
			// Writes one line of stats, then one line for each emblem ability detail.
			string str = this.parameters.ToString() + "\n";
			foreach( AbilityDetail detail in emblemAbilityDetails )
			{
				str += "- Emblem Ability : " + detail.id + " level : " + detail.level + "\n";
			}
			return str;
		}
	}
}
