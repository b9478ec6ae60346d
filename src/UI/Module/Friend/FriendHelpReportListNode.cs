/*
 * One row of the friend help report list: shows a supporting user's profile and lets the player
 * follow, unfollow or thank that user. The owning FriendHelpReportPopup calls UpdateView, then
 * sets friendHelperReportPopup and onFinishThank. The row calls back into the popup for the
 * friend-limit and rider popups, for the popup-wide input lock, and to report a finished thank.
 * Follow and unfollow run as coroutines on the FriendService created in UpdateView. They update
 * the model's relation and the buttons on success. bClickFollow blocks further follow clicks while
 * a request runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App;
using App.Model;
using App.Service;
using UI.Parts.Common.Icon;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;

namespace UI.Module.Friend
{
    public class FriendHelpReportListNode : MonoBehaviour
    {
        // プロフィール領域
        [SerializeField]
        private IconBase userIcon = null;

        [SerializeField]
        private IconBase leaderRiderIcon = null;

        [SerializeField]
        private Text nameLabel = null;

        [SerializeField]
        private GameObject relationImage = null;

        [SerializeField]
        private Text levelLabel = null;

        // フレンド登録・解除ボタン
        [SerializeField]
        private GameObject friendRemoveButton = null;

        [SerializeField]
        private GameObject friendFollowButton = null;
        
        [SerializeField]
        private Button thankButton = null;

        [SerializeField]
        private Text thankText = null;

        public FriendHelpReportPopup friendHelperReportPopup;

        private App.Model.Friend friendModel;

        private FriendService friendService;
        
        // 通信中はボタン押下不可
        private bool bClickFollow = false;

        /// <summary>
        /// Called with the friend's uid after a successful thank; the popup uses it to drop that
        /// user from its set of rows still awaiting thanks.
        /// </summary>
        public Action<int> onFinishThank;

        public void UpdateView(App.Model.Friend model)
        {
	        // A new service on each UpdateView, so IsFollowError, FollowNum and FriendThank read
	        // later come from this row's own requests.
	        friendService = new FriendService();
            friendModel = model;
            nameLabel.text = friendModel.nickname;
            levelLabel.text = friendModel.level.ToString();
            userIcon.SetIcon(friendModel.icon_id);
            leaderRiderIcon.SetIcon(friendModel.GetSupportiveRider());
            UpdateFriendRelationStatus();
        }

        public void OnClickFriendRemoveButton()
        {
            if (bClickFollow)
            {
                return;
            }
            bClickFollow = true;

            if (friendModel.IsOther() || friendModel.IsFollower())
            {
                return;
            }

            StartCoroutine(RequestUnFollow(friendModel));
        }

        public void OnClickFriendFollowButton()
        {
            if (bClickFollow)
            {
                return;
            }
            bClickFollow = true;

            if (friendModel.IsFollow() || friendModel.IsMutual())
            {
                return;
            }

            // When the own user cannot request more friends, the limit popup opens and the lock is
            // released here, because no request will run to release it.
            if (!UserData.OwnUser.CanRequestFriend())
            {
                friendHelperReportPopup.ShowFriendLimitPopup();
                bClickFollow = false;
            }
            else
            {
                StartCoroutine(RequestFollow(friendModel));
            }
        }
        
        public void OnClickThankButton()
        {
	        // Single thanks are ignored while the popup holds its lock during a thank-all request.
	        if (friendHelperReportPopup.isInputDisabled)
	        {
		        return;
	        }
	        
	        // The button is disabled before the request starts, which stops repeat thanks for this
	        // row; it is enabled again only if the request fails.
	        UpdateThankButtonUI(false);
	        StartCoroutine(RequestThank(friendModel));
        }

        public void OnClickLeaderRiderIcon()
        {
	        friendHelperReportPopup.ShowFriendRiderPopup(friendModel);
        }

        private IEnumerator RequestUnFollow(App.Model.Friend friend)
        {
            yield return StartCoroutine(friendService.RequestUnFollow(friend.uid));

            // On error the lock is released and the relation and buttons stay as they were.
            if (friendService.IsFollowError)
            {
                bClickFollow = false;
                yield break;
            }

            // Unfollow transitions: Follow becomes Other and Mutual becomes Follower; any other
            // relation is left unchanged.
            UserData.OwnUser.follow_num = friendService.FollowNum;
            if (friend.IsFollow())
            {
                friend.SetRelationOther();
            }
            else if (friend.IsMutual())
            {
                friend.SetRelationFollower();
            }
            UpdateFriendRelationStatus();
        }

        private IEnumerator RequestFollow(App.Model.Friend friend)
        {
            yield return StartCoroutine(friendService.RequestFollow(friend.uid));

            if (friendService.IsFollowError)
            {
                bClickFollow = false;
                yield break;
            }

            UserData.OwnUser.follow_num = friendService.FollowNum;
            // Follow transitions: Other becomes Follow and Follower becomes Mutual.
            if (friend.IsOther())
            {
                friend.SetRelationFollow();
            }
            else if (friend.IsFollower())
            {
                friend.SetRelationMutual();
            }
            UpdateFriendRelationStatus();
        }

        private IEnumerator RequestThank(App.Model.Friend friend)
        {
            yield return StartCoroutine(friendService.RequestThank(friend.uid));

            // A null FriendThank counts as a failure just as IsError does; both re-enable the
            // button, while success leaves it disabled and notifies the popup.
            if (null == friendService.FriendThank || friendService.FriendThank.IsError)
            {
	            UpdateThankButtonUI(true);
            }
            else if(null != onFinishThank)
            {
	            onFinishThank(friend.uid);
            }
        }

        private int GetMaxFriendLimit()
        {
            var level = App.Data.Level.GetByKey(UserData.OwnUser.level);
            return level.max_follow_friend;
        }

        /// <summary>
        /// Remove is shown when the player follows this user (Follow or Mutual), follow otherwise
        /// (Other or Follower); this redraw is also where a successful request releases
        /// bClickFollow.
        /// </summary>
        private void UpdateFriendRelationStatus()
        {
            relationImage.SetActive(friendModel.IsMutual());
            friendRemoveButton.SetActive(friendModel.IsFollow() || friendModel.IsMutual());
            friendFollowButton.SetActive(friendModel.IsOther() || friendModel.IsFollower());
            bClickFollow = false;
        }

        public void UpdateThankButtonUI(bool isEnable)
        {
	        thankButton.interactable = isEnable;
	        // Colors.Disable is the dimmed text colour paired with a non-interactable button.
	        thankText.color = isEnable ? Color.white : Colors.Disable;
        }
    }
}
