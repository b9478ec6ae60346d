/*
 * Error action that opens the error's option as a web view, resolving non-http paths through
 * HttpUri, and falls back to the title screen when there is no option.
 */
using System;
using System.Collections;
using App.Core;
using App.Service;

namespace App.Error.Action
{
	public class ActionWebView : ErrorAction
	{
		public ActionWebView()
		{
		}

		public override IEnumerator Run(HttpClient hc)
		{
			InitializeParams(hc);
			string webviewUrl = error.option;
			if (string.IsNullOrEmpty(webviewUrl)) {
				GoToTitle();
				yield break;
			}
			if (!webviewUrl.StartsWith("http")) {
				webviewUrl = new HttpUri(webviewUrl).urlPath;
			}
			yield return Coroutine.BeginCoroutine(
				Singleton<SceneManager>.Instance.ShowWebView(webviewUrl, GoToTitle), null);
		}
	}
}
