/*
 * Queues preload enumerators and runs them in order from Load, one at a time, as coroutines of
 * this component. Each AddPreload helper builds a download-service call with OnLoadError as its
 * failure handler, so a failure is counted in errorNum and passed to the fail callback without
 * stopping the queue. Initialize empties the queue and resets the counters, so the helpers belong
 * after it. Load then stores the callbacks, and FinishAll calls the completion callback only if
 * errorNum stayed 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Resource;

namespace App
{
	/// <summary>
	/// Preloads what a scene needs before it opens. A subclass lists the assets in Initialize
	/// (AddPreload...); ResourceManager keeps it as a component and LoadingDataModule runs Load,
	/// which fetches them one after another, reports progress and ends with FinishAll.
	/// </summary>
	public class BatchAssetLoader : MonoBehaviour
	{
		protected Hashtable sceneParams;

		/// <summary>
		/// Each entry is an unstarted enumerator, so nothing is fetched until Load reaches it.
		/// </summary>
		private readonly List<IEnumerator> preloadList = new List<IEnumerator>();
		/// <summary>
		/// Count of queue entries finished so far, set after each one returns.
		/// </summary>
		private int loadedNum;
		private int errorNum;

		private Action<float> onProgress;
		private Action<string> onFail;
		private Action onComplete;

		/// <summary>
		/// Read after Load ends to learn how many preloads failed; FinishAll skips the completion
		/// callback when this is above 0.
		/// </summary>
		public int ErrorNum { get { return errorNum; } }

		public virtual void Initialize(Hashtable sceneParams)
		{
			this.sceneParams = sceneParams;
			this.preloadList.Clear();
			this.loadedNum = 0;
			this.errorNum = 0;
		}

		/// <summary>
		/// True when anything has been listed to load.
		/// </summary>
		public bool IsEnable()
		{
			return this.preloadList.Count > 0;
		}

		/// <summary>
		/// Hands back Load's enumerator without starting it, so the caller must run it as a
		/// coroutine for anything to load.
		/// </summary>
		public IEnumerator GetLoadRoutine(Action<float> progress, Action<string> fail, Action complete)
		{
			return Load(progress, fail, complete);
		}

		public IEnumerator Load(Action<float> progress, Action<string> fail, Action complete)
		{
			this.onProgress = progress;
			this.onFail = fail;
			this.onComplete = complete;

			// Starting total; it only grows, because the loop raises it to the queue's current
			// length after each entry.
			int allNum = this.preloadList.Count;
			// New entries a preload adds while running are run as well.
			for (int i = 0; i < this.preloadList.Count; i++)
			{
				// Each preload runs to its end before the next starts, so a slow asset delays all
				// later ones.
				yield return StartCoroutine(this.preloadList[i]);
				this.loadedNum = i + 1;
				// With 4 entries, where the second adds 2 more, progress goes 1/4 = 0.25, then 2/6
				// ≈ 0.33, then 3/6 = 0.5, and so on up to 6/6 = 1.
				allNum = Mathf.Max(allNum, this.preloadList.Count);
				if (this.onProgress != null)
				{
					this.onProgress(this.loadedNum / (float)allNum);
				}
			}
			// Also reached with an empty queue; then no progress is reported, and completion comes
			// at once if nothing failed.
			FinishAll();
		}

		/// <summary>
		/// The completion callback runs only when every preload succeeded; a failure has already
		/// gone to the fail callback (and to the common error handling of the download).
		/// </summary>
		protected virtual void FinishAll()
		{
			if (this.errorNum == 0 && this.onComplete != null)
			{
				this.onComplete();
			}
		}

		/// <summary>
		/// Fail callback of every AddPreload helper; it only counts and reports, so Load carries on
		/// with the next entry.
		/// </summary>
		private void OnLoadError(string error)
		{
			this.errorNum++;
			Debug.LogWarning("preload error: " + error);
			if (this.onFail != null)
			{
				this.onFail(error);
			}
		}

		protected void AddPreloadCoroutine(IEnumerator routine)
		{
			this.preloadList.Add(routine);
		}

		protected void AddPreloadSpriteStudio(string projectName, string animeName, Action<GameObject> onSuccess)
		{
			AddPreloadCoroutine(new SpriteStudioDownloadService().Get(projectName, animeName, onSuccess, OnLoadError));
		}

		protected void AddPreloadEffectPrefab(string prefabBundleName, string effectPrefabName, Action<GameObject> onSuccess)
		{
			AddPreloadCoroutine(new BasicEffectPrefabDownloadService().Get(prefabBundleName, effectPrefabName, onSuccess, OnLoadError));
		}

		protected void AddPreloadBattleEffectPrefab(string effectPrefabName, Action<GameObject> onSuccess)
		{
			AddPreloadCoroutine(new EffectPrefabDownloadService().Get(effectPrefabName, onSuccess, OnLoadError));
		}

		protected void AddPreloadBattleBg(string name, Action<GameObject> onSuccess)
		{
			AddPreloadCoroutine(new BattleBgDownloadService().Get(name, onSuccess, OnLoadError));
		}

		protected void AddPreloadPrafabCarrier(string name, Action<GameObject> onSuccess)
		{
			AddPreloadCoroutine(new CarrierDownloadService().Get(name, onSuccess, OnLoadError));
		}

		protected void AddPreloadPrafabBannerBg(string name, Action<GameObject> onSuccess)
		{
			AddPreloadCoroutine(new BannerBgDownloadService().Get(name, onSuccess, OnLoadError));
		}

		protected void AddPreloadChara3DModel(long resourceUnitId, Action<GameObject> onSuccess)
		{
			AddPreloadCoroutine(new CharacterDownloadService().GetModel(resourceUnitId, onSuccess, OnLoadError));
		}

		/// <summary>
		/// Same as AddPreloadChara3DModel under another name.
		/// </summary>
		protected void AddPreloadPrafab3dChar(long resourceUnitId, Action<GameObject> onSuccess)
		{
			AddPreloadChara3DModel(resourceUnitId, onSuccess);
		}

		protected void AddPreloadCharaDeckSprite(long resourceUnitId, Action<Sprite> onSuccess)
		{
			AddPreloadCoroutine(new CharacterDownloadService().GetDeckImage(resourceUnitId, onSuccess, OnLoadError));
		}

		protected void AddPreloadAtlasImage(ImageBundleType bundleType, string atlasName, string spriteName, Action<Sprite> onSuccess)
		{
			AddPreloadCoroutine(new ImageDownloadService().GetAtlasSprite(bundleType, atlasName, spriteName, onSuccess, OnLoadError));
		}

		protected void AddPreloadTexture2D(string bundleName, string imageName, AccessType accessType, DownloadType downloadType, Action<Texture2D> onSuccess)
		{
			AddPreloadCoroutine(new ImageDownloadService().GetTexture2D(bundleName, imageName, accessType, downloadType, onSuccess, OnLoadError));
		}

		protected void AddPreloadSSTexture2D(string pathName, string imageName, Action<Texture2D> onSuccess)
		{
			AddPreloadCoroutine(new SSTextureDownloadService().GetTexture2D(pathName, imageName, onSuccess, OnLoadError));
		}

		protected void AddPreloadAnimationClip(string animeName, Action<AnimationClip> onSuccess)
		{
			AddPreloadCoroutine(new AnimationClipDownloadService().Get(animeName, onSuccess, OnLoadError));
		}

		protected void AddPreloadAdxBgm(string adxZipName, Action<AdxPlayData> onSuccess)
		{
			AddPreloadAdx(CreatePreloadData.AdxBgm(adxZipName, onSuccess));
		}

		protected void AddPreloadAdxSe(string adxZipName, Action<AdxPlayData> onSuccess)
		{
			AddPreloadAdx(CreatePreloadData.AdxSe(adxZipName, onSuccess));
		}

		/// <summary>
		/// CreatePreloadData supplies the zip path without extension, the cache flag and the
		/// success callback that AdxDownloadService is given.
		/// </summary>
		private void AddPreloadAdx(AdxAssetLoadData loadData)
		{
			AddPreloadCoroutine(new AdxDownloadService().DownloadAndGet(
				loadData.AdxZipRelativeWithoutExt, loadData.UseCache, loadData.DownloadAndLoadAdxAssetSuccessCallback, OnLoadError));
		}
	}
}
