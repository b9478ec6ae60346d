/*
 * Maintains, for each side of a battle, a doubly linked chain of area gauges ordered from shorter
 * to longer range, each holding a grid position two columns past the one before it, and tells
 * characters where to stand. The two chains start from the same position facing opposite ways, and
 * their front gauges point at each other through the enemy link, so walking from either front with
 * ForEach visits both sides. Update is the per-frame entry point: it filters the parties, removes
 * front gauges whose range has no appeared character, inserts gauges for free-running characters,
 * then, if any gauge raised its request flag, sends each matching character to its slot. A static
 * field keeps the current front for GetTop, and each gauge marks its range as present in
 * BattleUserState while it exists.
 */
using System.Collections.Generic;
using static App.Model.Unit;
using UnityEngine;

namespace BattleScene.Logic
{
	/// <summary>
	/// キャラクタが配置される場所を管理。
	/// </summary>
	public class BattleAreaGauge
	{
		/// <summary>
		/// Chip line GetTailIndexes uses for a gauge's last slot, and the column distance
		/// FilterCharacterBySearcher keeps around this gauge.
		/// </summary>
		private const int AreaGaugeLength = 6;


		/// <summary>
		/// 範囲
		/// </summary>
		private readonly BattleRange range;

		/// <summary>
		///  - 0 ユーザArea
		///  - 1 敵Area 
		/// </summary>
		private readonly int tag;

		/// <summary>
		/// 進む方向を表します。
		/// </summary>
		private readonly bool dirLeft;


		/// <summary>
		/// 現在の座標
		/// </summary>
		private BattleIndexes indexes;


		/// <summary>
		/// リンクリスト用の設定
		/// </summary>
		private BattleAreaGauge next;

		/// <summary>
		/// Previous gauge toward the shorter ranges; null on the front gauge, which GetTop relies
		/// on when walking back.
		/// </summary>
		private BattleAreaGauge prev;


		/// <summary>
		/// 敵キャラクタの範囲情報。
		/// 範囲の重複がある場合に一斉に更新する必要があるため、情報を保持しておく
		/// </summary>
		private BattleAreaGauge enemy;


		// Fianl flags
		private bool setupComplated;

		/// <summary>
		/// Set when a gauge is placed at a position another gauge already holds;
		/// CheckAndReconstructDuplicated looks only at gauges with this flag, and ResolveIndexes
		/// clears it once the gauges behind are spread out again.
		/// </summary>
		private bool bIndexDuplicated;

		/// <summary>
		/// 各キャラクタの Update処理にて、キャラクタのセットアップを行い、 trueにセットする
		/// </summary>
		private bool requestSetupCharFlag;


		/// <summary>
		/// 先頭のエリアゲージ。
		/// </summary>
		private static BattleAreaGauge _ownerAreaGauge = null;

		// 1つずらした位置をずらす
		//     3
		//    2
		//     1
		//    0
		//     5
		//    4
		//     7
		//    6
		private static readonly BattleIndexes[] ancherIndexOffset =
		{
			new BattleIndexes(+1,  0), //index 0
			new BattleIndexes( 0,  0), //index 1

			new BattleIndexes(+1, -1), //index 2
			new BattleIndexes( 0, -1), //index 3

			new BattleIndexes(+1, -2), //index 4
			new BattleIndexes( 0, -2), //index 5

			new BattleIndexes(+1, -3), //index 6
		};


		/// <summary>
		/// キャラクタ用。
		/// </summary>
		/// <param name="indexes"></param>
		/// <param name="range"></param>
		/// <param name="tag"></param>
		/// <param name="dirLeft"></param>
		private BattleAreaGauge(BattleIndexes indexes, BattleRange range, int tag, bool dirLeft)
		{
			this.range = range;
			this.tag = tag;
			this.dirLeft = dirLeft;

			// SetIndexes also raises requestSetupCharFlag, so every new gauge asks for its
			// characters to be placed on the next UpdateArea.
			SetIndexes(indexes);
			// Marks this range as present for this side in BattleUserState; RemoveArea clears it
			// again.
			SetAreaRange(range, tag, true);
		}

		/// <summary>
		/// 自分自身を生成する。
		/// </summary>
		public static BattleAreaGauge CreateByCharacter(Character chara, Character enemyFront = null)
		{
			// When enemyFront is given, the enemy chain is built at the same time.
			return CreateAreaGauge(chara, enemyFront);
		}

		/// <summary>
		/// // 自分の持っているAreaの長さを返す
		/// </summary>
		/// <returns>The area gauge width.</returns>
		public int CalcAreaGaugeWidth()
		{
			// Counts gauges on both chains, since ForEach also walks from the enemy link; own
			// Short, Middle, Long plus enemy Short gives 4.
			int width = 0;
			ForEach(this, (gauge) =>
			{
				width++;
			}
			);
			return width;
		}

		/// <summary>
		/// tag の値から最後尾の indexes を返す
		/// </summary>
		/// <returns>The tail indexes.</returns>
		/// <param name="tag">Tag.</param>
		public BattleIndexes GetTailIndexes(int tag)
		{
			// Only this gauge's tag or its enemy's tag is recognised; any other tag returns null.
			BattleAreaGauge dirtyGauge = null;
			if (tag == this.tag)
			{
				dirtyGauge = GetTail(this);
			}
			else if (enemy != null
				&& enemy.tag == tag)
			{
				dirtyGauge = GetTail(enemy);
			}
			return dirtyGauge != null ? dirtyGauge.IndexesByChipLine(AreaGaugeLength) : null;
		}

		/// <summary>
		/// 保持する Indexes を返します。
		/// </summary>
		/// <returns>The indexes.</returns>
		public BattleIndexes GetIndexes()
		{
			return new BattleIndexes(indexes);
		}

		/// <summary>
		///  リリースしない状態になるので全員に対してセットアップする.
		/// </summary>
		private void Setup(bool Recursive)
		{
			// Following gauges are set up before the completed check, so they are reached even
			// when this gauge was already set up.
			if (next != null)
			{
				next.Setup(Recursive);
			}

			// A repeated call leaves the request flag alone; moved gauges get it from SetIndexes
			// instead.
			if (setupComplated)
			{
				AreaLog("AreaGauge has already been setuped.");
				return;
			}

			AreaLog(" setuped.");
			requestSetupCharFlag = true;

			setupComplated = true;
		}

		/// <summary>
		/// もっとも手前のAreaを消す。
		/// アイテムが登場している状態とか。
		/// </summary>
		private BattleAreaGauge RemoveFront()
		{
			// Removes only the front gauge and returns the new front, or null when it was the only
			// gauge on its chain.
			AreaLog("RemoveFront");
			// A gauge never set up, or already removed, is left as it is and returned unchanged.
			if (!setupComplated)
			{
				Debug.LogError(this + "setup is not complated, but call release");
				return this;
			}

			// すでにEnemy情報がつながっているため入れ替える必要がある
			BattleAreaGauge newEnemy = enemy;
			// Both links are saved first because RemoveArea(false) nulls next, prev and enemy on
			// this gauge.
			BattleAreaGauge newTop = next;
			RemoveArea(false);
			// Clears the new front's prev; it then takes the removed gauge's position,
			// ResolveIndexes re-spaces the rest two columns apart, and the saved enemy is linked
			// to it, so the chains stay joined at their fronts.
			ConnectNext(null, newTop);

			// つながっている状態を更新する
			if (newTop != null)
			{
				// 次がいない場合は何もしない
				// 位置を払いだす
				newTop.SetIndexes(indexes);

				// 位置を解消します
				newTop.ResolveIndexes();
			}

			// Enemy情報、ToP情報の更新
			ConnectEnemy(newTop, newEnemy);

			// また新しい先頭からセットアップする
			if (newTop != null)
			{
				newTop.Setup(true);
			}

			// return new top
			return newTop;
		}

		/// <summary>
		/// AreaGaugeを破棄します。
		/// </summary>
		public void Release()
		{
			AreaLog("Release");
			// Requires a completed setup; otherwise an error is logged and nothing is removed.
			if (!setupComplated)
			{
				Debug.LogError(this + "setup is not complated, but call release");
				return;
			}

			AreaLog("Area gauge is lost.");
			// 二重に情報を持っているので両方からRemoveする必要がある
			if (enemy != null)
			{
				// The enemy chain goes first; each RemoveArea recurses through next, clearing UI
				// flags and freeing characters on both sides.
				enemy.RemoveArea(true);
			}

			RemoveArea(true);
			// GetTop(null) returns null from here until another front is stored.
			_ownerAreaGauge = null;
		}

		/// <summary>
		/// キャラクタがTargetable可能な範囲の検索のためのFilterリストを生成します。
		/// </summary>
		private List<Character> FilterCharacterBySearcher(
			int tag, List<Character> list, Character farlengthChara)
		{
			// An empty party is returned as is; otherwise list[0] decides the direction for the
			// whole list.
			if (!(list.Count > 0))
				return list;

			// With no searcher, as Update passes, the limit is six columns from this gauge: for X
			// = 10 and a right-facing first character the limit is 4 and characters at X >= 4 are
			// kept; facing left it is 16 and X <= 16 is kept.
			int length = 0;
			if (farlengthChara != null)
			{
				length = farlengthChara.GetCharacterSearchableLength();
			}
			else
			{
				if (!list[0].IsLeftDirection())
				{
					length = indexes.IndexX - AreaGaugeLength;
				}
				else
				{
					length = indexes.IndexX + AreaGaugeLength;
				}
			}

			if (!list[0].IsLeftDirection())
			{
				return list.FindAll(obj =>
				{
					BattleIndexes index = BattleIndexes.CreateFrom(obj.GetPos());
					return index.IndexX >= length;
				});
			}

			return list.FindAll(obj =>
			{
				BattleIndexes index = BattleIndexes.CreateFrom(obj.GetPos());
				return index.IndexX <= length;
			});
		}

		/// <summary>
		/// 存在しない、Character情報を持つ情報を削除します。
		/// </summary>
		private BattleAreaGauge RemoveUnnecessaryArea(List<Character> ownList, List<Character> theirList)
		{
			// Set when the enemy front was replaced in this pass.
			bool bDepenekoReleased = false;

			// 敵Areaが先行する場合があるため
			if (enemy != null)
			{
				// The enemy side is cleared first. A null result means ClearLostArea has already
				// released both chains, so there is nothing left to update.
				BattleAreaGauge newGauge = enemy.ClearLostArea(theirList);
				if (newGauge == null)
				{
					//そもそもアイテムがないからリリースするっていうパターン
					return null;
				}

				// RemoveFront already links the new enemy front to this gauge; this repeats the
				// link.
				if (enemy != newGauge)
				{
					// 入れ替えられた場合。どっちかがリアられた可能性がある。
					ConnectEnemy(this, newGauge);
					bDepenekoReleased = true;
				}
			}

			// Saved because RemoveFront on this gauge nulls its enemy link.
			BattleAreaGauge prevEnemy = enemy;
			BattleAreaGauge newGauge2 = ClearLostArea(ownList);
			if (newGauge2 == null)
			{
				//そもそもアイテムがないからリリースするっていうパターン
				return null;
			}
			// A different result means this front was removed; the new own front is linked to the
			// saved enemy front, and when one exists that enemy front is returned and stored as
			// the static front.
			if (newGauge2 != this)
			{
				// RemoveFront で入れ替わった。
				ConnectEnemy(newGauge2, prevEnemy);
				if (prevEnemy != null)
				{
					newGauge2 = prevEnemy;
					_ownerAreaGauge = newGauge2;
				}

				// When both fronts changed in the same pass, Release is called on this gauge and
				// null is returned, which Update reports as true.
				if (bDepenekoReleased)
				{
					Release();
					return null;
				}
			}
			return newGauge2;
		}

		/// <summary>
		/// 新しいキャラクタリストにいない場合リリースする。
		/// </summary>
		private BattleAreaGauge ClearLostArea(List<Character> targetList)
		{
			// A null list releases both chains through Release and returns null.
			if (targetList == null)
			{
				AreaLog("lost, character is not exist in all area.");
				Release();
				return null;
			}
			else if (!HasCharacter(targetList))
			{
				// Reached when no appeared character in the list has this front's range; only the
				// front is removed per call.
				AreaLog("lost, character is not exist in top area.");
				// Kept because RemoveFront clears this gauge's enemy link; when no own gauge
				// remains, the enemy chain is released as well.
				var backupEnemy = enemy;
				var newGauge = RemoveFront();

				if (newGauge == null)
				{
					if (backupEnemy != null)
					{
						backupEnemy.Release();
					}
					return null;
				}
				else
				{
					return newGauge;
				}
			}
			return this;
		}

		/// <summary>
		/// 自身の前に必要であれば新しいAreaGaugeを追加します。
		/// </summary>
		private BattleAreaGauge InsertArea(List<Character> ownList, List<Character> theirList)
		{
			// Own characters may produce a new, shorter-range front that is returned; enemy
			// characters extend only the enemy chain.
			BattleAreaGauge area = this;
			area = UpdateWithNewCharacters(area, ownList);
			area = UpdateWithNewCharacters(area, theirList);

			// Stored before the duplicate checks so GetTop(null) already sees a newly inserted
			// front.
			_ownerAreaGauge = area;

			// InsertAreaの結果を受理して、next に indexDuplicateされた情報があれば解消する
			area.CheckAndReconstructDuplicated(ownList);
			// Each chain's check stops at the first gauge it resolves, so at most one resolution
			// per chain per call.
			if (enemy != null)
			{
				// このチェックにより 新たな byDuplicated なものも生成する
				area.enemy.CheckAndReconstructDuplicated(theirList);
			}

			return area;
		}

		/// <summary>
		/// 自身とリンクするエリアゲージそれぞれに対して
		/// キャラクタの配置に関するリクエストがあればそれを行います。
		/// </summary>
		private bool UpdateArea()
		{
			// Placement runs for every gauge on both chains if any one asked, and the result tells
			// Update whether characters were sent to new slots.
			bool bUpdateCharacter = HasRequestSetupCharacter();
			if (bUpdateCharacter)
			{
				ForEach(this, (gauge) =>
					{
						gauge.SetupCharacters();
					});
			}
			return bUpdateCharacter;
		}

		/// <summary>
		/// BattleAreaGauge のデータを元に、登場済の Character の配置を更新する
		/// </summary>
		public bool Update(BattleAreaGaugeParty userParty, BattleAreaGaugeParty enemyParty)
		{
			List<Character> ownList = null;
			List<Character> theirList = null;
			// A chain tag that does not match the user party is treated as the enemy party's
			// chain.
			if (tag == (int)userParty.Tag)
			{
				ownList = FilterCharacterBySearcher((int)userParty.Tag,
					userParty.Party,
					null);
				theirList = FilterCharacterBySearcher((int)enemyParty.Tag,
					enemyParty.Party,
					null);
			}
			else
			{
				ownList = FilterCharacterBySearcher((int)enemyParty.Tag,
					enemyParty.Party,
					null);
				theirList = FilterCharacterBySearcher((int)userParty.Tag,
					userParty.Party,
					null);
			}

			// 存在しないエリア情報をまず削除
			var newGauge = RemoveUnnecessaryArea(ownList, theirList);
			// Null means the chains were released in RemoveUnnecessaryArea; true is returned and
			// no insertion happens.
			if (newGauge == null)
			{
				return true;
			}

			// 新規登場に伴うエリア情報の生成
			newGauge = newGauge.InsertArea(ownList, theirList);
			// True whenever character placement was requested this frame.
			return newGauge.UpdateArea();
		}

		/// <summary>
		/// Searches both chains for the gauge of this range and tag and returns its seven anchor
		/// positions, or null when there is none.
		/// </summary>
		public List<BattleIndexes> GetAreaIndexesByRange(BattleRange range, int tag)
		{
			var gauge = Find(this, range, tag);
			return gauge != null ? gauge.GetAreaBattleIndexes() : null;
		}

		/// <summary>
		/// Areaでキャラクタ配置に影響する変更がないかを返却する。
		/// </summary>
		private bool HasRequestSetupCharacter()
		{
			// ORs the request flags of all gauges on both chains.
			var bUpdate = false;
			ForEach(this, gauge=>
				{
					bUpdate |= gauge.requestSetupCharFlag;
				});
			return bUpdate;
		}

		/// <summary>
		/// 新しいキャラクタ情報を元に、 鎖情報を解消します。
		/// </summary>
		private static BattleAreaGauge UpdateWithNewCharacters(
			BattleAreaGauge top, List<Character> targets)
		{
			// Only FreeRun or None characters are considered; ReleaseCharacters puts characters of
			// removed gauges into FreeRun, so they are picked up here again.
			targets.ForEach(obj =>
				{
					// FreeRunかwaitの時は探す必要がある
					if (obj.GetState() == Character.CharacterState.FreeRun
						|| obj.GetState() == Character.CharacterState.None)
					{
						// 登録されていなければ登録する
						top = top.UpdateWithNewCharacter(obj);
					}
				}
			);
			return top;
		}

		/// <summary>
		/// キャラクタを更新する
		/// </summary>
		private BattleAreaGauge UpdateWithNewCharacter(Character newChar)
		{
			AreaLog("[" + newChar + "] is checked with area.");
			var newTag = newChar.GetTag();
			BattleRange newRange = newChar.GetRange();
			// Find searches both chains, so a character whose range already has a gauge on its
			// side only raises the request flag.
			BattleAreaGauge area = Find(this, newRange, newTag);
			BattleAreaGauge newArea = this;

			// 該当範囲が見つからなければ作成する
			if (area == null)
			{
				// An own range goes into this chain, possibly as a new front that is returned; an
				// enemy range extends the enemy chain, or creates it when there is none.
				if (newTag == tag)
				{
					// 自陣のキャラクタ range
					newArea = InsertArea(newRange);
					newArea.Setup(true);
				}
				else
				{
					if (enemy != null)
					{
						enemy = enemy.InsertArea(newRange);
						enemy.Setup(true);
					}
					else
					{
						// 作成する
						CreateEnemyArea(newChar, newTag);
					}
				}
			}

			// Raised even when a gauge already existed, so UpdateArea repositions whenever a
			// FreeRun or None character is seen.
			requestSetupCharFlag = true;
			return newArea;
		}


		//
		// Instance logic
		//
		private void SetIndexes(BattleIndexes indexes)
		{
			// Every position change asks for this gauge's characters to be re-placed.
			this.indexes = indexes;
			requestSetupCharFlag = true;
		}

		/// <summary>
		/// 右の 次の Range の indexを計算して返す。もとを１つずらす。とりあえず。
		/// </summary>
		/// <returns>The after indexes.</returns>
		private BattleIndexes CalcAfterIndexes()
		{
			// Ranges sit two columns apart: facing left the next range is at X + 2, otherwise X -
			// 2, so a gauge at X = 10 facing right gets its next at 8.
			int dir = dirLeft ? +2 : -2;
			BattleIndexes newIndexes = new BattleIndexes(
				indexes.IndexX + dir, indexes.IndexY);
			return newIndexes;
		}

		/// <summary>
		/// 右隣使いされるAreaGuugeを新規作成して リンクリストする。
		/// 次のCharacterを処理するために使われます。
		/// </summary>
		private BattleAreaGauge CreateAfterArea()
		{
			BattleAreaGauge newArea = null;
			// Creates the next range only below Long; at Long it returns null, which ends the
			// build loops in CreateAreaGauge and CreateEnemyArea. ConnectNext overwrites
			// this.next, so callers relink any old successor.
			if (range < BattleRange.Long)
			{
				newArea = new BattleAreaGauge(CalcAfterIndexes(), range + 1, tag, dirLeft);
				ConnectNext(this, newArea);
			}
			return newArea;
		}

		private BattleIndexes CalcBeforeIndexes()
		{
			// Mirror of CalcAfterIndexes: two columns back toward the shorter ranges.
			int dir = !dirLeft ? +2 : -2;
			BattleIndexes newIndexes = new BattleIndexes(
				indexes.IndexX + dir, indexes.IndexY);
			return newIndexes;
		}

		/// <summary>
		/// 左のAereaGauge生成
		/// すべてのBattleObjectが生成し終わった後に append
		/// </summary>
		private BattleAreaGauge CreateBeforeArea()
		{
			// Tries each lower range, nearest first, and stops at the first with an appeared
			// character of this tag; a range with nobody is skipped, so Long can be joined
			// straight to Short.
			BattleAreaGauge createdArea = null;

			// Farlength から検索してみて登場していなければ
			for (var scanRange = range; scanRange > BattleRange.Short; scanRange--)
			{
				BattleRange newRange = scanRange - 1;
				//自分より Far な Character がいるかを検索しなければならないため、BattleObjectList を検索します。
				List<Character> characters = Singleton<BattleObjectList>.Instance.Find<Character>();

				//次に指定した範囲のキャラクタがいるかを検索してみて 登場しているのであれば
				Character existCharacter = characters.Find(obj =>
				{
					bool bAppeared = true;
					// bAppeared is always true, so this is a plain IsAppeared check.
					return obj.GetTag() == tag && obj.GetRange() == newRange
							&& obj.IsAppeared() == bAppeared;
				});

				//  登場済キャラクタがいればAreagaugeを。。
				if (existCharacter != null)
				{
					// The new gauge becomes this one's prev; CreateAreaGauge repeats from it until
					// null, ending on the front.
					createdArea = new BattleAreaGauge(CalcBeforeIndexes(), newRange, tag, dirLeft);
					ConnectNext(createdArea, this);
					break;
				}
			}
			return createdArea;
		}

		/// <summary>
		/// キャラクタに関連する敵Areaを作成する。
		/// 自身から指定したキャラクタのRangeに合わせてAreaGaugeを作成するのと同時に、
		/// 次の範囲に敵キャラクタがいるかを探して繋がりを構築する。
		/// 
		/// 自分自身のAreaに関連するEnemyAreaのため呼び出し元は必ずAreaGaugeを保持している
		/// </summary>
		/// <param name="enemyFront">新しいキャラクタ</param>
		/// <param name="tag">キャラクタのタグ。敵勢力を引き継ぐ</param>
		private void CreateEnemyArea(Character enemyFront, int tag)
		{
			BattleAreaGauge enemyGauge = null;
			BattleRange farRange = enemyFront.GetRange();
			// ここは初回呼び出し時のチェック
			if (farRange <= BattleRange.Long)
			{
				// CreateEnemyArea を　ベースに処理の都合上他にキャラクタがいなかった場合にも入る
				List<Character> characters = Singleton<BattleObjectList>.Instance.Find<Character>();

				// The enemy front starts at this gauge's position facing the other way, so the two
				// chains grow apart from a shared point.
				enemyGauge = new BattleAreaGauge(indexes, farRange, tag, !dirLeft);
				ConnectEnemy(this, enemyGauge);

				// Extends the enemy chain while an appeared enemy character has a longer range
				// than the last gauge: a Short front with an appeared Long enemy gets Middle, then
				// Long, then stops.
				while (enemyGauge != null)
				{
					Character exstCharacter = characters.Find(obj =>
					{
						bool bAppeared = true;
						return obj.GetTag() == tag
								&& obj.GetRange() > enemyGauge.range
								&& obj.IsAppeared() == bAppeared;
					});

					if (exstCharacter != null)
					{
						enemyGauge = enemyGauge.CreateAfterArea();
					}
					else
					{
						// 存在しないのでおわり しらべるのやめる。
						break;
					}
				}
			}

			// Sets up the whole enemy chain; when the range check failed, any existing enemy link
			// is set up instead.
			if (this.enemy != null)
			{
				this.enemy.Setup(true);
			}
		}

		/// <summary>
		/// 指定した Lineで特定のindex を場所を返却します。
		/// </summary>
		/// <param name="line">ChipLine</param>
		private BattleIndexes IndexesByChipLine(int line)
		{
			if (line % 2 == 0)
			{
				// village = 1 enemy = -1
				int i = !dirLeft ? -1 : 1;
				return new BattleIndexes(indexes.IndexX + i, line / 2);
			}
			return new BattleIndexes(indexes.IndexX, (line - 1) / 2);
		}

		private void SetupCharacters()
		{
			AreaLog("Setup Characters[" + tag + "][" + range + "]");
			// Takes all targetable characters of this side from the shared BattleObjectList; only
			// those whose range matches this gauge are moved.
			var characters = Singleton<BattleObjectList>.Instance
				.Find<Character>(obj =>
				{
					// Char に tag と range がセットされているので探して行く
					bool bTargetable = true;
					return obj.GetTag() == tag
							&& obj.IsTargetable() == bTargetable;
				});

			characters.ForEach(obj =>
				{
					// Each match is sent to RunForArea toward its chip-line slot as a world
					// position.
					if (obj.GetRange() == range)
					{
						BattleIndexes newIndexes = IndexesByChipLine(obj.GetChipLine());
						AreaLog("AreaGauge : set [" + obj + "] to " + newIndexes);
						obj.RequestState(Character.CharacterState.RunForArea, newIndexes.ToPosition());
					}
				}
			);
			// Cleared after the requests are sent, so HasRequestSetupCharacter stops reporting
			// this gauge.
			requestSetupCharFlag = false;
			AreaLog("Setup Characters[" + tag + "][" + range + "] done.");
		}

		/// <summary>
		///  自身のエリアにいるキャラクタ情報を動的登場可能にします。
		/// </summary>
		private void ReleaseCharacters()
		{
			// Targetable characters of this side and range go back to FreeRun, making them
			// candidates again in UpdateWithNewCharacters.
			List<Character> characters = Singleton<BattleObjectList>.Instance.Find<Character>();
			characters.ForEach(obj =>
				{
					//　自分自身の特定のレンジにいるキャラクタ情報を FreeRun　に設定する
					if (obj.GetTag() == tag && obj.GetRange() == range && obj.IsTargetable())
					{
						obj.RequestState(Character.CharacterState.FreeRun);
					}
				}
			);
		}

		/// <summary>
		/// リンクを解消します。
		/// </summary>
		private void RemoveArea(bool bRecursive)
		{
			SetAreaRange(range, tag, false);
			ReleaseCharacters();
			// Recursion happens before next is nulled; with false only this gauge is removed and
			// the caller relinks the rest.
			if (bRecursive && next != null)
			{
				next.RemoveArea(bRecursive);
			}

			// Also resets setupComplated, so later RemoveFront or Release calls on this gauge log
			// an error and return early.
			next = null;
			prev = null;
			enemy = null;
			setupComplated = false;
		}

		/// <summary>
		/// 自身が持つキャラクタないに対象キャラクタがいるかをチェックします。
		/// </summary>
		private bool HasCharacter(List<Character> targetList)
		{
			// 選択されたDodgeableCharacter のReange がいるかどうかをチェックする
			bool findAny = targetList.Find(
				obj => {
					bool bAppeared = true;
					// Matches on range and appearance only; callers pass one side's list.
					return obj.GetRange() == range && obj.IsAppeared() == bAppeared;
				}) != null;

			return findAny;
		}

		/// <summary>
		/// 特定のRangeにキャラクタがいる状態か、キャラクタがRangeを離れた状態かのチェック
		/// 位置情報がinsertAreaでつまって間隔が開かなくなっていたらtrue
		/// </summary>
		private bool CheckAndReconstructDuplicated(List<Character> targetList)
		{
			// Walks to the tail and stops at the first duplicated gauge with a character of its
			// range where, facing left, the character's x is below slot x plus offset, otherwise
			// above slot x minus offset; the gauges behind it are then re-spaced and true is
			// returned.
			const float offset = 1.05685f;
			BattleAreaGauge gauge = this;
			while (gauge != null)
			{
				if (gauge.bIndexDuplicated)
				{
					// あっち側に見ていないキャラクタがいるかどうか探す
					Character existCharacter = targetList.Find(chara =>
					{
						if (chara.GetRange() == gauge.range)
						{
							//中間判定
							BattleIndexes newIndexes = gauge.IndexesByChipLine(chara.GetChipLine());
							return gauge.dirLeft
								? newIndexes.ToPosition().x + offset > chara.GetPos().x
								: newIndexes.ToPosition().x - offset < chara.GetPos().x;
						}
						return false;
					});

					if (existCharacter != null)
					{
						gauge.ResolveIndexes();
						return true;
					}
				}
				gauge = gauge.next;
			}
			return false;
		}

		/// <summary>
		/// 場所を再調整する。
		/// 崩れの解消処理
		/// </summary>
		private void ResolveIndexes()
		{
			// indexes の解消
			BattleAreaGauge gauge = this;
			// Each gauge that has a next moves that next two columns further on and drops its own
			// duplicated flag; the tail's flag is left as is. From X = 10 facing right, the
			// following gauges go to 8 and 6.
			while (gauge != null)
			{
				if (gauge.next != null)
				{
					BattleIndexes newIndexes = gauge.CalcAfterIndexes();
					gauge.next.SetIndexes(newIndexes);
					gauge.bIndexDuplicated = false;
				}
				gauge = gauge.next;
			}
		}

		/// <summary>
		/// 特定の範囲にデータを挿入する。
		/// 指定した範囲がない場合はキャラクタを挿入する。
		/// 存在する場合は指定したキャラクタソートされるべきリストを元に削除した情報を再登録する。
		/// キャラクタを挿入したり再登録したりする場合は Indexesの解消も行っていく。
		/// </summary>
		private BattleAreaGauge InsertArea(BattleRange range)
		{
			// A shorter range than this gauge becomes the new front at the same position, flagged
			// duplicated, and takes over the enemy link; this gauge's enemy is nulled so only the
			// fronts hold it.
			if (range < this.range)
			{
				var inserted = new BattleAreaGauge(
					               indexes, range, tag, dirLeft) {
					bIndexDuplicated = true
				};
				ConnectNext(inserted, this);
				ConnectEnemy(inserted, enemy);
				enemy = null;
				return inserted;
			}
			else
			{
				BattleAreaGauge dirtyGauge = null;
				// Finds the nearest existing gauge of this side with a longer range; the new gauge
				// goes just before it.
				for (var r = (int)range + 1; r <= (int)BattleRange.Long; r++)
				{
					dirtyGauge = Find(this, (BattleRange)r, tag);
					if (dirtyGauge != null)
						break;
				}

				if (dirtyGauge == null)
				{
					// No longer range exists, so the tail is extended until the requested range is
					// reached.
					BattleAreaGauge tail = GetTail(this);
					while (tail.range != range)
					{
						tail = tail.CreateAfterArea();
					}
					return this;
				}

				// dirtyGauge's range is above the requested one, so it lies past this gauge and
				// has a prev. The new gauge gets prev's after-position, which dirtyGauge already
				// holds, hence the flag: Short at 10 and Long at 8 facing right, inserting Middle
				// puts Middle at 8 beside Long until ResolveIndexes moves Long to 6.
				var insertElement = dirtyGauge.prev.CreateAfterArea();
				insertElement.bIndexDuplicated = true;
				while (insertElement.range != range)
				{
					Debug.LogError("Logic Error, inserted new area(" + insertElement.range
					+ ") != required area (" + range + ")");
					insertElement = insertElement.CreateAfterArea();
					insertElement.bIndexDuplicated = true;
				}

				// Re-links the new gauge in front of dirtyGauge, since CreateAfterArea replaced
				// prev's next link.
				ConnectNext(insertElement, dirtyGauge);
				return this;
			}
		}

		/// <summary>
		/// 配置作業のレンジのBoolをコントロールして
		/// 外部からのWarningUIに影響をあたえる
		/// </summary>
		private void SetAreaRange(BattleRange range, int tag, bool bExist)
		{
			// Tag 1 selects the enemy flags and any other tag the user flags; ranges other than
			// Short, Middle and Long change nothing.
			switch (range)
			{
				case BattleRange.Short:
					{
						if (tag == 1)
						{
							Singleton<BattleUserState>.Instance.SetAreaGauge(BattleUserState.AreaGaugeType.ENEMY_SHORT, bExist);
						}
						else
						{
							Singleton<BattleUserState>.Instance.SetAreaGauge(BattleUserState.AreaGaugeType.USER_SHORT, bExist);
						}
						break;
					}
				case BattleRange.Middle:
					{
						if (tag == 1)
						{
							Singleton<BattleUserState>.Instance.SetAreaGauge(BattleUserState.AreaGaugeType.ENEMY_MIDDLE, bExist);
						}
						else
						{
							Singleton<BattleUserState>.Instance.SetAreaGauge(BattleUserState.AreaGaugeType.USER_MIDDLE, bExist);
						}
						break;
					}
				case BattleRange.Long:
					{
						if (tag == 1)
						{
							Singleton<BattleUserState>.Instance.SetAreaGauge(BattleUserState.AreaGaugeType.ENEMY_LONG, bExist);
						}
						else
						{
							Singleton<BattleUserState>.Instance.SetAreaGauge(BattleUserState.AreaGaugeType.USER_LONG, bExist);
						}
						break;
					}
			}
		}

		/// <summary>
		/// 原点のIndexを取得する
		/// </summary>
		public static BattleIndexes CalcOriginIndexes(Character chara)
		{
			//キャラクタの位置
			BattleIndexes battleIndexes = BattleIndexes.CreateFrom(chara.GetPos());
			//キャラクタのChiplineの数字
			int i = chara.GetChipLine();
			// The chip line indexes the seven-entry anchor table directly, so it must be 0 to 6.
			BattleIndexes index = ancherIndexOffset[i];
			BattleIndexes originIndexes = null;
			if (!chara.IsLeftDirection())
			{
				originIndexes = battleIndexes + index;
			}
			else
			{
				originIndexes = new BattleIndexes(
					battleIndexes.IndexX - index.IndexX, 
					battleIndexes.IndexY + index.IndexY);
			}
			return originIndexes;
		}


		/// <summary>
		/// キャラクタのChiplineから割り出したIndexに BarrleAreaGauge を展開する。
		/// </summary>
		private static BattleAreaGauge CreateAreaGauge(Character chara, Character enemyFront)
		{
			var originAreaGauge = new BattleAreaGauge(
				CalcOriginIndexes(chara),
				chara.GetRange(),
				chara.GetTag(),
				chara.IsLeftDirection());

			BattleAreaGauge battleAreaGauge = originAreaGauge;
			// Builds every longer range up to Long behind the origin.
			while (battleAreaGauge != null)
			{
				battleAreaGauge = battleAreaGauge.CreateAfterArea();
			}

			battleAreaGauge = originAreaGauge;
			// Prepends shorter ranges that have appeared characters; originAreaGauge ends as the
			// front gauge.
			while (battleAreaGauge != null)
			{
				originAreaGauge = battleAreaGauge;
				battleAreaGauge = battleAreaGauge.CreateBeforeArea();
			}

			if (enemyFront != null)
			{
				// create and initialize Backward
				originAreaGauge.CreateEnemyArea(enemyFront, enemyFront.GetTag());
			}
			
			// Marks this chain's gauges for character placement; the enemy chain was set up in
			// CreateEnemyArea.
			originAreaGauge.Setup(true);
			_ownerAreaGauge = originAreaGauge;
			return originAreaGauge;
		}

		/// <summary>
		/// すべてのAreaGaugeに対して操作する
		/// </summary>
		/// <param name="top">起点</param>
		/// <param name="gaugeAction">引数の処理を行う</param>
		/// <param name="bIgnoreEnemy">味方に対してのみ処理を行う場合に設定</param>
		private static void ForEach(
			BattleAreaGauge top, System.Action<BattleAreaGauge> gaugeAction, 
			bool bIgnoreEnemy = false)
		{
			// Walks next from top, then, unless bIgnoreEnemy, next from top.enemy; only top's
			// enemy link is followed, so top must be a front for both chains to be covered.
			if (top != null)
			{
				// キャラクタ左側
				BattleAreaGauge newGauge = top;
				while (newGauge != null)
				{
					gaugeAction.Invoke(newGauge);
					newGauge = newGauge.next;
				}

				// ownerOnly
				if (bIgnoreEnemy)
				{
					return;
				}

				// キャラクタ右側
				newGauge = top.enemy;
				while (newGauge != null)
				{
					gaugeAction.Invoke(newGauge);
					newGauge = newGauge.next;
				}
			}
		}

		/// <summary>
		/// 特定のRangeにあるAreaGaugeを返却する
		/// </summary>
		/// <returns>The range.</returns>
		private static BattleAreaGauge Find(BattleAreaGauge top, BattleRange range, int tag)
		{
			// Returns the last match visited, or null.
			BattleAreaGauge found = null;
			ForEach(top, (BattleAreaGauge gauge) =>
				{
					if ((gauge.tag == tag) && (gauge.range == range))
					{
						found = gauge;
					}
				}
				, false);
			return found;
		}

		/// <summary>
		/// 末尾のElementを取得する
		/// </summary>
		private static BattleAreaGauge GetTail(BattleAreaGauge top)
		{
			BattleAreaGauge crawler = top;
			BattleAreaGauge foundElement = null;
			while (crawler != null)
			{
				foundElement = crawler;
				crawler = crawler.next;
			}
			return foundElement;
		}

		/// <summary>
		/// 先頭のElementを取得する
		/// </summary>
		public static BattleAreaGauge GetTop(BattleAreaGauge whereGauge)
		{
			// A null argument returns the stored front instead of walking prev links.
			if (whereGauge == null)
			{
				return _ownerAreaGauge;
			}
			else
			{
				BattleAreaGauge crawler = whereGauge;
				BattleAreaGauge foundElement = null;
				while (crawler != null)
				{
					foundElement = crawler;
					crawler = crawler.prev;
				}
				return foundElement;
			}
		}

		/// <summary>
		/// PrevNext構造を確定する。
		/// </summary>
		private static void ConnectNext(BattleAreaGauge top, BattleAreaGauge next)
		{
			// Either argument may be null: ConnectNext(null, x) only clears x.prev.
			if (top != null)
			{
				top.next = next;
			}

			// next自身が存在している場合 prev情報も更新する
			if (next != null)
			{
				next.prev = top;
			}
		}

		/// <summary>
		///  敵エリアゲージの構造を確定する。
		/// </summary>
		private static void ConnectEnemy(BattleAreaGauge top, BattleAreaGauge enemy)
		{
			// Links both ways, so enemy.enemy becomes top; a null enemy only overwrites top.enemy.
			if (top != null)
			{ 
				top.enemy = enemy;
			}

			if (enemy != null)
			{
				enemy.enemy = top;
			}
		}

		/// <summary>
		/// Areaゲージに定義されている Range 要素等の位置情報がどうなっているかをIndexesの配列で返却する.
		/// </summary>
		public List<BattleIndexes> GetAreaBattleIndexes()
		{
			// One position per anchor table entry. For the same direction this undoes
			// CalcOriginIndexes: facing left, origin (4, 3) and entry 2 (+1, -1) give (5, 4).
			var result = new List<BattleIndexes>();
			for (var i = 0; i < ancherIndexOffset.Length; i++)
			{
				// 以下のパターンで配列からオフセット値を引いてあげる
				// B -> A
				// キャラクタ右側
				// [B][A][C]
				// ↓↓↓
				// [A][B][C]
				// キャラクタ左側
				// [C][A][B]    
				// ↓↓↓
				// [C][B][A]
				var newIndexes = new BattleIndexes(indexes.IndexX, indexes.IndexY);
				if (!dirLeft)
				{
					newIndexes.IndexX -= ancherIndexOffset[i].IndexX;
					newIndexes.IndexY -= ancherIndexOffset[i].IndexY;
				}
				else
				{
					newIndexes.IndexX += ancherIndexOffset[i].IndexX;
					newIndexes.IndexY -= ancherIndexOffset[i].IndexY;
				}
				result.Add(newIndexes);
			}
			return result;
		}

		/// <summary>
		/// Pairs a side's tag with its character list; Update reads Tag and Party.
		/// </summary>
		public class BattleAreaGaugeParty
		{
			public BattleAreaGaugeParty(
				BattleManager.BattleObjectTags tag,
				List<Character> party,
				Character searcher)
			{

				Tag = tag;
				Party = party;
				Searcher = searcher;
			}

			public BattleManager.BattleObjectTags Tag { get; private set; }

			public List<Character> Party { get; private set; }

			public Character Searcher { get; private set; }
		}

		public override string ToString()
		{
			return "Area["+tag+"]["+range+"]["+indexes+"]";
		}

		/// <summary>
		/// Has an empty body, so every AreaLog call produces no output.
		/// </summary>
		private void AreaLog(string obj)
		{
		}
	}
}
