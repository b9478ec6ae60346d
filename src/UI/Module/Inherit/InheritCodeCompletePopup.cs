/*
 * Shows the issued inheritance id and password. The mail button opens the device's mail handler
 * with a localized subject and a body that contains both values. The terms button opens a terms
 * popup that is created once, reused, and destroyed along with this popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UI.Module.Common.Popup;

namespace UI.Module.Inherit
{
	public class InheritCodeCompletePopup : PopupBase
    {
		public const string InheritId = "InheritId";
		public const string InheritPassword = "InheritPassword";

		/// <summary>
		/// The address is passed as empty, so the mailto link has no recipient and the user fills
		/// one in.
		/// </summary>
		private const string MailUrl = "mailto:{0}?subject={1}&body={2}";

		[SerializeField]
		private Text idLabel;
		[SerializeField]
		private Text passwordLabel;

		private InheritTermPopup inheritTermPopup;

		public override void UpdateView(Hashtable datas)
		{
			// A value that is not a string shows as empty, because the as cast gives null.
			idLabel.text = datas[InheritId] as string;
			passwordLabel.text = datas[InheritPassword] as string;
		}

		public void OnClickMailButton()
		{
			string address = string.Empty;
			string subject = GetEscapeString(Singleton <LocaleTextManager>.Instance.GetText("DATA_INHERIT_MAIL_SUBJECT"));
			string body = GetEscapeString(string.Format(Singleton<LocaleTextManager>.Instance.GetText("DATA_INHERIT_MAIL_BODY"), idLabel.text, passwordLabel.text));

			Application.OpenURL(string.Format(MailUrl, address, subject, body));
		}

		public void OnClickTermButton()
		{
			if (this.inheritTermPopup == null)
			{
				this.inheritTermPopup = ModuleFactory.CreateModule<InheritTermPopup>();
			}

			Singleton<SceneManager>.Instance.AddPopup(inheritTermPopup, string.Empty);
		}

		private string GetEscapeString(string inputString)
		{
			return WWW.EscapeURL(inputString).Replace("+", "%20");
		}

		protected override void OnDestroy()
		{
			if (this.inheritTermPopup != null)
			{
				Destroy(this.inheritTermPopup.gameObject);
			}

            this.inheritTermPopup = null;

			base.OnDestroy();
		}
	}
}
