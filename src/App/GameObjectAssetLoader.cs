/*
 * Loads a GameObject prefab from an asset bundle, downloading the bundle first if it is not loaded
 * yet. The path overload of DownloadAndLoad fills a GameObjectLoadData, and the data overload
 * checks AssetBundleManager for the bundle. If the bundle is loaded, it waits on Load; if not, it
 * runs the shared downloader with the data as userObj, and the success callback starts Load. Load
 * initializes AssetBundleManager, loads the bundle, pulls the GameObject by asset path and reports
 * through the delegates stored on the data. In the download case Load runs as its own coroutine,
 * so the caller can resume before the GameObject is ready.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace App
{
	/// <summary>
	/// Per-request record shared by every step from download to load; the result and status are
	/// written back onto it.
	/// </summary>
	public class GameObjectLoadData
		: AssetLoadData
	{
		#region [Function]
        #endregion

        #region [Property]
        public LoadGameObjectSuccessDelegate LoadGameObjectSuccessCallback { get; set; }
        public LoadGameObjectFailureDelegate LoadGameObjectFailureCallback { get; set; }
        public string EffectPrefabName { get; set; }
        /// <summary>
        /// Set by Load, and left null when the bundle or the asset cannot be found.
        /// </summary>
        public GameObject GameObject { get; set; }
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

	public class GameObjectAssetLoader
		: AssetLoader
	{
		#region [Function]
		/// <summary>
		/// GameObject読み込み成功時処理.
		/// </summary>
		protected void LoadAssetSuccessAction(GameObjectLoadData loadData)
		{
			// Status is set before the callback, which receives only the GameObject.
			loadData.Status = AssetLoadStatus.Loaded;

			if( loadData.LoadGameObjectSuccessCallback != null )
			{
				loadData.LoadGameObjectSuccessCallback(loadData.GameObject);
			}
		}

		/// <summary>
		/// GameObject読み込み失敗時処理.
		/// </summary>
		protected void LoadAssetFailureAction(GameObjectLoadData loadData, string title)
		{
			loadData.Status = AssetLoadStatus.LoadError;
			// Example: title "GameObject load error" gives the message "GameObject load error\n".
			string message = GetErrMsg(loadData, title);
			loadData.ErrorMessage = message;

			if( loadData.LoadGameObjectFailureCallback != null )
			{
				loadData.LoadGameObjectFailureCallback(message);
			}
		}

		/// <summary>
		/// GameObject読み込み処理.
		/// </summary>
		/// <returns>IEnumerator</returns>
		public IEnumerator Load(GameObjectLoadData loadData)
		{
			string abRelativePath = loadData.AbRelativePath;
			string assetRelativePath = loadData.AssetRelativePath;
			
			// Waits for AssetBundleManager to initialize on every load, before any bundle request.
			yield return StartCoroutine(AssetBundleManager.Initialize());
			var loadOperation = AssetBundleManager.LoadAssetAsync(loadData.AbRelativePath, loadData.AssetRelativePath);
            // Polls once per frame until the bundle operation reports done.
            while (!loadOperation.IsDone())
                yield return null;
            var bundle = loadOperation.GetResult<AssetBundle>();
            // The asset is looked up by its full asset path; a missing bundle or asset leaves
            // GameObject null.
            loadData.GameObject = bundle != null ? bundle.LoadAsset<GameObject>(assetRelativePath) : null;

            // A null GameObject, from either cause, leads to the failure action with one fixed
            // title.
            if ( loadData.GameObject == null )
			{
				LoadAssetFailureAction(loadData, "GameObject load error");
				yield break;
			}

			LoadAssetSuccessAction(loadData);
		}
		
		/// <summary>
		///  GameObjectをダウンロードして読み込む.
		/// </summary>
		public virtual IEnumerator DownloadAndLoad(string abRelativePath, string assetRelativePath, LoadGameObjectSuccessDelegate loadSuccess, LoadGameObjectFailureDelegate loadFailure)
		{
			GameObjectLoadData goAssetLoadData = new GameObjectLoadData();
			goAssetLoadData.LoadGameObjectSuccessCallback = loadSuccess;
			goAssetLoadData.LoadGameObjectFailureCallback = loadFailure;
			
			goAssetLoadData.AbRelativePath = abRelativePath;
			goAssetLoadData.AssetRelativePath = assetRelativePath;
			yield return StartCoroutine(DownloadAndLoad(goAssetLoadData));
		}


		/// <summary>
		/// GameObjectをダウンロードして読み込む.
		/// </summary>
		public IEnumerator DownloadAndLoad(GameObjectLoadData goAssetLoadData)
		{
			bool IsDownloadedAb = false;

            string error;

            // Only whether the bundle is already loaded matters here; the error text is not read.
            var bundle = AssetBundleManager.GetLoadedAssetBundle(goAssetLoadData.AbRelativePath, out error);
            if( bundle != null )
			{
                IsDownloadedAb = true;
			}

            if ( IsDownloadedAb )
			{
				//読み込み開始
				yield return StartCoroutine(Load(goAssetLoadData));
			}
			else
			{
				//ダウンロード開始
				yield return StartCoroutine(GetAbDownloader().Download(goAssetLoadData.AbRelativePath, DownloadAssetSuccessCallback, DownloadAssetFailureCallback, goAssetLoadData));
			}
		}

		/// <summary>
		/// ダウンロード成功時の処理
		/// </summary>
		/// <param name="downloadData"></param>
		/// <param name="userObj"></param>
		private void DownloadAssetSuccessCallback(AssetDownloadData downloadData, object userObj)
		{
			// The cast assumes userObj is the GameObjectLoadData that DownloadAndLoad passed in.
			GameObjectLoadData goAssetLoadData = (GameObjectLoadData)userObj;

			// 読み込みコルーチン開始
			StartCoroutine(Load(goAssetLoadData));
		}

		/// <summary>
		/// ダウンロード失敗時の処理
		/// </summary>
		/// <param name="downloadData"></param>
		/// <param name="errorMessage"></param>
		/// <param name="userObj"></param>
		private void DownloadAssetFailureCallback(AssetDownloadData downloadData, string errorMessage, object userObj)
		{
            // With no load data there is no delegate to call, so the failure is dropped silently.
            if( userObj == null )
            {
                return;
            }

            GameObjectLoadData goAssetLoadData = (GameObjectLoadData)userObj;

		    if( goAssetLoadData.LoadGameObjectFailureCallback != null )
		    {
		        // Passes the downloader's formatted message on unchanged; Status and ErrorMessage
		        // on the data stay as they were.
		        goAssetLoadData.LoadGameObjectFailureCallback(errorMessage);
		    }
        }
		#endregion
	}
}
