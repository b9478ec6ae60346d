/*
 * Each time the module is shown, it rebuilds the banner list and downloads the current banner's
 * image into a single Image. When there is more than one banner, a coroutine moves index to the
 * next banner every ChangeTime seconds. The banner button reads the same index, so a tap goes to
 * the banner that index currently points at.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App.Model;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Title
{
	/// <summary>
	/// Banners on the title screen: the title banners in session, by priority, turning every few
	/// seconds. Tapping one hands its link to the tap callback (the title asks before leaving the
	/// app).
	/// </summary>
	public class TitleBannerModule : ModuleBase
	{
		private const float ChangeTime = 5f;

		[SerializeField]
		private Image bannerImage = null;

		[SerializeField]
		private Button bannerButton = null;

		private List<Banner> banners = new List<Banner>();
		private int index;
		private Action<string> onTap;

		public override void Initialize()
		{
			base.Initialize();
			bannerButton.onClick.AddListener(OnClickBanner);
		}

		public void SetOnTapCallback(Action<string> callback)
		{
			onTap = callback;
		}

		protected override IEnumerator ShowAnimation()
		{
			banners = App.Data.Banner.GetList().FindAll(b => b.IsTitleBanner() && b.IsInSession());
			// Lower priority values come first.
			banners.Sort((a, b) => a.priority - b.priority);
			index = 0;
			// With no banners the module hides itself and no rotation starts.
			gameObject.SetActive(banners.Count > 0);
			if (banners.Count == 0)
			{
				yield break;
			}
			ShowBanner();
			StartCoroutine(ChangeRoutine());
		}

		private void ShowBanner()
		{
			string url = PathManager.Combine(PathManager.GetBannerURL(), banners[index].file_name);
			Singleton<NetManager>.Instance.DownloadImageFromS3(url, bannerImage, null, null);
		}

		private IEnumerator ChangeRoutine()
		{
			while (banners.Count > 1)
			{
				yield return new WaitForSeconds(ChangeTime);
				// Wraps around: with three banners, index runs 0, 1, 2, 0 and so on.
				index = (index + 1) % banners.Count;
				ShowBanner();
			}
		}

		private void OnClickBanner()
		{
			if (banners.Count == 0 || string.IsNullOrEmpty(banners[index].link) || onTap == null)
			{
				return;
			}
			onTap(banners[index].link);
		}

		public override void Destroy()
		{
			base.Destroy();
			UnityEngine.Object.Destroy(gameObject);
		}
	}
}
