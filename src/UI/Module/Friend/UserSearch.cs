/*
 * Looks up a user by the numeric id typed into a search box, and opens a popup with a user's
 * leader rider; both run as coroutines that report back through callbacks. Once the service and
 * callback checks pass, Search ends with exactly one callback call, carrying either the found
 * friend or a localized error text. GetUserLeaderRider keeps fetched leader riders in a
 * dictionary, so each user whose leader was found is requested only once between Initialize calls.
 * It reuses one popup object until Destroy.
 */
namespace UI.Module.Friend
{
    using System.Collections;
    using System.Collections.Generic;
    using App.Model;
    using App.Service;
    using UI.Module.Common.Popup;
    using UI.Module.UserRiderPopup;
    using UI.Parts;
    using UnityEngine;

    public class UserSearch : MonoBehaviour
    {
        /// <summary>
        /// フレンドサービス.
        /// </summary>
        private FriendService service;

        /// <summary>
        /// ユーザライダー情報.
        /// </summary>
        private Dictionary<long, UserRider> userLeaderRiders;

        /// <summary>
        /// フレンドライダー表示ポップアップ.
        /// </summary>
        private FriendRiderPopup friendRiderPopup;

        /// <summary>
        /// フレンドサービスを引数で初期化.
        /// </summary>
        /// <param name="friendService">フレンドサービス.</param>
        public void Initialize(FriendService friendService)
        {
            this.service = friendService;
            // Initialize starts a fresh rider cache, so riders fetched earlier are requested
            // again.
            this.userLeaderRiders = null;
            this.userLeaderRiders = new Dictionary<long, UserRider>();
        }

        /// <summary>
        /// ユーザサーチを破壊.
        /// </summary>
        public void Destroy()
        {
            if (this.friendRiderPopup != null)
            {
                this.friendRiderPopup.Destroy();
                this.friendRiderPopup = null;
            }
        }
        
        /// <summary>
        /// ユーザ検索.
        /// </summary>
        /// <param name="textSearchId">検索IDが入力されているテキスト.</param>
        /// <param name="searchCallBack">検索コールバック.</param>
        /// <returns>検索中のIEnumerator.</returns>
        public IEnumerator Search(string textSearchId, System.Action<Friend, string> searchCallBack)
        {
            if (this.service == null)
            {
                Debug.LogWarning("service is null.");
                yield break;
            }
            if (searchCallBack == null)
            {
                Debug.LogWarning("search callBack not exist.");
                yield break;
            }

            // Empty input gets the prompt text rather than the failure text.
            if (textSearchId == string.Empty)
            {
                searchCallBack(null, Singleton<LocaleTextManager>.Instance.GetText("FRIEND_SEARCH_INPUT"));
                yield break;
            }

            // Text starting with "0" is never sent: e.g. "0123" falls through to the failure text,
            // while "123" parses to 123 and is requested.
            if (!textSearchId.StartsWith("0"))
            {
                // long.TryParse fails on text that is not a number or is too large for a long;
                // such input is treated as not found.
                long uid;
                if (long.TryParse(textSearchId, out uid) && uid != 0)
                {
                    // ID保持性の為にsearchではなくlongに変換してリクエスト.
                    yield return this.service.RequestSearch(uid);

                    // The result is read from the service once the request finishes; null means
                    // the user was not found.
                    if (this.service.Search != null)
                    {
                        searchCallBack(this.service.Search, null);
                        yield break;
                    }
                }
            }

            // エラー
            searchCallBack(null, Singleton<LocaleTextManager>.Instance.GetText("FRIEND_SEARCH_FAILED"));
        }

        /// <summary>
        /// ユーザリーダーライダーを取得.
        /// </summary>
        /// <param name="uid">検索対象ユーザId.</param>
        /// <param name="closeCallBack">クローズ時コールバック.</param>
        /// <returns>リーダーライダー取得IEnumerator.</returns>
        public IEnumerator GetUserLeaderRider(int uid, System.Action closeCallBack)
        {
            UserRider leader;
            // A cached rider skips the request; the int uid is widened to the long key.
            if (!this.userLeaderRiders.TryGetValue(uid, out leader))
            {
                yield return this.service.RequestUnitStatus(uid);
                leader = this.service.UserLeaderRider;
                // A failed fetch is not cached and calls closeCallBack right away, because no
                // popup will be shown that could be closed.
                if (leader == null)
                {
                    if (closeCallBack != null)
                    {
                        closeCallBack();
                    }

                    yield break;
                }

                this.userLeaderRiders.Add(uid, leader);
            }

            if (this.friendRiderPopup == null)
            {
                this.friendRiderPopup = ModuleFactory.CreateModule<FriendRiderPopup>();
                // This callback is set only when the popup is created, so it calls the
                // closeCallBack from that first call; the closeCallBack of later calls runs only
                // on the failed-fetch path.
                this.friendRiderPopup.HideFinishCallBack = () =>
                {
                    if (closeCallBack != null)
                    {
                        closeCallBack();
                    }
                };
            }

            var hashData = new Hashtable()
            {
                { UserRiderPopup.Keys.Unit, leader.unit },
                { UserRiderPopup.Keys.Rider, leader }
            };
            // The popup title is the leader rider's unit name.
            Singleton<SceneManager>.Instance.AddPopup(this.friendRiderPopup, leader.unit.name, null, hashData);
        }
    }
}
