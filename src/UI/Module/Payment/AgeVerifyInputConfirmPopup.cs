/*
 * Confirmation popup that shows the entered birth year and month and lets the user either submit
 * or go back to edit. Each button sets its flag before closing, so the caller can read IsSubmit or
 * IsModify after the popup closes to choose the next step.
 */
namespace UI.Module.Payment
{
    using UI.Module.Common.Popup;
    using UnityEngine;
    using UnityEngine.UI;
    using System;
    using System.Collections;

    /// <summary>
    /// 年齢確認入力確認ポップアップコントローラー
    /// </summary>
    public class AgeVerifyInputConfirmPopup : PopupBase
    {
        public enum Keys
        {
            Birthday
        }

        [SerializeField]
        private Text barthdayText;
        private bool modifyFlag = false;
        private bool submitFlag = false;

        /// <summary>
        /// ビュー更新
        /// </summary>
        /// <param name="datas"></param>
        public override void UpdateView(Hashtable datas)
        {
            base.UpdateView(datas);
            // The Birthday entry is unboxed directly, so it must be present and hold a DateTime.
            SetBirthday((DateTime)datas[Keys.Birthday]);
        }

        private void SetBirthday(DateTime birthday)
        {
            // Only the year and month are shown; the day is not used.
            barthdayText.text = String.Format(Singleton<LocaleTextManager>.Instance.GetText("AGE_VERIFY_INPUT_CONFIRM_BIRTHDAY"), birthday.Year, birthday.Month);
        }

        /// <summary>
        /// 事前に変更したかどうかのチェック
        /// </summary>
        /// <returns>True：変更した False:変更してない</returns>
        public bool IsModify()
        {
            return modifyFlag;
        }

        /// <summary>
        /// 送信したかどうかチェック
        /// </summary>
        /// <returns>True：送信した False:送信してない</returns>
        public bool IsSubmit()
        {
            return submitFlag;
        }

        public void OnClickSubmit()
        {
            // The flag is set before closing so the result is already in place when the popup
            // starts to close.
            submitFlag = true;
            Singleton<App.SoundManager>.Instance.PlaySE(App.SeId.OkOrSkip);
            OnClickClose();
        }

        public void OnClickModify()
        {
            modifyFlag = true;
            Singleton<App.SoundManager>.Instance.PlaySE(App.SeId.CancelOrBack);
            OnClickClose();
        }

        public override void OnClickClose()
        {
            base.OnClickClose();
        }
    }
}
