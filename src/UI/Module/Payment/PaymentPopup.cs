/*
 * Store popup with two product tabs. Initialize selects the RushStone tab once the show animation
 * finishes. Tab changes go to OnChangeTab, which fills the list with purchasable products of that
 * tab's kind, and list taps go to OnSelect, which starts PurchaseRoutine. UpdateView resets the
 * purchase flag; when the coin_sale_disabled constant is true it shows a notice and empties the
 * list, and OnChangeTab then leaves the list empty. The isBuy and isShowErrorMsgPopup flags stop a
 * second purchase from starting while one is running or an error is on screen.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Payment
{
    using UI.Module.Common;
    using UI.Module.Common.Popup;

    /// <summary>
    /// ポップアップ: ストア
    /// </summary>
    public class PaymentPopup : PopupBase
    {
        private enum Tab
        {
            /// <summary>
            /// These values are the tab ids exchanged with the tab controller; OnChangeTab casts
            /// currentId back to this enum.
            /// </summary>
            RushStone = 1,
            Premium = 2,
        }
        
        [SerializeField]
        private TabButtonController tabController;

        [SerializeField]
        private ScrollListController listController;

        [SerializeField]
        private Text disableText;

        private bool isShowErrorMsgPopup;

        private bool isBuy;

        /// <summary>
        /// 初期化.
        /// </summary>
        public override void Initialize()
        {
            // Returns early on repeated calls so the handlers are not wired twice.
            if (IsInitialize)
            {
                return;
            }

            base.Initialize();
            // The first tab is selected only after showing finishes, and that selection triggers
            // OnChangeTab to fill the list.
            ShowFinishCallBack = OnFinishShowCallback;

            tabController.Initialize();
            tabController.OnChangeSelect = this.OnChangeTab;

            listController.Initialize(null);
            listController.onSelectNode = OnSelect;
        }

        /// <summary>
        /// ビュー更新.
        /// </summary>
        public override void UpdateView(System.Collections.Hashtable datas)
        {
            base.UpdateView(datas);

            // Clears any purchase flag left over from a previous showing.
            isBuy = false;

            if (App.Data.Constant.GetBoolValue("coin_sale_disabled", false))
            {
                disableText.text = App.Data.Constant.GetStringValue("coin_sale_disabled_text", Singleton<LocaleTextManager>.Instance.GetText("PAYMENT_PREPARATION"));
                disableText.enabled = true;
                listController.RemoveAll();
            }
            else
            {
                disableText.enabled = false;
            }
        }

        /// <summary>
        /// 表示完了コールバック.
        /// </summary>
        private void OnFinishShowCallback()
        {
            tabController.SelectTab((int)Tab.RushStone);
        }

        /// <summary>
        /// エラーメッセージポップアップ表示
        /// </summary>
        /// <param name="codeString">エラーコード文字列</param>
        /// <param name="errMsg">エラーメッセージ</param>
        /// <returns></returns>
        private IEnumerator ShowErrorMsgPopup(string codeString, string errMsg)
        {
            // The flag stays true while the error action runs, which blocks OnSelect, and is
            // cleared once the action completes.
            isShowErrorMsgPopup = true;
            var error = new App.Core.AppError(codeString, errMsg, App.Core.ErrorActionType.Return);
            var act = App.Error.Action.ErrorActionFactory.Create(error.actionType);
            yield return act.Run(error);
            isShowErrorMsgPopup = false;
        }

        private IEnumerator PurchaseRoutine(App.Model.AppProduct product, Sprite sprite)
        {
            Debug.LogFormat("Purchase: {0} - {1}", product.productId, product.name);
            // Checks that the coin amount can still be added before starting the age check and
            // store purchase. Otherwise it shows a limit error with a fixed code.
            if (UserData.OwnUser.CanAddCoin(product.num))
            {
                yield return Singleton<IAPManager>.Instance.CheckAgeAndBuyProductById(product, sprite);
            }
            else
            {
                int code = 30301;
                yield return ShowErrorMsgPopup(code.ToString(), Singleton<LocaleTextManager>.Instance.GetText("PAYMENT_LIMIT_OVER"));
            }
            // Cleared after either path so another product can be selected.
            isBuy = false;
        }

        /// <summary>
        /// タブ関連.
        /// </summary>
        /// <param name="lastId"></param>
        /// <param name="currentId"></param>
        private void OnChangeTab(int lastId, int currentId)
        {
            // When sales are disabled, the list stays empty.
            if (disableText.enabled)
            {
                return;
            }

            // Products must be loaded before a tab is chosen; without them the list is left
            // unchanged.
            if (Singleton<IAPManager>.Instance.ProductList == null)
            {
                Debug.LogError("product list is null.");
                return;
            }

            switch ((Tab)currentId)
            {
                case Tab.RushStone:
                    // Each tab lists only purchasable products: RushStone products on the first
                    // tab and pack products on the second. Any other id leaves the list unchanged.
                    listController.UpdateList(Singleton<IAPManager>.Instance.ProductList.Where(x => x.userPayCoin.CanPurchase() && x.userPayCoin.IsRs()).ToList());
                    break;
                case Tab.Premium:
                    listController.UpdateList(Singleton<IAPManager>.Instance.ProductList.Where(x => x.userPayCoin.CanPurchase() && x.userPayCoin.IsPack()).ToList());
                    break;
            }
        }

        /// <summary>
        /// リストノードをタップ.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="obj"></param>
        /// <param name="node"></param>
        private void OnSelect(int index, object obj, ScrollListNode node)
        {
            if (SceneManager.Instance.IsShowWebview
                 || State == PopupState.Hide)
            {
                return;
            }

            // Only one purchase runs at a time, and taps while an error popup is showing are
            // ignored.
            if (isShowErrorMsgPopup || isBuy)
            {
                return;
            }

            isBuy = true;
            // Passes the selected row's current icon sprite along with the product. The tapped
            // node must carry a PaymentListNode.
            StartCoroutine(PurchaseRoutine(obj as App.Model.AppProduct, node.GetComponent<PaymentListNode>().GetSprite()));
        }

        /// <summary>
        /// タップ: 特定サイトへ
        /// </summary>
        public void OnClickTokusho()
        {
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
