/*
 * Popup that shows an AppError. UpdateView reads the error from the data table, picks the visible
 * button group (confirm or retry) from its action type, fills the note and shows the close button
 * only for Return. A click disables the buttons and runs the matching callback coroutine; without
 * a retry or dispose callback, the popup closes itself. Initialize must run before UpdateView,
 * because it fills the table that SetButton walks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UI.Module.Common.Popup;
using App.Core;
using Coroutine = App.Core.Coroutine;

namespace UI.Module.Common
{
    public class ErrorPopup : PopupBase
    {
		/// <summary>
		/// Key under which callers put the AppError in the Hashtable given to UpdateView.
		/// </summary>
		public enum Keys
		{
			Error,
		}
		private enum ButtonType
		{
			Confirm,
			Retry,
			Store,
		}

		[SerializeField]
		protected Text note;

		[SerializeField]
		protected GameObject confirmButtonRoot;
		[SerializeField]
		protected GameObject retryButtonRoot;
		
		[SerializeField]
		protected Button confirmButton;
		[SerializeField]
		protected Button retryButton;
        [SerializeField]
        protected Button disposeButton;
		[SerializeField]
		protected Button closeButton;
		
		/// <summary>
		/// Button type to the root object that SetButton shows or hides; filled in Initialize.
		/// </summary>
		Dictionary<ButtonType,GameObject> objects = new Dictionary<ButtonType, GameObject>();

		public Func<IEnumerator> OnClickConfirmCallback { get; set; }
		public Func<IEnumerator> OnClickRetryCallback { get; set; }
        public Func<IEnumerator> OnClickDisposeCallback { get; set; }
        public bool IsDispose { get; protected set; }

        protected AppError error;

		public override void Initialize ()
		{
			base.Initialize ();

			// Cleared first so repeated Initialize calls do not throw on duplicate Add.
			objects.Clear();
			objects.Add(ButtonType.Confirm, confirmButtonRoot);
			objects.Add(ButtonType.Retry, retryButtonRoot);

            IsDispose = false;
		}

		public override void UpdateView (Hashtable datas)
		{
			base.UpdateView(datas);

			// A missing entry falls back to a new default AppError, so error is never null after
			// this.
			error = datas.Contains(Keys.Error) ? (AppError)datas[Keys.Error] : new AppError();
			SetButton(CalcButtonType());

			// For every action but Return, the ERROR_CODE text is used as a format with the
			// message and code string as arguments 0 and 1; Return shows the bare message.
			if(error.actionType != ErrorActionType.Return) {
				note.text = string.Format(Singleton<LocaleTextManager>.Instance.GetText("ERROR_CODE"), error.message, error.codeStr);
			} else {
				note.text = error.message;
			}

			closeButton.gameObject.SetActive(CanClose());

			UpdateButtonsEnable(true);
		}

		/// <summary>
		/// Retry-type actions show the retry group; every other value, including unlisted ones,
		/// shows confirm.
		/// </summary>
		private ButtonType CalcButtonType()
		{
			switch (error.actionType) {
			case ErrorActionType.Return:
			case ErrorActionType.Title:
			case ErrorActionType.WebView:
			case ErrorActionType.Quit:
			case ErrorActionType.AppVersion:
			default:
				return ButtonType.Confirm;
				
			case ErrorActionType.Retry:
			case ErrorActionType.RetryAssetDownload:
			case ErrorActionType.RetryWWW:
			case ErrorActionType.RetryAuth:
				return ButtonType.Retry;
			}
		}

		protected bool CanClose()
		{
			return error.actionType == ErrorActionType.Return;
		}

		private void SetButton(ButtonType btnType)
		{
			foreach(var i in objects)
			{
				i.Value.SetActive(i.Key == btnType);
			}
		}

		/// <summary>
		/// Confirm stays clickable while disabled if IsActionTypeStopping is true; the other
		/// buttons follow isEnable.
		/// </summary>
		public void UpdateButtonsEnable(bool isEnable)
		{
			confirmButton.interactable = isEnable || error.IsActionTypeStopping();
			retryButton.interactable = isEnable;
            disposeButton.interactable = isEnable;
			closeButton.interactable = isEnable;
		}

		public void OnClickConfirm()
		{
			StartCoroutine(OnClickConfirmRoutine());
		}
		
		/// <summary>
		/// Buttons are disabled before the callback and are not re-enabled here. After the
		/// callback, only a Return error closes the popup.
		/// </summary>
		protected IEnumerator OnClickConfirmRoutine()
		{
			UpdateButtonsEnable(false);
			
			if(OnClickConfirmCallback != null)
			{
				yield return StartCoroutine(OnClickConfirmCallback());
			}
			
			if(CanClose())
			{
				OnClickClose();
			}
		}
		
		public void OnClickRetry()
		{
			StartCoroutine(OnClickRetryRoutine());
		}
		
		/// <summary>
		/// The callback runs on the app coroutine runner rather than this component; the popup
		/// closes only when no callback is set.
		/// </summary>
		protected IEnumerator OnClickRetryRoutine()
		{
			UpdateButtonsEnable(false);
			
			if(OnClickRetryCallback != null)
			{
				yield return Coroutine.BeginCoroutine(OnClickRetryCallback());
			}
			else
			{
				OnClickClose();
			}
		}

        public void OnClickDispose()
        {
            StartCoroutine(OnClickDisposeRoutine());
        }

        /// <summary>
        /// IsDispose is set before the callback runs, so it is already true while the callback
        /// executes.
        /// </summary>
        protected IEnumerator OnClickDisposeRoutine()
        {
            UpdateButtonsEnable(false);
            IsDispose = true;
            if (OnClickDisposeCallback != null)
            {
                yield return StartCoroutine(OnClickDisposeCallback());
            }
            else
            {
                OnClickClose();
            }
        }
    }
}
