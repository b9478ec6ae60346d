using System.Collections;
using UnityEngine;
using App.Core;
using App.Service;
using UI.Module.Common;
using Coroutine = App.Core.Coroutine;

namespace App.Error.Action
{
	/// <summary>
	/// What is done about one error: Run keeps what failed (request, WWW, download or a bare
	/// AppError), shows the error popup and waits until it is closed. The popup's buttons call
	/// ErrorPopupConfirm and ErrorPopupRetry, which each action overrides.
	/// </summary>
	public abstract class ErrorAction
	{
		protected AppError error;
		protected HttpClient httpClient;
		protected WWW www;
		protected IDownloadOperation downloadOperation;
		protected ErrorPopup errorPopup;

		private bool isPopupClosed;

		protected void InitializeParams(HttpClient hc)
		{
			this.httpClient = hc;
			this.error = new AppError(hc.response);
		}

		protected void InitializeParams(WWW www)
		{
			this.www = www;
			this.error = new AppError(www);
		}

		protected void InitializeParams(IDownloadOperation op)
		{
			this.downloadOperation = op;
			this.error = new AppError(op);
		}

		protected void InitializeParams(AppError error)
		{
			this.error = error;
		}

		public virtual IEnumerator Run(HttpClient hc)
		{
			InitializeParams(hc);
			yield return Coroutine.BeginCoroutine(ShowAndWaitPopupRoutine(ErrorData()));
		}

		public virtual IEnumerator Run(WWW www)
		{
			InitializeParams(www);
			yield return Coroutine.BeginCoroutine(ShowAndWaitPopupRoutine(ErrorData()));
		}

		public virtual IEnumerator Run(IDownloadOperation op)
		{
			InitializeParams(op);
			yield return Coroutine.BeginCoroutine(ShowAndWaitPopupRoutine(ErrorData()));
		}

		public virtual IEnumerator Run(AppError error)
		{
			InitializeParams(error);
			yield return Coroutine.BeginCoroutine(ShowAndWaitPopupRoutine(ErrorData()));
		}

		private Hashtable ErrorData()
		{
			return new Hashtable { { ErrorPopup.Keys.Error, this.error } };
		}

		/// <summary>
		/// Shows the error popup (made once per action) and waits until it has closed.
		/// </summary>
		protected IEnumerator ShowAndWaitPopupRoutine(Hashtable datas)
		{
			if (this.errorPopup == null)
			{
				this.errorPopup = ModuleFactory.CreateModule<ErrorPopup>();
			}
			this.errorPopup.OnClickConfirmCallback = ErrorPopupConfirm;
			this.errorPopup.OnClickRetryCallback = ErrorPopupRetry;

			this.isPopupClosed = false;
			Singleton<SceneManager>.Instance.AddPopup(this.errorPopup,
				Singleton<LocaleTextManager>.Instance.GetText("ERROR"),
				_ => { this.isPopupClosed = true; },
				CanvasLabel.SystemPopup, datas);

			while (!this.isPopupClosed)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Closes the popup and waits for its hide to finish; the object stays for DeletePopup.
		/// </summary>
		protected IEnumerator ClosePopup()
		{
			if (this.errorPopup == null || this.isPopupClosed)
			{
				yield break;
			}
			this.errorPopup.OnClickClose();
			while (!this.isPopupClosed)
			{
				yield return null;
			}
		}

		protected void DeletePopup()
		{
			if (this.errorPopup != null)
			{
				Object.Destroy(this.errorPopup.gameObject);
				this.errorPopup = null;
			}
		}

		protected void GoToTitle()
		{
			Singleton<SceneManager>.Instance.NextScene(SceneLabel.Title, true);
		}

		protected IEnumerator GoToTitleRoutine()
		{
			yield return Coroutine.BeginCoroutine(ClosePopup());
			DeletePopup();
			GoToTitle();
		}

		/// <summary>
		/// 確認ボタン押下時処理. By default the popup closes.
		/// </summary>
		protected virtual IEnumerator ErrorPopupConfirm()
		{
			yield return Coroutine.BeginCoroutine(ClosePopup());
		}

		/// <summary>
		/// リトライボタン押下時処理. By default the popup closes.
		/// </summary>
		protected virtual IEnumerator ErrorPopupRetry()
		{
			yield return Coroutine.BeginCoroutine(ClosePopup());
		}
	}
}
