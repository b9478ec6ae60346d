/**
 * @file  FeatureHuntBannerModule.cs
 * @brief フィーチャー(ハントシステム)専用のバナー欄表示を生成するクラス    
 */

using Resource;
using UnityEngine;
using UnityEngine.UI;
using App;
using App.Model;

namespace UI.Module.MyPage
{
	// ハントシステムのバナー更新用
	public class FeatureHuntBannerModule : ModuleBase
	{
		#region InspectorData
		[SerializeField]
		private Button button = null;
		[SerializeField]
		private Image bannerImage = null;
		[SerializeField]
		private Text rankText = null;
		#endregion

		public override void Initialize()
		{
			if(IsInitialize) return;
			base.Initialize();
		}

		/// <summary>
		/// Refreshes rank text, banner and button for the hunt feature; a null userFeature disables
		/// the button and leaves the previous text in place.
		/// </summary>
		public void UpdateView(UserFeature userFeature)
		{
			// 取得できてない場合非表示に
			if (userFeature == null)
			{
				button.enabled = false;
				Debug.LogError("userFeature is null");
				return;
			}

			// ランキングは99999が上限
			if (userFeature.rank > 0 && userFeature.rank <= 99999)
			{
				// Ranks from 1 to 99999 show as a number plus a unit; 0, negatives and anything
				// larger, such as 100000, show the in-session text instead.
				rankText.text = userFeature.rank.ToString() + Singleton<LocaleTextManager>.Instance.GetText("FEATURE_RANK_UNIT");
			}
			else
			{
				rankText.text = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_IN_SESSION");
			}

			//バナー表示更新
			UpdateBanner(userFeature.feature_id);

			// Old listeners are cleared first, so repeated updates don't stack several webview
			// openings on one tap.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() => {
				// The relative path carries the feature id as the feature_id query parameter.
				Singleton<SceneManager>.Instance.ShowWebviewRelativeUrl(string.Format("{0}?feature_id={1}", "webview/feature/index", userFeature.feature_id), null);
			});
		}

		#region ButtonEvents
		private void UpdateBanner(int featureId)
		{
			// The image stays hidden until the downloaded sprite arrives; a failed load leaves it
			// hidden and only logs the error.
			bannerImage.enabled = false;
			LoadSprite(featureId, "MyPage/banner", bannerImage);
		}

		private void LoadSprite(int featureId, string spriteName, Image destImage)
		{
			var imageService = new ImageDownloadService();
			var bundleData = imageService.CreateFeatureBundleData(featureId);
			StartCoroutine(imageService.GetImage<UnityEngine.Sprite>(bundleData, spriteName, (s) =>
			{
				if (destImage != null && s != null)
				{
					destImage.sprite = s;
					destImage.enabled = true;
					destImage.SetNativeSize();
				}
			}, (err) =>
			{
				Debug.LogErrorFormat("Image LoadError\nerror:{0}", err);
			},
			true));
		}
		#endregion
	}
}
