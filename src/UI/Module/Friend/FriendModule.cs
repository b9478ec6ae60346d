/*
 * Handles the actions started from friend rows: following or unfollowing, showing a friend's
 * leader rider, and showing a friend's profile. Each action runs as a coroutine around a service
 * request. Two flags block repeat taps: bClickFollow covers follow actions, and bClickIcon covers
 * both popups. Each flag is cleared when its request fails or ends, or when the popup's callback
 * runs. The three popups are created on first use, reused after that, and destroyed in Destroy. A
 * fetched leader rider is cached per uid, so a later tap opens the popup without a new request.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Model = App.Model;
using Service = App.Service;
using UI.Module.Common.Popup;
using UI.Module.MyData;
using UI.Module.UserRiderPopup;
using System;

namespace UI.Module.Friend
{
	public class FriendModule : ModuleBase
	{
		protected Service.FriendService service = new Service.FriendService();

        protected Service.UserService userService = new Service.UserService();

        /// <summary>
        /// Leader riders keyed by friend uid; only successful requests add entries, and no method
        /// here clears it.
        /// </summary>
        private Dictionary<long, Model.UserRider> userLeaderRiders = new Dictionary<long, Model.UserRider>();

        public Action onApiError;

        private FriendLimitPopup friendLimitPopup;
        private FriendRiderPopup friendRiderPopup;
        private UserProfilePopup userProfilePopup;

        private bool bClickFollow;
        private bool bClickIcon;

        public Action<int> updateFollowCallback { private get; set; }
        /// <summary>
        /// Given a friend, returns the check that says whether a guild scout is allowed, or null;
        /// it is handed to the limit and profile popups.
        /// </summary>
        public Func<Model.Friend, Func<bool>> funcCheckGuildScout { private get; set; }

        public override void Initialize()
        {
            if (IsInitialize) { return; }
            base.Initialize();
        }

        public override void Destroy()
        {
            base.Destroy();
            if (friendLimitPopup != null)
            {
                Destroy(friendLimitPopup.gameObject);
                friendLimitPopup = null;
            }

            if (friendRiderPopup != null)
            {
                Destroy(friendRiderPopup.gameObject);
                friendRiderPopup = null;
            }

            if (userProfilePopup != null)
            {
                Destroy(userProfilePopup.gameObject);
                userProfilePopup = null;
            }
        }

        /// <summary>
        /// Entry point for a row's follow button. The row's button state, not the server, decides
        /// the direction. When the button offers to follow, the own user's friend limit is checked
        /// first; if the list is full, the limit popup opens instead, and its hide callback
        /// re-enables follow taps.
        /// </summary>
        protected void OnRequestFollow(Model.Friend friend, FriendFollowListNode friendListNode)
        {
            if (bClickFollow) { return; }
            bClickFollow = true;

            if (friend == null || friendListNode == null)
            {
                Debug.LogError("invalid obj type or node.");
                return;
            }

            if (friendListNode.IsButtonImageFolow())
            {
                if (!UserData.OwnUser.CanRequestFriend())
                {
                    if (friendLimitPopup == null)
                    {
                        friendLimitPopup = ModuleFactory.CreateModule<FriendLimitPopup>();
                        friendLimitPopup.funcCheckGuildScout = funcCheckGuildScout;
                        friendLimitPopup.HideFinishCallBack = () => { bClickFollow = false; };
                    }
                    Singleton<SceneManager>.Instance.AddPopup(friendLimitPopup, Singleton<LocaleTextManager>.Instance.GetText("FRIEND_LIMIT_POPUP_TITLE"));
                    return;
                }

                // The row is flipped right after the request starts, before the reply arrives, so
                // the list changes at once.
                StartCoroutine(RequestFollowRoutine(friend));
                friendListNode.SetButtonImageFolow(false);
                friendListNode.SetImageMutual(true);
            }
            else
            {
                StartCoroutine(RequestUnFollowRoutine(friend));
                friendListNode.SetButtonImageFolow(true);
                friendListNode.SetImageMutual(false);
            }
        }

		private IEnumerator RequestFollowRoutine(Model.Friend friend)
		{
            yield return StartCoroutine(service.RequestFollow(friend.uid));
            // Cleared before the error check, so an onApiError handler that refuses to close while
            // a follow is pending can still go ahead.
            bClickFollow = false;

            if (service.IsFollowError)
            {
                if (onApiError != null)
                {
                    onApiError();
                }
                yield break;
            }
            // On success the own user's follow count takes the server's value, and that value is
            // passed to updateFollowCallback.
            UserData.OwnUser.follow_num = service.FollowNum;

            if (updateFollowCallback != null)
            {
                updateFollowCallback(UserData.OwnUser.follow_num);
            }
		}

        private IEnumerator RequestUnFollowRoutine(Model.Friend friend)
        {
            yield return StartCoroutine(service.RequestUnFollow(friend.uid));
            bClickFollow = false;

            if (service.IsFollowError)
            {
                if (onApiError != null)
                {
                    onApiError();
                }
                yield break;
            }
            UserData.OwnUser.follow_num = service.FollowNum;

            if (updateFollowCallback != null)
            {
                updateFollowCallback(UserData.OwnUser.follow_num);
            }
        }

        public void ShowFriendRiderPopup(Model.Friend friendModel)
        {
            if (bClickIcon) { return; }
            bClickIcon = true;
            StartCoroutine(GetUserLeaderRider(friendModel.uid));
        }

        /// <summary>
        /// The int uid widens to the long dictionary key. If the request returns a null rider,
        /// bClickIcon is cleared, nothing opens and nothing is cached.
        /// </summary>
        private IEnumerator GetUserLeaderRider(int uid)
        {
            Model.UserRider userLeaderRider;
            if (!userLeaderRiders.TryGetValue(uid, out userLeaderRider))
            {
                yield return StartCoroutine(service.RequestUnitStatus(uid));
                userLeaderRider = service.UserLeaderRider;
                if (userLeaderRider == null)
                {
                    bClickIcon = false;
                    yield break;
                }
                userLeaderRiders.Add(uid, userLeaderRider);
            }

            if (friendRiderPopup == null)
            {
                friendRiderPopup = ModuleFactory.CreateModule<FriendRiderPopup>();
                // The hide callback is set only at creation; after this popup opens, it is the
                // only place that clears bClickIcon.
                friendRiderPopup.HideFinishCallBack = () => { bClickIcon = false; };
            }
            // The popup gets both the rider's unit and the rider itself, and its title is the
            // unit's name.
            Hashtable hashData = new Hashtable();
            hashData.Add(UserRiderPopup.UserRiderPopup.Keys.Unit, userLeaderRider.unit);
            hashData.Add(UserRiderPopup.UserRiderPopup.Keys.Rider, userLeaderRider);
            Singleton<SceneManager>.Instance.AddPopup(friendRiderPopup, userLeaderRider.unit.name, null, hashData);
        }

        public void ShowFriendProfilePopup(Model.Friend friendModel)
        {
            if (bClickIcon) { return; }
            bClickIcon = true;
            StartCoroutine(FriendProfileRequest(friendModel));
        }

        /// <summary>
        /// Requests the profile on every tap, with no cache; a missing or error response clears
        /// bClickIcon and stops.
        /// </summary>
        private IEnumerator FriendProfileRequest(Model.Friend friendModel)
        {
            yield return StartCoroutine(userService.RequestProfile(friendModel.uid));
            Service.ResponseProfile response = userService.ResponseProfile;
            if (response == null || response.IsError)
            {
                bClickIcon = false;
                yield break;
            }

            if (userProfilePopup == null)
            {
                userProfilePopup = ModuleFactory.CreateModule<UserProfilePopup>();
            }
            // Set on every open because the check depends on the friend; without
            // funcCheckGuildScout the popup receives null.
            userProfilePopup.funcCanGuildScout = funcCheckGuildScout != null ? funcCheckGuildScout(friendModel) : null;

            Hashtable datas = new Hashtable();
            datas.Add(UserProfilePopup.Keys.Profile, response.profile);
            Singleton<SceneManager>.Instance.AddPopup(userProfilePopup, datas, (popup) =>
            {
                bClickIcon = false;
            });
        }

        /// <summary>
        /// Callers can poll both flags to hold back closing while an action is pending.
        /// </summary>
        public bool IsClickIcon()
        {
            return bClickIcon;
        }

        public bool IsClickFollow()
        {
            return bClickFollow;
        }
    }
}
