using System;
using System.Collections.Generic;
using UnityEngine;
using App.Model;

namespace BattleScene.Logic
{
	/// <summary>
	/// Spawns a round's enemies from its RoundUnits by their spawn conditions, keeps the round's
	/// enemy counts in BattleUserState, and raises OnEvent once every boss or every enemy of the
	/// round has been defeated.
	/// </summary>
	public class EnemyCharacterCreator
	{
		public enum EventType
		{
			AllBossDefeated,
			AllEnemiesDefeated,
		}

		public event Action<EventType> OnEvent;

		private class SpawnInfo
		{
			public readonly RoundUnit unit;
			public EnemyCharacter enemy;
			public float appearedTime = -1f;
			public float defeatedTime = -1f;

			public SpawnInfo(RoundUnit unit)
			{
				this.unit = unit;
			}

			public bool IsSpawned { get { return enemy != null; } }
			public bool IsDefeated { get { return defeatedTime >= 0f; } }
		}

		private readonly List<SpawnInfo> spawnList = new List<SpawnInfo>();
		private float roundTime;
		private bool isAllBossDefeatedNotified;
		private bool isAllEnemiesDefeatedNotified;

		/// <summary>
		/// Sets up the round: the enemy counts are stored and the units that appear at the start
		/// are spawned at once.
		/// </summary>
		public void Initialize(Round round, float offsetTime)
		{
			spawnList.Clear();
			roundTime = 0f;
			isAllBossDefeatedNotified = false;
			isAllEnemiesDefeatedNotified = false;

			var userState = Singleton<BattleUserState>.Instance;
			int lesser = 0;
			int bossAndRival = 0;
			if (round.round_units != null)
			{
				foreach (var unit in round.round_units)
				{
					if (unit == null)
					{
						continue;
					}
					spawnList.Add(new SpawnInfo(unit));
					if (unit.IsLesser())
					{
						lesser++;
					}
					else if ((unit.IsBoss() && !unit.IsSecretBoss()) || unit.IsRival())
					{
						bossAndRival++;
					}
				}
			}
			userState.LesserEnemy = lesser;
			userState.BossAndRivalEnemy = bossAndRival;
			userState.NotAppearanceRivalEnemy = 0;
			userState.NotAppearanceSecretBossEnemy = 0;

			var radar = GetRadar();
			if (radar != null && round.round_units != null)
			{
				radar.SetRoundData(new List<RoundUnit>(round.round_units));
			}

			SpawnReadyUnits();
		}

		public void Update(float elapsedTime)
		{
			roundTime += elapsedTime;
			SpawnReadyUnits();
		}

		/// <summary>
		/// Enemies still standing at a round clear retreat; units not yet spawned never appear.
		/// </summary>
		public void OnRoundClear()
		{
			foreach (var info in spawnList)
			{
				if (info.IsSpawned && !info.enemy.IsDefeat())
				{
					info.enemy.SetRetreat();
				}
			}
		}

		/// <summary>
		/// On a continue the standing enemies are pushed back by the configured length.
		/// </summary>
		public void ResetOnContinue()
		{
			float length = Singleton<BattleUserState>.Instance.Constant.GetContinueKnockBackLength();
			foreach (var info in spawnList)
			{
				if (info.IsSpawned && !info.enemy.IsDefeat())
				{
					var pos = info.enemy.GetPos();
					info.enemy.SetPos(new Vector2(pos.x + length, pos.y), true);
				}
			}
		}

		public void Release()
		{
			OnEvent = null;
			spawnList.Clear();
		}

		/// <summary>
		/// True when obj is the enemy base spawned by this round.
		/// </summary>
		public bool IsCarrier(BattleObject obj)
		{
			return spawnList.Exists(info => info.IsSpawned && object.ReferenceEquals(info.enemy, obj) && info.unit.IsCarry());
		}

		private void SpawnReadyUnits()
		{
			// A spawn can make another unit ready (TimeSinceAppear with 0 seconds), so the list is
			// scanned until nothing more appears.
			bool spawned = true;
			while (spawned)
			{
				spawned = false;
				foreach (var info in spawnList)
				{
					if (!info.IsSpawned && IsSpawnable(info.unit))
					{
						Spawn(info);
						spawned = true;
					}
				}
			}
		}

		private bool IsSpawnable(RoundUnit unit)
		{
			switch ((RoundUnit.SpawnCondition)unit.spawn_condition)
			{
				case RoundUnit.SpawnCondition.Position:
					return true;

				case RoundUnit.SpawnCondition.Time:
					return roundTime >= unit.spawn_value;

				case RoundUnit.SpawnCondition.Defeat:
					return FindBySeq(unit.spawn_value).Exists(info => info.IsDefeated);

				case RoundUnit.SpawnCondition.TimeSinceAppear:
					return FindBySeq(unit.spawn_value).Exists(info => info.IsSpawned && roundTime - info.appearedTime >= unit.spawn_value_2);

				case RoundUnit.SpawnCondition.TimeSinceDefeat:
					return FindBySeq(unit.spawn_value).Exists(info => info.IsDefeated && roundTime - info.defeatedTime >= unit.spawn_value_2);

				default:
					return false;
			}
		}

		private List<SpawnInfo> FindBySeq(long seq)
		{
			return spawnList.FindAll(info => info.unit.round_unit_seq == seq);
		}

		private void Spawn(SpawnInfo info)
		{
			var unit = info.unit;
			var indexes = new BattleIndexes(unit.horizontal_position, unit.vertical_position);
			var enemy = EnemyCharacter.Create(unit, indexes);
			info.enemy = enemy;
			info.appearedTime = roundTime;

			if (unit.IsSecretBoss())
			{
				Singleton<BattleUserState>.Instance.BossAndRivalEnemy++;
			}

			enemy.OnDefeatEvent += (BattleObject obj) =>
			{
				info.defeatedTime = roundTime;
				CheckDefeated();
			};

			var radar = GetRadar();
			if (radar != null)
			{
				radar.RemoveScheduledEnemyUnit(unit);
				radar.AddCurrentEnemyCharacter(enemy);
				enemy.OnPostDefeatEvent += (BattleObject obj) =>
				{
					var r = GetRadar();
					if (r != null)
					{
						r.RemoveCurrentEnemyCharacter(enemy);
					}
				};
			}
		}

		private static UIBattleRadar GetRadar()
		{
			var footer = Singleton<BattleScene.UI.BattleUIManager>.Instance.FooterModule;
			return footer != null ? footer.GetUIBattleRadar() : null;
		}

		private void CheckDefeated()
		{
			var bosses = spawnList.FindAll(info => info.unit.IsBoss() || info.unit.IsRival());
			if (!isAllBossDefeatedNotified && bosses.Count > 0 && bosses.TrueForAll(info => info.IsDefeated))
			{
				isAllBossDefeatedNotified = true;
				Notify(EventType.AllBossDefeated);
			}

			var enemies = spawnList.FindAll(info => !info.unit.IsCarry());
			if (!isAllEnemiesDefeatedNotified && enemies.TrueForAll(info => info.IsDefeated))
			{
				isAllEnemiesDefeatedNotified = true;
				Notify(EventType.AllEnemiesDefeated);
			}
		}

		private void Notify(EventType type)
		{
			if (OnEvent != null)
			{
				OnEvent(type);
			}
		}
	}
}
