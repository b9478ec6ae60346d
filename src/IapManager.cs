/*
 * Runs the in-app coin purchase flow. StartPayment first settles age verification, either from
 * saved PlayerPrefs or from the age verification service. An unverified user gets a birth-month
 * input and confirm popup pair, and a successful registration restarts StartPayment. ShowPayment
 * then fetches products and shows one of three popups: a sales-paused popup, a purchase-limited
 * notice or the payment popup. CheckAgeAndBuyProductById asks for parent confirmation when IsAdult
 * is false, then rechecks with the server, calls the purchase service and updates coins. Service
 * callbacks only set ServiceStatus fields, which coroutines poll each frame, and the overlay
 * collider blocks input during those waits.
 */
using App.Core;
using App.Util;
using Sollevik;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UI.Module.Payment;
using UI.Module.Common;
using UI.Module;
using UI.Module.Common.Popup;
using UnityEngine;

/// <summary>
/// 決済・年齢認証管理クラス.
/// </summary>
public class IAPManager : Singleton<IAPManager> {
    /// <summary>
    /// 処理状態.
    /// </summary>
    protected enum ServiceStatus {
        /// <summary>
        /// None doubles as the refetch state: GetProductList skips a request only on Process or
        /// Done, so resetting a status to None makes the next call hit the service again.
        /// </summary>
        None,
        Process,
        Done,
        Error,
    };

    /// <summary>
    /// 購入中存在チェック.
    /// </summary>
    public const string PurchaseProcessingKey = "PurchaseProcessing";

    /// <summary>
    /// 成人年齢.
    /// </summary>
    private const int AdultAge = 20;

    /// <summary>
    /// 生年月のフォーマット.
    /// </summary>
    private const string StrToBirthdayFormat = "yyyyMM";

    /// <summary>
    /// プロダクトリスト.
    /// </summary>
    public List<App.Model.AppProduct> ProductList { get; private set; }

    /// <summary>
    /// 成人認証済みフラグ.
    /// </summary>
    public static bool IsAgeVerified { get; private set; }

    /// <summary>
    /// プロダクトリスト取得に成功しているか(アクセスのみ).
    /// </summary>
    public bool IsAccessProductListSuccess { get; private set; }

    /// <summary>
    /// 入力された生年月.
    /// </summary>
    private DateTime? ageVerifyBirthday = null;
    /// <summary>
    /// 成人認証の処理状態.
    /// </summary>
    private ServiceStatus ageVerifyStatus;
    /// <summary>
    /// プロダクトリスト取得の処理状態.
    /// </summary>
    private ServiceStatus productListStatus;
    /// <summary>
    /// プロダクトリスト取得(アクセスのみ)の処理状態.
    /// </summary>
    private ServiceStatus productListAccessOnlyStatus;
    /// <summary>
    /// 決済ポップアップを二重に表示しないためのフラグ.
    /// </summary>
    private bool isShowPayment;

    /// <summary>
    /// ポップアップ(決済).
    /// </summary>
    private PaymentPopup paymentPopup;
    /// <summary>
    /// ポップアップ(決済閉局).
    /// </summary>
    private PaymentClosedPopup paymentClosedPopup;
    /// <summary>
    /// ポップアップ(成人認証時の生年月入力).
    /// </summary>
    private AgeVerifyInputPopup ageVerifyInputPopup;
    /// <summary>
    /// ポップアップ(成人認証時の生年月確認).
    /// </summary>
    private AgeVerifyInputConfirmPopup ageVerifyInputConfirmPopup;
    /// <summary>
    /// ポップアップ(親への承認依頼確認).
    /// </summary>
    private PaymentParentConfirmPopup paymentParentConfirmPopup;
    /// <summary>
    /// ポップアップ(制限中)
    /// </summary>
    private ConfirmPopup paymentLimitedPopup; 
    /// <summary>
    /// 成人の認証時の年月(YYYYMM).
    /// </summary>
    private string birthmonth = null;

    /// <summary>
    /// 決済ポップアップのリフレッシュフラグ.
    /// </summary>
    private bool refreshPaymentPopup = false;

    /// <summary>
    /// 成人認証のキーを取得.
    /// </summary>
    /// <returns>キー名</returns>
    /// <param name="guid">Guid.</param>
    public string GetAgeVerifiedKey(string guid)
    {
        // The key includes the user guid, so a verification saved for one account is never read
        // for another.
        return "AgeVerified_" + guid;
    }

    /// <summary>
    /// 誕生日(年月)のキーを取得.
    /// </summary>
    /// <returns>キー名</returns>
    /// <param name="guid">Guid.</param>
    private string GetBirthmonthKey(string guid)
    {
        // Holds the birth month as yyyyMM; AgeVerify writes and reads it, and IsAdult parses it.
        return "BirthmonthKey_" + guid;
    }

    /// <summary>
    /// エラー処理.
    /// </summary>
    /// <returns>The error message popup.</returns>
    /// <param name="error">エラー情報.</param>
    private IEnumerator ShowErrorMsgPopup(Error error, bool isOnPayment = false)
    {
        // Releases the input-blocking overlay before the error dialog so the user can dismiss it.
        SceneManager.Instance.SetOverlayCollider(false);

        // Only BuyProductById passes true; every other failure in this class shows the connection
        // message.
        string key = isOnPayment ? "ERROR_PAYMENT" : "ERROR_CONNECTION";
        string msg = LocaleTextManager.Instance.GetText(key);
        yield return StartCoroutine(ShowErrorMsgPopup(error.Code, msg));
    }

    /// <summary>
    /// エラー処理.
    /// </summary>
    /// <returns>The error message popup.</returns>
    /// <param name="code">エラー番号.</param>
    /// <param name="message">表示する文言.</param>
    private IEnumerator ShowErrorMsgPopup(int code, string message)
    {
        // The coroutine yields until the handler's error routine finishes, so callers that yield
        // on it resume after the dialog ends.
        var eh = new ErrorHandler();
        yield return StartCoroutine(
            eh.OnErrorRoutine(code, message, ErrorActionType.Return)
        );
    }

    //--------------------------------------------
    // ポップアップのアクション
    //--------------------------------------------

    /// <summary>
    /// 年齢認証用入力ポップアップ終了コールバック.
    /// </summary>
    private void AgeVerifyInputConfirmCloseAction(PopupBase popupBase)
    {
        // Modify reopens the input popup prefilled with the entered date; submit registers that
        // date with the server.
        if (ageVerifyInputConfirmPopup.IsModify()) {
            ShowAgeVerityInputPopup(ageVerifyBirthday);
        }
        else if (ageVerifyInputConfirmPopup.IsSubmit()) {

            if (ageVerifyBirthday != null) {
                RegisterAge();
            }
        }


        // Destroyed on every close, whatever the choice, so the null check in
        // AgeVerifyInputCloseAction builds a fresh confirm popup next time.
        Destroy(ageVerifyInputConfirmPopup.gameObject);
        ageVerifyInputConfirmPopup = null;
    }
    /// <summary>
    /// ポップアップ(決済)のコールバック.
    /// </summary>
    /// <param name="popupBase">Popup base.</param>
    private void PaymentCloseAction(PopupBase popupBase)
    {
        if (paymentPopup != null) {
            Destroy(paymentPopup.gameObject);
            paymentPopup = null;
        }

        // Clearing the flag lets ShowPayment run again; otherwise its guard would exit on every
        // later call.
        isShowPayment = false;

        // Set after a completed purchase or a failed server recheck, both of which reset
        // productListStatus to None, so reopening refetches and redraws the products.
        if (refreshPaymentPopup) {
            refreshPaymentPopup = false;
            
            // リフレッシュするために再度表示
            StartCoroutine(ShowPayment());
        }
    }
    /// <summary>
    /// ポップアップ(決済閉局)のコールバック.
    /// </summary>
    /// <param name="popupBase">Popup base.</param>
    private void OnPaymentClosedPopupClosed(PopupBase popupBase)
    {
        if (paymentClosedPopup != null) {
            Destroy(paymentClosedPopup.gameObject);
            paymentClosedPopup = null;
        }
        // Same reset as PaymentCloseAction, so a paused-sales popup does not block later payment
        // attempts.
        isShowPayment = false;
    }

    /// <summary>
    ///  ポップアップ(制限中)のコールバック.
    /// </summary>
    /// <param name="popupBase">ポップアップ.</param>
    private void ShowPaymentLimitedPopupCloseAction(PopupBase popupBase) {
        // Destroyed and nulled so ShowPaymentLimited creates a new ConfirmPopup on its next call.
        Destroy(paymentLimitedPopup.gameObject);
        paymentLimitedPopup = null;
        isShowPayment = false;
    }
    /// <summary>
    /// 購入制限中の案内ポップアップを表示.
    /// </summary>
    /// <returns></returns>
    private IEnumerator ShowPaymentLimited() {

        if (paymentLimitedPopup == null) {
            paymentLimitedPopup =
                ModuleFactory.CreateModule<ConfirmPopup>()
                as ConfirmPopup;
        }
        
        Hashtable popupData = new Hashtable();
        popupData.Add(ConfirmPopup.keys.Type, ConfirmPopup.ButtonType.OK);
        popupData.Add(ConfirmPopup.keys.OK, LocaleTextManager.Instance.GetText("OK"));
        popupData.Add(ConfirmPopup.keys.CloseDisp, false);

        // 翌月1日
        DateTime dt = AppTime.Now;
        // Only the month of the date one month ahead is used, and the day is always passed as 1.
        // For example, on 31 January AddMonths(1) clamps to the end of February, so the message
        // receives 2 and 1.
        DateTime nextMonthFirst = dt.AddMonths(1);
        string meg = string.Format(LocaleTextManager.Instance.GetText("PAYMENT_LIMITED_MESSAGE"), nextMonthFirst.Month, 1);
        popupData.Add(ConfirmPopup.keys.Note, meg);


        SceneManager.Instance.AddPopup(paymentLimitedPopup, LocaleTextManager.Instance.GetText("PAYMENT_LIMITED_TITLE"),ShowPaymentLimitedPopupCloseAction, CanvasLabel.Overlay, popupData);
        // Polls IsShow so that ShowPayment, which yields on this coroutine, ends only after the
        // notice closes.
        while (paymentLimitedPopup.IsShow) {
            yield return 0;
        }
    }
    /// <summary>
    /// 決済ポップアップの表示.
    /// </summary>
    /// <returns>The payment system.</returns>
    private IEnumerator ShowPayment()
    {
        // A call while a payment popup is already open exits without fetching; the close callbacks
        // of the payment, paused and limited popups clear the flag.
        if (isShowPayment) {
            SceneManager.Instance.SetOverlayCollider(false);
            yield break;
        }
        SceneManager.Instance.SetOverlayCollider(true);

        SceneManager.Instance.ShowLoadingMeter();
        isShowPayment = true;

        // 商品リストの取得要求
        GetProductList();
        // When an earlier fetch left the status Done, GetProductList returns at once and the
        // cached ProductList is reused, so this loop does not wait.
        while (productListStatus == ServiceStatus.None || productListStatus == ServiceStatus.Process) {
            yield return null;
        }

        SceneManager.Instance.HideLoadingMeter();

        // エラー時は復帰不可能の旨を伝える
        if (productListStatus == ServiceStatus.Error) {
            // GetProductListFailure has already started the error popup, so this path only
            // releases the overlay.
            SceneManager.Instance.SetOverlayCollider(false);
            yield break;
        }
        SceneManager.Instance.SetOverlayCollider(false);

        // 決済一時停止フラグ判定
        if(App.Data.Constant.GetBoolValue("coin_sale_end"))
        {
            // 一時停止中のポップアップ
            paymentClosedPopup =
                ModuleFactory.CreateModule<PaymentClosedPopup>()
                as PaymentClosedPopup;
            // The sales-paused check runs before the product checks, so a paused shop shows this
            // popup even when purchasable products exist; OnClose is attached after AddPopup.
            SceneManager.Instance.AddPopup(paymentClosedPopup, LocaleTextManager.Instance.GetText("RUSHSTONE_POPUP_TITLE_RUSHSTONE"));
            paymentClosedPopup.OnClose = OnPaymentClosedPopupClosed;
            yield break;
        }

        // 購入可能なものがあるか判定
        if (ProductList == null || ProductList.Count == 0 ||
            ProductList.Count(x => x.userPayCoin.CanPurchase()) == 0) {
            // 制限中の文言を出す
            yield return ShowPaymentLimited();
            // Reached when the list is null or empty, or when CanPurchase is false for every
            // product, for example three products each at their limit.
            yield break;
        }
        
        // 決済ポップアップ生成
        paymentPopup =
            ModuleFactory.CreateModule<PaymentPopup>()
            as PaymentPopup;
        SceneManager.Instance.AddPopup(paymentPopup, LocaleTextManager.Instance.GetText("RUSHSTONE_POPUP_TITLE_RUSHSTONE"));
        // PaymentCloseAction destroys the popup, clears isShowPayment and may reopen it for a
        // refresh.
        paymentPopup.OnClose = PaymentCloseAction;
    }

    /// <summary>
    /// 決済を開始.
    /// </summary>
    /// <returns>The payment.</returns>
    public IEnumerator StartPayment()
    {
        // 成人認証
        SceneManager.Instance.SetOverlayCollider(true);
        // AgeVerify resets the status to None, then either finishes synchronously from saved prefs
        // or leaves this loop polling until a service callback sets Done or Error.
        AgeVerify();
        while (ageVerifyStatus == ServiceStatus.None) {
            yield return null;
        }
        SceneManager.Instance.SetOverlayCollider(false);

        // 成人認証エラー
        if (ageVerifyStatus == ServiceStatus.Error) {
            // エラー処理は内部で出力済み
            yield break;
        }

        // Done with IsAgeVerified false means the service reported no verification; the input
        // popup leads to RegisterAge, which starts StartPayment again on success.
        if (!IsAgeVerified) {
            // 成人認証が未済のため、年齢入力用ポップアップを表示する
            ShowAgeVerityInputPopup();
            yield break;
        }

        // Started as a separate coroutine, so StartPayment finishes without waiting for the
        // payment popup.
        StartCoroutine(ShowPayment());
    }
    //--------------------------------------------
    // 成人認証の流れ
    //--------------------------------------------

    /// <summary>
    /// 年齢入力ポップアップ終了コールバック.
    /// </summary>
    private void AgeVerifyInputCloseAction(PopupBase popupBase)
    {
        var popup = popupBase as AgeVerifyInputPopup;
        if (popup.IsSubmit()) {

            // Kept in a field so the confirm popup's modify path can prefill the input and its
            // submit path can register the date.
            ageVerifyBirthday = popup.GetBirthday();
            if (ageVerifyInputConfirmPopup == null) {
                // 入力された年齢を確認
                ageVerifyInputConfirmPopup =
                    ModuleFactory.CreateModule<AgeVerifyInputConfirmPopup>()
                    as AgeVerifyInputConfirmPopup;
                Hashtable param = new Hashtable();
                param.Add(AgeVerifyInputConfirmPopup.Keys.Birthday, ageVerifyBirthday);
                SceneManager.Instance.AddPopup(ageVerifyInputConfirmPopup, null, AgeVerifyInputConfirmCloseAction, param);
            }
        }

        Destroy(popup.gameObject);
        popup = null;
    }

    /// <summary>
    /// ポップアップ(成人認証時の生年月入力)表示.
    /// </summary>
    /// <param name="birthday">誕生日.</param>
    private void ShowAgeVerityInputPopup(DateTime? birthday = null)
    {
        // Creates and shows the popup only while the field is null. The birthday is null for a
        // blank form, or the previous entry when the user returns from confirmation.
        if (ageVerifyInputPopup == null) {
            ageVerifyInputPopup = 
                ModuleFactory.CreateModule<AgeVerifyInputPopup>()
                as AgeVerifyInputPopup;
            Hashtable param = new Hashtable();
            param.Add(AgeVerifyInputPopup.Keys.Birthday, birthday);
            SceneManager.Instance.AddPopup(ageVerifyInputPopup, null, AgeVerifyInputCloseAction, param);
        }
    }
    //--------------------------------------------
    // 商品リスト
    //--------------------------------------------
    /// <summary>
    /// プロダクトリスト取得成功時コールバック.
    /// </summary>
    /// <param name="productList">プロダクトリスト.</param>
    private void GetProductListSuccess(ModelList<Product> productList)
    {
        // Sorted ascending by priority, so products with priorities 3, 1 and 2 are listed in the
        // order 1, 2, 3.
        ProductList = UserData.Paycoin.CreateProducts(productList).OrderBy(x => x.userPayCoin.priority).ToList();
        productListStatus = ServiceStatus.Done;
    }

    /// <summary>
    /// プロダクトリスト取得成功時コールバック(アクセスのみ).
    /// </summary>
    /// <param name="productList">プロダクトリスト.</param>
    private void GetProductListAccessOnlySuccess(ModelList<Product> productList)
    {
        // The returned list is discarded; this records only that the request succeeded.
        IsAccessProductListSuccess = true;
        productListAccessOnlyStatus = ServiceStatus.Done;
    }

    /// <summary>
    /// プロダクトリスト取得失敗時コールバック.
    /// </summary>
    /// <param name="error">エラー情報.</param>
    private void GetProductListFailure(Error error)
    {
        // Setting Error ends ShowPayment's wait loop; that coroutine then exits without showing a
        // popup.
        productListStatus = ServiceStatus.Error;
        StartCoroutine(ShowErrorMsgPopup(error));
    }

    /// <summary>
    /// プロダクトリスト取得失敗時コールバック(アクセスのみ).
    /// </summary>
    /// <param name="error">エラー情報.</param>
    private void GetProductListAccessOnlyFailure(Error error)
    {
        IsAccessProductListSuccess = false;
        productListAccessOnlyStatus = ServiceStatus.Error;
        StartCoroutine(ShowErrorMsgPopup(error));
    }

    /// <summary>
    /// プロダクトリストの取得.
    /// </summary>
    /// <param name="accessOnly">アクセスのみ.</param>
    public void GetProductList(bool accessOnly = false)
    {
        // 処理中・処理済みの場合は何もしない
        if (accessOnly) {
            // The access-only and full fetches track separate statuses, so neither blocks the
            // other. Error is not a skip state, so a failed fetch is retried on the next call.
            if (productListAccessOnlyStatus == ServiceStatus.Process ||
                productListAccessOnlyStatus == ServiceStatus.Done) {
                return;
            }
        }
        else {
            if (productListStatus == ServiceStatus.Process ||
            productListStatus == ServiceStatus.Done) {
                return;
            }
        }

        // Marked Process before the request, so a repeat call made while the service is pending
        // returns early.
        if (accessOnly) {
            productListAccessOnlyStatus = ServiceStatus.Process;
        }
        else {
            productListStatus = ServiceStatus.Process;
        }

        var service = Service.GetService<IPurchaseService>();
        if (accessOnly) {
            service.GetProductList(GetProductListAccessOnlySuccess,
                                   GetProductListAccessOnlyFailure);
        }
        else {
            service.GetProductList(GetProductListSuccess,
                                   GetProductListFailure);
        }
    }

    /// <summary>
    /// プロダクトリストの取得要求（アクセスのみ）天井番を取得するため
    /// </summary>
    /// <returns> プロダクトリストの取得要求（アクセスのみ）天井番を取得するため.</returns>
    public IEnumerator AccessProductList() {
        // Callers read IsAccessProductListSuccess after this ends; once Done, later calls return
        // without a new request.
        GetProductList(true);
        while (productListAccessOnlyStatus == ServiceStatus.None ||
            productListAccessOnlyStatus == ServiceStatus.Process) {
            yield return null;
        }
    }

    //--------------------------------------------
    // 年齢
    //--------------------------------------------
    /// <summary>
    /// 成人と判定する境界.
    /// </summary>
    /// <returns><c>true</c>, on adult, <c>false</c> otherwise.</returns>
    public bool IsAdult()
    {
        // 取得済み情報が無ければfalseで返す
        if (string.IsNullOrEmpty(birthmonth)) {
            return false;
        }
        // 生年月をDataTime型に変換
        DateTime birthDate;
        // A stored value that does not match yyyyMM exactly, such as one still containing a
        // hyphen, is treated as not adult.
        if (!DateTime.TryParseExact(birthmonth, StrToBirthdayFormat, null, DateTimeStyles.None, out birthDate)) {
            return false;
        }

        // 現在時刻(端末)で判定
        DateTime now = AppTime.Now;
        // The year difference drops by one when the birth month is later in the year than the
        // current month, so the birth month itself counts as reached. For birth month 200506: in
        // May 2025 the age is 20 - 1 = 19, not adult; in June 2025 it is 20, adult.
        int age = now.Year - birthDate.Year;
        if (birthDate.Month - now.Month >= 1) {
            age--;
        }

        // 成人かどうかの判定
        return (age >= AdultAge);
    }

    /// <summary>
    /// 成人認証依頼.
    /// </summary>
    private void AgeVerify()
    {
        // Resetting to None makes StartPayment's loop wait for this call's result, even if a
        // previous run left Done or Error.
        ageVerifyStatus = ServiceStatus.None;

        // 保存情報が残っていれば再検証はしない
        IsAgeVerified = PlayerPrefs.GetBool(GetAgeVerifiedKey(UserData.OwnUser.guid), false);
        // The cached flag short-circuits only with a non-empty stored birth month; otherwise the
        // service is asked again, since IsAdult needs the month.
        if (IsAgeVerified) {
            birthmonth = PlayerPrefs.GetString(GetBirthmonthKey(UserData.OwnUser.guid), null);
            if (!string.IsNullOrEmpty(birthmonth)) {
                ageVerifyStatus = ServiceStatus.Done;
                return;
            }
        }

        var service = Service.GetService<IAgeVerificationService>();
        // There are three outcomes: verified stores the flag and month; not verified completes
        // with Done without changing either; a failure shows the error and sets Error.
        service.Verify(delegate (AgeVerification model) {
            IsAgeVerified = true;
            ageVerifyStatus = ServiceStatus.Done;
            birthmonth = model.Birthmonth;
            // Removing hyphens turns a yyyy-MM value such as 2001-04 into 200104, the format
            // IsAdult parses.
            birthmonth = birthmonth.Replace("-", string.Empty);

            PlayerPrefs.SetBool(GetAgeVerifiedKey(UserData.OwnUser.guid), IsAgeVerified);
            PlayerPrefs.SetString(GetBirthmonthKey(UserData.OwnUser.guid), birthmonth);
            PlayerPrefs.Flush();
        }, delegate () {
            // 未検証はエラーではない
            ageVerifyStatus = ServiceStatus.Done;
        }, delegate (Error error) {
            // 検証失敗時、エラーはNGでエラー情報をポップアップ表示する
            StartCoroutine(ShowErrorMsgPopup(error));
            // Error makes StartPayment stop; the popup has already been started above.
            ageVerifyStatus = ServiceStatus.Error;
        });
    }

    /// <summary>
    /// クライアントの保存情報を削除する.
    /// </summary>
    public void ClearSaveData()
    {
        // Deletes only the current user's age keys; PurchaseProcessingKey is left as is.
        PlayerPrefs.DeleteKey(GetAgeVerifiedKey(UserData.OwnUser.guid));
        PlayerPrefs.DeleteKey(GetBirthmonthKey(UserData.OwnUser.guid));
        PlayerPrefs.Flush();
    }

    //--------------------------------------------
    // 購入
    //--------------------------------------------

    /// <summary>
    /// 購入時のリフレッシュ処理を設定.
    /// </summary>
    /// <param name="popupBase">ポップアップの基底.</param>
    private void PaymentCompletePopupCloseAction(PopupBase popupBase)
    {
        // Flags a refresh, then closes the payment popup; PaymentCloseAction sees the flag and
        // reruns ShowPayment, which refetches because the purchase reset productListStatus.
        refreshPaymentPopup = true;

        if (paymentPopup != null) {
            SceneManager.Instance.SetOverlayCollider(true);
            paymentPopup.OnClickClose();
        }

        Destroy(popupBase.gameObject);
        popupBase = null;
    }

    /// <summary>
    /// ユーザーの持つコイン情報を更新.
    /// </summary>
    /// <returns>The user coin data.</returns>
    /// <param name="info">コイン情報.</param>
    private IEnumerator UpdateUserCoinData(string productId, CurrencyInfo info)
    {
        // Local coin totals are raised from the purchase result before the shop API call, and
        // NotifyChangeOwnUser runs even when that call fails.
        UserData.OwnUser.AddPayCoin(info.Currency.PaidQuantity);
        UserData.OwnUser.AddFreeCoin(info.Currency.FreeQuantity);

        // applicationで貰う。
        var shopService = new App.Service.ShopService();
        yield return shopService.RequestAddCoin(productId);
        var result = shopService.ShopPurchaseResult;
        if (result == null || result.IsError) {
            Debug.LogError("api error.");
        }
        else {
            result.ReceiveResult();
        }

        // 反映
        UserData.NotifyChangeOwnUser();
    }

    /// <summary>
    /// プロダクトの購入.
    /// </summary>
    /// <param name="product">プロダクト.</param>
    private IEnumerator BuyProductById(App.Model.AppProduct product,Sprite sprite)
    {
        SceneManager.Instance.SetOverlayCollider(true);
        // サーバーの再確認
        var shopService = new App.Service.ShopService();
        // The server recheck runs before the processing flag is set or the store is called, so a
        // failure here buys nothing.
        yield return StartCoroutine(shopService.RequestCanPurchaseCoin(product.productId));
        var result = shopService.ShopPurchaseResult;
        if (result == null || result.IsError) {
            // リフレッシュ状態にして終了
            productListStatus = ServiceStatus.None;

            // エラーならポップアップ閉じて終了
            if (paymentPopup != null) {
                // Closing with the refresh flag set reopens the payment popup with a new list,
                // since the status was just reset to None.
                refreshPaymentPopup = true;
                paymentPopup.OnClickClose();
            }
            else {
                SceneManager.Instance.SetOverlayCollider(false);
            }
            yield break;
        }

        // 購入中フラグを立てる
        result.ReceiveResult();

        // Stays true in PlayerPrefs from here until the store callback returns, including when the
        // app stops mid-purchase; the key is public.
        PlayerPrefs.SetBool(PurchaseProcessingKey, true);
        PlayerPrefs.Flush();

        // 購入要求
        bool nowProcessing = true;
        Error error = null;
        var service = Service.GetService<IPurchaseService>();
        service.Create(product.productId, delegate (CurrencyInfo model) {
            // Runs as its own coroutine, so the purchase does not wait for the shop API before
            // showing the completion popup.
            StartCoroutine(UpdateUserCoinData(product.productId, model));

            // 購入成功
            AnalyticsManager.Instance.SendEventSales(product.payment);

            // 購入数加算
            product.userPayCoin.Purchase();

            // 購入完了ポップアップを表示
            var popup =
                    ModuleFactory.CreateModule<PaymentCompletePopup>()
                    as PaymentCompletePopup;
            Hashtable data = new Hashtable();
            data[PaymentCompletePopup.Keys.Product] = product;
            data[PaymentCompletePopup.Keys.Sprite] = sprite;
            // The completion popup's close action flags a refresh and closes the payment popup, so
            // the list reflects the new purchase count.
            SceneManager.Instance.AddPopup(popup, data, PaymentCompletePopupCloseAction);
            nowProcessing = false;
            // Reset so the next ShowPayment fetches products again instead of reusing the cached
            // list.
            productListStatus = ServiceStatus.None;
        }, delegate(Error e) {
            // エラー発生
            error = e;
            nowProcessing = false;
        });

        while (nowProcessing) {
            yield return null;
        }

        SceneManager.Instance.SetOverlayCollider(false);

        // 購入中フラグを倒す
        PlayerPrefs.SetBool(PurchaseProcessingKey, false);
        // Cleared on success and failure alike, once either callback has returned.
        PlayerPrefs.Flush();

        // 購入を処理する際にエラーが発生すれば表示する
        if (error != null)
        {
            // The error dialog appears only after the flag is cleared and the overlay is released.
            yield return ShowErrorMsgPopup(error, true);
        }
    }

    /// <summary>
    /// 年齢確認を行い、年齢に応じて購入処理を行う.
    /// </summary>
    /// <returns>The and buy product by identifier.</returns>
    /// <param name="product">Product.</param>
    public IEnumerator CheckAgeAndBuyProductById(App.Model.AppProduct product,Sprite sprite)
    {
        // 未成年の場合は、保護者に確認を行う
        if (!IsAdult()) {
            // Created once and reused on later calls, since nothing here destroys it.
            if (paymentParentConfirmPopup == null) {
                paymentParentConfirmPopup =
                    ModuleFactory.CreateModule<PaymentParentConfirmPopup>()
                    as PaymentParentConfirmPopup;
            }
            // 閉じるときはリフレッシュ不要
            SceneManager.Instance.AddPopup(paymentParentConfirmPopup, string.Empty);

            // 確認ポップアップ終了待機
            while (paymentParentConfirmPopup.IsShow) {
                yield return null;
            }

            // OKのとき以外は、購入処理は行わない
            if (!paymentParentConfirmPopup.IsPushedOk()) {
                // Any result other than OK ends without buying.
                yield break;
            }
        }
        yield return BuyProductById (product,sprite);
    }

    /// <summary>
    /// 入力された年齢をサーバーに登録.
    /// </summary>
    public void RegisterAge()
    {
        // Nothing is sent without an entered date; the confirm popup also checks this before
        // calling.
        if (ageVerifyBirthday == null) { return; }

        // 年齢認証用の年月生成
        var birth = ageVerifyBirthday.Value;
        var service = Service.GetService<IAgeVerificationService>();
        // The month is zero-padded, so March 1999 becomes 1999-03.
        string yearMonth = string.Format("{0}-{1:00}", birth.Year, birth.Month);
        service.Register(yearMonth, delegate(AgeVerification model) {

            // Only the flag is saved here, so unless a month was stored earlier, AgeVerify in the
            // restarted StartPayment asks the service again to get the birth month.
            IsAgeVerified = true;

            // ローカルに保存
            PlayerPrefs.SetBool(GetAgeVerifiedKey(UserData.OwnUser.guid), IsAgeVerified);
            PlayerPrefs.Flush();

            // 決済処理の開始
            App.Core.Coroutine.BeginCoroutine(StartPayment(), null);
        }, delegate(Error error) {
            // A failed registration shows the connection error and does not restart payment.
            StartCoroutine(ShowErrorMsgPopup(error));
        });
    }

}
