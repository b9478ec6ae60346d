/*
 * Store popup shown when coin sales are closed. Its message comes from the coin_sale_end_text
 * constant, or a localized fallback when that is missing. Two links open legal pages in a webview.
 * The links and the close button are ignored while a webview is already open, and the links are
 * also ignored while State is Hide.
 */
using UnityEngine;

using UI.Module.Common.Popup;
using UnityEngine.UI;

namespace UI.Module.Payment
{
    /// <summary>
    /// ポップアップ: ストア クローズ
    /// </summary>
    public class PaymentClosedPopup : PopupBase
    {
        [SerializeField]
        private Text disableText;

        /// <summary>
        /// 初期化.
        /// </summary>
        public override void Initialize()
        {
            // Skips setup on repeated calls, so base initialization runs only once.
            if (IsInitialize)
            {
                return;
            }

            base.Initialize();
        }
        /// <summary>
        /// ビュー更新.
        /// </summary>
        public override void UpdateView(System.Collections.Hashtable datas)
        {
            base.UpdateView(datas);
            disableText.text = App.Data.Constant.GetStringValue("coin_sale_end_text", Singleton<LocaleTextManager>.Instance.GetText("PAYMENT_PREPARATION"));
        }

        /// <summary>
        /// タップ: 特定サイトへ
        /// </summary>
        public void OnClickTokusho()
        {
            // Prevents opening a second webview, and ignores the tap while the popup is hidden.
            if (SceneManager.Instance.IsShowWebview
                 || State == PopupState.Hide)
            {
                return;
            }
            SceneManager.Instance.ShowWebviewRelativeUrl("webview/law/tokusho", null);
        }

        /// <summary>
        /// タップ: 資金決済に基づく表示
        /// </summary>
        public void OnClickShikin()
        {
            if (SceneManager.Instance.IsShowWebview
                 || State == PopupState.Hide)
            {
                return;
            }
            SceneManager.Instance.ShowWebviewRelativeUrl("webview/law/shikin", null);
        }

        /// <summary>
        /// タップ: 閉じる.
        /// </summary>
        public override void OnClickClose()
        {
            // Closing waits until any open webview is gone.
            if (SceneManager.Instance.IsShowWebview)
            {
                return;
            }

            base.OnClickClose();
        }
    }
}
