using System.Collections;
using UnityEngine;

namespace UI.Parts.MyPage
{
	/// <summary>
	/// My Page side menu. It slides in from the screen edge with the page and out again when the
	/// page leaves; each button has a notice mark for news waiting behind it (presents, friend
	/// reports, finished patrols, guild alerts, challenges).
	/// </summary>
	public class SideMenu : MonoBehaviour
	{
		private const float SlideTime = 0.3f;

		/// <summary>画面外に退避する量</summary>
		[SerializeField]
		private float hideOffsetX = 300f;

		[SerializeField]
		private RectTransform menuRoot = null;

		[SerializeField]
		private GameObject presentNotice = null;

		[SerializeField]
		private GameObject friendNotice = null;

		[SerializeField]
		private GameObject patrolNotice = null;

		[SerializeField]
		private GameObject guildNotice = null;

		[SerializeField]
		private GameObject achievementNotice = null;

		private Vector2 showPosition;

		/// <summary>
		/// 表示位置を覚えて画面外に置く（InAnimation で入ってくる）
		/// </summary>
		public void InitPosition()
		{
			showPosition = menuRoot.anchoredPosition;
			menuRoot.anchoredPosition = showPosition + new Vector2(hideOffsetX, 0f);
			UpdateNotices();
		}

		public IEnumerator InAnimation()
		{
			UpdateNotices();
			yield return Slide(showPosition);
		}

		public IEnumerator OutAnimation()
		{
			yield return Slide(showPosition + new Vector2(hideOffsetX, 0f));
		}

		private IEnumerator Slide(Vector2 target)
		{
			iTween.MoveTo(menuRoot.gameObject, iTween.Hash("x", target.x, "y", target.y, "time", SlideTime, "isAnchors", true));
			yield return new WaitForSeconds(SlideTime);
			menuRoot.anchoredPosition = target;
		}

		public void UpdateNotices()
		{
			SetNotice(presentNotice, UserData.HasPresent);
			SetNotice(friendNotice, UserData.HasFriendReport);
			SetNotice(patrolNotice, UserData.HasCompletePatrol);
			SetNotice(guildNotice, UserData.HasGuildAlert || UserData.HasNewGuildBoardMessage);
			SetNotice(achievementNotice, global::Util.AchievementNoticeIconCheck.CanShowNoticeIcon());
		}

		private static void SetNotice(GameObject notice, bool isVisible)
		{
			if (notice != null)
			{
				notice.SetActive(isVisible);
			}
		}
	}
}
