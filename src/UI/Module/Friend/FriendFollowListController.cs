/*
 * Hands the list's follow, rider-icon and profile callbacks to each row's node. They are assigned
 * before the base update, so every updated row object carries the controller's current handlers.
 */
using UnityEngine;
using System;

namespace UI.Module.Friend
{
    public class FriendFollowListController : ScrollListController
    {
        public Action<App.Model.Friend, FriendFollowListNode> onFollowButton;
        public Action<App.Model.Friend> onFriendRiderButton;
        public Action<App.Model.Friend> onFriendProfileButton;

        protected override void OnUpdateNode(int index, GameObject obj)
        {
            FriendFollowListNode node = obj.GetComponent<FriendFollowListNode>();
            node.onFollowButton = onFollowButton;
            node.onFriendRiderButton = onFriendRiderButton;
            node.onFriendProfileButton = onFriendProfileButton;
            base.OnUpdateNode(index, obj);
        }
    }
}
