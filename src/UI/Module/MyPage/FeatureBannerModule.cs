/*
 * Hosts the shared banner image and three plates, shows one plate per update, and loads the banner
 * sprite that plate asks for. Initialize must run before UpdateView: it initializes every plate
 * and points each plate's onLoadBanner at OnLoadBanner, so all plates draw into the same
 * bannerImage. UpdateView checks for GVG, then GC, and falls back to the common plate, handing
 * onErrorPopup to the two guild plates.
 */
using System;
using Resource;
using UnityEngine;
using UnityEngine.UI;
using App;
using App.Model;
using System.Collections; // 辞書オブジェクト

namespace UI.Module.MyPage
{
	public class FeatureBannerModule : ModuleBase
	{
		public Action<string, Hashtable> onErrorPopup;

		#region InspectorData
		[SerializeField]
		private Image bannerImage;

		[SerializeField]
		private FeatureBannerCommonPlate commonPlate;

		[SerializeField]
		private FeatureBannerGvgPlate gvgPlate;

		[SerializeField]
		private FeatureBannerGcPlate gcPlate;
		#endregion

		public override void Initialize()
		{
			if(IsInitialize) return;
			base.Initialize();
			commonPlate.Initialize();
			commonPlate.onLoadBanner = OnLoadBanner;

			gvgPlate.Initialize();
			gvgPlate.onLoadBanner = OnLoadBanner;

			gcPlate.Initialize();
			gcPlate.onLoadBanner = OnLoadBanner;
		}

		public void UpdateView(Quest quest, UserFeature userFeature)
		{
			commonPlate.gameObject.SetActive(false);
			gvgPlate.gameObject.SetActive(false);
			gcPlate.gameObject.SetActive(false);

			// All plates are hidden first, so a null quest, userFeature or feature leaves none of
			// them visible.
			if (quest == null || userFeature == null || userFeature.Feature == null)
			{
				Debug.LogError("quest or userFeature or feature is null");
				return;
			}

			var feature = userFeature.Feature;
			if (feature.IsGvg())
			{
				gvgPlate.onErrorPopup = onErrorPopup;
				gvgPlate.gameObject.SetActive(true);
				gvgPlate.UpdatePlate(quest, userFeature);
			}
			else if (feature.IsGc())
			{
				gcPlate.onErrorPopup = onErrorPopup;
				gcPlate.gameObject.SetActive(true);
				gcPlate.UpdatePlate(quest, userFeature);
			}
			else
			{
				commonPlate.gameObject.SetActive(true);
				commonPlate.UpdatePlate(quest, userFeature);
			}
		}

		#region ButtonEvents
		private void OnLoadBanner(int featureId, string spriteName)
		{
			var imageService = new ImageDownloadService();
			var destImage = bannerImage;
			var bundleData = imageService.CreateFeatureBundleData(featureId);
			// Loading runs as a coroutine on this module. On success the sprite replaces the
			// current one at native size; failures are only logged with the sprite name.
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
				Debug.LogErrorFormat("Image LoadError\nerror:{0}. sprite name:{1}", err, spriteName);
			},
			true));
		}
		#endregion
	}
}
