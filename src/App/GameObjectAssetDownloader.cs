/*
 * Declares delegates for a GameObject download result and a protected SubDownload coroutine that
 * ends at its first step without calling either delegate.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace App
{
    public class GameObjectAssetDownloader :
		MonoBehaviour
	{
		#region [Define]
		public delegate void DownloadSuccessDelegate(GameObject go);
		public delegate void DownloadFailureDelegate(string errorMessage);
		#endregion

		#region [Property]
		#endregion

		#region [Function]
		#endregion

		#region [Private]
		protected IEnumerator SubDownload(string assetBundleRelativePath, string assetRelativePath, bool useCache, DownloadSuccessDelegate loadSuccess, DownloadFailureDelegate loadFailure)
		{
			yield break;
		}
		#endregion
	}
}
