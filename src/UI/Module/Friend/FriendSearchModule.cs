/*
 * Looks up one user by the ID typed into a text field and shows either a single result row or a
 * not-found message. Initialize binds the searcher to the shared service, fills in the player's
 * own ID, hides both outcome views and wires the result row's follow, rider and profile buttons.
 * The search button runs the lookup as a coroutine, and its callback chooses which view to show.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Friend
{
    public class FriendSearchModule : FriendModule
    {
        [SerializeField] private GameObject goSearchResult;
        [SerializeField] private Text textMyId;
        [SerializeField] private Text textSearchID;
        [SerializeField] private Text textNoUser;
        [SerializeField] private FriendFollowListNode friendFollowListNode;

        /// <summary>
        /// The searcher is created with the field but is bound to the service only in Initialize,
        /// so a search must not start before Initialize has run.
        /// </summary>
        private UserSearch userSearch = new UserSearch();

        public override void Initialize()
        {
            base.Initialize();

            userSearch.Initialize(service);

            textMyId.text = Singleton<LocaleTextManager>.Instance.GetText("FRIEND_YOUR_ID") + UserData.OwnUser.disp_uid.ToString();
            textNoUser.gameObject.SetActive(false);
            goSearchResult.SetActive(false);

            {
                friendFollowListNode.onFollowButton = new Action<App.Model.Friend, FriendFollowListNode>(OnRequestFollow);
                friendFollowListNode.onFriendRiderButton = new Action<App.Model.Friend>(ShowFriendRiderPopup);
                friendFollowListNode.onFriendProfileButton = new Action<App.Model.Friend>(ShowFriendProfilePopup);
            }
        }

        public override void Destroy()
        {
            base.Destroy();

            userSearch.Destroy();
        }

        public void Init()
        {
            goSearchResult.SetActive(false);
        }

        /// <summary>
        /// A null user means nothing was found, and text becomes the message. Otherwise the one
        /// result node is filled at index 0, replacing any earlier result.
        /// </summary>
        private void SearchUserCallBack(App.Model.Friend user, string text)
        {
            if (user == null) {
                goSearchResult.SetActive(false);
                textNoUser.text = text;
                textNoUser.gameObject.SetActive(true);
            } 
            else {
                goSearchResult.SetActive(true);
                textNoUser.gameObject.SetActive(false);

                friendFollowListNode.UpdateNode(0, user);
            }
        }

        public void OnClickSearchUserButton()
        {
            // Hides an earlier not-found message before searching. A previous result row stays
            // visible until the callback replaces or hides it.
            textNoUser.gameObject.SetActive(false);
            StartCoroutine(userSearch.Search(textSearchID.text, SearchUserCallBack));
        }
    }
}
