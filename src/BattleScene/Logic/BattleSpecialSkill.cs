/*
 * Runs a special skill that may own a chain skill and an evolution skill, both built in the
 * constructor through the creator delegate; Initilize, Release and FixedTarget are passed on to
 * both. Availability and target pre-calculation walk down the chain, and when
 * ChainSpecialSkillPreTarget is Chain the chain's answer replaces this skill's own. ExecuteSkill
 * marks which child skills can fire, fixes targets and plays an effect. When the effect finishes,
 * it hands a deferred action to the caller's callback; that action spends summon points, applies
 * this skill, then applies the marked child skills. A nested rate provider reports the share of
 * the configured summon cost that was actually spent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BattleScene.UI;

namespace BattleScene.Logic
{
	// 特殊技
	public class BattleSpecialSkill : BattleStateRateManager.IBattleStateRateOwner
	{
		// 分類
		public enum SetupTargetType
		{
			Leader,			// 主人公セット
			Supporter,		// サポータセット
			Frined,			// フレンドセット
			Target,			// ターゲットのキャラ毎についての特殊技（実行されないです）.
		}

		// チャージに入れるゲージ量
		private class ConsumedRideEnergyRateProvider : BattleStateRateManager.IBattleStateRateProvider
		{
			/// <summary>
			/// The skill whose spent summon points are reported; each skill creates its own
			/// provider in Initilize.
			/// </summary>
			private BattleSpecialSkill adaptee;

			// 生成.
			public ConsumedRideEnergyRateProvider( BattleSpecialSkill adaptee )
			{
				this.adaptee = adaptee;
			}

			// 初期化.
			public void Initilize()
			{
				Singleton<BattleStateRateManager>.Instance.RegisterProvider( this );
			}

			// 解放.
			public void Release()
			{
				// CachedInstance is checked so that releasing during teardown does not create a
				// manager just to unregister from it.
				if (null != Singleton<BattleStateRateManager>.CachedInstance)
				{
					Singleton<BattleStateRateManager>.CachedInstance.UnregisterProvider( this );
				}
			}

			// 有効なレート情報であるか.
			public bool IsAvailable( App.Model.BattleStateRate rate, BattleStateRateManager.IBattleStateRateOwner owner )
			{
				// Only type 2 rates whose owner is this exact skill instance are answered by this
				// provider; rates owned by chain or evolution skills go to their own providers.
				if (object.ReferenceEquals( owner, adaptee ) && rate.type == 2)
				{
					return true;
				}

				return false;
			}

			// 基準の割合値を取得する.
			public float GetBaseRate( int filter_type, long filter_value )
			{
				// 全ての召喚ポイント(0～1)
				// 特殊技消費ポイントが9999以上の時は必殺ゲージを最大値にして計算する
				float random = ( adaptee.skill.consumed_summon_point == ConsumeAllSummonPoint ) ? Singleton<BattleUserState>.Instance.SummonCostMax : adaptee.skill.consumed_summon_point;
				// Share of the cost that was actually spent: configured 50 and spent 40 gives 0.8;
				// configured 9999 with SummonCostMax 100 and spent 100 gives 1.0.
				return (adaptee.consumedSummonPoint / random);
			}
		}

		//---------------------------

		private ConsumedRideEnergyRateProvider consumedRideEnergyRateProvider;

		/// <summary>
		/// A configured cost equal to this value means the skill spends the whole gauge, so
		/// GetBaseRate divides by SummonCostMax instead.
		/// </summary>
		private const int ConsumeAllSummonPoint = 9999;

		/// <summary>
		/// One list per skill, cleared and refilled by UpdateAreaTargets and read by OnIsAvailable,
		/// OnPreCalcTarget and OnExecute, so it must be refreshed before those run.
		/// </summary>
		protected List<Character> areaTargetCache = new List<Character>(); // 発動できるかどうかの事前判定

		// このスキルにアクセスする.
		protected readonly App.Model.SpecialSkill skill;
		protected readonly Character character;

		// 消費した召喚ポイント.
		protected int consumedSummonPoint = 0;

		private Action<Action> execCallback;
		private Queue<UserCharacter> subCharQueue;

		/// <summary>
		/// Child skills built from the same creator; either one can be null, and a chain skill can
		/// own its own chain, which forms a linked list.
		/// </summary>
		private BattleSpecialSkill chainBattleSkill;
		private BattleSpecialSkill evolutionBattleSkill;
		/// <summary>
		/// Set during ExecuteSkill when the child could fire and cleared once its effect is
		/// applied, so that the deferred action applies only the children that were available at
		/// launch time.
		/// </summary>
		private bool isChainBattleSkillExecuted;
		private bool isEvolutionBattleSkillExecuted;


		// 生成.
		protected BattleSpecialSkill(Character character, App.Model.SpecialSkill specialSkill, App.Model.SpecialSkill specialSkillEvolution, Func<App.Model.SpecialSkill, BattleSpecialSkill> battleSkillCreator)
		{
			this.character = character;
			this.skill = specialSkill;

			// The chain skill is looked up from master data by id and level; when no row is found,
			// this skill has no chain.
			var chainSkill = App.Data.SpecialSkill.GetByIDAndLevel( this.skill.chain_special_skill_id, this.skill.chain_special_skill_level );
			if ( null != chainSkill )
			{
				this.chainBattleSkill = battleSkillCreator( chainSkill );
			}

			if ( null != specialSkillEvolution )
			{
				this.evolutionBattleSkill = battleSkillCreator( specialSkillEvolution );
			}
		}

		// 初期化.
		public void Initilize()
		{
			// The provider is registered before the subclass and child skills initialise, and
			// Release undoes the steps in the same order.
			this.consumedRideEnergyRateProvider = new ConsumedRideEnergyRateProvider( this );
			this.consumedRideEnergyRateProvider.Initilize();

			OnInitilize();
		}

		// 初期化.
		protected virtual void OnInitilize()
		{
			if (null != this.chainBattleSkill)
			{
				this.chainBattleSkill.Initilize();
			}

			if ( null != this.evolutionBattleSkill )
			{
				this.evolutionBattleSkill.Initilize();
			}

		}

		// 解放.
		public void Release()
		{
			this.consumedRideEnergyRateProvider.Release();
			this.consumedRideEnergyRateProvider = null;

			OnRelease();
		}

		// 解放.
		protected virtual void OnRelease()
		{
			if( null != this.chainBattleSkill )
			{
				this.chainBattleSkill.Release();
			}

			if( null != this.evolutionBattleSkill )
			{
				this.evolutionBattleSkill.Release();
			}
		}


		// 発動できるか.
		protected bool IsAvailableSelf()
		{
			// Refreshes the target list first, so availability is always judged against the
			// current area targets.
			this.UpdateAreaTargets();

			return OnIsAvailable( this.areaTargetCache );
		}

		// 発動できるか.
		public bool IsAvailable()
		{
			bool result = IsAvailableSelf();

			if( null != this.chainBattleSkill )
			{
				// The chain skill is always asked, even when its result is not used, because that
				// call also refreshes the chain's target cache.
				bool bChain = this.chainBattleSkill.IsAvailable();
				if( App.Model.SpecialSkill.PreCalcFindTarget.Chain == this.skill.ChainSpecialSkillPreTarget )
				{
					result = bChain;
				}
			}

			return result;
		}

		// ターゲットの更新
		protected virtual void UpdateAreaTargets()
		{
			this.areaTargetCache.Clear();
		}

		// 発動できるか
		protected virtual bool OnIsAvailable( List<Character> areaTargets )
		{
			return false;
		}

		// ターゲットの事前計算
		protected List<BattleObject> PreCalcTargetSelf()
		{
			return OnPreCalcTarget( this.areaTargetCache );
		}

		// ターゲットの事前計算
		public List<BattleObject> PreCalcTarget()
		{
			// Works like IsAvailable: in Chain mode the chain's targets replace this skill's own,
			// and otherwise the chain is still pre-calculated for its side effects.
			List<BattleObject> result = PreCalcTargetSelf();
			
			if( null != this.chainBattleSkill )
			{
				List<BattleObject> targetChain = this.chainBattleSkill.PreCalcTarget();
				if( App.Model.SpecialSkill.PreCalcFindTarget.Chain == this.skill.ChainSpecialSkillPreTarget )
				{
					result = targetChain;
				}
			}

			return result;
		}

		// ターゲットの事前計算
		protected virtual List<BattleObject> OnPreCalcTarget( List<Character> areaTargets )
		{
			return null;
		}

		// スキルのタイプを取得する.
		public App.Model.SpecialSkill.SpecialSkillType Type { get { return (App.Model.SpecialSkill.SpecialSkillType)this.skill.special_skill_type; } }

		// 対象の取得
		public List<BattleObject> GetTargetList( App.Model.SpecialSkill.SpecialSkillType type, List<BattleObject> targetList = null )
		{
			// One list is shared across the whole chain; each skill whose type matches adds its
			// cached targets, and the walk continues down the chain whether or not the type
			// matched.
			if( null == targetList )
			{
				targetList = new List<BattleObject>();
			}

			if( (int)type == this.skill.special_skill_type )
			{
				List<BattleObject> targetCache = GetTargetCache();
				if( null != targetCache )
				{
					// In Chain mode, this skill's targets go ahead of targets already collected. The
					// chain is then appended after them.
					if( App.Model.SpecialSkill.PreCalcFindTarget.Chain == this.skill.ChainSpecialSkillPreTarget && 0 < targetList.Count )
					{
						targetList.InsertRange( 0, targetCache );
					}
					else
					{
						targetList.AddRange( targetCache );
					}
				}
			}

			if( null != this.chainBattleSkill )
			{
				this.chainBattleSkill.GetTargetList( type, targetList );
			}

			return targetList;
		}

		// ターゲットのキャッシュの取得
		protected virtual List<BattleObject> GetTargetCache()
		{
			return null;
		}

		// 対象を確定させる.
		protected virtual void FixedTarget()
		{
			if (null != this.chainBattleSkill)
			{
				this.chainBattleSkill.FixedTarget();
			}

			if (null != this.evolutionBattleSkill)
			{
				this.evolutionBattleSkill.FixedTarget();
			}
		}

		// ターゲットが非表示であるか
		public bool IsHiddenTarget()
		{
			return OnIsHiddenTarget();
		}

		// ターゲットが非表示であるか
		public virtual bool OnIsHiddenTarget()
		{
			return false;
		}

		// 特殊技を発動する.
		public void ExecuteSkill( IBattleSpecialSkillContext context, Action<Action> execCallback )
		{
			// The children must be marked before FixedTarget and the effect run, because
			// IsAvailableSelf refreshes the target caches that their later OnExecute reads.
			this.ExecuteChainSkill();
			this.ExecuteSkillEvolution();

			this.FixedTarget();

			var e = context.CreateEffect();
			DoExecute( e );

			// Supporter characters are set up before the effect starts playing.
			Character[] subs = context.GetSubCharacters();
			if (null != subs && 0 < subs.Length)
			{
				for (int i = 0; i < subs.Length; ++i)
				{
					subs[i].SetupSpecialSkill( SetupTargetType.Supporter );
				}
			}

			// Stored here and read once the effect finishes; if it is null, the skill never spends
			// points or applies its effect.
			this.execCallback = execCallback;
			e.Play( context, OnExecuteCallback );
		}

		/// <summary>
		/// Executes the chain skill.
		/// </summary>
		private void ExecuteChainSkill()
		{
			if( null != this.chainBattleSkill )
			{
				// IsAvailableSelf also refreshes this child's area targets, which are used later
				// when it executes.
				if (this.chainBattleSkill.IsAvailableSelf())
				{
					this.isChainBattleSkillExecuted = true;
				}

				// Recurses down the chain, so every chain skill that can fire is marked at launch
				// time.
				this.chainBattleSkill.ExecuteChainSkill();
			}
		}

		/// <summary>
		/// Executes the skill evolution.
		/// </summary>
		private void ExecuteSkillEvolution()
		{
			if (null != this.evolutionBattleSkill)
			{
				if (this.evolutionBattleSkill.IsAvailableSelf())
				{
					this.isEvolutionBattleSkillExecuted = true;
				}

				// Marks the evolution skill's own chain, through ExecuteChainSkill; the evolution
				// skill's own evolution is not visited.
				this.evolutionBattleSkill.ExecuteChainSkill();
			}
		}

		/// <summary>
		/// Executes the chain skill.
		/// </summary>
		/// <param name="chainEffObjCtrl">Chain eff object ctrl.</param>
		private void OnExecuteChainSkill(EffectObjectController chainEffObjCtrl)
		{
			// Applies each marked skill down the chain in order, spending its points before its
			// effect; every skill shares the same effect controller.
			if( null != this.chainBattleSkill )
			{
				if (this.isChainBattleSkillExecuted)
				{
					// 必殺ゲージの消費
					this.chainBattleSkill.ConsumeSummonPoint();

					// 効果の発動
					this.chainBattleSkill.OnExecute( this.chainBattleSkill.areaTargetCache, chainEffObjCtrl );

					this.isChainBattleSkillExecuted = false;
				}

				this.chainBattleSkill.OnExecuteChainSkill( chainEffObjCtrl );
			}
		}

		/// <summary>
		/// Executes the skill evolution.
		/// </summary>
		/// <param name="effObjCtrl">Eff object ctrl.</param>
		private void OnExecuteSkillEvolution(EffectObjectController effObjCtrl)
		{
			// Handles the evolution skill the same way as a chain link, then follows the evolution
			// skill's own chain.
			if (null != this.evolutionBattleSkill)
			{
				if (this.isEvolutionBattleSkillExecuted)
				{
					// 必殺ゲージの消費
					this.evolutionBattleSkill.ConsumeSummonPoint();

					// 効果の発動
					this.evolutionBattleSkill.OnExecute(this.evolutionBattleSkill.areaTargetCache, effObjCtrl);

					this.isEvolutionBattleSkillExecuted = false;
				}

				this.evolutionBattleSkill.OnExecuteChainSkill(effObjCtrl);
			}
		}

		// 特殊技を実行した後に呼びたい処理を持つ
		private void OnExecuteCallback(EffectObjectController damageEffect)
		{
			if( null != this.execCallback )
			{
				// Captures the list itself, not a copy, so any UpdateAreaTargets that runs before
				// the deferred action changes the targets it uses.
				List<Character> areaTargetsCache = this.areaTargetCache;

				// The caller decides when the action runs; the action applies this skill first,
				// then its chain, then its evolution.
				this.execCallback( delegate()
				{
					this.ConsumeSummonPoint();

					this.OnExecute( areaTargetsCache, damageEffect );

					// The extra attacks get a controller with no effect object, not the damage
					// effect that was played.
					var ec = new EffectObjectController( null );

					// エクストラアタック
					this.OnExecuteChainSkill( ec );


					this.OnExecuteSkillEvolution( ec );
				} );
			}
		}

		// 召喚ポイントの消費.
		private void ConsumeSummonPoint()
		{
			// 召喚ポイントを消費しない特殊技
			// 特殊技による召喚ポイント消費増加レートが適応されなくなる.
			if( 0 == this.skill.consumed_summon_point )
			{
				return;
			}

			// Reset before the request, so a failed Consume leaves 0 and GetBaseRate then reports
			// a rate of 0.
			this.consumedSummonPoint = 0;

			var request = new BattleConsumeManager.ConsumeRequest();
			request.Type = BattleConsumeManager.ConsumeType.SummonPoint;
			request.Value.SummonPoint = this.skill.consumed_summon_point;

			BattleConsumeManager.ConsumeResponse response;
			if (Singleton<BattleConsumeManager>.Instance.Consume( request, out response ) )
			{
				this.consumedSummonPoint = response.Value.SummonPoint;
			}
		}

		// 発動する（※方法のみの書換え．引数などは上のメソッドと同じ）
		protected virtual void DoExecute(BattleEffectSpecialBase effectSpecial )
		{
		}

		protected virtual void OnExecute( List<Character> areaTargets, EffectObjectController damageEffect )
		{
		}

		#region 型定義

		/// <summary>
		/// Groups a set of battle indexes with a priority value.
		/// </summary>
		public class SpecialSkillArea
		{
			public readonly BattleIndexes[] indexes;
			public readonly int priority;

			public SpecialSkillArea( BattleIndexes[] indexes, int priority )
			{
				this.indexes = indexes;
				this.priority = priority;
			}
		}

		#endregion
	}
}
