/*
 * Guardian-consent popup: the OK button records consent and closes, and the caller reads
 * IsPushedOk afterward to decide whether to continue. UpdateView clears the flag, so each showing
 * starts unconfirmed.
 */
namespace UI.Module.Payment
{
    using UI.Module.Common.Popup;
    using UnityEngine;
    using System.Collections;

    /// <summary>
    /// 保護者確認ポップアップコントローラー
    /// </summary>
    public class PaymentParentConfirmPopup : PopupBase
    {
        bool pushedOk = false;

        /// <summary>
        /// ビュー更新
        /// </summary>
        /// <param name="datas"></param>
        public override void UpdateView(Hashtable datas)
        {
            pushedOk = false;
        }
        
        public void OnClickShowTerm()
        {
            SceneManager.Instance.ShowWebviewAbsoluteUrl("https://legal.example/terms",null);
        }

        /// <summary>
        /// OKボタンを押したことをポップアップコントローラに伝える.
        /// </summary>
        public void OnClickOkButton()
        {
            // Set before closing so the result is ready when the caller checks it.
            pushedOk = true;
            OnClickClose();
        }

        /// <summary>
        /// OKボタンが押されたかどうかを返す.
        /// </summary>
        /// <returns></returns>
        public bool IsPushedOk()
        {
            return pushedOk;
        }
    }
}
