/*
 * Keeps, for each enemy character, a list of strategy objects built from the current round's
 * enemy_strategies entries whose id matches that enemy's strategy id. Add builds the list once per
 * enemy, UpdateStrategies passes elapsed time to each strategy, and Remove and Release call
 * Release on each strategy before dropping it. An enemy with no matching entries, or with more
 * than the cap, is never registered, so the other methods ignore it.
 */
using System;
using System.Collections.Generic;
using App.Model;
using UnityEngine;
using UnityEngine.Assertions;

namespace BattleScene.Logic
{
	public class BattleEnemyStrategyManager : Singleton<BattleEnemyStrategyManager>
	{
		/// <summary>
		/// Cap on matching entries per enemy; with ten matches Add logs an error and registers
		/// nothing.
		/// </summary>
		private const int MaxStrategiyCount = 9;
		private Dictionary<EnemyCharacter, List<BattleEnemyStrategy>> dicBattleEnemyStrategies = new Dictionary<EnemyCharacter, List<BattleEnemyStrategy>>();

		/// <summary>
		/// 敵キャラを登録
		/// </summary>
		public void Add(EnemyCharacter enemy)
		{
			var round = Singleton<BattleUserState>.Instance.CurrentRound;
			if( (round.enemy_strategies == null) || (round.enemy_strategies.Length == 0) )
			{
				return;	// 登録しているスキルがない場合は何もしない
			}

			// すでに登録されている場合は何もしない
			if( dicBattleEnemyStrategies.ContainsKey( enemy ) )
			{
				// A second Add for the same enemy keeps the first list and does not rebuild it
				// from the round.
				return;
			}

			// 存在するかチェック
			var find = Array.FindAll(round.enemy_strategies, strategy => strategy.id == enemy.GetEnemyStrategyId() );
			if( find.Length > MaxStrategiyCount )
			{
				Debug.LogErrorFormat( "strategy[" + enemy.GetEnemyStrategyId() + "] count is too much! Max[" + MaxStrategiyCount + "] Count[" + find.Length + "]" );
				return;
			}
			// With zero matches no key is added, so later UpdateStrategies and Remove calls for
			// this enemy do nothing.
			if( find.Length > 0)
			{
				List<BattleEnemyStrategy> listStrategy = new List<BattleEnemyStrategy>();

				// 同じ敵が設定したスキルをセット
				foreach (var strategy in find)
				{
					BattleEnemyStrategy battleEnemyStrategy = new BattleEnemyStrategy( enemy, strategy );
					listStrategy.Add( battleEnemyStrategy );
				}

				// リストに登録する
				dicBattleEnemyStrategies.Add( enemy, listStrategy );
			}
		}

		/// <summary>
		/// 敵キャラを削除
		/// </summary>
		public void Remove(EnemyCharacter enemy)
		{
			if( dicBattleEnemyStrategies.ContainsKey( enemy ) == false )
			{
				return;	// 登録対象のキャラではない
			}

			foreach (var strategy in dicBattleEnemyStrategies[enemy])
			{
				// Each strategy is released before the list is cleared and the key removed, so
				// none is dropped unreleased.
				strategy.Release();
			}
			dicBattleEnemyStrategies[enemy].Clear();
			dicBattleEnemyStrategies.Remove( enemy );
		}

		/// <summary>
		/// スキルの更新
		/// </summary>
		public void UpdateStrategies(EnemyCharacter enemy, float elapsedTime)
		{
			if( dicBattleEnemyStrategies.ContainsKey( enemy ) == false )
			{
				return;	// 登録対象のキャラではない
			}

			foreach (var strategy in dicBattleEnemyStrategies[enemy])
			{
				strategy.Update( elapsedTime );
			}
		}

		/// <summary>
		/// 解放処理
		/// </summary>
		public void Release()
		{
			// Releases and clears every registered enemy's strategies, leaving the manager empty
			// for new Add calls.
			foreach (var strategyList in dicBattleEnemyStrategies.Values)
			{
				foreach (var strategy in strategyList)
				{
					strategy.Release();
				}
				strategyList.Clear();
			}
			dicBattleEnemyStrategies.Clear();
		}

	}

}
