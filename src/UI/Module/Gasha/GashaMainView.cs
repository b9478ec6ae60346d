/*
 * Shows the selected gasha's banner in a raw image and reports clicks on it through onClickGasha.
 * Load chooses how to draw the banner by gasha type. Animated banners load assets with
 * PayGashaBannerAssetLoader and play them in a PayGashaBannerRenderingModule, whose render texture
 * feeds the image. Other banners download a static PNG. Initialize must run before Load because it
 * creates the rendering module, which this view destroys along with itself.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using App;
using App.Core;
using App.Model;

namespace UI.Module.Gasha {
	public class GashaMainView : ModuleBase {
		[SerializeField]
		private global::App.PayGashaBannerAssetLoader assetLoader;

		[SerializeField]
		private PayGashaBannerRenderingModule renderingModulePrefab;

		[SerializeField]
		private RawImage mainRawImage;

		[SerializeField]
		private Button button;

		private PayGashaBannerRenderingModule renderingModule;
		private IGasha selectedGasha;

		public Action<IGasha> onClickGasha;

		public override void Initialize()
		{
			if (IsInitialize) { return; }

			base.Initialize();

			button.onClick.AddListener(OnClick);
			renderingModule = Instantiate(renderingModulePrefab);
		}

		public IEnumerator Load(IGasha gasha)
		{
			if (gasha == null) {
				selectedGasha = null;
				Debug.LogError("gasha is null.");
				yield break; 
			}

			// Reloading the same gasha is skipped, which leaves the rendering and the loading
			// meter untouched.
			if (selectedGasha == gasha) {
				Debug.Log("same gasha.");
				yield break; 
			}

			this.selectedGasha = gasha;
			// The previous banner objects are cleared before the new banner is built.
			renderingModule.Release();
			Singleton<SceneManager>.Instance.ShowLoadingMeter();
			switch(gasha.GetGashaType()) {
			case GashaType.Free:
			case GashaType.Pay:
			case GashaType.Premium:
				yield return StartCoroutine(LoadRecommend(gasha.SsName, gasha.BgName, gasha.UnitIds));
			break;
			case GashaType.Box:
				// For example, GashaType.Box gives the directory "box_gasha".
				var dir = string.Format("{0}_gasha", gasha.GetGashaType().ToString().ToLower());
				yield return StartCoroutine(LoadBanner(dir, gasha.BannerName));
			break;
			case GashaType.Other:
				if (!string.IsNullOrEmpty(gasha.SsName) && !string.IsNullOrEmpty(gasha.BgName)) {
					// An Other gasha with both names animates with no unit models.
					yield return StartCoroutine(LoadRecommend(gasha.SsName, gasha.BgName, new long[0]));
				} else {
					var otherDir = GashaType.Other.ToString().ToLower();
					yield return StartCoroutine(LoadBanner(otherDir, gasha.BannerName));
				}
			break;
			}

			// The meter is hidden after every branch; a type not in the switch just shows and
			// hides it.
			Singleton<SceneManager>.Instance.HideLoadingMeter();
		}

		private IEnumerator LoadRecommend(string ssName, string bgName, long[] unitIds)
		{
			var datas = new Hashtable() {
				{ global::App.PayGashaBannerAssetLoader.Keys.SsName, ssName },
				{ global::App.PayGashaBannerAssetLoader.Keys.BgName, bgName },
				{ global::App.PayGashaBannerAssetLoader.Keys.UnitIds, unitIds },
			};

			if (renderingModule != null){
				mainRawImage.texture = renderingModule.BannerRenderTexture;
			}

			assetLoader.Initialize(datas);
			// Load errors are only logged, and the animation then starts with whatever assets were
			// loaded.
			yield return StartCoroutine(assetLoader.GetLoadRoutine(null, err => {
				Debug.LogError(err);
			}, null));

			var assets = assetLoader.loadedAssets;
			renderingModule.StartAnimation(
				assets.GetSsPrefab(ssName),
				assets.GetUnitPrefabs(unitIds),
				assets.GetBgPrefab(bgName)
			);
		}

		private IEnumerator LoadBanner(string dir, string file)
		{
			var url = PathManager.Combine(PathManager.GetGashaBannerURL(), dir);
			url = PathManager.Combine(url, string.Format("{0}_l.png", file));
			yield return StartCoroutine(
				Singleton<NetManager>.Instance.GetTextureFromWebOrCache(url, tex => {
					// The Unity null check skips the assignment if the view was destroyed before
					// the texture arrived.
					if (this != null) {
						mainRawImage.texture = tex;
					}
				}, null)
			);
		}

		private void OnClick()
		{
			if (selectedGasha == null) { 
				Debug.LogError("gasha is not selected.");
				return; 
			}

			if (onClickGasha != null) {
				onClickGasha(selectedGasha);
			}
		}

		private void OnDestroy()
		{
			if (renderingModule != null) {
				Destroy(renderingModule.gameObject);
			}
		}
	}
}
