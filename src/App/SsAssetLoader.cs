/*
 * Builds an SsAssetLoadData from a project name and an animation name, attaches the game-object
 * callbacks and waits on the inherited GameObjectAssetLoader.DownloadAndLoad. GetAbUrl, which is
 * independent of these, joins the base downloading URL with the project's path under
 * public/basic/ss.
 */
using System.Collections;
using UnityEngine;

namespace App
{
	public class SsAssetLoader : GameObjectAssetLoader
	{
		public SsAssetLoader()
		{

		}

		public IEnumerator DownloadAndLoad(string projName, string animName, LoadGameObjectSuccessDelegate loadSuccess, LoadGameObjectFailureDelegate loadFailure)
		{
			SsAssetLoadData assetLoadData = new SsAssetLoadData(projName, animName);
			assetLoadData.LoadGameObjectSuccessCallback = loadSuccess;
			assetLoadData.LoadGameObjectFailureCallback = loadFailure;

			yield return StartCoroutine(base.DownloadAndLoad(assetLoadData));
		}

		public IEnumerator DownloadAndLoad(SsAssetLoadData loadData)
		{
			yield return StartCoroutine(base.DownloadAndLoad(loadData));
		}



		/// <summary>
		/// For example, projName "p1" gives the base URL combined with "public/basic/ss/p1".
		/// </summary>
		public static string GetAbUrl(string projName)
		{
			string fileName = string.Format("public/basic/ss/{0}", projName);

			string url = PathManager.GetBaseDownloadingURL();
			url = PathManager.Combine(url, fileName);
			return url;
		}
	}
}
