/*
 * Records the friend-point and support counts for one report, plus the users who lent support.
 * GetFriendPoint just returns friend_point.
 */
using App.Util;

namespace App.Model
{
    public class FriendReport : ModelBase
    {
        public int friend_point;  	// フレンドポイント
		public int support_friend;	// 友人の力を借りた回数
		public int support_other;	// 他人の力を借りた回数
		public int thanks_from;	    // もらったフレンドポイント回数
		public int thanks_to;  	    // ありがとうを言った回数
		public Friend[] support_users; // 力を貸してくれたユーザ

        public int GetFriendPoint { get { return friend_point; } }
    }
}
