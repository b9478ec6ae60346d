/*
 * Sets up effect-object loading. EffectObjectLoadData carries the effect bundle path, the result
 * list and the two list delegates. DownloadAndLoadAll checks whether that bundle is already loaded
 * and either starts Load at once or asks the shared AssetBundleDownloader to fetch it first. In
 * the second case the load data travels as userObj so the download callbacks can get it back and
 * continue. Load fails on a null list and otherwise empties it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace App
{
	public class EffectObjectLoadData
		: AssetLoadData
	{
		#region [Function]
		/// <summary>
		/// A fresh empty list is created here so Load's null check passes for data built with this
		/// constructor.
		/// </summary>
		public EffectObjectLoadData()
		{
			AbRelativePath = AbPathManager.GetEffectObject();
			EffectObjectList = new List<EffectObject>();
		}
		#endregion

		#region [Property]
		public LoadEffectObjectListSuccessDelegate LoadEffectObjectSuccessCallback { get; set; }
		public LoadEffectObjectListFailureDelegate LoadEffectObjectFailureCallback { get; set; }
		public List<EffectObject> EffectObjectList { get; set; }
		#endregion

		#region [Function]
		/// <summary>
		/// Adds nothing to the base info text.
		/// </summary>
		public override string GetInfoText()
		{
			string message = base.GetInfoText();
			return message;
		}
		#endregion
	}

	public class EffectObjectAssetLoader
		: AssetLoader
	{
		#region [Function]
		/// <summary>
		/// EffectObject読み込み成功時処理.
		/// </summary>
		protected void LoadAssetSuccessAction(EffectObjectLoadData loadData)
		{
			// Status is set before the callback so the callback sees Loaded.
			loadData.Status = AssetLoadStatus.Loaded;

			if( loadData.LoadEffectObjectSuccessCallback != null )
			{
				loadData.LoadEffectObjectSuccessCallback(loadData.EffectObjectList);
			}
		}

		/// <summary>
		/// EffectObject読み込み失敗時処理.
		/// </summary>
		protected void LoadAssetFailureAction(EffectObjectLoadData loadData, string title)
		{
			loadData.Status = AssetLoadStatus.LoadError;
			// AssetLoader's GetErrMsg gives the title plus a newline, e.g. "EffectObjectList is
			// null.\n".
			string message = GetErrMsg(loadData, title);
			loadData.ErrorMessage = message;

			if( loadData.LoadEffectObjectFailureCallback != null )
			{
				loadData.LoadEffectObjectFailureCallback(message);
			}
		}

		/// <summary>
		/// EffectObject読み込み処理.
		/// </summary>
		protected IEnumerator Load(EffectObjectLoadData eoLoadData)
		{
			string abRelativePath = eoLoadData.AbRelativePath;

			// A caller that has set the list to null gets the failure delegate and no further
			// work.
			if (eoLoadData.EffectObjectList == null)
			{
				LoadAssetFailureAction(eoLoadData, "EffectObjectList is null.");
				yield break;
			}

			eoLoadData.EffectObjectList.Clear();
		}
		#endregion

		#region [Private]
		private void DownloadAssetSuccessCallback(AssetDownloadData downloadData, object userObj)
		{
			// The cast assumes userObj is the EffectObjectLoadData that DownloadAndLoadAll passed
			// to the downloader.
			EffectObjectLoadData loadData = (EffectObjectLoadData)userObj;
			StartCoroutine(Load(loadData));
		}

		private void DownloadAssetFailureCallback(AssetDownloadData downloadData, string errorMessage, object userObj)
		{
			EffectObjectLoadData loadData = (EffectObjectLoadData)userObj;

			// Forwards the downloader's already formatted message as is, without going through
			// LoadAssetFailureAction, so Status and ErrorMessage on loadData are not changed here.
			if (loadData.LoadEffectObjectFailureCallback != null)
			{
				loadData.LoadEffectObjectFailureCallback(errorMessage);
			}

		}
		#endregion

		#region [Public]
		public IEnumerator DownloadAndLoadAll(LoadEffectObjectListSuccessDelegate loadSuccess, LoadEffectObjectListFailureDelegate loadFailure)
		{
			EffectObjectLoadData eoLoadData = new EffectObjectLoadData();
			eoLoadData.LoadEffectObjectSuccessCallback = loadSuccess;
			eoLoadData.LoadEffectObjectFailureCallback = loadFailure;
			
			string error;
			// A non-null bundle means it is already loaded, so the download step is skipped.
			var bundle = AssetBundleManager.GetLoadedAssetBundle(eoLoadData.AbRelativePath, out error);
			if (bundle == null)
			{
				StartCoroutine(GetAbDownloader().Download(eoLoadData.AbRelativePath, DownloadAssetSuccessCallback, DownloadAssetFailureCallback, eoLoadData));
			}
			else
			{
				StartCoroutine(Load(eoLoadData));
			}

			// Ends at once after starting the other coroutine, so yielding on this method does not
			// wait for the load.
			yield break;
		}

		/// <summary>
		/// Takes data the caller has built, skips the loaded-bundle check and waits for Load.
		/// </summary>
		public IEnumerator DownloadAndLoadAll(EffectObjectLoadData loadData)
		{
			yield return StartCoroutine(Load(loadData));
		}
		#endregion
	}
}
