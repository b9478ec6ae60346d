using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.Core;
using Resource;

namespace App
{
	/// <summary>
	/// Downloads the asset bundles and ADX files a scene needs before its preload. A subclass lists
	/// them in Initialize; ResourceManager keeps it as a component and LoadingDataModule runs
	/// Download, which reports progress and ends with FinishAll and the number of failures.
	/// </summary>
	public class BatchAssetDownloader : MonoBehaviour
	{
		protected Hashtable sceneParams;
		protected List<string> downloadAssetBundleNames = new List<string>();
		protected List<string> downloadAdxNames = new List<string>();
		protected int loadedNum;

		private int errorNum;
		private Action<float> onProgress;
		private Action<ErrorCode> onFail;
		private Action<int> onComplete;

		/// <summary>
		/// Drops everything downloaded so far (asset bundle cache and ADX files), so it is fetched
		/// again.
		/// </summary>
		public static void ClearAllDownloadData()
		{
			Caching.ClearCache();
			Singleton<ResourceManager>.Instance.AdxAssetLoader.ClearCacheFile();
		}

		public virtual void Initialize(Hashtable sceneParams)
		{
			this.sceneParams = sceneParams;
			this.downloadAssetBundleNames.Clear();
			this.downloadAdxNames.Clear();
			this.loadedNum = 0;
			this.errorNum = 0;
		}

		/// <summary>
		/// True when anything has been listed to download.
		/// </summary>
		public bool IsEnable()
		{
			return this.downloadAssetBundleNames.Count > 0 || this.downloadAdxNames.Count > 0;
		}

		public IEnumerator Download(Action<float> progress, Action<ErrorCode> fail, Action<int> complete)
		{
			this.onProgress = progress;
			this.onFail = fail;
			this.onComplete = complete;
			yield return StartCoroutine(DownloadRoutine());
		}

		protected virtual IEnumerator DownloadRoutine()
		{
			yield return StartCoroutine(WaitForCachingReady());
			BatchAssetDownloadService service = new BatchAssetDownloadService(this.downloadAssetBundleNames, this.downloadAdxNames);
			yield return StartCoroutine(service.Process((now, all) =>
			{
				this.loadedNum = now;
				this.ProgressCallback(now / (float)all);
			}, this.FailureCallback));
			this.FinishAll();
		}

		protected IEnumerator WaitForCachingReady()
		{
			while (!Caching.ready)
			{
				yield return null;
			}
		}

		protected void ProgressCallback(float progress)
		{
			if (this.onProgress != null)
			{
				this.onProgress(progress);
			}
		}

		protected void FailureCallback(ErrorCode code)
		{
			this.errorNum++;
			if (this.onFail != null)
			{
				this.onFail(code);
			}
		}

		protected virtual void FinishAll()
		{
			if (this.onComplete != null)
			{
				this.onComplete(this.errorNum);
			}
		}
	}
}
