using App.Model;
using UI.Module.UserRiderPopup;
using UI.Parts.Common.Icon;

namespace UI.Module.Friend
{
	// フレンドリーダー表示ポップアップ
	public class FriendRiderPopup : Module.UserRiderPopup.UserRiderPopup
	{
	}
}
