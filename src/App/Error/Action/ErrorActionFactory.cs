/*
 * Turns an ErrorActionType into a new ErrorAction instance. Retry and RetryAuth share
 * RetryHttpRequest, and AppVersion maps to ActionGotoStore.
 */
using UnityEngine;
using App.Core;

namespace App.Error.Action
{
	public class ErrorActionFactory
	{
		public static ErrorAction Create(ErrorActionType act)
		{
			switch(act) {
			
			case ErrorActionType.Title:
				return new ActionGotoTitle();
				
			case ErrorActionType.WebView:
				return new ActionWebView();
				
			case ErrorActionType.Quit:
				return new ActionQuit();
				
			case ErrorActionType.Retry:
			case ErrorActionType.RetryAuth:
				return new RetryHttpRequest();

			case ErrorActionType.RetryAssetDownload:
				return new RetryAssetBundleDownload();

			case ErrorActionType.RetryWWW:
				return new RetryWWW();
				
			case ErrorActionType.Return:
				return new ActionReturn();

			case ErrorActionType.AppVersion:
				return new ActionGotoStore();
			}
		
			// Reached for any type not matched above, so unknown actions fall back to the title
			// flow.
			return new ActionGotoTitle();
		}
	}
}
