/*
 * Runs a popup-driven retry loop. Each pass shows an error popup, waits until the retry started
 * from that popup has finished, and repeats while the subclass's IsError still reports failure. If
 * the popup is disposed instead, all error handling is stopped and download errors are cleared.
 */
using System.Collections;

using App.Core;

namespace App.Error.Action {
	/// リトライ処理の基底クラス.
	public abstract class ActionRetryBase : ErrorAction {

		protected bool isRetryFinished;

		/// リトライ失敗したか.
		protected abstract bool IsError();

		protected ActionRetryBase() {
		}

		/// リトライ実行.
		protected IEnumerator StartRetry() {
			var hash = new Hashtable();
			while (true) {
				// 失敗した時用ポップアップ表示
				hash.Clear(); hash.Add(UI.Module.Common.ErrorPopup.Keys.Error, this.error);
				yield return Coroutine.BeginCoroutine(ShowAndWaitPopupRoutine(hash));

				// 全エラー処理停止処理
				if (this.errorPopup.IsDispose) {
					ErrorHandler.StopAllErrors();
					global::AssetBundleManager.ClearAllDownloadError();
					break;
				}

				// RetryRoutine sets this flag true only after Retry completes, so IsError is
				// checked against the outcome of the retry rather than the state before it.
				while (!this.isRetryFinished) {
					yield return 0;
				}
				DeletePopup();

				if (!IsError()) {
					break;
				}
			}
		}

		/// <summary>
		/// ポップアップリトライ時処理.
		/// </summary>
		/// <returns>The popup retry.</returns>
		protected override IEnumerator ErrorPopupRetry() {
			yield return Coroutine.BeginCoroutine(RetryRoutine());
		}

		private IEnumerator RetryRoutine() {
			// Cleared first so the wait in StartRetry cannot pass on a true value left over from
			// an earlier round.
			this.isRetryFinished = false;

			//ポップアップを消す
			yield return Coroutine.BeginCoroutine(ClosePopup());

			// リトライ
			yield return Coroutine.BeginCoroutine(Retry());


			this.isRetryFinished = true;
		}

		/// <summary>
		/// リトライ.
		/// </summary>
		/// <returns>The retry.</returns>
		protected virtual IEnumerator Retry() {
			// The default does nothing, so IsError sees the state as it was before the retry.
			yield break;
		}

	}
}
