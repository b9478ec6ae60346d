/*
 * Drives a book screen with two parts: a vertical series list that snaps to the selected series,
 * and a grid of unit nodes for that series, each marked with whether the user has recorded it.
 * Initialize(type) chooses riders or enemies, and InitSeriesList builds the series nodes. Clicking
 * a series node, or ending a drag on the list, animates the selected series into place and then
 * rebuilds the unit nodes through UpdateBookList. Clicking a unit node opens a detail popup that
 * is created on demand and destroyed when it closes or when this module is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using App;
using App.Model;
using UI.Module.Common.Popup;
using UnityEngine;

namespace UI.Module.Profile
{
	/// <summary>
	/// ライダー図鑑モジュールクラス
	/// </summary>
	public class RiderBookMenuModule : ModuleBase
	{
		/// <summary>
		/// シリーズ一覧開始オフセットＹ
		/// </summary>
		private const float SeriesListStartOffsetY = 245.0f;

		/// <summary>
		/// シリーズ一覧要素の高さ
		/// </summary>
		private const float SeriesItemListNodeHeight = 82.0f;


		/// <summary>
		/// シリーズ一覧コントローラ
		/// </summary>
		[SerializeField]
		private ModelListController seriesListController;

		/// <summary>
		/// シリーズリストコンテナ
		/// </summary>
		[SerializeField]
		private GameObject seriesListContainer;

		/// <summary>
		/// ライダーリストコンテナ
		/// </summary>
		[SerializeField]
		private GameObject riderListContainer;

		/// <summary>
		/// ライダー図鑑リストノードプレハブ
		/// </summary>
		[SerializeField]
		private GameObject riderBookItemNodePrefab;


		/// <summary>
		/// シリーズリスト
		/// </summary>
		protected List<Series> seriesList;

		/// <summary>
		/// 全ライダーリスト
		/// </summary>
		protected List<Unit> allUnitList;

		/// <summary>
		/// ライダー図鑑リスト
		/// </summary>
		protected List<long> unitBookList;

		/// <summary>
		/// UIタイプ(ライダー,敵)
		/// </summary>
		protected BookType bookType;

		/// <summary>
		/// 現在選択中のシリーズ添字
		/// </summary>
		protected int currentSelectedSeriesIndex;


		/// <summary>
		/// ライダー図鑑詳細ポップアップ
		/// </summary>
		protected RiderBookDetailPopup riderBookDetailPopup = null;


		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="type">タイプ</param>
		public void Initialize(BookType type)
		{
			base.Initialize();

			// UpdateBookList reads this to choose both the unit list and the user book list, so it
			// must be set before the first list update.
			this.bookType = type;
		}


		/// <summary>
		/// シリーズリストの初期化
		/// </summary>
		public void InitSeriesList()
		{
			this.seriesListController.Initialize();
			// Clears nodes from any earlier call before the callbacks are reassigned and the list
			// is rebuilt.
			this.seriesListController.RemoveAll();
			// ノードをクリックした時の処理を設定
			this.seriesListController.onClickNode = this.OnClickSeriesListNode;
			// スライドが終わった時の処理を設定
			this.seriesListController.onEndDrag = this.EndDragAdjustSeriesList;

			// シリーズリストを取得し、リスト表示
			var tmplist = App.Data.Series.GetList();
			// An empty series list leaves seriesList unassigned, and UpdateBookList then returns
			// right after clearing its nodes.
			if (tmplist.Count > 0)
			{
				// 上下にスクロールを止める空ノードを追加
				for (int i = 0; i < 5; i++)
				{
					// These padding entries become part of seriesList, so they count toward
					// seriesList.Count in the drag clamp and the index checks.
					tmplist.Add(new Series());
				}

				this.seriesList = tmplist;
				List<ModelBase> list = new List<ModelBase>();
				// The series are copied into a List<ModelBase> because a List<Series> cannot be
				// passed where a List<ModelBase> is expected.
				list.AddRange(tmplist.ToArray());
				this.seriesListController.CreateList(list);
			}
		}


		/// <summary>
		/// シリーズ一覧ノードをクリック
		/// </summary>
		/// <param name="nodeId">ノードＩＤ</param>
		private void OnClickSeriesListNode(int nodeId)
		{
			// 最初のノードは空ノード用なので、ノードＩＤ－１
			var newSelectedSeriesIndex = nodeId - 1;
			// クリックした時に、次の図鑑リストを更新するか判別
			var isUpdateList = this.currentSelectedSeriesIndex != newSelectedSeriesIndex;

			// シリーズ一覧移動アニメーション再生
			this.currentSelectedSeriesIndex = newSelectedSeriesIndex;
			// Node IDs map to series indices by subtracting 1, the inverse of the +1 in
			// EndDragAdjustSeriesList. Clicking the current series again still replays the snap
			// move but skips the rebuild.
			StartCoroutine(this.PlayMovingAnimation(isUpdateList));
		}

		/// <summary>
		/// シリーズ一覧移動アニメーション再生
		/// </summary>
		/// <param name="isUpdateList">移動後にリスト更新するか</param>
		/// <returns>コルーチン用Yield</returns>
		private IEnumerator PlayMovingAnimation(bool isUpdateList)
		{
			// 選択したシリーズを一覧の中央部に移動
			Hashtable moveHash = new Hashtable();
			// Container y for index i is 245 + 82 * i; for example, index 2 moves the container to
			// y 409.
			moveHash.Add("y", SeriesListStartOffsetY + (this.currentSelectedSeriesIndex * SeriesItemListNodeHeight));
			moveHash.Add("time", 0.25f);
			moveHash.Add("easetype", iTween.EaseType.easeInQuad);
			moveHash.Add("isAnchors", true);
			iTween.MoveTo(this.seriesListContainer, moveHash);

			// Waits the same 0.25 s as the tween, so the unit grid is rebuilt only after the list
			// has settled.
			yield return new WaitForSeconds(0.25f);

			if (isUpdateList)
			{
				this.UpdateBookList();
			}
			yield break;
		}
		/// <summary>
		/// スライドが終わった時に、シリーズ一覧を補正して決定音
		/// </summary>
		/// <param name="eventData">EventData</param>
		public void EndDragAdjustSeriesList(UnityEngine.EventSystems.PointerEventData eventData)
		{
			// シリーズ一覧の現在座標を計算
			var newSelectedSeriesIndex = (int)(((this.seriesListContainer.transform.localPosition.y - SeriesListStartOffsetY) + (SeriesItemListNodeHeight / 2)) / SeriesItemListNodeHeight) + 1;
			// Rounds the container y to the nearest node. Example: y 409 gives ((409 - 245) + 41)
			// / 82 = 2.5, which truncates to 2, plus 1 gives node 3, and OnClickSeriesListNode
			// turns that back into index 2. Clamping to 1..Count keeps the node within the padded
			// list.
			newSelectedSeriesIndex = UnityEngine.Mathf.Clamp(newSelectedSeriesIndex, 1, this.seriesList.Count);

			// 停止時に音が出るように
			StartCoroutine(this.PlayAdjustSE());
			this.OnClickSeriesListNode(newSelectedSeriesIndex);
		}

		private IEnumerator PlayAdjustSE()
		{
			// Matches the 0.25 s snap, so the sound plays as the list stops.
			yield return new WaitForSeconds(0.25f);

			Singleton<SoundManager>.Instance.PlaySE(SeId.OkOrSkip);
			yield break;
		}

		/// <summary>
		/// 図鑑リストの更新
		/// </summary>
		public void UpdateBookList()
		{
			//　該当の全ライダーリストを取得
			if (this.bookType == BookType.Unit)
			{
				// ライダー
				this.allUnitList = App.Data.Unit.GetRiderList();
			}
			else
			{
				// 敵
				this.allUnitList = App.Data.Unit.GetEnemyList();
			}

			// 旧リストを削除
			foreach (Transform n in this.riderListContainer.transform)
			{
				// Old nodes are destroyed before any check, so every early return below leaves an
				// empty grid.
				Destroy(n.gameObject);
			}

			// シリーズとライダーリストがnullチェック
			if (this.seriesList == null || this.seriesList.Count <= 0)
			{
				return;
			}

			// 添字範囲を越えているかチェック
			if (this.currentSelectedSeriesIndex < 0 || this.currentSelectedSeriesIndex >= this.seriesList.Count)
			{
				// Also rejects negative indices, such as the one produced from a node ID of 0.
				return;
			}

			// 選択しているシリーズIDでリストをフィルター
			var selectedSeries = this.seriesList[this.currentSelectedSeriesIndex];
			if (selectedSeries == null || this.allUnitList == null || this.allUnitList.Count <= 0)
			{
				return;
			}
			List<Unit> unitList = this.allUnitList.FindAll(
				delegate(Unit rider)
				{
					// Units are matched to the selected series by series_id.
					return rider.series_id == selectedSeries.id;
				});

			if (unitList == null || unitList.Count <= 0)
			{
				return;
			}
			// ライダーをIDで昇順ソート
			unitList.Sort(
				delegate(Unit unit1, Unit unit2)
				{
					// Sorting by id ascending gives a fixed display order regardless of the order
					// of the source list.
					return unit1.id.CompareTo(unit2.id);
				});

			// ユーザーが保持しているライダーの図鑑リストを取得
			if (this.bookType == BookType.Unit)
			{
				this.unitBookList = UserData.RiderBookList;
			}
			else
			{
				this.unitBookList = UserData.EnemyBookList;
			}
			// Without a user book list no nodes are built, because each node needs to know whether
			// its unit is recorded.
			if (this.unitBookList == null)
			{
				return;
			}

			// ライダーノードをインスタンス生成
			foreach (var unit in unitList)
			{
				// ライダーノードをインスタンス化
				var bookItemNode = (GameObject)Instantiate(this.riderBookItemNodePrefab);
				// Passing false to SetParent keeps the prefab's local layout instead of preserving
				// its world position.
				bookItemNode.transform.SetParent(this.riderListContainer.transform, false);
				if (bookItemNode != null)
				{
					// アイコンノード設定
					RiderBookItemListNode nodeComp = bookItemNode.GetComponent<RiderBookItemListNode>();
					// The second argument is true when the unit's id is in the user book list;
					// clicks on the node are routed to OnClickRiderBookItem.
					nodeComp.Initialize(unit, this.unitBookList.Contains(unit.id), this.OnClickRiderBookItem);
				}
			}
		}

		/// <summary>
		/// ライダー図鑑アイテムをクリック
		/// </summary>
		/// <param name="unitData">Unitデータ</param>
		private void OnClickRiderBookItem(Unit unitData)
		{
			if (this.riderBookDetailPopup == null)
			{
				// The popup is created once and reused until the close callback below destroys it.
				this.riderBookDetailPopup = ModuleFactory.CreateModule<RiderBookDetailPopup>();
			}

			Hashtable hashParam = new Hashtable();
			hashParam.Add("UnitData", unitData);
			// The popup receives the clicked unit and the whole book list under these keys.
			hashParam.Add("BookList", this.unitBookList);

			Singleton<SceneManager>.Instance.AddPopup(
				this.riderBookDetailPopup,
				hashParam,
				delegate(PopupBase popup)
				{
					if (this.riderBookDetailPopup != null)
					{
						// Setting the field to null makes the next click create a new popup.
						Destroy(this.riderBookDetailPopup.gameObject);
						this.riderBookDetailPopup = null;
					}
					return;
				});
		}

		private void OnDisable()
		{
			if (this.riderBookDetailPopup != null)
			{
				// Destroys any open popup when this module is disabled.
				Destroy(this.riderBookDetailPopup.gameObject);
			}
		}
	}
}
