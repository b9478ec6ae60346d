/*
 * Takes an inheritance id and password from the user. OnClick checks the lengths and, on failure,
 * shows a cached error popup. On success it opens a confirm popup and closes itself. Only if the
 * user confirms does the close callback pass both raw, untrimmed inputs to OnDataInheritProcess.
 * Unlike InheritCodePopup, this class does not trim the password or check its characters.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UI.Module.Common.Popup;
using App;
using UI.Module.Common;

namespace UI.Module.Inherit
{
	public class InheritSubmitPopup : PopupBase
    {
		public Action<string, string> OnDataInheritProcess;

		[SerializeField]
		private InputField idInput;
		
		[SerializeField]
		private InputField passwordInput;

		[SerializeField]
		private Button submitButton;

		private InheritConfirmPopup inheritConfirmPopup;
		
		private InheritCodeErrorPopup inheritCodeErrorPopup;

		void Start()
		{
			this.idInput.text = string.Empty;
			this.passwordInput.text = string.Empty;
		}
		
		protected override void OnDestroy()
		{
			var popups = new PopupBase[] {
				this.inheritConfirmPopup,
				this.inheritCodeErrorPopup
			};
			foreach (var popup in popups)
			{
				if (popup != null)
				{
					Destroy(popup.gameObject);
				}
			}

			base.OnDestroy();
        }

		public void OnClick()
		{
			if (!this.CheckInputValid())
			{
				if (this.inheritCodeErrorPopup == null)
				{
					this.inheritCodeErrorPopup = ModuleFactory.CreateModule<InheritCodeErrorPopup>();
                }

				Singleton<SceneManager>.Instance.AddPopup(this.inheritCodeErrorPopup, string.Empty);
				Singleton <SoundManager>.Instance.PlaySE (SeId.Unselectable);
				return;
			}

			if (this.inheritConfirmPopup == null)
			{
				this.inheritConfirmPopup = ModuleFactory.CreateModule<InheritConfirmPopup>();
			}

			// The callback runs later, when the confirm popup closes, and reads this instance's
			// input fields at that time.
			Singleton<SceneManager>.Instance.AddPopup(this.inheritConfirmPopup, string.Empty, (popup) =>
			{
				var inheritPopup = (InheritConfirmPopup)popup;
				if (inheritPopup.InheritConfirm && this.OnDataInheritProcess != null)
				{
					this.OnDataInheritProcess.Invoke(idInput.text, passwordInput.text);
				}
			});

			Singleton<SoundManager>.Instance.PlaySE(SeId.StrongOk);
			// Calls the base close directly, so the cancel sound in the override does not play
			// after the confirm sound.
			base.OnClickClose();
		}

		public override void OnClickClose()
		{
            // Every other close path plays the cancel sound.
            Singleton<SoundManager>.Instance.PlaySE(SeId.CancelOrBack);
			base.OnClickClose();
        }

		public void OnEndEditText(string inputText)
		{
		}

		private bool CheckInputValid()
		{
			if (this.IsNullOrEmpty())
			{
				return false;
			}

			// The id must be exactly 10 characters long; its characters are not checked.
			if (this.idInput.text.Length != InheritCodePopup.IdLength)
			{
				return false;
			}

			// The password length is checked untrimmed, so surrounding spaces count toward the 6
			// to 12 range.
			if (this.passwordInput.text.Length < InheritCodePopup.PasswordLengthMin
				|| this.passwordInput.text.Length > InheritCodePopup.PasswordLengthMax)
			{
				return false;
			}

			return true;
		}
        
		private bool IsNullOrEmpty()
		{
			if (string.IsNullOrEmpty(this.idInput.text) || string.IsNullOrEmpty(this.passwordInput.text))
			{
				return true;
			}
			return false;
		}
	}
}
