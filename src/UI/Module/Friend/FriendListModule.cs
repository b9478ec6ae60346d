/*
 * Shows one of several friend lists (followed users in descending or ascending order, followers,
 * or recommended users) in one scroll list, and UpdateList switches between them. The follow and
 * follower lists load one page at a time. Each time a mode is chosen, a closure is built that
 * holds its own page counter; it is stored in currentPagination, run once, and run again when the
 * user pulls past the end of the list. Replies for a closure that has since been replaced are
 * ignored, so a late reply from an old mode cannot add rows to the new list. Recommended users are
 * fetched once and kept in recommendListCache until ClearListCaches runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Friend
{
	public class FriendListModule : FriendModule
	{
		/// <summary>
		/// Selects which list UpdateList loads and which count label UpdateFollowNum or
		/// UpdateFollowerNum may write.
		/// </summary>
		public enum Mode
		{
			None,
			Follow,
			FollowLimit,
			Follower,
			Recommend,
		}

		#region SerializeField

		[SerializeField] FriendFollowListController scrollListController;
		[SerializeField] Text textFollowNum;
		[SerializeField] Text textNoList;

		#endregion

		#region field

		/// <summary>
		/// Current list mode. It is read after asynchronous replies to decide whether a count or
		/// the recommend list still applies.
		/// </summary>
		Mode mode;
		/// <summary>
		/// Fetches the next page of the current list. It is null in Recommend mode, which has no
		/// paging.
		/// </summary>
		Action currentPagination;
		/// <summary>
		/// Follow limit for the player's own level, read from the level table. It is shown as the
		/// denominator of the follow count.
		/// </summary>
		int maxFollowFriend;

		#endregion

		#region Keep list cache

		protected List<App.Model.Friend> recommendListCache = null;

		#endregion

		#region FriendModule implement

		public override void Initialize()
		{
			if (IsInitialize) return;
			base.Initialize();

			this.maxFollowFriend = App.Data.Level.GetByKey(UserData.OwnUser.level).max_follow_friend;

			if (this.textNoList != null)
				this.textNoList.text = string.Empty;

			this.scrollListController.Initialize(null);
			this.scrollListController.onStartPullToRefresh = this.OnStartPullToRefresh;
			this.scrollListController.onFollowButton = OnRequestFollow;
			this.scrollListController.onFriendRiderButton = this.ShowFriendRiderPopup;
			this.scrollListController.onFriendProfileButton = this.ShowFriendProfilePopup;
			// After a follow change, the count label is refreshed and the recommend cache is
			// dropped, so the next Recommend view fetches fresh data.
			this.updateFollowCallback = (int num) =>
			{
				UpdateFollowNum(num);
				ClearListCaches();
			};
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		#endregion

		/// <summary>
		/// A false direction only ends the pull indicator. A true direction asks the current
		/// pagination closure for its next page.
		/// </summary>
		void OnStartPullToRefresh(bool direction)
		{
			if (!direction) {
				scrollListController.isPullToRefresh = false;
				return;
			}

			if (currentPagination != null) currentPagination();
		}

		#region public methods

		public void UpdateList(Mode mode)
		{
			this.mode = mode;

			switch (mode)
			{
				case Mode.Follow:
					// Follow and FollowLimit differ only in the sort order string sent with the
					// request.
					InitFollowsPagination("DESC");
					break;
				case Mode.FollowLimit:
					InitFollowsPagination("ASC");
					break;
				case Mode.Follower:
					InitFollowersPagination();
					break;
				case Mode.Recommend:
					// Clearing the pagination closure makes pull-to-refresh load nothing while
					// recommended users are shown.
					currentPagination = null;
					StartCoroutine(InitListRecommend());
					break;

			}

		}

		public void ClearListCaches()
		{
			recommendListCache = null;
		}

		#endregion


		#region follow user methods

		private void InitFollowsPagination(string order)
		{
			// The list is emptied before the new closure is created, so its page 1 starts on a
			// blank list.
			this.scrollListController.RemoveAll();
			this.currentPagination = this.CreateFollowsPagination(order);

			this.currentPagination();
		}

		private Action CreateFollowsPagination(string order)
		{
			// These locals are captured by the closure and persist across pulls. A lastPage of -1
			// means no reply has arrived yet. Example: if the first reply has last_page 2, page
			// becomes 2 and the next pull loads page 2. Page then becomes 3, and any further pull
			// only ends the indicator.
			int page = 1;
			int lastPage = -1;

			// The closure is assigned to a declared local so the reply handler can compare itself
			// with currentPagination.
			Action pagination = null;
			pagination = () =>
			{
				if (lastPage != -1 && page > lastPage)
				{
					this.scrollListController.isPullToRefresh = false;
					return;
				}

				StartCoroutine(this.service.RequestFollows(page, order, (App.Service.ResponseFriendList response) =>
					{
						// A response for a list that has since been replaced is dropped.
						if (this.currentPagination != pagination) return;
						if (response != null && !response.IsError)
						{
							// Pages are appended, and page advances only on success, so a failed
							// page is requested again on the next pull.
							this.scrollListController.AddList(response.list, true);
							page++;
							lastPage = response.last_page;
							UpdateFollowNum(response.total);

							if (textNoList != null) {
								// A total of zero or less shows the empty-list message.
								if (response.total <= 0)
									textNoList.text = Singleton<LocaleTextManager>.Instance.GetText ("FRIEND_FOLLOW_LIST_NOTHING");
								else
									textNoList.text = string.Empty;
							}
						}
						else
						{
							Debug.LogError("follow requiest failed.");
						}

						// The pull indicator is cleared on both success and failure.
						this.scrollListController.isPullToRefresh = false;
					}));
			};
			return pagination;
		}
		#endregion

		#region Follower user methods

		private void InitFollowersPagination()
		{
			this.scrollListController.RemoveAll();
			this.currentPagination = this.CreateFollowersPagination();

			this.currentPagination();
		}

		/// <summary>
		/// Same paging scheme as CreateFollowsPagination, without a sort order, and it writes the
		/// follower count instead.
		/// </summary>
		private Action CreateFollowersPagination()
		{
			int page = 1;
			int lastPage = -1;

			Action pagination = null;
			pagination = () =>
			{
				if (lastPage != -1 && page > lastPage)
				{
					this.scrollListController.isPullToRefresh = false;
					return;
				}

				StartCoroutine(this.service.RequestFollowers(page, (App.Service.ResponseFriendList response) =>
					{
						// A response for a list that has since been replaced is dropped.
						if (this.currentPagination != pagination) return;
						if (response != null && !response.IsError)
						{
							this.scrollListController.AddList(response.list, true);
							page++;
							lastPage = response.last_page;
							UpdateFollowerNum(response.total);

							if (textNoList != null) {
								if (response.total <= 0)
									textNoList.text = Singleton<LocaleTextManager>.Instance.GetText ("FRIEND_FOLLOWER_LIST_NOTHING");
								else
									textNoList.text = string.Empty;
							}
						}
						else
						{
							Debug.LogError("follower requiest failed.");
						}

						this.scrollListController.isPullToRefresh = false;
					}));
			};
			return pagination;
		}
		#endregion


		#region follow and recommend user
		private IEnumerator InitListRecommend()
		{
			if (textNoList != null)
				textNoList.text = string.Empty;

			// Fetches only when nothing is cached. Mode is checked again after the request because
			// the user may switch lists while it runs. On error nothing is cached, so the next
			// Recommend view tries again.
			if (recommendListCache == null) {
				yield return StartCoroutine (service.RequestRecommend ());
				if (this.mode != Mode.Recommend)
					yield break;
				if (service.RecommendFriend == null || service.RecommendFriend.IsError) {
					yield break;
				} else {
					recommendListCache = service.RecommendFriend.list;
				}
			}

			if (recommendListCache.Count > 0) {
				// A new list is passed, so the controller does not hold the cache list object
				// itself.
				this.scrollListController.UpdateList (new List<App.Model.Friend> (recommendListCache));
			} else {
				scrollListController.RemoveAll ();
				if (textNoList != null)
					textNoList.text = Singleton<LocaleTextManager>.Instance.GetText ("FRIEND_RECOMMEND_USER_NOTHING");
			}
		}

		#endregion

		void UpdateFollowNum(int followNum)
		{
			if (mode == Mode.Follow || mode == Mode.FollowLimit) {
				// Renders as count, slash, limit, then the unit word. Example: 12 follows with a
				// limit of 50 gives "12/50" plus the unit. Nothing is written unless a follow mode
				// is active.
				textFollowNum.text = string.Format ("{0}/{1}{2}", followNum, maxFollowFriend, Singleton<LocaleTextManager>.Instance.GetText ("FRIEND_FOLLOW_UNIT"));
			}
		}

		void UpdateFollowerNum(int followerNum)
		{
			if (mode == Mode.Follower) {
				// Followers have no limit, so only the count and the unit word are shown, and only
				// in Follower mode.
				textFollowNum.text = string.Format ("{0}{1}", followerNum, Singleton<LocaleTextManager>.Instance.GetText ("FRIEND_FOLLOW_UNIT"));
			}
		}
	}

}
