/*
 * Fetches an asset bundle as a coroutine and records the outcome on an AbDownloadData.
 * Download(data) asks AssetBundleManager for the bundle at the data's relative path and polls the
 * operation once per frame until it is done. It then marks the data Downloaded or DownloadError
 * and calls the matching delegate stored on that data, passing userObj through unchanged. The
 * string overload builds a fresh AbDownloadData from its arguments and waits on the data overload.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace App
{
	public class AssetBundleDownloader
		: AssetDownloader
	{
		#region [Property]
		#endregion

		#region [Function]
		#endregion

		#region [Private]
		/// <summary>
		/// Status is set before the callback, so a callback that reads downloadData already sees
		/// Downloaded.
		/// </summary>
		protected void DownloadSuccessAction(AbDownloadData downloadData, object userObj)
		{
			downloadData.Status = AssetDownloadStatus.Downloaded;

			if (downloadData.DownloadAbSuccessCallback != null)
			{
				downloadData.DownloadAbSuccessCallback(downloadData, userObj);
			}
		}

		protected void DownloadFailureAction(AbDownloadData downloadData, string title, object userObj)
		{
			// The combined text is stored in ErrorMessage, and the same string goes to the failure
			// delegate.
			downloadData.Status = AssetDownloadStatus.DownloadError;
			string message = GetErrMsg(downloadData, title);
			downloadData.ErrorMessage = message;

			if( downloadData.DownloadAbFailureCallback != null )
			{
				downloadData.DownloadAbFailureCallback(downloadData, message, userObj);
			}
		}
		#endregion

		#region [Public]
		public IEnumerator Download(AbDownloadData downloadData, object userObj)
		{
			string abRelativePath = downloadData.AbRelativePath;
			var op = AssetBundleManager.LoadAssetBundleAsync(abRelativePath);

			// Polls once per frame; the rest of the method runs only after the operation reports
			// done.
			while(!op.IsDone())
				yield return null;

			// The explicit cast throws InvalidCastException if the manager returns any other
			// operation type.
			AssetBundleLoadOnlyOperationFull opFull = (AssetBundleLoadOnlyOperationFull)op;

			string downloadingError = opFull.DownloadingError();
			// Failure is detected only by a non-empty DownloadingError string; null or empty
			// counts as success.
			if (!string.IsNullOrEmpty(downloadingError))
			{
				DownloadFailureAction(downloadData, downloadingError, userObj);
				// Stops here so the success action never runs after a failure has been reported.
				yield break;
			}

			DownloadSuccessAction(downloadData, userObj);
		}

		public IEnumerator Download(string abRelativePath, DownloadAbSuccessDelegate loadSuccess, DownloadAbFailureDelegate loadFailure, object userObj = null)
		{
			AbDownloadData downloadData = new AbDownloadData();
			downloadData.AbRelativePath					= abRelativePath;
			downloadData.DownloadAbSuccessCallback		= loadSuccess;
			downloadData.DownloadAbFailureCallback		= loadFailure;

			yield return StartCoroutine(Download(downloadData, userObj));
		}
		#endregion
	}
}
