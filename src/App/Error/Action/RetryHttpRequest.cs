/*
 * Retries a failed HttpClient request. A RetryAuth error first re-runs authentication and the
 * request once without a popup. Otherwise, or if that attempt still fails, it loops on an error
 * popup whose retry re-executes the request and rebuilds this.error from the new response. Unlike
 * ActionRetryBase, the request is retried before the popup closes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using App.Core;
using Coroutine = App.Core.Coroutine;
using App.Service;

using UI.Module.Common;

namespace App.Error.Action {

	/// 通信リトライ
	public class RetryHttpRequest : ErrorAction {

		private bool isRetryFinished;

		public RetryHttpRequest() {
		}

		public override IEnumerator Run(HttpClient hc) {
			InitializeParams(hc);

			var hash = new Hashtable();
			if (this.error.actionType == global::App.Core.ErrorActionType.RetryAuth) {
				// auth系優先
				yield return Coroutine.BeginCoroutine(Retry());
				// A silent success ends the action without showing any popup.
				if (!this.httpClient.response.isError) {
					yield break;
				}
				else if (!this.error.IsActionRetry()) {
					// もう一度実行しても駄目な場合、もう一度
					yield return ErrorActionFactory.Create(this.error.actionType).Run(this.httpClient);
					yield break;
				}
			}

			while (true) {
				// 失敗した時用ポップアップ表示
				hash.Clear(); hash.Add(ErrorPopup.Keys.Error, this.error);
				yield return Coroutine.BeginCoroutine(ShowAndWaitPopupRoutine(hash));

				// 全エラー処理停止処理
				if (this.errorPopup.IsDispose) {
					ErrorHandler.StopAllErrors();
					break;
				}
				else {
					// The flag only becomes true at the end of RetryRoutine, after both Retry and
					// ClosePopup.
					yield return new WaitUntil(() => { return this.isRetryFinished; });
					DeletePopup();

					if (!this.httpClient.response.isError) {
						// リトライ成功
						break;
					}
					else if (!this.error.IsActionRetry()) {
						// もう一度実行しても駄目な場合、もう一度
						yield return ErrorActionFactory.Create(this.error.actionType).Run(this.httpClient);
						yield break;
					}
				}
			}
		}

		/// リトライ
		protected override IEnumerator ErrorPopupRetry() {
			// リトライ完了後ポップアップを閉じれるようにしている
			yield return Coroutine.BeginCoroutine(RetryRoutine());
		}

		private IEnumerator RetryRoutine() {
			this.isRetryFinished = false;

			// リトライ
			yield return Coroutine.BeginCoroutine(Retry());

			//ポップアップを消す
			yield return Coroutine.BeginCoroutine(ClosePopup());


			this.isRetryFinished = true;
		}

		/// <summary>
		/// HttpRequestをリトライ
		/// </summary>
		/// <returns>The retry.</returns>
		protected IEnumerator Retry() {

			if (this.error.actionType == global::App.Core.ErrorActionType.RetryAuth) {
				// initializeからやり直す
				InitializeSequence.Instance.Clear();

				var sequences = new List<InitializeSequence.Sequence>() {
					InitializeSequence.Sequence.AuthBridge,
					InitializeSequence.Sequence.AuthApp
				};
				yield return InitializeSequence.Instance.ExecuteSequences( sequences );
			}

			yield return Coroutine.BeginCoroutine(this.httpClient.ExecuteRetry());
			// The error is replaced so that the later checks on isError, actionType and
			// IsActionRetry all reflect the newest response.
			this.error = new AppError(this.httpClient.response);
		}
	}
}
