/*
 * Each UpdateView resets Processing, PublicityExit and the checkbox, so the popup can be shown
 * again for the next banner with nothing left over from the last one; only OnFinishHide clears
 * Processing.
 */
using System.Collections;
using App.Model;
using UI.Module.Common.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.MyPage
{
	/// <summary>
	/// Shows one publicity banner (datas["banner"]). The caller waits while Processing and reads
	/// IsCheck ("don't show again") and PublicityExit (skip the remaining banners) after it closes.
	/// </summary>
	public class PublicityPopup : PopupBase
	{
		[SerializeField]
		private Image bannerImage = null;

		[SerializeField]
		private Toggle checkToggle = null;

		private Banner banner;

		/// <summary>表示してから閉じ終わるまで true</summary>
		public bool Processing { get; private set; }

		/// <summary>残りの告知を見ずに終了した</summary>
		public bool PublicityExit { get; private set; }

		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);
			Processing = true;
			PublicityExit = false;
			checkToggle.isOn = false;
			// A Hashtable returns null for a missing key, so a missing or non-Banner entry hides
			// the image and leaves tapping inert.
			banner = datas != null ? datas["banner"] as Banner : null;
			if (banner == null)
			{
				bannerImage.enabled = false;
				return;
			}
			bannerImage.enabled = true;
			string url = PathManager.Combine(PathManager.GetBannerURL(), banner.file_name);
			Singleton<NetManager>.Instance.DownloadImageFromS3(url, bannerImage, null, null);
		}

		public bool IsCheck()
		{
			return checkToggle.isOn;
		}

		public void OnClickBanner()
		{
			if (banner == null || string.IsNullOrEmpty(banner.link))
			{
				return;
			}
			Singleton<SceneManager>.Instance.ShowWebviewRelativeUrl(banner.link);
		}

		public void OnClickExit()
		{
			// Set before closing so the flag is already in place when the caller, waiting on
			// Processing, reads it.
			PublicityExit = true;
			OnClickClose();
		}

		protected override void OnFinishHide()
		{
			base.OnFinishHide();
			// Cleared only after the base hide completes, so the caller never resumes
			// mid-animation.
			Processing = false;
		}
	}
}
