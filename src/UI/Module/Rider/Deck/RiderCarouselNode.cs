/*
 * One carousel page of rider icons. RiderIconNodeModule children are created on demand and reused
 * by slot position. UpdateRiderIcons fills every slot from a page slice, where a null rider hides
 * the slot. It applies icon, display mode, deck-used and same-category marks, combo shortage, New
 * mark and drag index. The other public methods re-apply one of these aspects to existing icons
 * without rebuilding them. A click clears the rider's New flag and passes the rider to
 * showRiderCallback.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using App;
using App.Model;
using UI.Module.Common;
using UI.Parts.DragNode;
using UI.Parts.Common.Icon;

namespace UI.Module.Rider.Deck
{
    public class RiderCarouselNode : MonoBehaviour
    {
        [SerializeField]
        private RiderIconNodeModule riderIconNodePrefab;

		public RiderDeckPackage.OnShowUserRiderPopup showRiderCallback;

        /// <summary>
        /// Only grows. Slot i always maps to element i, and icons are never removed.
        /// </summary>
        private List<RiderIconNodeModule> riderIconNodeList = new List<RiderIconNodeModule>();

        public void UpdateRiderIcons(
            int offsetIndex,
            List<UserRider> riders, 
            List<UserRider> deckRiders, 
			List<CardComboUIController.CardComboInfomation> comboInfoList, 
			CardDisplayType displayStatus, 
			int deckId, 
            LoopEffectSyncer effectSyncer)
        {
            int index = 0;
            foreach (UserRider rider in riders)
            {
                RiderIconNodeModule riderIconNode = GetOrAddNodeByIndex(index);
                // The rider is assigned before the null check, so methods that later test
                // iconNode.rider skip emptied slots.
                riderIconNode.rider = rider;

                if (rider == null)
                {
                    // なければ非表示
                    riderIconNode.gameObject.SetActive(false);
                }
                else
                {
                    // あるなら表示
                    riderIconNode.gameObject.SetActive(true);

                    // 詰め直しの時は強化の時の情報が残るので非表示にする
                    riderIconNode.HideStatus();

                    // アイコンの更新
                    riderIconNode.SetIcon(rider);

                    // 表示の切替
                    riderIconNode.SetDisplay(displayStatus);

                    // デッキの使用状態と一緒に使えるかどうかの更新
                    UpdateDeckStatus(riderIconNode, deckRiders, deckId);

                    // ユニットに付与されているコンボ情報（変動機除く）の表示切替
                    UpdateComboDisplayType(riderIconNode, comboInfoList);

                    // New!表示
                    bool isExisted = GameManager.Instance.IsNewChecker.CheckIDExisted(rider.id.ToString());
					// The New mark shows when the rider's id is not yet recorded in IsNewChecker.
					riderIconNode.SetVisibleNew (!isExisted);

					DragNodeBase dragNode = riderIconNode.GetDragNode ();
					// The drag index is absolute: the page offset plus the slot, for example page
					// 2, slot 3 gives 24 + 3 = 27.
					dragNode.SetParam (offsetIndex + index, DragTargetType.RiderList, true);
                }

                // Runs for hidden slots too; with a null rider SetExpirationEmblemEffect stops the
                // effect.
                riderIconNode.SetExpirationEmblemEffectSyncer(effectSyncer);
                riderIconNode.SetExpirationEmblemEffect();

                index++;
            }
        }

		/// <summary>
		/// リーダースキル、属性の表示切替を行う
		/// </summary>
		/// <param name="displayStatus">Display status.</param>
		public void UpdateDisplayStatus(CardDisplayType displayStatus) {

			// Only active icons are updated; hidden empty slots keep their old mode until they are
			// next filled.
			foreach (var riderIconNode in this.riderIconNodeList) {
				if (riderIconNode != null && riderIconNode.gameObject.activeSelf) {
					riderIconNode.SetDisplay (displayStatus);
				}
			}
		}

		public void UpdateComboDisplayType (List<CardComboUIController.CardComboInfomation> comboInfoList)
		{
			foreach (var riderIconNode in this.riderIconNodeList) {
				if (riderIconNode != null && riderIconNode.gameObject.activeSelf) {
					this.UpdateComboDisplayType (riderIconNode, comboInfoList);
				}
			}
		}


		private void UpdateComboDisplayType (RiderIconNodeModule iconNode, List<CardComboUIController.CardComboInfomation> comboInfoList)
		{
			iconNode.SetComboDisplayType (comboInfoList);
		}

		/// <summary>
		/// 使用中かどうかなど、デッキの状態を更新する
		/// </summary>
		/// <param name="deckRiders">Deck riders.</param>
		/// <param name="deckId">Deck id.</param>
		public void UpdateDeckStatus(List<UserRider> deckRiders, int deckId) {

			// Inactive icons are included here, but the private overload returns early for slots
			// with no rider.
			foreach (var riderIconNode in this.riderIconNodeList) {
				if (riderIconNode != null) {
					this.UpdateDeckStatus (riderIconNode, deckRiders, deckId);
				}
			}

		}


		/// <summary>
		/// 使用中かどうかなど、デッキの状態を更新する
		/// </summary>
		/// <param name="iconNode">Rider icon node.</param>
		/// <param name="deckRiders">Deck riders.</param>
		/// <param name="deckId">Deck id.</param>
		private void UpdateDeckStatus(RiderIconNodeModule iconNode, List<UserRider> deckRiders, int deckId)
		{
			if (iconNode.rider == null) {
				return;
			}

			var isUsed = false;
			var isSameCategory = false;

			UserRider rider = iconNode.rider;

			// 既にデッキに入っているかどうか
			isUsed = deckRiders.Any (deckRider => deckRider != null && deckRider.id == rider.id);

			// 1体使用済みかどうか
			isSameCategory = deckRiders.Any (deckRider => deckRider != null && deckRider.id != rider.id &&
				deckRider.unit.combo_category == rider.unit.combo_category);

			// 使用されているかどうか
			iconNode.SetUsed (isUsed);

			iconNode.SetSameCategoryVisible(isSameCategory);
		}

		/// <summary>
		/// 子ノードを返します
		/// </summary>
		/// <returns>子ノードの配列</returns>
		/// <param name="index">配列0はじまりのインデックス</param>
		RiderIconNodeModule GetOrAddNodeByIndex(int index)
		{
			RiderIconNodeModule node;
			// Slots are visited in order from 0, so the list grows by one icon each time the index
			// reaches its count.
			if (riderIconNodeList.Count <= index) {
				node = Instantiate (riderIconNodePrefab) as RiderIconNodeModule;
				node.name = "RiderIconNode" + index;
				// worldPositionStays is false, so the icon keeps its prefab-local layout under
				// this node.
				node.transform.SetParent (this.transform, false);
				node.transform.localScale = Vector3.one;
				// Initialize runs before the click callback is set; it also wires the drag
				// callbacks to the current deck package.
				node.Initialize ();
				node.clickIconCallback = this.OnClickRiderIcon;
				riderIconNodeList.Add (node);
			} else {
				node = riderIconNodeList[index];
			}

			return node;
		}

		/// <summary>
		/// ライダーのアイコンをタッチしたときに呼ばれるメソッド
		/// </summary>
		/// <param name="iconNode">アイコンノード</param>
		private void OnClickRiderIcon(RiderIconNodeModule iconNode) {

			var rider = iconNode.rider;
			if (rider == null) {
				return;
			}

			// New!を外す
			if (GameManager.Instance.IsNewChecker.AddID(rider.id.ToString(), false)) {
				iconNode.SetVisibleNew (false);
			}

			// ユーザライダーを大きく表示する
			if (showRiderCallback != null)
				showRiderCallback (rider);

		}

    }
}
