/*
 * Splits the rider list into pages of ChildCount riders, one per carousel node. The carousel calls
 * OnUpdateCarouselNode with a page index, and the page's slice (padded with nulls) goes to that
 * node's RiderCarouselNode. OnMove refreshes the page counter text. The display type, combo info
 * and deck members are cached here so rebuilt nodes pick them up. The Change methods also push
 * them to the nodes that already exist.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

using App;
using App.Model;
using UI.Module.Common;
using UI.Parts.DragNode;
using UI.Parts.Common.Icon;

namespace UI.Module.Rider.Deck
{
	public class RiderCarouselController : MonoBehaviour, ICarouselController
	{

		/// <summary>
		/// Rider slots per carousel page; it sets both the page count and each page's slice.
		/// </summary>
		private const int ChildCount = 12;

		[SerializeField]
		private Carousel carousel;

        [SerializeField]
        private Text pageChildText;

        [SerializeField]
        private Text pageParentText;

        [SerializeField]
        private LoopEffectSyncer expirationEmblemEffectSyncer;

        List<UserRider> riders;
		List<UserRider> deckRiders;

		private CardDisplayType displayStatus;
		private List<CardComboUIController.CardComboInfomation> comboInfoList;
		private int maxIndex;
		private int nowDeckId;
		public RiderDeckPackage.OnShowUserRiderPopup showRiderCallback;

		public Carousel Carousel{
			get { return this.carousel; }
		}

		/// <summary>
		/// SetRiders assigns carousel.maxCount and maxIndex before the callbacks are hooked and the
		/// carousel is initialized. comboInfoList starts empty, so icons built before
		/// ChangeComboDisplayType still get a non-null list.
		/// </summary>
		public void Initialize (List<UserRider> riders, List<UserRider> deckRiders, CardDisplayType displayStatus)
		{
			this.SetRiders (riders);
			this.deckRiders = deckRiders;
			this.displayStatus = displayStatus;
			this.comboInfoList = new List<CardComboUIController.CardComboInfomation> ();

			this.carousel.onMove = this.OnMove;
			this.carousel.onUpdateCarouselNode = this.OnUpdateCarouselNode;
			this.carousel.Initialize ();

			this.UpdatePage (0);
		}

		public void UpdateList(List<UserRider> list) {
			this.SetRiders (list);
			this.carousel.Reset ();

			this.carousel.UpdateCarouselNodeList ();
			this.UpdatePage (0);
		}

		public void ChangeDisplayStatus(CardDisplayType displayStatus)
		{
			this.displayStatus = displayStatus;
			// Pages beyond maxIndex are deactivated by ValidNode and skipped, which matters after
			// the list shrinks.
			foreach (var node in this.carousel.GetCarouselNodeDictionary ()) {
				if (!this.ValidNode (node.Key, node.Value)) {
					continue;
				}
				var riderNode = node.Value.GetComponent<RiderCarouselNode> ();
				riderNode.UpdateDisplayStatus (displayStatus);
			}
		}

		public void ChangeComboDisplayType (List<CardComboUIController.CardComboInfomation> comboInfoList)
		{
			this.comboInfoList = comboInfoList;

			foreach (var node in this.carousel.GetCarouselNodeDictionary()) {
				if (!this.ValidNode (node.Key, node.Value)) {
					continue;
				}
				var riderNode = node.Value.GetComponent<RiderCarouselNode> ();
				riderNode.UpdateComboDisplayType (comboInfoList);
			}
		}

		public void ChangeDeckOrDeckMember (List<UserRider> deckRiders, int deckId)
		{
			this.deckRiders = deckRiders;

			foreach (var node in this.carousel.GetCarouselNodeDictionary()) {
				if (!this.ValidNode (node.Key, node.Value)) {
					continue;
				}
				var riderNode = node.Value.GetComponent<RiderCarouselNode> ();
				riderNode.UpdateDeckStatus (deckRiders, deckId);
			}
		}

		void SetRiders(List<UserRider> list) {
			this.riders = list;
			// Worked example: 25 riders give ceil(25/12f) = 3 pages and maxIndex 2. Zero riders
			// give maxCount 0, but Max keeps maxIndex at 0.
			int maxCount = Mathf.CeilToInt (this.riders.Count / (float)ChildCount);
			this.carousel.maxCount = maxCount;
			this.maxIndex = Mathf.Max (0, maxCount - 1);
		}

		/// <summary>
		/// Has a side effect: a node past the last page is deactivated as well as rejected.
		/// </summary>
		bool ValidNode(int index, GameObject obj) {
			if (index > this.maxIndex) {
				obj.SetActive (false);
				return false;
			} else {
				return true;
			}
		}

		List<UserRider> GetRidersOfRangeByIndex(int index)
		{
			var rangeRiders = new List<UserRider>();

			// Page 1 covers riders 12 to 23. Slots past the end of the list are filled with null,
			// so every node always gets ChildCount entries.
			var nodeStartIndex = ChildCount * index;
			var nodeEndIndex = (nodeStartIndex + ChildCount  - 1);
			for (var i = nodeStartIndex; i <= nodeEndIndex; i++) {
				if (i < this.riders.Count) {
					rangeRiders.Add (this.riders [i]);
				} else {
					// nullが入っている場合は、空データ
					rangeRiders.Add (null);
				}
			}

			return rangeRiders;
		}

        void UpdatePage(int currentIndex)
        {
			// Page numbers are shown one-based, so index 0 of maxIndex 2 reads "1" and "3".
			this.pageChildText.text = (currentIndex + 1).ToString();
            this.pageParentText.text = (this.maxIndex + 1).ToString();
        }

        public void SetNowDeckId(int id)
        {
            this.nowDeckId = id;
        }

		/// <summary>
		/// カルーセルのノード更新時に実行される
		/// </summary>
		/// <param name="index">ノードの情報の配列番号</param>
		/// <param name="obj">カルーセルのノード</param>
		public void OnUpdateCarouselNode(int index, GameObject obj)
        {
			var rangeRiders = this.GetRidersOfRangeByIndex (index);

			// A node past the last page stays inactive, but it is still filled with its all-null
			// slice.
			if (this.ValidNode (index, obj)) {
				obj.SetActive (true);
			}
			var riderNode = obj.GetComponent<RiderCarouselNode> ();
			// index * ChildCount is the absolute list position of the page's first slot; the node
			// adds the slot index to it for the drag parameters.
			riderNode.UpdateRiderIcons (
			    index * ChildCount,
			    rangeRiders, 
			    this.deckRiders, 
			    this.comboInfoList, 
			    this.displayStatus, 
			    this.nowDeckId,
                this.expirationEmblemEffectSyncer);
			// The popup callback is reassigned on every update, so later changes to
			// showRiderCallback reach reused nodes.
			riderNode.showRiderCallback = this.showRiderCallback;
        }

		void OnMove(int currentIndex, int maxIndex) {
			this.UpdatePage (currentIndex);
		}

    }
}
