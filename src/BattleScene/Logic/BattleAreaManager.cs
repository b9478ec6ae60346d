/*
 * Tracks the battle area between the user side and the enemy side each frame, and hands out
 * appearance slots around the carrier. AreaUpdate first rebuilds per-frame caches: appeared
 * characters on each side, front and rear positions, one searcher per side and the user carrier.
 * It then runs a two-state machine that creates an area gauge when SearchAllObject finds a
 * character that meets its conditions, and keeps updating that gauge or drops it. Last, it updates
 * every battle object. Appearance slots are seven fixed offsets from the carrier position;
 * reserving one marks it used, and the character's defeat event frees it again.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using App.Model;
using BattleScene.Logic;
using BattleScene.UI;

namespace BattleScene.Logic
{
	/// <summary>
	/// CBattleAreaManager
	/// </summary>
	public class BattleAreaManager : Singleton<BattleAreaManager>
	{
		/// <summary>
		/// 出現スポットの人数++
		/// </summary>
		private const int MaxAppearanceSlot = 7;

		/// <summary>
		/// 出現スポットの人数
		/// </summary>
		private bool[] appearPosSlots;

		/// <summary>
		/// エリアゲージ
		/// </summary>
		private BattleAreaGauge          areaGauge           = null;

		/// <summary>
		/// エリア状態
		/// </summary>
		private AreaState                areaState           = AreaState.AreaMissing;

		/// <summary>
		/// エリアの最前線のインデックス配列インスタンス
		/// </summary>
		private BattleIndexes frontierIndexes       = null;

		/// <summary>
		/// エリアゲージの表示最後尾のインデックス配列インスタンス
		/// </summary>
		private BattleIndexes areaGaugeTailIndexes  = null;

		/// <summary>
		/// プレイヤー側キャラリストインスタンス
		/// </summary>
		private List<Character>        userCharaList       = null;

		/// <summary>
		/// エネミー側キャラリストインスタンス
		/// </summary>
		private List<Character>        enemyCharaList      = null;

		/// <summary>
		/// ユーザー側輸送機インスタンス
		/// </summary>
		private UserCarrier            userCarrier         = null;

		/// <summary>
		/// ユーザー側最前線
		/// </summary>
		private BattleAreaDomainCache  userFront           = null;

		/// <summary>
		/// ユーザー側最後尾
		/// </summary>
		private BattleAreaDomainCache  userRear            = null;

		/// <summary>
		/// エネミー側最前線
		/// </summary>
		private BattleAreaDomainCache  enemyFront          = null;

		/// <summary>
		/// プレイヤー側索敵陣地
		/// </summary>
		private BattleAreaDomainCache  userSearchableArea  = null;

		/// <summary>
		/// エネミー側索敵陣地
		/// </summary>
		private BattleAreaDomainCache  enemySearchableArea = null;


	    /////////
	    //初期処理
	    /////////

		/// <summary>
		/// 初期化
		/// </summary>
		public void Initialize()
		{
			// One flag per entry of appearIndexOffset, all starting false (free); the slot methods
			// index this array, so they need Initialize to have run first.
			appearPosSlots = new bool[MaxAppearanceSlot];
		}

		/// <summary>
		/// 解放
		/// </summary>
		public void Release()
		{
			// Drops every callback that BattleConditionNotifier holds under this instance.
			Singleton<BattleConditionNotifier>.Instance.RemoveAllCallbacks(this);
		}

		#region 拡張バトルグリッド

		/// <summary>
		/// 開始時以外の出現位置を予約して返す
		/// </summary>
		/// <param name="carrier">Carrier.</param>
		/// <param name="chara">Chara.</param>
		public void ReserveSummonableArea(Carrier carrier, UserCharacter chara, int forceSlotIndex = -1)
		{
			// The carrier's grid position is the base to which the chosen slot offset is added.
			BattleIndexes carrierIndexes = BattleIndexes.CreateFrom(carrier.GetPos());
			BattleIndexes offsetIndexes = null;
			int slotIndex = 0;
			// With -1 the first free slot in array order is taken, so offset (2,0) is tried first,
			// then (2,1), (2,-1) and so on.
			if (-1 == forceSlotIndex)
			{
				for (int i = 0; i < appearPosSlots.Length; i++)
				{
					if (false == appearPosSlots[i])
					{
						offsetIndexes = appearIndexOffset[i];
						appearPosSlots[i] = true;
						slotIndex = i;
						break;
					}
				}
			}
			else
			{
				// A forced index must lie in 0–6; it is marked used whatever its current flag is.
				appearPosSlots[forceSlotIndex] = true;
				offsetIndexes = appearIndexOffset[forceSlotIndex];
				slotIndex = forceSlotIndex;
			}

			// On defeat the slot is freed; the captured offset is the array element itself, so
			// ReleaseSummonableArea matches that same entry.
			chara.OnPostDefeatEvent += (obj) => ReleaseSummonableArea(offsetIndexes);

			string str = string.Empty;
			for (int i = 0; i < appearPosSlots.Length; i++)
			{
				str += "[" + appearPosSlots[i] + "]";
			}

			// If no slot was free, offsetIndexes stays null and slotIndex stays 0, so the fallback
			// on the next line uses slot 0's offset.
			chara.SetSlotIndex(slotIndex);
			chara.SetupFormation(carrierIndexes + (offsetIndexes ?? appearIndexOffset[slotIndex]));
		}

		/// <summary>
		/// 最前衛のインデックス配列を返す
		/// </summary>
		/// <returns>The frontier indexes.</returns>
		public BattleIndexes GetFrontierIndexes()
		{
			// Returns a new BattleIndexes built from the stored frontier, or null until
			// OnAreaMissing has seen a user front.
			if (null != frontierIndexes)
			{
				return new BattleIndexes(frontierIndexes);
			}

			return null;
		}

		/// <summary>
		/// ユーザー側最後尾インデックスを返す
		/// </summary>
		/// <returns></returns>
		public BattleIndexes GetRearIndexes()
		{
			// userRear is rebuilt on every AreaUpdate and is null when no user characters exist at
			// all.
			if (null != userRear && null != userRear.indexes)
			{
				return new BattleIndexes(userRear.indexes);
			}

			return null;
		}
		
		/// <summary>
		/// エリアゲージ最後尾のインデックス配列を複製して返す
		/// </summary>
		/// <returns>The area gauge tail indexes.</returns>
		public BattleIndexes GetAreaGaugeTailIndexes()
		{
			// The tail is set on entering Expanded and when the gauge tail changes formation, and
			// it is cleared while Missing and on round clear.
			if (null != areaGaugeTailIndexes)
			{
				return new BattleIndexes(areaGaugeTailIndexes);
			}

			return null;
		}

		/// <summary>
		/// フォーメーションナンバーを返す
		/// </summary>
		/// <returns>The formation number.</returns>
		/// <param name="unit">Unit.</param>
		/// <param name="indexes">Indexes.</param>
		public static int GetFormationNumber(global::App.Model.Unit unit, BattleIndexes indexes)
		{
			// Parity of IndexX picks the base: even columns give row 0 and column 3, odd columns
			// give row 3 and column 4.
			int row = (indexes.IndexX % 2 == 0) ? 0 : 3;
			int column = (indexes.IndexX % 2 == 0) ? 3 : 4;

			int rangeOffset = 0;
			// Each range band shifts the number by 7, so short, middle and long ranges each get
			// their own block of numbers.
			switch (unit.BattleRangeByStyle())
			{
				case global::App.Model.Unit.BattleRange.Middle:
					rangeOffset = 7;
					break;
				case global::App.Model.Unit.BattleRange.Long:
					rangeOffset = 14;
					break;
				default:
					rangeOffset = 0;
					break;
			}

			// Example: IndexX 2, IndexY 1, Middle range gives 0 + (3 - 1) + 7 = 9; IndexX 3,
			// IndexY 0, Long range gives 3 + 4 + 14 = 21.
			int formNumber = row + ((column - indexes.IndexY)) + rangeOffset;

			return formNumber;
		}

		/// <summary>
		/// 出現位置を開放
		/// </summary>
		public void ReleaseSummonableArea(BattleIndexes indexes)
		{
			// Frees only the first offset that equals indexes; indexes that match no entry free
			// nothing.
			for (int i = 0; i < appearIndexOffset.Length; i++)
			{
				if (appearIndexOffset[i] == indexes)
				{
					appearPosSlots[i] = false;
					break;
				}
			}

			string str = string.Empty;
			for (int i = 0; i < appearPosSlots.Length; i++)
			{
				str += "[" + appearPosSlots[i] + "]";
			}
		}

		/// <summary>
		/// チップ列番号に対応する出現位置インデックスを返す
		/// </summary>
		/// <returns>The appear indexes.</returns>
		/// <param name="chipLine">Chip line.</param>
		/// <param name="baseIndexes">Base indexes.</param>
		public BattleIndexes GetAppearIndexByChipLine(int chipLine, BattleIndexes baseIndexes)
		{
			BattleIndexes wk = null;

			// Each offset is placed on baseIndexes, and the first one whose chip line matches
			// wins.
			for (int i = 0; i < appearIndexOffset.Length; i++)
			{
				wk = appearIndexOffset[i] + baseIndexes;
				if (wk.ConvertChipLine() == chipLine)
				{
					// A match is returned even if its slot is not reserved; the mismatch is only
					// logged.
					if (false == appearPosSlots[i])
					{
						Debug.LogError("AppearIndex " + wk + " by " + chipLine + ", But it is not reserved.");
					}
					return wk;
				}
			}

			// No offset lands on the requested chip line, so the caller gets null.
			Debug.LogError("AppearIndex is not found " + chipLine + string.Empty);
			return null;
		}
		#endregion

		/// <summary>
		/// エリアゲージの表示上のサイズを返す
		/// </summary>
		/// <returns>The area gauge size.</returns>
		public int GetAreaGaugeSize()
		{
			// Reports 0 unless the state is Expanded and a gauge exists; the head and tail getters
			// below follow the same rule.
			if (AreaState.AreaExpanded == areaState && null != areaGauge)
			{
				return areaGauge.CalcAreaGaugeWidth();
			}

			return 0;
		}
		
		/// <summary>
		/// エリアゲージの最後尾インデックスを返す
		/// </summary>
		/// <returns>The area gauge tail.</returns>
		/// <param name="tag">Tag.</param>
		public BattleIndexes GetAreaGaugeTail(int tag)
		{
			if (AreaState.AreaExpanded == areaState && null != areaGauge)
			{
				return areaGauge.GetTailIndexes(tag);
			}

			return null;
		}

		/// <summary>
		/// エリアゲージの最前線インデックスを返す
		/// </summary>
		/// <returns>The area gauge head.</returns>
		public BattleIndexes GetAreaGaugeHead()
		{
			if (AreaState.AreaExpanded == areaState && null != areaGauge)
			{
				return areaGauge.GetIndexes();
			}

			return null;
		}

		/// <summary>
		/// プレイヤー側のリストを返す
		/// </summary>
		/// <returns>The user list.</returns>
		public List<Character> GetUserList()
		{
			if (null != userCharaList)
			{
				return new List<Character>(userCharaList);
			}

			return null;
		}

		/// <summary>
		/// エネミー側のリストを返す
		/// </summary>
		/// <returns>The enemy list.</returns>
		public List<Character> GetEnemyList()
		{
			if (null != enemyCharaList)
			{
				return new List<Character>(enemyCharaList);
			}

			return null;
		}

		/// <summary>
		/// RANGEタイプに同一した位置情報を返す
		/// </summary>
		/// <returns>The area gauge battle indexes.</returns>
		/// <param name="range">Range.</param>
		/// <param name="tag">Tag.</param>
		public List<BattleIndexes> GetAreaGaugeBattleIndexes(Unit.BattleRange range, int tag)
		{
			// Unlike the head and tail getters, this needs only a gauge object, not the Expanded
			// state.
			if (null != areaGauge)
			{
				return areaGauge.GetAreaIndexesByRange(range, tag);
			}

			return null;
		}

		/// <summary>
		/// エリアゲージがあるか
		/// </summary>
		/// <returns><c>true</c>, if area gauge was found, <c>false</c> otherwise.</returns>
		public bool HasAreaGauge()
		{
			return null != areaGauge;
		}

		/// <summary>
		/// ラウンドクリア時、エリア関係の情報を更新する
		/// </summary>
		public void ReleaseAreaByRoundClear()
		{
			// The state is reset only when a gauge existed; the cached frontier and tail are
			// cleared either way.
			if (null != areaGauge)
			{
				areaGauge.Release();
				areaGauge = null;
				areaState = AreaState.AreaMissing;
			}
			frontierIndexes = null;
			areaGaugeTailIndexes = null;
		}

		/// <summary>
		/// 毎フレームの更新
		/// </summary>
		/// <param name="elapsedTime"></param>
		public void AreaUpdate(float elapsedTime, bool isDuringEffect = false)
		{
			//キャラクターリストの作成
			PrepareCharacters();

			// エフェクト再生中は、ゲージに関する処理はスキップ
			if (false == isDuringEffect)
			{
				// 状態遷移
				AreaState newState = AreaState.AreaMissing;

				// The caches were rebuilt just before this, so each state handler works from this
				// frame's positions.
				switch (areaState)
				{
					case AreaState.AreaMissing:
					{
						newState = OnAreaMissing();
					}
					break;

					case AreaState.AreaExpanded:
					{
						newState = OnAreaExpand();
					}
					break;
				}

				// OnStateChange runs before the field is assigned, so it gets the new state as its
				// argument while areaState still holds the old one.
				if (areaState != newState)
				{
					OnStateChange(newState);
					areaState = newState;
				}
			}

			//キャラクター
			PostpareCharacter(elapsedTime, isDuringEffect);
		}

		/// <summary>
		/// 状態遷移
		/// </summary>
		/// <param name="state"></param>
		private void OnStateChange(AreaState state)
		{
			switch (state)
			{
				case AreaState.AreaExpanded:
				{
					// Captures the gauge's tail for tag 0 when the gauge first expands; a null
					// result keeps the previous tail.
					BattleIndexes wk = areaGauge.GetTailIndexes(0);
					if (null != wk)
					{
						areaGaugeTailIndexes = wk;
					}
				}
				break;

				case AreaState.AreaMissing:
				break;
			}
		}

		/// <summary>
		/// 状態：AREA_EXPAND エリア拡張中
		/// </summary>
		/// <returns>The area expand.</returns>
		private AreaState OnAreaExpand()
		{
			if (null == areaGauge)
			{
				return AreaState.AreaMissing;
			}

			// The gauge survives only while SearchAllObject still finds a character; otherwise its
			// prefab is released and the state falls back to Missing.
			Character gaugeStartObject = SearchAllObject();
			if (null == gaugeStartObject)
			{
				areaGauge.Release(); // ゲージセグメントプレハブを破棄
				areaGauge = null;
				return AreaState.AreaMissing;
			}

			// Each party is built from this frame's appeared list and that side's chosen searcher,
			// or null when the side has none.
			BattleAreaGauge.BattleAreaGaugeParty tmpGagePartyUser
				= new BattleAreaGauge.BattleAreaGaugeParty(BattleManager.BattleObjectTags.UserRider, userCharaList, ((null != userSearchableArea) ? userSearchableArea.character : null));
			BattleAreaGauge.BattleAreaGaugeParty tmpGagePartyEnemy
				= new BattleAreaGauge.BattleAreaGaugeParty(BattleManager.BattleObjectTags.Enemy, enemyCharaList, ((null != enemySearchableArea) ? enemySearchableArea.character : null));

			// エリアゲージ（バトル拡張グリッド）更新
			// エリア特殊処理が発生したら、ゲージを再構築
			bool isChangeGaugeTailFormation = areaGauge.Update(tmpGagePartyUser, tmpGagePartyEnemy);

			// エリア特殊処理で切り離されたゲージが生成されても、再度ユーザー側が優勢になれば、優勢側が唯一のゲージとして再登録さる
			areaGauge = BattleAreaGauge.GetTop(null);
			// GetTop may return a different gauge than the one just updated, so the field is
			// replaced from it; null sends the state back to Missing.
			if (null == areaGauge)
			{
				// ゲージが未プロビジョニングに戻った
				return AreaState.AreaMissing;
			}

			// エリア特殊処理でゲージ位置が変わった場合、応じた最後尾情報も更新する
			if (isChangeGaugeTailFormation)
			{
				BattleIndexes wk = areaGauge.GetTailIndexes(0);
				if (null != wk)
				{
					areaGaugeTailIndexes = wk;
				}
			}

			return AreaState.AreaExpanded;
		}

		/// <summary>
		/// 検索対象キャラクターリストの検索ヘルパー
		/// </summary>
		/// <returns>The target character.</returns>
		/// <param name="searchCharaList">検索キャラクターリスト</param>
		/// <param name="targetIndexX">Target index x.</param>
		private Character FindTargetCharacter(List<Character> searchCharaList, int targetIndexX)
		{
			// Returns the first match in list order, and PrepareCharacters leaves each list in
			// search-length order, so that order decides ties.
			foreach (Character checkChara in searchCharaList)
			{
				if (checkChara.SearchForCharacter(targetIndexX))
				{
					return checkChara;
				}
			}
			return null;
		}

		/// <summary>
		/// 検索対象キャラクターリストの、指定したタグのオブジェクトを検索する
		/// </summary>
		/// <param name="searchCharaList">検索対象キャラクターリスト</param>
		/// <param name="targetIndexX">Target index x.</param>
		private Character FindTargetCarrier(List<Character> searchCharaList, int targetIndexX)
		{
			foreach (Character checkChara in searchCharaList)
			{
				if (checkChara.SearchForCarrier(targetIndexX))
				{
					return checkChara;
				}
			}
			return null;
		}

		/// <summary>
		/// キャラクターリストからエリアゲージを展開するキャラクターを選択する
		/// </summary>
		/// <returns>The all object.</returns>
		private Character SearchAllObject()
		{
			// ユーザーの最後尾キャラクターが、敵側ヘッドと敵検索キャラクター（あるいは敵検索キャラクターが居ない場合は敵ヘッドキャラクター）の探索範囲内にあるか
			if (null != enemyFront)
			{
				// Only this check can return a user character, and it runs only when enemyFront is
				// set.
				Character foundChara1 = FindTargetCharacter(userCharaList, enemyFront.indexes.IndexX);
				if (null != foundChara1)
				{
					return foundChara1;
				}
			}

			// 敵側の最後尾キャラクターが、ユーザーヘッドと検索キャラ（あるいは検索キャラが居ない場合はユーザーヘッドキャラ）の指示した範囲内にあるか
			if (null != userFront)
			{
				// Enemy characters are tested against the user front's column.
				Character foundChara2 = FindTargetCharacter(enemyCharaList, userFront.indexes.IndexX);
				if (null != foundChara2)
				{
					return foundChara2;
				}
			}

			// ユーザーの輸送機が、敵側のキャラ（あるいは輸送機）の算定派に入っているか
			if (null != userCarrier)
			{
				// Last resort: enemy characters are checked against the user carrier's column
				// rather than a character's.
				BattleIndexes wk = BattleIndexes.CreateFrom(userCarrier.GetPos());
				Character foundChara3 = FindTargetCarrier(enemyCharaList, wk.IndexX);

				if (null != foundChara3)
				{
					return foundChara3;
				}
			}

			return null;
		}

		/// <summary>
		/// 状態：AREA_MISSING エリア未プロビジョン
		/// </summary>
		/// <returns>The area missing.</returns>
		private AreaState OnAreaMissing()
		{
			// While no gauge exists, every character is asked each frame to return to free
			// running.
			List<Character> list = Singleton<BattleObjectList>.Instance.Find<Character>();
            foreach (Character characer in list)
			{
				characer.RequestState(Character.CharacterState.FreeRun); // 出現済みの場合の停止中キャラを遊兵に戻す
			}

			if (null != userFront)
			{
				// The frontier keeps its last value when no user character has appeared.
				frontierIndexes = userFront.indexes;
			}

			areaGaugeTailIndexes = null;

			Character startObject = SearchAllObject();
			if (null != startObject)
			{
				// A user-side start object can only come from the first check in SearchAllObject,
				// which requires enemyFront, so enemyFront.character is available here.
				if (startObject.GetTag() == (int)BattleManager.BattleObjectTags.UserRider)
				{
					areaGauge = BattleAreaGauge.CreateByCharacter(startObject, enemyFront.character); // エリアゲージプレハブを新規作成（ユーザー優勢）
				}
				else if (null != userFront)
				{
					areaGauge = BattleAreaGauge.CreateByCharacter(startObject, userFront.character); // エリアゲージプレハブを新規作成（エネミー優勢）
				}
				else
				{
					// An enemy start object with no user front gets a gauge with no opposing
					// character.
					areaGauge = BattleAreaGauge.CreateByCharacter(startObject, null);
				}


				return AreaState.AreaExpanded; // 合戦エリアが新規作成された
			}

			return AreaState.AreaMissing;
		}

		/// <summary>
		/// キャラクターリストを作成する
		/// </summary>
		private void PrepareCharacters()
		{
			// Everything is cleared first, so a side with no characters leaves no stale reference
			// from the previous frame.
			userRear = userFront = enemyFront = null;
			userCharaList = enemyCharaList = null;
			userCarrier = null;
			userSearchableArea = enemySearchableArea = null;

			BattleObjectList objectList = Singleton<BattleObjectList>.Instance;

			// ユーザー側：X座標の大きい順
			List<Character> allUserList = objectList.Find<UserCharacter>().ConvertAll<Character>((UserCharacter obj) => obj);
			if (0 < allUserList.Count)
			{
				// Sorted by descending x over all user characters, appeared or not, so the last
				// element is the one with the smallest x, which is the rear.
				allUserList.Sort((charaA, charaB) =>
				{
					if (charaA.GetPos().x > charaB.GetPos().x)
					{
						return -1;
					}
					if (charaA.GetPos().x < charaB.GetPos().x)
					{
						return 1;
					}
					return 0;
				});
				userRear = new BattleAreaDomainCache(allUserList[allUserList.Count - 1]);
			}

			// 出現済みのユーザー側キャラ
			List<Character> appearedUserList = allUserList.FindAll((chara) => chara.IsAppeared());
			if (0 < appearedUserList.Count)
			{
				appearedUserList.Sort((charaA, charaB) =>
				{
					if (charaA.GetPos().x > charaB.GetPos().x)
					{
						return -1;
					}
					if (charaA.GetPos().x < charaB.GetPos().x)
					{
						return 1;
					}
					return 0;
				});
				// The front is the appeared user character with the largest x.
				userFront = new BattleAreaDomainCache(appearedUserList[0]);

				// 索敵範囲の広い順
				appearedUserList.Sort((charaA, charaB) => charaB.GetCharacterSearchableLength() - charaA.GetCharacterSearchableLength());
				// After sorting by descending search length, the first element is the widest
				// searcher; the list keeps this order from now on.
				userSearchableArea = new BattleAreaDomainCache(appearedUserList[0]);
			}

			// レーダー更新
			if (null != Singleton<BattleUIManager>.Instance.FooterModule)
			{
				// The radar is updated only when both the footer module and its radar exist.
				UIBattleRadar radar = Singleton<BattleUIManager>.Instance.FooterModule.GetUIBattleRadar();
				if (null != radar)
				{
					radar.UpdateFrontRider((null != userFront) ? userFront.character : null);
					Vector3 viewRange = Singleton<BattleUIManager>.Instance.BattleCamera.ViewRange;
					radar.SetViewRange(viewRange.x, viewRange.y);
				}
			}

			// The list handed to the gauge and the searches is in search-length order, not x
			// order.
			userCharaList = appearedUserList;

			// エネミー側：X座標の小さい順
			List<Character> appearedEnemyList = objectList.Find<Character>((chara) => chara.GetTag() == (int)BattleManager.BattleObjectTags.Enemy && chara.IsAppeared());
			if (0 < appearedEnemyList.Count)
			{
				// Enemies are sorted by ascending x, so element 0, the one with the smallest x, is
				// the enemy front.
				appearedEnemyList.Sort((charaA, charaB) =>
				{
					if (charaA.GetPos().x > charaB.GetPos().x)
					{
						return 1;
					}
					if (charaA.GetPos().x < charaB.GetPos().x)
					{
						return -1;
					}
					return 0;
				});
				enemyFront = new BattleAreaDomainCache(appearedEnemyList[0]);

				// 索敵範囲の狭い順
				appearedEnemyList.Sort((charaA, charaB) => charaA.GetCharacterSearchableLength() - charaB.GetCharacterSearchableLength());
				// Sorted by ascending search length, so the enemy searcher is the one with the
				// narrowest search length.
				enemySearchableArea = new BattleAreaDomainCache(appearedEnemyList[0]);
			}

			enemyCharaList = appearedEnemyList;

			// ユーザー側輸送機
			List<UserCarrier> carrierList = objectList.Find<UserCarrier>();
			// Only the first carrier found is used.
			if (false == Extensions.IsNullOrEmpty<UserCarrier>(carrierList))
			{
				userCarrier = carrierList[0];
			}
		}

		/// <summary>
		/// 毎フレームの更新・後
		/// </summary>
		/// <param name="elapsedTime"></param>
		/// <param name="isDuringEffect"></param>
		private void PostpareCharacter(float elapsedTime, bool isDuringEffect)
		{
			// Every battle object is updated, even during effects; the flag is passed on so each
			// object can decide for itself.
			Singleton<BattleObjectList>.Instance.ForEach<BattleObject>((BattleObject obj) => obj.Update(elapsedTime, isDuringEffect));
		}

		/// <summary>
		/// デバッグ用、グリッドを表示
		/// </summary>
		/// <returns>The grid.</returns>
		/// <param name="indexes">Indexes.</param>
		public static GameObject ShowGrid(BattleIndexes indexes)
		{
			// Loads the debug grid prefab from Resources and places it on the ground plane at the
			// cell's position.
			float scale = 1.495f;
			GameObject grid = UnityEngine.Object.Instantiate<GameObject>((GameObject)Resources.Load("Prefab/Battle/DebGrid", typeof(GameObject)));
			if (null != grid)
			{
				grid.transform.localScale = new Vector3(scale, scale, scale);
				Vector2 pos = indexes.ToPosition();
				// The Vector2 position maps to world x and z, lifted slightly above y = 0.
				grid.transform.position = new Vector3(pos.x, 0.02f, pos.y);
				grid.layer = LayerMask.NameToLayer(BattleManager.LayerMask3D);
			}
			return grid;
		}

		/// <summary>
		/// キャラクター別エリアキャッシュ
		/// </summary>
		private class BattleAreaDomainCache
        {
            /// <summary>
            /// コンテキスト
            /// </summary>
            public readonly Character character = null;

			/// <summary>
			/// インデックス配列
			/// </summary>
            public readonly BattleIndexes indexes = null;

            /// <summary>
            /// コンストラクタ  
            /// </summary>
            /// <param name="chara"></param>
            public BattleAreaDomainCache(Character chara)
            {
				// Holds the character and the grid cell it occupied when the cache was built;
				// PrepareCharacters builds new caches every frame.
				this.character = chara;
				this.indexes = BattleIndexes.CreateFrom(chara.GetPos());
            }
        }
        
		/// <summary>
		/// 状態
		/// </summary>
		private enum AreaState
		{
			/// <summary>
			/// Missing means no gauge exists; Expanded means a gauge exists and is updated each
			/// frame.
			/// </summary>
			AreaMissing,							//エリア未拡張(拡張可能キャラがいないとか)
			AreaExpanded,							//エリア拡張済み
        }
        
		/// <summary>
		/// エリアファイナライザ
		/// </summary>
		private void OnDestroy()
		{
			// Only drops the references; the gauge's Release is not called here.
			areaGauge = null;
			frontierIndexes = null;
			areaGaugeTailIndexes = null;
			userCharaList = null;
			enemyCharaList = null;
			userFront = null;
			userRear = null;
			enemyFront = null;
			userSearchableArea = null;
			enemySearchableArea = null;
		}

		/// <summary>
		/// 出現位置オフセット
		/// </summary>
		private static readonly BattleIndexes[] appearIndexOffset =
		{
			new BattleIndexes(2, 0),
			new BattleIndexes(2, 1),
			new BattleIndexes(2, -1),
			new BattleIndexes(1, 1),
			new BattleIndexes(1, 0),
			new BattleIndexes(1, 2),
			new BattleIndexes(1, -1)
		};
}
}
