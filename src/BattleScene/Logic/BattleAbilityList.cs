/*
 * Keeps every battle ability that has been registered, tracks which activation conditions each one
 * currently meets, and turns fully satisfied abilities into per-target effect instances.
 * AddAbility files an ability under its primary and additional condition types and wires HP
 * listeners or immediate permits. Defeats, HP changes and the public Activate/Deactivate/Cumulate
 * calls then flip per-condition flags through PermitActivateAbility and DeactivateAbility. Once
 * all flags are on, instances are queued in reserveList, and CheckAbilities later activates them
 * into instanceMap or terminates them. Abilities removed while instances still use them are parked
 * as zombe abilities until no instance refers to them, and Read/Write move the whole state through
 * BattleSaveData.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using App;
using App.Model;
using ConditionType = App.Model.AbilityDetail.ConditionType;
using TermType = App.Model.AbilityDetail.TermType;
using TargetType = App.Model.AbilityDetail.TargetType;
using BufType = App.Model.AbilityDetail.BufType;
using BattleStyle = App.Model.Unit.BattleStyle;
using BattleRange = App.Model.Unit.BattleRange;

namespace BattleScene.Logic
{
	/**
	 * 能力リストクラス.
	 */
	public class BattleAbilityList : Singleton<BattleAbilityList>, IBattleSaveDataReadWriter
	{
		/// <summary>
		/// Maps the stored cumulative value of a condition to its new value; the defeat handlers
		/// pass currentValue + 1.
		/// </summary>
		public delegate int CumulateConditionFunc(int currentValue);

		/// <summary>
		/// Abilities keyed by their primary condition type (condition number 0); FindAbilityByUKey,
		/// Read and Write walk only this map because every registered ability appears here.
		/// </summary>
		private Dictionary<ConditionType, List<BattleAbility>> conditionMap;
		/// <summary>
		/// Abilities keyed by their additional condition type (condition number 1).
		/// </summary>
		private Dictionary<ConditionType, List<BattleAbility>> additionalConditionMap;

		/// <summary>
		/// Instances created but not yet activated; CheckAbilities drains this list, and recursive
		/// calls pick up anything added while it runs.
		/// </summary>
		private List<BattleAbilityInstance> reserveList;
		/// <summary>
		/// Activated instances grouped by their source ability's term type; GetReferenceCount looks
		/// only in the list for the ability's own term type.
		/// </summary>
		private Dictionary<TermType, List<BattleAbilityInstance>> instanceMap;

		/// <summary>
		/// Abilities that lost their owner through RemoveAbility but are still the source of live
		/// instances; AddAbility can revive one whose key matches.
		/// </summary>
		private List<BattleAbility> zombeAbilityList;

		/// <summary>
		/// Instances waiting for Terminate; filled by CheckAbilities and RemoveInstancesByCharacter
		/// and emptied before terminating.
		/// </summary>
		private List<BattleAbilityInstance> termList;

		/// <summary>
		/// One token object per registration of an ability; HP listeners capture the token they
		/// were created with and do nothing once RemoveAbility drops it or AddAbility replaces it.
		/// </summary>
		private Dictionary<BattleAbility, object> hpListenerTokens = new Dictionary<BattleAbility, object>();

		/// <summary>
		/// Set in Initialize when an aborted save file exists, so CheckAbilities does nothing until
		/// Read has restored state and cleared it.
		/// </summary>
		private bool bResumeOnFile = false;

		// 範囲対象.
		private enum ForEachTarget : int
		{
			/// <summary>
			/// The ability's own character must be the given character.
			/// </summary>
			Self,
			/// <summary>
			/// Every ability matches; the given character is not read.
			/// </summary>
			All,
			/// <summary>
			/// The ability's character must share the given character's tag.
			/// </summary>
			Member,
			/// <summary>
			/// The ability's character must have a different tag from the given character.
			/// </summary>
			Enemy,
		}

		/**
		 * コンストラクタ.
		 */
		public BattleAbilityList() : base()
		{
			conditionMap = new Dictionary<ConditionType, List<BattleAbility>>();
			additionalConditionMap = new Dictionary<ConditionType, List<BattleAbility>>();
			instanceMap = new Dictionary<TermType, List<BattleAbilityInstance>>();
			reserveList = new List<BattleAbilityInstance>();
			termList = new List<BattleAbilityInstance>();
			zombeAbilityList = new List<BattleAbility>();
		}


		/// <summary>
		/// Condition number 0 selects the primary map; any other number, not only 1, selects the
		/// additional map.
		/// </summary>
		private Dictionary<ConditionType, List<BattleAbility>> GetConditionMap(int ConditionNo)
		{
			return ConditionNo == 0 ? conditionMap : additionalConditionMap;
		}

		// 初期化.
		public void Initialize()
		{
			// BattleAbilityList.Readを呼ばせないためにチェックしている
			bResumeOnFile = Singleton<BattleSaveDataController>.Instance.IsAbortedFile();

			// The callback must be removed by Release, which drops every callback this object
			// registered.
			Singleton<BattleConditionNotifier>.Instance.AddStateCallback(
				this,
				BattleConditionNotifier.BattleObjectStateType.ObjectDefeated,
				OnDefeatCharacter);
		}

		// 破棄.
		public void Release()
		{
			Singleton<BattleConditionNotifier>.Instance.RemoveAllCallbacks(this);
		}

		/// <summary>
		/// After this runs, CheckAbilities and the other list walks would dereference null, while
		/// OnDefeatCharacter and NotifyCharacterDefeatToOwner check the maps first.
		/// </summary>
		private void OnDestroy()
		{
			conditionMap = null;
			additionalConditionMap = null;
			reserveList = null;
			instanceMap = null;
			termList = null;
			zombeAbilityList = null;
		}

		/**
		 * 能力の確認.
		 */
		public void CheckAbilities()
		{
			// While an aborted save is pending, activating instances here would happen before Read
			// has restored them.
			if (bResumeOnFile)
			{
				return;
			}

			// コピーを作り、リストを初期化する.
			var tmpReserveList = new List<BattleAbilityInstance>(reserveList);
			// Clearing before Activate means instances reserved during activation land in the
			// emptied field rather than in the list being walked; the recursive call at the end
			// handles them.
			reserveList.Clear();

			// Instances that ended or lost their target before activation go straight to
			// termination and are never activated.
			tmpReserveList.RemoveAll((instance) =>
			{
				if (instance.IsTerminated() || instance.IsTargetLost())
				{
					termList.Add(instance);
					return true;
				}
				return false;
			});

			// リストを走査して有効化する.
			foreach (BattleAbilityInstance instance in tmpReserveList)
			{
				instance.Activate();

				List<BattleAbilityInstance> instanceList = null;
				// Creates the term-type bucket on first use, so instanceMap only holds keys that
				// have been seen.
				if (!instanceMap.ContainsKey(instance.SrcAbility.TermType))
				{
					instanceMap.Add(instance.SrcAbility.TermType, new List<BattleAbilityInstance>());
				}
				instanceList = instanceMap[instance.SrcAbility.TermType];
				instanceList.Add(instance);
			}

			// 解除対象の削除.
			foreach (List<BattleAbilityInstance> instanceList in instanceMap.Values)
			{
				// Activation or earlier steps can end instances already in the map, so every
				// bucket is swept after the new ones are added.
				instanceList.RemoveAll((instance) =>
				{
					if (instance.IsTerminated() || instance.IsTargetLost())
					{
						termList.Add(instance);
						return true;
					}
					return false;
				});
			}

			// コピーを作り、リストを初期化する.
			var tmpTermList = new List<BattleAbilityInstance>(termList);
			// Terminate can reach code that adds to termList again, so the list is copied and
			// cleared first and later additions trigger the recursive pass.
			termList.Clear();

			// リストを走査して焚き付け能力を破棄する.
			if (tmpTermList.Count > 0)
			{
				foreach (BattleAbilityInstance instance in tmpTermList)
				{
					instance.Terminate();
				}

				// A parked ability is dropped only when it reports itself removable and no
				// reserved or active instance still points to it.
				zombeAbilityList.RemoveAll((ability) =>
				{
					return ability.IsRemovableZombeAbility() && GetReferenceCount(ability) == 0;
				});
			}

			// 解除対象、新たに増えた対象がなくなるまでループする.
			if (!reserveList.IsNullOrEmpty() || !termList.IsNullOrEmpty())
			{
				// Repeats until a pass leaves both queues empty; each pass consumes what the
				// previous one queued.
				CheckAbilities();
			}
		}

		/**
		 * 能力を追加する.
		 */
		public BattleAbility AddAbility(BattleAbility.IOwner owner, AbilityDetail abilityDetail, Character character)
		{
			// A matching zombe ability is revived instead of building a new one, so instances that
			// still refer to it stay attached to the same object.
			BattleAbility ability = null;

			// 焚き付け能力リストから捜す.
			string key = BattleAbility.CreateUniqueKey(owner, abilityDetail);
			foreach (BattleAbility zombe in zombeAbilityList)
			{
				if (key == zombe.GetUniqueKeyWithoutZombe())
				{
					// Gives the parked ability its new owner and character before it is
					// re-registered below.
					zombe.RestoreZombeAbility(owner, character);
					ability = zombe;
					break;
				}
			}
			if (ability != null)
			{
				zombeAbilityList.Remove(ability);
			}
			else
			{
				// 見つからなかったので新規作成する.
				ability = new BattleAbility(owner, abilityDetail, character, string.Empty);
			}

			// 能力をリストする.
			Action<int> RegisterCondition = (conditionNo) =>
			{
				// Uses the closure's ability, which is either the revived zombe or the new
				// instance.
				Dictionary<ConditionType, List<BattleAbility>> conditionMap = GetConditionMap(conditionNo);
				if (conditionMap != null)
				{
					ConditionType conditionType = ability.GetConditionType(conditionNo);
					if (!conditionMap.ContainsKey(conditionType))
					{
						conditionMap.Add(conditionType, new List<BattleAbility>());
					}
					conditionMap[conditionType].Add(ability);
				}
			};
			// Each ability is listed in both maps, once under its primary condition type and once
			// under its additional one. When there is no additional condition, that type is Permanent.
			RegisterCondition.Invoke(0);
			// Registration must come before the checkers below, since a Permanent condition can
			// activate at once and the later steps look the ability up through these maps.
			RegisterCondition.Invoke(1);
			
			// 発動条件を設定する
			hpListenerTokens[ability] = new object();
			// For an ability whose two conditions are both Permanent, the first call sets flag 0
			// and the second sets flag 1, which completes the set and activates it immediately.
			SetupConditionChecker(ability, 0);
			SetupConditionChecker(ability, 1);

			return ability;
		}

		/**
		 * 能力を削除する.
		 */
		public void RemoveAbility(Func<BattleAbility, bool> filter = null)
		{
			// 焚き付け対象リスト.
			var zombeList = new List<BattleAbility>();

			// リストを走査して能力を削除する.
			Action<int> RemoveAbility = (conditionNo) =>
			{
				// A null filter matches every ability, so calling RemoveAbility() with no argument
				// clears both maps.
				Dictionary<ConditionType, List<BattleAbility>> conditionMap = GetConditionMap(conditionNo);
				if (conditionMap != null)
				{
					foreach (List<BattleAbility> list in conditionMap.Values)
					{
						if (conditionNo == 0)
						{
							// Abilities are collected from the primary map only; since every
							// registered ability is filed once there, each one is collected once.
							zombeList.AddRange(list.FindAll((obj) => filter == null || filter(obj) == true));
						}
						list.RemoveAll((obj) => filter == null || filter(obj) == true);
					}
				}
			};
			// The primary map is processed first so its matches are collected before both maps
			// drop them.
			RemoveAbility.Invoke(0);
			RemoveAbility.Invoke(1);

			if (zombeList.Count > 0)
			{
				// 解除処理.
				foreach (BattleAbility ability in zombeList)
				{
					// Dropping the token turns the ability's HP listeners into no-ops, because
					// IsHpListenerCurrent no longer finds a match.
					hpListenerTokens.Remove(ability);
					// -1 clears every condition flag and marks the ability inactive, and the call
					// runs CheckAbilities, so ended instances are gone before the reference counts
					// below are taken.
					DeactivateAbility(ability, -1);
				}

				// 焚き付け能力の処理.
				foreach (BattleAbility ability in zombeList)
				{
					// Abilities still referenced by instances are kept as ownerless zombe
					// abilities; the rest are simply no longer held here.
					if (GetReferenceCount(ability) > 0)
					{
						ability.LoseOwner();
						zombeAbilityList.Add(ability);
					}
				}
			}
		}


		/**
		 * キャラの死亡を能力のオーナーに通知する.
		 */
		public void NotifyCharacterDefeatToOwner(Character character)
		{
			if (conditionMap != null)
			{
				// Matches are collected first so that an owner callback that changes the lists
				// does not disturb this enumeration.
				List<BattleAbility> zombeList = new List<BattleAbility>();
				foreach (List<BattleAbility> list in conditionMap.Values)
				{
					foreach (BattleAbility ability in list)
					{
						if (ability.Character == character)
						{
							zombeList.Add(ability);
						}
					}
				}
				foreach (BattleAbility ability in zombeList)
				{
					ability.Owner.OnCharacterDefeat(ability, character);
				}
			}
		}

		// 参照数を返す.
		private int GetReferenceCount(BattleAbility ability)
		{
			// Counts instances in reserveList and in the instanceMap bucket for the ability's term
			// type whose source is this ability; termList is not counted.
			int count = 0;

			reserveList.ForEach((instance) =>
			{
				if (instance.GetSrcAbility() == ability)
				{
					count++;
				}
			});

			if (instanceMap.ContainsKey(ability.TermType))
			{
				List<BattleAbilityInstance> instanceList = instanceMap[ability.TermType];
				instanceList.ForEach((instance) =>
				{
					if (instance.GetSrcAbility() == ability)
					{
						count++;
					}
				});
			}
			return count;
		}

		// Whether an HP listener still belongs to the current registration of the ability.
		private bool IsHpListenerCurrent(BattleAbility ability, object token)
		{
			object current;
			// True only while the token stored for the ability is the very object the listener
			// captured; a missing entry also yields false.
			return hpListenerTokens.TryGetValue(ability, out current) && current == token;
		}

		// 発動条件を設定する
		private void SetupConditionChecker(BattleAbility ability, int conditionNo)
		{
			// Captured by every HP listener created below, tying that listener to this
			// registration.
			object hpToken = hpListenerTokens[ability];
			switch (ability.GetConditionType(conditionNo))
			{
			case ConditionType.Permanent:			// 常に.
				// 発動フラグをオンにする
				PermitActivateAbility(ability, conditionNo);
				break;
				
			case ConditionType.LessHpRate:		// HP以下.
				// Listeners are re-evaluated on every HP change, so the condition can turn on and
				// off repeatedly during a battle.
				ability.Character.OnHpChangeEvent += (BattleObject obj, int prev, int current) =>
				{
					if (!IsHpListenerCurrent(ability, hpToken)) return;
					// Example: HP 30 of max 120 gives 25.0, so a threshold of 25 permits
					// activation and HP 31 would deactivate.
					float currentHpRate = 100f * obj.GetHp() / obj.GetMaxHp();
					if (currentHpRate <= ability.GetConditionValue(conditionNo))
					{
						PermitActivateAbility(ability, conditionNo);
					}
					else
					{
						DeactivateAbility(ability, conditionNo);
					}
				};
				break;
				
			case ConditionType.LessHpValue:		// HP以下.
				ability.Character.OnHpChangeEvent += (BattleObject obj, int prev, int current) =>
				{
					if (!IsHpListenerCurrent(ability, hpToken)) return;
					// Compares raw HP; example: threshold 500, HP 500 permits and HP 501
					// deactivates.
					if (obj.GetHp() <= ability.GetConditionValue(conditionNo))
					{
						PermitActivateAbility(ability, conditionNo);
					}
					else
					{
						DeactivateAbility(ability, conditionNo);
					}
				};
				break;
				
			// These condition types get no setup here; their flags are set later by
			// ActivateAbility, CumulateCondition or OnDefeatCharacter from outside events.
			case ConditionType.MaxSpecialSkillPoint:
				// 最大時.
				break;
			case ConditionType.DefeatMember:			// 死亡時味方.
				// 通知時に必要なスキルをリストして発動する.
				break;
			case ConditionType.FirstSummon:				// 初回召喚時.
				break;
			case ConditionType.UseBoost:				// ブースト使用時.
				break;
			case ConditionType.BoostLevel:				// ブーストレベル.
				break;
			case ConditionType.ClearRound:				// クリアラウンド.
				break;
			case ConditionType.DefeatEnemy:				// 死亡時敵.
				// 通知時に必要なスキルをリストして発動する.
				break;
			case ConditionType.RiderAppeard:			// ライダーが召喚されたとき.
				break;
			case ConditionType.DoSpecialSkill:			// 必殺技を出すとき.
				break;
			case ConditionType.DoComboSpecialSkill:		// 合体必殺技を出すとき.
				break;
			case ConditionType.DoAssistSpecialSkill:	// 協力必殺技を出すとき.
				break;
			case ConditionType.DefeatSelf:				// 自分が死んだとき.
				break;
			case ConditionType.DefeatMemberCount:
				// キャラクターの死亡数をチェックしないと未所持のアビリティが発動してしまう
				break;
			case ConditionType.DefeatEnemyCount:
				// キャラクターの死亡数をチェックしないと未所持のアビリティが発動してしまう
				break;
			case ConditionType.DoSpecialAction:
				// スペシャルアクション
				break;
			case ConditionType.LessInvocationCount:
				// 召喚回数
				if (ability.GetConditionValue(conditionNo) > -1)
				{
					PermitActivateAbility(ability, conditionNo);
				}
				break;
			case ConditionType.MoreHpRate:
				// Mirror of LessHpRate with >=; example: 60 of 100 HP gives 60.0, which meets a
				// threshold of 60.
				ability.Character.OnHpChangeEvent += (BattleObject obj, int prev, int current) =>
				{
					if (!IsHpListenerCurrent(ability, hpToken)) return;
					float currentHpRate = 100f * obj.GetHp() / obj.GetMaxHp();
					if (currentHpRate >= ability.GetConditionValue(conditionNo))
					{
						PermitActivateAbility(ability, conditionNo);
					}
					else
					{
						DeactivateAbility(ability, conditionNo);
					}
				};
				break;
				
			case ConditionType.MoreHpValue:
				ability.Character.OnHpChangeEvent += (BattleObject obj, int prev, int current) =>
				{
					if (!IsHpListenerCurrent(ability, hpToken)) return;
					// Mirror of LessHpValue with >=; HP exactly at the threshold permits.
					if (obj.GetHp() >= ability.GetConditionValue(conditionNo))
					{
						PermitActivateAbility(ability, conditionNo);
					}
					else
					{
						DeactivateAbility(ability, conditionNo);
					}
				};
				break;
			}
		}

		// 召喚時点でチェックする常時
		public void SetupOtherPermanentSkills(Character target)
		{
			// Gives a character that arrives later the already running permanent abilities of
			// others, since those were activated before it existed.
			if (conditionMap.ContainsKey(ConditionType.Permanent))
			{
				List<BattleAbility> abilities = conditionMap[ConditionType.Permanent];
				foreach (BattleAbility ability in abilities)
				{
					// 例外の排除・絞込み
					if (ability.Character != null &&												// キャラが存在している
						ability.GetConditionType(1) == ConditionType.Permanent &&						// 追加条件がなし
						ability.IsApplicableTo(target) &&										// スキル対象者
						ability.Character != target &&											// 自分じゃない
						ability.IsActive)														// 常時能力が活性化している
					{
						// Instances are only queued; they take effect at the next CheckAbilities.
						reserveList.Add(CreateInstance(ability, target));
					}
				}
			}
		}
		private void OnDefeatCharacter(BattleConditionNotifier.BattleObjectStateType type, BattleObject obj)
		{
			// The callback is registered only for ObjectDefeated, but any other state type is
			// ignored here as well.
			if (type != BattleConditionNotifier.BattleObjectStateType.ObjectDefeated)
			{
				return;
			}

			// 能力リストがまだ用意されていない場合は処理をスルーさせる
			if (conditionMap == null || additionalConditionMap == null)
			{
				return;
			}

			Character chara = obj as Character;
			if (chara == null)
			{
				return;
			}

			// サポートを呼び出し中に発動する弊害
			if (!chara.IsRetreated())
			{
				// 味方の「特定の」発動条件を発動する
				ForEach(chara,  ForEachTarget.Member, ConditionType.DefeatMember, 0,	PermitActivateAbility);

				// 追加条件
				ForEach(chara,  ForEachTarget.Member, ConditionType.DefeatMember, 1, PermitActivateAbility);

				// ↑Member
				// 味方の「特定の」発動条件を発動する　↓DefeatMemberCount
				ForEach(chara, ForEachTarget.Member, ConditionType.DefeatMemberCount, 0, (ability, conditionNo) =>
				{
					// Each ally defeat adds one to the stored count; CumulateCondition permits
					// only when the count equals the ability's value.
					CumulateCondition(ability, conditionNo, currentValue => currentValue + 1);
				});

				// 追加条件
				ForEach(chara, ForEachTarget.Member, ConditionType.DefeatMemberCount, 1, (ability, conditionNo) =>
				{
					CumulateCondition(ability, conditionNo, currentValue => currentValue + 1);
				});

				//----------------------------------------------------------------------------
				// ↑DefeatMemberCount　-----------------------------------------　↓DefeatEnemy
				// 敵の「特定の」発動条件を発動する

				ForEach(chara, ForEachTarget.Enemy, ConditionType.DefeatEnemy, 0, PermitActivateAbility);

				// 追加条件
				ForEach(chara, ForEachTarget.Enemy, ConditionType.DefeatEnemy, 1, PermitActivateAbility);

				// ↑Enemy
				// 敵の「特定の」発動条件を発動する　↓DefeatEnemyCount
				ForEach(chara, ForEachTarget.Enemy, ConditionType.DefeatEnemyCount, 0, (ability, conditionNo) =>
				{
					CumulateCondition(ability, conditionNo, currentValue => currentValue + 1);
				});

				// 追加条件
				ForEach(chara, ForEachTarget.Enemy, ConditionType.DefeatEnemyCount, 1, (ability, conditionNo) =>
				{
					CumulateCondition(ability, conditionNo, currentValue => currentValue + 1);
				});

				// ↑DefeatEnemyCount
			}

			// このキャラクターが関わるスキルを削除する
			// 万が一合体スキルを持っていた時に、合体キャラが残らないので個別にやっている
			RemoveInstancesByCharacter(chara);
		}

		/// <summary>
		/// Removes from target only the buff or debuff instances that the given clear ability is
		/// set to remove.
		/// </summary>
		public void RemoveInstancesClearBufDebuf(Character target, IBattleAbilityInstance ability)
		{
			RemoveInstancesByCharacter(target, (instance) =>
			{
				// A non-zero SubType restricts by kind: Buf and Debuf map to their BufType, and
				// any other SubType leaves None, so only instances whose source has no buff type
				// match.
				if (ability.GetSrcAbility().GetUniqueType.SubType != 0)
				{
					BufType bufType = BufType.None;

					switch ((TypeInfoClearBufDebuf.SubType)ability.GetSrcAbility().GetUniqueType.SubType)
					{
					case TypeInfoClearBufDebuf.SubType.Buf:
						bufType = BufType.Buf;
						break;

					case TypeInfoClearBufDebuf.SubType.Debuf:
						bufType = BufType.Debuf;
						break;
					}

					if (instance.GetSrcAbility().GetBufType != bufType)
					{
						return false;
					}
				}
				else
				{
					// With SubType 0, any instance whose source has a buff type other than None
					// matches.
					if (instance.SrcAbility.GetBufType == BufType.None)
					{
						return false;
					}
				}

				// A non-zero SubTypeValue further restricts matches to one unique type taken from
				// ClearBufDebufTable by that index.
				if (ability.GetSrcAbility().GetUniqueType.SubTypeValue != 0)
				{
					// An index outside the table matches nothing, so no instance is removed.
					if ((int)ability.GetSrcAbility().GetUniqueType.SubTypeValue >= TypeInfoClearBufDebuf.ClearBufDebufTable.Length ||
						(int)ability.GetSrcAbility().GetUniqueType.SubTypeValue < 0)
					{
						return false;
					}

					if (instance.SrcAbility.GetUniqueType.Type != TypeInfoClearBufDebuf.ClearBufDebufTable[(int)ability.GetSrcAbility().GetUniqueType.SubTypeValue])
					{
						return false;
					}
				}

				return true;
			});
		}

		/// <summary>
		/// Unlike CheckAbilities this terminates directly and does not recurse; instances the
		/// filter rejects stay where they are.
		/// </summary>
		private void RemoveInstancesByCharacter( Character target, Func<BattleAbilityInstance, bool> filiter =null )
		{
			// instance の判別
			reserveList.RemoveAll((instance) =>
			{
				if (instance.Target == target)
				{
					if (filiter == null || filiter.Invoke(instance))
					{
						// Matched instances pass through termList so they share the queue with
						// CheckAbilities and are terminated below.
						termList.Add(instance);
						return true;
					}

				}
				return false;
			});

			foreach (List<BattleAbilityInstance> list in instanceMap.Values)
			{
				list.RemoveAll((instance) =>
				{
					if (instance.Target == target)
					{
						if (filiter == null || filiter.Invoke(instance))
						{
							termList.Add(instance);
							return true;
						}

					}
					return false;
				});
			}

			List<BattleAbilityInstance> tmpTermList = new List<BattleAbilityInstance>(termList);
			termList.Clear();

			foreach (BattleAbilityInstance instance in tmpTermList)
			{
				instance.Terminate();
			}
		}

		/**
		 * 能力を有効化する.
		 */
		public void ActivateAbility(Character character, ConditionType condition, Func<BattleAbility, int, bool> filter = null)
		{
			// Cumulative conditions depend on a counted value, so they must go through
			// CumulateCondition instead of being switched on directly.
			if (BattleAbility.IsCumulativeConditionType(condition))
			{
				Debug.LogErrorFormat("The activation of CumulativeConditionType[" + condition + "] must activate at CumulateCondition()!");
				return;
			}

			// Uses the Self scope: only abilities owned by the given character are permitted, for
			// both condition numbers.
			ForEach(character, condition, 0, PermitActivateAbility, filter);
			ForEach(character, condition, 1, PermitActivateAbility, filter);
		}

		/**
		 * 能力を有効化する.
		 */
		public void ActivateAbilityAllCharacter(ConditionType condition, Func<BattleAbility, int, bool> filter = null)
		{
			if (BattleAbility.IsCumulativeConditionType(condition))
			{
				Debug.LogErrorFormat("The activation of CumulativeConditionType[" + condition + "] must activate at CumulateCondition()!");
				return;
			}

			// Every living character's abilities with this condition are permitted; the character
			// argument is null because the All scope ignores it.
			ForEach(null, ForEachTarget.All, condition, 0, PermitActivateAbility, filter);
			ForEach(null, ForEachTarget.All, condition, 1, PermitActivateAbility, filter);
		}

		/**
		 * 能力を無効化する.
		 */
		public void DeactivateAbility(Character character, ConditionType condition, Func<BattleAbility, int, bool> filter = null)
		{
			// No cumulative check here, so any condition type can be switched off; each match runs
			// CheckAbilities through the private DeactivateAbility.
			ForEach(character, condition, 0, DeactivateAbility, filter);
			ForEach(character, condition, 1, DeactivateAbility, filter);
		}

		/**
		 * 能力を蓄積する.
		 */
		public void CumulateCondition(Character character, ConditionType condition, CumulateConditionFunc func, Func<BattleAbility, int, bool> filter = null)
		{
			if (!BattleAbility.IsCumulativeConditionType(condition))
			{
				Debug.LogErrorFormat("The activation of ConditionType["+condition+"] must activate at ActivateAbility()!");
				return;
			}

			// The same func is applied once per matching ability and condition number.
			ForEach(character, condition, 0, (ability, conditionNo) => CumulateCondition(ability, conditionNo, func), filter);
			ForEach(character, condition, 1, (ability, conditionNo) => CumulateCondition(ability, conditionNo, func), filter);
		}

		// コンディションタイプごと.
		private void ForEach(Character character, ForEachTarget target, ConditionType condition, int conditionNo, Action<BattleAbility, int> action, Func<BattleAbility, int, bool> filter = null)
		{
			// Searches only the map for this condition number, so each call handles either primary
			// or additional conditions.
			Dictionary<ConditionType, List<BattleAbility>> conditionMap = GetConditionMap(conditionNo);

			if (conditionMap != null)
			{
				if (conditionMap.ContainsKey(condition))
				{
					List<BattleAbility> list = conditionMap[condition];
					list.ForEach((ability) =>
					{
						// Abilities without a character or whose character is defeated are never
						// acted on, whatever the scope.
						if (ability.Character != null && !ability.Character.IsDefeat() )
						{
							bool bTarget = false;
							switch (target)
							{
							case ForEachTarget.Self:
								if (ability.Character == character)
								{
									bTarget = true;
								}
								break;
							case ForEachTarget.All:
								bTarget = true;
								break;
							case ForEachTarget.Member:
								// Member and Enemy read character.GetTag(), so callers must pass a
								// non-null character for those scopes.
								if (ability.Character.GetTag() == character.GetTag())
								{
									bTarget = true;
								}
								break;
							case ForEachTarget.Enemy:
								if (ability.Character.GetTag() != character.GetTag())
								{
									bTarget = true;
								}
								break;
							default:
								break;
							}

							if (bTarget)
							{
								if (filter == null || filter(ability, conditionNo))
								{
									action(ability, conditionNo);
								}
							}
						}
					});
				}
			}
		}

		// 自分自身.
		private void ForEach(Character character, ConditionType condition, int conditionNo, Action<BattleAbility, int> action, Func<BattleAbility, int, bool> filter = null)
		{
			ForEach(character, ForEachTarget.Self, condition, conditionNo, action, filter);

		}

		// BattleAbility.IOwner で検索する.
		private List<BattleAbility> FindBy(BattleAbility.IOwner owner)
		{
			List<BattleAbility> list = new List<BattleAbility>();
			if (conditionMap != null)
			{
				foreach (List<BattleAbility> obj in conditionMap.Values)
				{
					list.AddRange(obj.FindAll((obj2) => obj2.Owner == owner));
				}
			}
			return list;
		}

		// 発動フラグをオンにする
		private void PermitActivateAbility(BattleAbility ability, int conditionNo)
		{
			// Condition numbers beyond the flag array are ignored, so they can never complete
			// activation.
			if (conditionNo >= ability.IsConditions.Length)
			{
				return;
			}

			ability.IsConditions[conditionNo] = true;

			// Activation requires every flag; example: with flags [true, false], setting flag 0
			// again returns here without activating.
			for (int index = 0; index < ability.IsConditions.Length; index++)
			{
				if (!ability.IsConditions[index])
				{
					return;
				}
			}

			// 発動を許可する.
			ActivateAbility(ability, conditionNo);
		}

		// 能力を有効化する.
		private void ActivateAbility(BattleAbility ability, int conditionNo)
		{
			// An already active ability creates new instances only when IsDeplicable allows it for
			// this condition number.
			if ( !ability.IsActive || ability.IsDeplicable( conditionNo ) )
			{
				// ターゲットを取得して、インスタンスを登録する.
				List<Character> targets = GetTargets(ability);
				foreach (var target in targets)
				{
					reserveList.Add(CreateInstance(ability, target));
				}
			}

			// 能力を「有効」にして、発動回数を上げる.
			ability.IsActive = true;
			// Example: LessInvocationCount with value 2; the third activation makes the count 3,
			// which exceeds 2, so CheckAbilityOnInvocationCount deactivates it.
			ability.invocationCount++;

			// 能力を確認する.
			CheckAbilityOnInvocationCount(ability, 0);
			CheckAbilityOnInvocationCount(ability, 1);
		}

		// 発動回数下限を確認し、無効化する.
		private void CheckAbilityOnInvocationCount(BattleAbility ability, int conditionNo)
		{
			if (ability.GetConditionType(conditionNo) == ConditionType.LessInvocationCount)
			{
				if (ability.invocationCount > ability.GetConditionValue(conditionNo))
				{
					DeactivateAbility(ability, conditionNo);
				}
			}
		}

		// 能力有効化インスタンスを生成する.
		private BattleAbilityInstance CreateInstance(BattleAbility ability, Character target, BattleSaveData.AbilityInstanceInfo info = null)
		{
			BattleAbilityInstance instance = null;
			switch (ability.TermType)
			{
			// Defeat and any unlisted term type both produce a permanent instance.
			case TermType.Defeat:				// 消滅時.
			default:
				instance = new BattlePermanentAbilityInstance(ability, target);
				break;
			case TermType.NextOnce:			// 次回のみ.
				instance = new BattleOnceAbilityInstance(ability, target);
				break;
			case TermType.Timeout:				// 時限.
				// A restored instance gets the remaining time read from the save; a fresh one uses
				// the constructor's default.
				if (info != null)
				{
					instance = new BattleTimeoutAbilityInstance(ability, target, info.time);
				}
				else
				{
					instance = new BattleTimeoutAbilityInstance(ability, target);
				}
				break;
			case TermType.InCondition:			// 有効条件継続中.
				instance = new BattleConditionAbilityInstance(ability, target);
				break;
			}
			return instance;
		}

		/**
		 * 味方のキャラクターリストを取得.
		 */
		private List<Character> GetMembers(Character character)
		{
			BattleObjectList objList = Singleton<BattleObjectList>.CachedInstance;
			// Allies are living, visible characters with the same tag as the given character.
			List<Character> list = objList.Find<Character>((obj) => obj.GetTag() == character.GetTag() && !obj.IsDefeat() && obj.IsVisible() == true);

			// 死亡後のスキルはないはずなのだが発動させている
			if (!list.Contains(character))
			{
				// Adds the given character even if it is defeated or hidden, so Self-based member
				// filters can still include the owner.
				list.Add(character);
			}

			return list;
		}

		/**
		 * 敵のキャラクターリストを取得.
		 */
		private List<Character> GetEnemies(Character character)
		{
			BattleObjectList objList = Singleton<BattleObjectList>.CachedInstance;
			// Tag 0 faces tag 1 and any other tag faces tag 0; example: tag 2 gives enemies with
			// tag 0.
			int enemyTag = (character.GetTag() == 0) ? 1 : 0;
			List<Character> list = objList.Find<Character>((obj) => obj.GetTag() == enemyTag && !obj.IsDefeat() && obj.IsVisible() == true);

			return list;
		}

		/**
		 * 対象のキャラクターリストを取得.
		 */
		public List<Character> GetTargets(BattleAbility ability)
		{
			List<Character> list = new List<Character>();

			// 焚き付け中の場合は空を返す.
			if (ability.IsZombe)
			{
				return list;
			}

			if (ability.Character == null)
			{
				return list;
			}

			switch (ability.TargetType)
			{
			case TargetType.Self:					// 自分.
				list.Add(ability.Character);
				break;
			case TargetType.BalanceMembers:				// バランスの味方.
				{
					List<Character> members = GetMembers(ability.Character);
					list.AddRange(members.FindAll((obj) => obj.GetStyle() == BattleStyle.Balance));
				}
				break;
			case TargetType.AttackMembers:				// アタックの味方.
				{
					List<Character> members = GetMembers(ability.Character);
					list.AddRange(members.FindAll((obj) => obj.GetStyle() == BattleStyle.Atk));
				}
				break;
			case TargetType.GuardMembers:				// ガードの味方.
				{
					List<Character> members = GetMembers(ability.Character);
					list.AddRange(members.FindAll((obj) => obj.GetStyle() == BattleStyle.Def));
				}
				break;
			case TargetType.ShootMembers:				// シュートの味方.
				{
					List<Character> members = GetMembers(ability.Character);
					list.AddRange(members.FindAll((obj) => obj.GetStyle() == BattleStyle.Shooter));
				}
				break;
			case TargetType.Attribute1:				// 属性１の味方.
				{
					List<Character> members = GetMembers(ability.Character);
					list.AddRange(members.FindAll((obj) => obj.GetAttackAttribute() == 1));
				}
				break;
			case TargetType.Attribute2:				// 属性２の味方.
				{
					List<Character> members = GetMembers(ability.Character);
					list.AddRange(members.FindAll((obj) => obj.GetAttackAttribute() == 2));
				}
				break;
			case TargetType.Attribute3:				// 属性３の味方.
				{
					List<Character> members = GetMembers(ability.Character);
					list.AddRange(members.FindAll((obj) => obj.GetAttackAttribute() == 3));
				}
				break;
			case TargetType.AllMember:			// 味方全体.
				{
					List<Character> members = GetMembers(ability.Character);
					list.AddRange(members);
				}
				break;
			case TargetType.AllMemberWithoutSelf:			// 自分以外の味方全体.
				{
					List<Character> members = GetMembers(ability.Character);
					list.AddRange(members);
					// GetMembers guarantees the owner is in the list, so this Remove always finds
					// it.
					list.Remove(ability.Character);
				}
				break;
			case TargetType.ShortAreaEnemies:				// 近距離位置の敵.
				{
					List<Character> enemies = GetEnemies(ability.Character);
					list.AddRange(enemies.FindAll((obj) => obj.GetRange() == BattleRange.Short));
				}
				break;
			case TargetType.MiddleAreaEnemies:				// 中距離位置の敵.
				{
					List<Character> enemies = GetEnemies(ability.Character);
					list.AddRange(enemies.FindAll((obj) => obj.GetRange() == BattleRange.Middle));
				}
				break;
			case TargetType.LongAreaEnemies:				// 長距離位置の敵.
				{
					List<Character> enemies = GetEnemies(ability.Character);
					list.AddRange(enemies.FindAll((obj) => obj.GetRange() == BattleRange.Long));
				}
				break;
			case TargetType.AllEnemy:				// 敵全体.
				{
					List<Character> enemies = GetEnemies(ability.Character);
					list.AddRange(enemies);
				}
				break;
			case TargetType.Series:				// シリーズ．
				{
					List<Character> members = GetMembers(ability.Character);
					// TargetValue is compared with each ally's series id; CharacterRarity below
					// compares it with rarity instead.
					list.AddRange(members.FindAll((obj) => obj.GetSeriesId() == ability.TargetValue));
				}
				break;
			case TargetType.CharacterRarity:				// 味方全体.
				{
					List<Character> members = GetMembers(ability.Character);
					list.AddRange(members.FindAll((obj) => obj.GetRarity() == ability.TargetValue));
				}
				break;
			case TargetType.ShowaSeries:				// シリーズ．
				{
					List<Character> members = GetMembers(ability.Character);
					list.AddRange(members.FindAll((obj) => Series.IsTargetSeriesShowa(obj.GetSeriesId())));
				}
				break;
			}
			return list;
		}

		// 能力を無効化する.
		private void DeactivateAbility(BattleAbility ability, int conditionNo)
		{
			if (conditionNo >= ability.IsConditions.Length)
			{
				// An out-of-range number, like the -1 passed by RemoveAbility, clears every flag
				// rather than one.
				conditionNo = -1;
			}

			// Any single failing condition makes the whole ability inactive, so the next
			// activation passes the IsActive check in ActivateAbility and creates fresh instances.
			ability.IsActive = false;
			if (conditionNo >= 0)
			{
				ability.IsConditions[conditionNo] = false;
			}
			else
			{
				for (int index = 0; index < ability.IsConditions.Length; index++)
				{
					ability.IsConditions[index] = false;
				}
			}

			// 確認する.
			CheckAbilities();
		}

		// 条件を蓄積する.
		private void CumulateCondition(BattleAbility ability, int conditionNo, CumulateConditionFunc func)
		{
			// The function runs before the check, so the stored value already includes this event.
			ability.ConditionCumulativeValues[conditionNo] = func(ability.ConditionCumulativeValues[conditionNo]);

			switch (ability.GetConditionType(conditionNo))
			{
			case ConditionType.DefeatMemberCount:
			case ConditionType.DefeatEnemyCount:
				// Equality, not at-least: with value 3, counts 1 and 2 deactivate, 3 permits, and
				// a fourth defeat deactivates again.
				if (ability.GetConditionValue(conditionNo) == ability.ConditionCumulativeValues[conditionNo])
				{
					PermitActivateAbility(ability, conditionNo);
				}
				else
				{
					DeactivateAbility(ability, conditionNo);
				}
				break;
			default:
				break;
			}
		}

		// ユニークキーから能力を見つける.
		private BattleAbility FindAbilityByUKey(string uKey)
		{
			// Searching only the primary map covers every registered ability; parked zombe
			// abilities are checked afterwards.
			foreach (List<BattleAbility> list in conditionMap.Values)
			{
				BattleAbility ability = list.Find((ability2) => ability2.GetUniqueKey() == uKey);
				if (ability != null)
				{
					return ability;
				}
			}

			return zombeAbilityList.Find((ability) => ability.GetUniqueKey() == uKey);
		}

		#region IBattleSaveDataReadWriter override

		/**
		 * 読み込み.
		 */
		public bool Read(BattleSaveData data)
		{
			// Queued instances are discarded because the saved instances replace them.
			reserveList.Clear();

			// 能力のステートを戻す.
			foreach (List<BattleAbility> list in conditionMap.Values)
			{
				foreach (BattleAbility ability in list)
				{
					// Each registered ability restores its own state from the save data, matched
					// on its side.
					ability.Read(data);
				}
			}

			// 焚き付け能力リストの復元.
			List<BattleSaveData.AbilityInfo> zombeList = data.abilityInfoList.FindAll( (info) => BattleAbility.IsZombeAbilityUKey(info.uKey));
			foreach (BattleSaveData.AbilityInfo info in zombeList)
			{
				BattleAbility ability =BattleAbility.CreateZombeAbilityFromUKey(info.uKey);
				if (ability != null)
				{
					zombeAbilityList.Add(ability);
				}
			}

			// インスタンスの復元.
			foreach (BattleSaveData.AbilityInstanceInfo info in data.abilityInstanceInfo)
			{
				// Zombe abilities were added to the list just above, so instances that point at
				// them can be resolved.
				BattleAbility ability = FindAbilityByUKey(info.abilityUKey);
				if (ability == null)
				{
					Debug.LogError("ability is not found. " + info.abilityUKey);
					continue;
				}

				// The first character whose unit instance id matches becomes the target; an entry
				// with no match is logged and skipped.
				List<Character> list = Singleton<BattleObjectList>.Instance.Find<Character>((chara) => chara.GetUnitInstanceID() == info.charId);
				if (list == null || list.Count == 0)
				{
					Debug.LogError("target is not found. " + info.charId);
					continue;
				}

				reserveList.Add(CreateInstance(ability, list[0], info));
			}

			// Reset must come before CheckAbilities, which would otherwise return at once and
			// leave the restored instances queued.
			bResumeOnFile = false;
			CheckAbilities();

			return true;
		}

		/**
		 * 書き込み.
		 */
		public bool Write(BattleSaveData data)
		{
			// バトルから退場する時にリストを非参照にしている
			// 能力のステートの保存.
			data.abilityInfoList.Clear();
			data.abilityInstanceInfo.Clear();
			// Only the primary map is written, which covers each registered ability once.
			foreach (List<BattleAbility> list in conditionMap.Values)
			{
				foreach (BattleAbility ability in list)
				{
					ability.Write(data);
				}
			}

			// 焚き付け能力リストの保存.
			foreach (BattleAbility ability in zombeAbilityList)
			{
				ability.Write(data);
			}

			// アビリティのインスタンスの状態を保存.
			foreach (List<BattleAbilityInstance> list in instanceMap.Values)
			{
				foreach (BattleAbilityInstance instance in list)
				{
					instance.Write(data);
				}
			}

			return true;
		}

		#endregion
	}
}
