/*
 * Applies ActionRetryBase's popup retry loop to a WWW download, re-requesting the same URL on each
 * retry.
 */
using System.Collections;

using UnityEngine;

using Coroutine = App.Core.Coroutine;

namespace App.Error.Action {

	/// アプリ側からWWW使ってDLした物に対する処理.
	public class RetryWWW : ActionRetryBase {

		public RetryWWW() {
		}

		public override IEnumerator Run(WWW www) {
			InitializeParams(www);
			yield return Coroutine.BeginCoroutine(StartRetry());
		}

		protected override IEnumerator Retry() {
			string url = www.url;
			// The same URL is reused, with null passed for both of the other arguments.
			www.InitWWW(url, null, null);
			yield return new WaitUntil(() => { return www.isDone; });
		}

		protected override bool IsError() {
			// A null www counts as failure, and an empty error string counts as success.
			return www == null || !string.IsNullOrEmpty(www.error);
		}
	}
}
