/*
 * Popup where the user types a birth year and month as six digits (yyyyMM) for age verification.
 * UpdateView may prefill the field. OnClickSubmit validates the text and either shows an error
 * popup or closes with IsSubmit true, after which the caller can read GetBirthday. The
 * ageVerifyProcessing flag blocks submits, closes and terms views while an error is shown or a
 * valid submit is closing. It is cleared when the error popup closes, on UpdateView, and when
 * hiding finishes.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;

using UnityEngine;
using UnityEngine.UI;


namespace UI.Module.Payment
{
    using UI.Module.Common;
    using UI.Module.Common.Popup;

    /// <summary>
    /// 年齢確認入力ポップアップコントローラー
    /// </summary>
    public class AgeVerifyInputPopup : PopupBase
    {
        public enum Keys
        {
            Birthday,
        }

        /// <summary>
        /// Length of the yyyyMM text, also used as the field's character limit.
        /// </summary>
        private const int BirthdayStrLength = 6;
        /// <summary>
        /// Example: year 1990 and month 4 give "199004".
        /// </summary>
        private const string DateTimeToBirthdayFormat = "{0}{1:00}";
        private const string StrToBirthdayFormat = "yyyyMM";

        public InputField birthDayInputField;

        /// <summary>
        /// 確認ポップアップを表示していたかどうかのフラグ
        /// これがないと送信ボタンが押せてしまう
        /// </summary>
        private bool submitFlag = false;

        private ConfirmPopup errorPopup;
        private bool ageVerifyProcessing = false;

        /// <summary>
        /// ビュー更新
        /// </summary>
        /// <param name="datas"></param>
        public override void UpdateView(Hashtable datas)
        {
            base.UpdateView(datas);

            // A null birthday leaves the field text unchanged.
            SetBirthday((DateTime?)datas[Keys.Birthday]);
            ageVerifyProcessing = false;
        }

        protected override void OnFinishHide()
        {
            if (errorPopup != null)
                Destroy(errorPopup.gameObject);
            ageVerifyProcessing = false;

            base.OnFinishHide();
        }

        private void SetBirthday(DateTime? birthday)
        {
            if (birthday == null)
            {
                return;
            }

            DateTime typedBirthday = (DateTime)birthday;

            // The limit is lifted while the text is set so the assignment is not cut short, then
            // restored to six.
            birthDayInputField.characterLimit = 0;
            birthDayInputField.text = String.Format(DateTimeToBirthdayFormat, typedBirthday.Year, typedBirthday.Month).Trim();

            birthDayInputField.characterLimit = BirthdayStrLength;
        }

        public DateTime? GetBirthday()
        {
            string strBirthday = birthDayInputField.text;

            DateTime res;
            // Parses with the current culture, and the result is the first day of that month. Text
            // that is not a valid yyyyMM, such as "199013", gives null.
            if (DateTime.TryParseExact(strBirthday, StrToBirthdayFormat, null, System.Globalization.DateTimeStyles.None, out res))
            {
                return res;
            }

            return null;
        }

        /// <summary>
        /// 送信したかどうかチェック
        /// </summary>
        /// <returns>True：送信した False:送信してない</returns>
        public bool IsSubmit()
        {
            return submitFlag;
        }

        private bool IsValidateBirthday()
        {
            string strBirthday = birthDayInputField.text;

            // Requires exactly six digits before parsing is tried.
            if (Regex.IsMatch(strBirthday, @"^\d{6}$") == false)
            {
                return false;
            }

            DateTime res;
            // Parsing then rejects impossible months, such as "199000" or "199013".
            if (DateTime.TryParseExact(strBirthday, StrToBirthdayFormat, null, System.Globalization.DateTimeStyles.None, out res) == false)
            {
                return false;
            }

            return true;
        }

        public void OnClickSubmit()
        {
            // Ignores taps while a previous submit or error is pending, while a webview is open,
            // or during the show animation.
            if (ageVerifyProcessing ||
                SceneManager.Instance.IsShowWebview ||
                State == PopupState.Hide)
            {
                return;
            }
            ageVerifyProcessing = true;


            if (IsValidateBirthday() == false)
            {
                // The error popup is created once and reused; OnFinishHide destroys it.
                if (errorPopup == null)
                {
                    errorPopup = ModuleFactory.CreateModule<ConfirmPopup>() as ConfirmPopup;
                }

                Hashtable setting = new Hashtable();
                setting.Add(ConfirmPopup.keys.Size, new Vector2(802f, 472f));
                setting.Add(ConfirmPopup.keys.Type, ConfirmPopup.ButtonType.OK);
                setting.Add(ConfirmPopup.keys.NoteFontSize, 28);
                setting.Add(ConfirmPopup.keys.OK, Singleton<LocaleTextManager>.Instance.GetText("OK"));
                setting.Add(ConfirmPopup.keys.Note, Singleton<LocaleTextManager>.Instance.GetText("AGE_VERIFY_INPUT_POPUP_ERROR"));
                setting.Add(ConfirmPopup.keys.CloseDisp, false);

                // Closing the error popup clears ageVerifyProcessing so the user can correct the
                // field and submit again.
                SceneManager.Instance.AddPopup(errorPopup, Singleton<LocaleTextManager>.Instance.GetText("ERROR"), (_) => { ageVerifyProcessing = false; }, CanvasLabel.Overlay, setting);

                return;
            }

            submitFlag = true;
            // Calls the base close directly because this class's OnClickClose refuses to close
            // while ageVerifyProcessing is true. The flag stays set, so no second submit can start
            // while the popup hides.
            base.OnClickClose();
        }


        public override void OnClickClose()
        {
            // Closing is blocked while a submit or error is pending or a webview is open.
            if (ageVerifyProcessing || Singleton<SceneManager>.Instance.IsShowWebview)
            {
                return;
            }

            base.OnClickClose();
        }

        public void OnClickShowTerm()
        {
            // Opens the terms page in a webview, unless a submit is pending or the show animation
            // is still running.
            if (ageVerifyProcessing ||
                State == PopupState.Hide)
            {
                return;
            }

            Singleton<SceneManager>.Instance.ShowWebviewAbsoluteUrl("https://legal.example/terms", null);
        }

        protected override void OnStartShow()
        {
            base.OnStartShow();
            // Keeping State at Hide during the show animation makes the submit and terms handlers
            // ignore taps until OnFinishShow sets Show.
            State = PopupState.Hide;
        }

        protected override void OnFinishShow()
        {
            base.OnFinishShow();
            State = PopupState.Show;
        }
    }
}
