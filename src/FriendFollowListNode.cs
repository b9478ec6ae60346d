/*
 * Shows one friend row in a scrolling follow list and keeps its follow button, its mutual symbol
 * and the row's Friend relation in step. UpdateNodeInner fills the row from a Friend and sets the
 * button state from the relation. The tap handlers pass the row's Friend to callbacks that are set
 * from outside. A caller that follows or unfollows first reads IsButtonImageFolow, then flips the
 * row with SetButtonImageFolow and SetImageMutual; these edit the local Friend relation and send
 * no request.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using App.Model;

public class FriendFollowListNode : ScrollListNode
{
    [SerializeField]
    private Sprite spriteFollow;
    [SerializeField]
    private Sprite spriteUnFollow;

    [SerializeField]
    private Text level;
    [SerializeField]
    private Text nameLabel;
    [SerializeField]
    private Text comment;
    [SerializeField]
    private Button followButton;
    [SerializeField]
    private Text followButtonText;
    [SerializeField]
    private Image friendSymbol;
    [SerializeField]
    private UI.Parts.Common.Icon.IconBase icon;
    [SerializeField]
    private UI.Parts.Common.Icon.IconBase iconUserIcon;
    [SerializeField]
    private Button iconButton;
    [SerializeField]
    private Button profileButton;

    protected Friend friendModel;
    /// <summary>
    /// True when the button offers to follow, meaning the friend is neither followed nor mutual;
    /// IsButtonImageFolow returns it.
    /// </summary>
    protected bool isFollow;
    /// <summary>
    /// Whether the friend follows the local user, captured when the row is filled;
    /// SetButtonImageFolow does not update it.
    /// </summary>
    protected bool isFollowerSave;

    public Action<Friend, FriendFollowListNode> onFollowButton { private get; set; }
    public Action<Friend> onFriendRiderButton { private get; set; }
    public Action<Friend> onFriendProfileButton { private get; set; }

    protected override void UpdateNodeInner(object obj)
    {
        friendModel = obj as Friend;

        level.text = friendModel.level.ToString();
        nameLabel.text = friendModel.nickname;
        comment.text = friendModel.comment;
        icon.SetIcon(friendModel.GetSupportiveRider());
        iconUserIcon.SetIcon(friendModel.icon_id);

        // A followed or mutual friend gets the unfollow sprite and text, so isFollow becomes
        // false.
        if (friendModel.IsFollow() || friendModel.IsMutual())
        {
            followButton.image.sprite = spriteUnFollow;
            followButtonText.text = Singleton<LocaleTextManager>.Instance.GetText("FRIEND_FOLLOW_NG");
            isFollow = false;
        }
        else
        {
            followButton.image.sprite = spriteFollow;
            followButtonText.text = Singleton<LocaleTextManager>.Instance.GetText("FRIEND_FOLLOW_OK");
            isFollow = true;
        }

        friendSymbol.gameObject.SetActive(friendModel.IsMutual());

        // Reset first, so a reused node does not keep true from an earlier row.
        isFollowerSave = false;
        if (friendModel.IsFollower() || friendModel.IsMutual())
        {
            isFollowerSave = true;
        }
    }

    /// <summary>
    /// Flips the button and the local relation without waiting for a server reply. Passing true
    /// undoes a follow, so Mutual becomes Follower and Follow becomes Other. Passing false adds
    /// one, so Follower becomes Mutual and Other becomes Follow.
    /// </summary>
    public void SetButtonImageFolow(bool bFollow)
    {
        if (bFollow)
        {
            followButton.image.sprite = spriteFollow;
            followButtonText.text = Singleton<LocaleTextManager>.Instance.GetText("FRIEND_FOLLOW_OK");
            isFollow = true;
            
            if (friendModel.IsMutual())
            {
                friendModel.SetRelationFollower();
            }
            else if (friendModel.IsFollow())
            {
                friendModel.SetRelationOther();
            }
        }
        else
        {
            followButton.image.sprite = spriteUnFollow;
            followButtonText.text = Singleton<LocaleTextManager>.Instance.GetText("FRIEND_FOLLOW_NG");
            isFollow = false;
            if (friendModel.IsFollower())
            {
                friendModel.SetRelationMutual();
            }
            else if (friendModel.IsOther())
            {
                friendModel.SetRelationFollow();
            }
        }
    }

    public bool IsButtonImageFolow()
    {
        return isFollow;
    }

    /// <summary>
    /// The mutual symbol shows only when the caller reports a follow and the friend was a follower
    /// when the row was filled. Example: a Follower row that gets followed calls
    /// SetImageMutual(true) and shows the symbol.
    /// </summary>
    public void SetImageMutual(bool bFollow)
    {
        if (bFollow && isFollowerSave)
        {
            friendSymbol.gameObject.SetActive(true);
        }
        else
        {
            friendSymbol.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Passes this node as well, so the handler can flip the row's button after it decides what to
    /// do.
    /// </summary>
    public void OnClickFollow()
    {
        if (onFollowButton != null)
        {
            onFollowButton(friendModel, this);
        }
    }

    public void OnClickLeaderIcon()
    {
        if (onFriendRiderButton != null)
        {
            onFriendRiderButton(friendModel);
        }
    }

    public void OnClickProfile()
    {
        if (onFriendProfileButton != null)
        {
            onFriendProfileButton(friendModel);
        }
    }
}
