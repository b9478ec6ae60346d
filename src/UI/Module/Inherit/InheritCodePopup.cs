/*
 * Lets the user choose a password for data inheritance. Start clears the field and sets the
 * localized labels. OK runs CheckValid: on failure it shows a cached ErrorPopup with an
 * InvalidInput error and plays the unselectable sound; on success it passes the trimmed password
 * to OnInheritCodeProcess and closes. The terms and error popups are created on first use and
 * destroyed in OnDestroy.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UI.Module.Common.Popup;
using App;
using UI.Module.Common;

namespace UI.Module.Inherit
{
	public class InheritCodePopup : PopupBase
    {
        /// <summary>
        /// Not checked here. InheritSubmitPopup uses it together with the password bounds.
        /// </summary>
        public const int IdLength = 10;
		/// <summary>
		/// Both bounds are inclusive, so lengths from 6 to 12 are accepted.
		/// </summary>
		public const int PasswordLengthMin = 6;
		public const int PasswordLengthMax = 12;
        /// <summary>
        /// Optional. When it is null, a valid password still closes the popup without being sent
        /// anywhere.
        /// </summary>
        public Action<string> OnInheritCodeProcess;

		[SerializeField]
		private InputField passwordInput;
		
		[SerializeField]
		private Button confirmButton;
		
		[SerializeField]
        private Text descriptionLabel;
        
		[SerializeField]
        private Text warningLabel;

		[SerializeField]
		private Text termButtonText;

		private InheritTermPopup inheritTermPopup;
		
		private ErrorPopup inheritCodeErrorPopup;

		void Start()
		{
			this.passwordInput.text = string.Empty;
            this.descriptionLabel.text = Singleton<LocaleTextManager>.Instance.GetText("DATA_INHERIT_CODE_POPUP_DESCRIPTION");
            this.warningLabel.text = Singleton<LocaleTextManager>.Instance.GetText("DATA_INHERIT_CODE_POPUP_WARNING");
			this.termButtonText.text = Singleton<LocaleTextManager>.Instance.GetText("DATA_INHERIT_WITH");
		}

		public void OnClickOKButton()
		{
			if (!this.CheckValid())
			{
				if (this.inheritCodeErrorPopup == null)
				{
					this.inheritCodeErrorPopup = ModuleFactory.CreateModule<ErrorPopup>();
				}

				string message = Singleton<LocaleTextManager>.Instance.GetText("DATA_INHERIT_ERROR_SETTING_PW");
				App.Core.AppError error = new App.Core.AppError (
					App.Core.ErrorCode.InvalidInput, message, App.Core.ErrorActionType.Return, null, null);

				var popupParams = new Hashtable ();
				popupParams.Add(ErrorPopup.Keys.Error, error);
				// The error uses the Return action, so the user stays here to correct the input.
				Singleton<SceneManager>.Instance.AddPopup(this.inheritCodeErrorPopup, popupParams, null);
				
				Singleton <SoundManager>.Instance.PlaySE (SeId.Unselectable);
				return;
			}

            if (this.OnInheritCodeProcess != null)
            {
				this.OnInheritCodeProcess.Invoke(this.passwordInput.text.Trim());
			}

			Singleton<SoundManager>.Instance.PlaySE(SeId.OkOrSkip);
			// Closes only after a valid password.
			this.OnClickClose();
		}

		public void OnEditEndPassword(string inputPassword)
		{
		}

		public void OnClickTermButton()
		{
			if (this.inheritTermPopup == null)
			{
				this.inheritTermPopup = ModuleFactory.CreateModule<InheritTermPopup>();
			}

			Singleton<SceneManager>.Instance.AddPopup(inheritTermPopup, string.Empty);
		}

		/// <summary>
		/// The password is trimmed before checking length and characters, so "  abc123  " passes
		/// with 6 characters, and the trimmed text is what gets sent.
		/// </summary>
		private bool CheckValid()
		{
			// This check runs before trimming, so "   " passes here but trims to "" and then fails
			// the length check.
			if (this.IsNullOrEmpty())
			{
				return false;
			}

			string password = this.passwordInput.text.Trim();
			if (password.Length < PasswordLengthMin
				|| password.Length > PasswordLengthMax)
			{
				return false;
			}

			// Only ASCII letters and digits are allowed, so "abc_123" fails.
			if (!Regex.IsMatch(password, "^[a-zA-Z0-9]+$"))
			{
				return false;
			}

			return true;
		}

		private bool IsNullOrEmpty()
		{
			if (string.IsNullOrEmpty(this.passwordInput.text))
			{
				return true;
			}
			return false;
		}

		protected override void OnDestroy()
		{
			// Destroys only the child popups that were actually created.
			var popups = new List<PopupBase>() {
				this.inheritTermPopup,
				this.inheritCodeErrorPopup,
			};
			foreach (var popup in popups)
			{
				if (popup != null)
				{
					Destroy(popup.gameObject);
				}
			}

			this.inheritTermPopup = null;
			this.inheritCodeErrorPopup = null;

			base.OnDestroy();
		}
	}
}
