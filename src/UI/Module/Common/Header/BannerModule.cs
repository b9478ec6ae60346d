using System.Collections;
using System.Collections.Generic;
using App.Model;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Common.Header
{
	/// <summary>
	/// The header's banner strip: My Page banners in session for the player's level, by priority,
	/// turning every few seconds while shown. Tapping a banner with a link opens it in the web view.
	/// </summary>
	public class BannerModule : ModuleBase
	{
		private const float ChangeTime = 5f;

		[SerializeField]
		private Image bannerImage = null;

		[SerializeField]
		private Button bannerButton = null;

		private List<Banner> banners = new List<Banner>();
		private int index;
		private Coroutine changeRoutine;

		public override void Initialize()
		{
			base.Initialize();
			bannerButton.onClick.AddListener(OnClickBanner);
			SetVisible(false);
		}

		private void LoadBanners()
		{
			int level = UserData.OwnUser == null ? 0 : UserData.OwnUser.level;
			banners = App.Data.Banner.GetList().FindAll(b => b.IsMyPageBanner() && b.IsInSession() && b.IsLevelInRange(level));
			banners.Sort((a, b) => a.priority - b.priority);
			index = 0;
		}

		private void ShowBanner()
		{
			if (banners.Count == 0)
			{
				bannerImage.enabled = false;
				return;
			}
			bannerImage.enabled = true;
			string url = PathManager.Combine(PathManager.GetBannerURL(), banners[index].file_name);
			Singleton<NetManager>.Instance.DownloadImageFromS3(url, bannerImage, null, null);
		}

		private IEnumerator ChangeRoutine()
		{
			while (banners.Count > 1)
			{
				yield return new WaitForSeconds(ChangeTime);
				index = (index + 1) % banners.Count;
				ShowBanner();
			}
		}

		/// <summary>The strip stays active (its routine runs on it); hidden, it shows and takes nothing.</summary>
		private void SetVisible(bool visible)
		{
			bannerImage.enabled = visible;
			bannerButton.interactable = visible;
		}

		protected override IEnumerator ShowAnimation()
		{
			SetVisible(true);
			LoadBanners();
			ShowBanner();
			changeRoutine = StartCoroutine(ChangeRoutine());
			yield break;
		}

		protected override IEnumerator HideAnimation()
		{
			if (changeRoutine != null)
			{
				StopCoroutine(changeRoutine);
				changeRoutine = null;
			}
			SetVisible(false);
			yield break;
		}

		private void OnClickBanner()
		{
			if (banners.Count == 0 || string.IsNullOrEmpty(banners[index].link))
			{
				return;
			}
			Singleton<SceneManager>.Instance.ShowWebviewRelativeUrl(banners[index].link);
		}
	}
}
