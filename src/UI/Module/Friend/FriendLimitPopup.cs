/*
 * Popup shown when the friend limit is reached; it hosts a FriendListModule in FollowLimit mode so
 * the player can manage follows. The list is filled only after the show animation ends. Closing is
 * refused while the module reports an icon or follow click in progress, and an API error in the
 * module closes the popup.
 */
using System;
using System.Collections;
using App;
using UI.Module.Common.Popup;
using UnityEngine;

namespace UI.Module.Friend
{
	// フレンド登録数上限ポップアップ
	public class FriendLimitPopup : PopupBase
	{
		public Func<App.Model.Friend, Func<bool>> funcCheckGuildScout { private get; set; }

		[SerializeField] private FriendListModule friendListModuleScript;

		public override void Initialize()
		{
			base.Initialize();
			friendListModuleScript.Initialize();
			friendListModuleScript.onApiError = OnClickClose;
		}

		protected override IEnumerator ShowAnimation()
		{
			yield return base.ShowAnimation();
			friendListModuleScript.UpdateList(FriendListModule.Mode.FollowLimit);
			// Passed after UpdateList, so the module receives whatever the caller assigned before
			// the popup was shown.
			friendListModuleScript.funcCheckGuildScout = funcCheckGuildScout;
		}

		public override void OnClickClose()
		{
			if (friendListModuleScript.IsClickIcon())
			{
				return;
			}

			if (friendListModuleScript.IsClickFollow())
			{
				return;
			}

			base.OnClickClose();
		}
	}
}
