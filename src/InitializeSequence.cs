/*
 * Drives app start-up as a chain of coroutine steps: maintenance check, permissions, two-stage
 * authentication, boot check, version checks, asset and sound setup, user creation and load, shop
 * data, and master-table loading, ending with a PlayerPrefs flush. Each step is named by a value
 * of the nested Sequence enum, and ExecuteSequence maps that value to one step method. Range
 * execution walks the enum in declared order and stops at the first step that sets IsError. Steps
 * share state through fields: the bridge session, boot response, product-list result and
 * master-load flags are written by earlier steps and read by later ones. The enum order is
 * therefore the call order the code needs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App;
using App.Util;
using App.Core;
using App.Service;
using Sollevik;
using UI.Module.Common;

/// <summary>
/// Lazily created shared runner, reached through Instance, that keeps the start-up state between
/// steps. The constructor is public, so separate instances with their own state can also be built.
/// </summary>
public class InitializeSequence {

    private static InitializeSequence instance;

    /// <summary>
    /// Created by AuthBridge and reused by AuthApp, which fails when AuthBridge has not run first.
    /// </summary>
    protected AuthService authService;

    /// <summary>
    /// Name of the step running now, written by SetSequence at the start of most step methods; Init
    /// and Clear set it back to None.
    /// </summary>
    protected Sequence currentSequence;

    /// <summary>
    /// Session returned by the bridge login. AuthApp needs it, and the reset-token checks and
    /// GetProductList read it.
    /// </summary>
    protected Session bridgeSession;

    /// <summary>
    /// Result of BootCheck. The three version-check steps read it and fail when it is still null.
    /// </summary>
    protected ResponseBootCheck bootResponse;

    /// <summary>
    /// Becomes true only when the MasterLoaded enumerator at the end of the loader list is run, so
    /// a load that stops on an error leaves it false and a later LoadMaster tries again.
    /// </summary>
    protected bool isMasterLoaded;

    /// <summary>
    /// Failures reported by MasterService, keyed by table name, so a table that fails twice keeps
    /// one entry holding its latest error.
    /// </summary>
    private Dictionary<string, AppError> loadMasterErrorList = new Dictionary<string, AppError>();

    /// <summary>
    /// Written by GetProductList and read by ShopMark. Neither Init nor Clear resets it, so a
    /// skipped GetProductList leaves the value from an earlier run.
    /// </summary>
    protected bool isAccessProductListSuccess;

    /// <summary>
    /// PlayerPrefs keys holding the last reset token seen and the time it was stored; together they
    /// give a token its 24-hour window.
    /// </summary>
    private const string ResetTokenValue = "ResetTokenValue";
    private const string ResetTokenReceivedAt = "ResetTokenReceivedAt";

    public InitializeSequence() {
        Init();
    }

    /// <summary>
    /// Builds the instance on the first read and returns that same object afterwards.
    /// </summary>
    public static InitializeSequence Instance {
        get {
            if (instance == null) {
                instance = new InitializeSequence();
            }
            return instance;
        }
    }

    /// <summary>
    /// Final step used by ExecuteAll. A range that ends here runs every step after its start.
    /// </summary>
    public Sequence LastSequence {
        get {
            return Sequence.Flush;
        }
    }

    /// <summary>
    /// Reflects only the latest step, because ExecuteSequence sets it back to false before each
    /// step runs.
    /// </summary>
    public bool IsError {
        get;
        protected set;
    }

    /// <summary>
    /// Empty unless the reset-token logic accepted a session token, either new or stored less than
    /// 24 hours ago.
    /// </summary>
    public string ResetToken {
        get;
        protected set;
    }

    public bool HasResetToken {
        get { return !string.IsNullOrEmpty(ResetToken); }
    }

    /// <summary>
    /// Full reset: on top of Clear, it drops the boot response and marks master data as unloaded,
    /// so the next LoadMaster fetches every table again.
    /// </summary>
    public void Init() {
        bootResponse = null;
        isMasterLoaded = false;
        Clear();
    }

    /// <summary>
    /// Light reset: it keeps bootResponse, isMasterLoaded, authService and the product-list result,
    /// and clears the reset token, error flag, current step, session and master errors.
    /// </summary>
    public void Clear() {
        ClearResetToken();
        IsError = false;
        currentSequence = Sequence.None;
        bridgeSession = null;
        loadMasterErrorList.Clear();
    }

    public void ClearResetToken() {
        ResetToken = string.Empty;
    }

    public void SetSequence(Sequence seq) {
        currentSequence = seq;
    }

    public void SetSession(Session s) {
        bridgeSession = s;
    }

    /// <summary>
    /// Resets all state, then runs every step from MaintenanceCheck to Flush, 21 steps in total,
    /// skipping only None.
    /// </summary>
    public IEnumerator ExecuteAll() {
        Init();
        yield return App.Core.Coroutine.BeginCoroutine(ExecuteSequences(Sequence.MaintenanceCheck, LastSequence), null);
    }

    /// <summary>
    /// Runs enum values from start to end inclusive, in declared order. A value enters the range
    /// when it equals start and leaves it after it equals end, so if end comes before start the
    /// range runs on to Flush. The error check runs for each value, but IsError was cleared by Init
    /// or by the previous step, so it only stops the loop after a step has failed.
    /// </summary>
    public IEnumerator ExecuteSequences(Sequence start, Sequence end) {
        bool isInRange = false;
        foreach (Sequence seq in Enum.GetValues(typeof(Sequence))) {
            if (isInRange == false && seq == start) {
                isInRange = true;
            }

            if (isInRange) {
                yield return App.Core.Coroutine.BeginCoroutine(ExecuteSequence(seq), null);
            }

            if (IsError) {
                Debug.LogWarningFormat("Error occurred, sequence : {0}", seq);
                break;
            }

            if (isInRange && seq == end) {
                isInRange = false;
            }
        }
    }

    /// <summary>
    /// Runs the given steps in list order, duplicates included, and stops after the first step that
    /// fails.
    /// </summary>
    public IEnumerator ExecuteSequences(List<Sequence> list) {
        foreach (Sequence seq in list) {
            yield return App.Core.Coroutine.BeginCoroutine(ExecuteSequence(seq), null);
            if (IsError) {
                Debug.LogWarningFormat("Error occurred, sequence : {0}", seq);
                break;
            }
        }
    }

    /// <summary>
    /// Same range rule as ExecuteSequences, but returns step coroutines without running them.
    /// LoadMaster is expanded into one entry per master table, so the caller can run them one at a
    /// time. These entries do not go through LoadMaster, so they neither clear loadMasterErrorList
    /// nor set IsError; failures show only through HasLoadMasterError. When master data is already
    /// loaded the expansion adds nothing.
    /// </summary>
    public List<IEnumerator> GetSequences(Sequence start, Sequence end) {
        List<IEnumerator> list = new List<IEnumerator>();
        bool isInRange = false;

        foreach (Sequence seq in Enum.GetValues(typeof(Sequence))) {
            if (isInRange == false && seq == start) {
                isInRange = true;
            }

            if (isInRange) {
                if (seq == Sequence.LoadMaster) {
                    list.AddRange(GetLoadMasterSequences());
                } else {
                    list.Add(ExecuteSequence(seq));
                }
            }

            if (isInRange && seq == end) {
                isInRange = false;
            }
        }

        return list;
    }

    /// <summary>
    /// Brackets each step with a time-report record and finish under the step's name. Values with
    /// no case, such as None, leave coroutine null, so only the timing entries are written.
    /// MasterVersionCheck and RevisionCheck are called with isSave true; ABVersionCheck and
    /// ResetTokenCheck use their defaults.
    /// </summary>
    public IEnumerator ExecuteSequence(Sequence seq) {
        Singleton<TimeReportManager>.Instance.Record(seq.ToString(), string.Empty);
        IsError = false;
        IEnumerator coroutine = null;

        switch (seq) {
            case Sequence.MaintenanceCheck:
                coroutine = MaintenanceCheck();
                break;
            case Sequence.PermissionCheck:
                coroutine = PermissionCheck();
                break;
            case Sequence.UsePermissionLibraryInit:
                coroutine = UsePermissionLibraryInit();
                break;
            case Sequence.AuthBridge:
                coroutine = AuthBridge();
                break;
            case Sequence.AuthApp:
                coroutine = AuthApp();
                break;
            case Sequence.BootCheck:
                coroutine = BootCheck();
                break;
            case Sequence.ResetTokenCheck:
                coroutine = ResetTokenCheck();
                break;
            case Sequence.MasterVersionCheck:
                coroutine = MasterVersionCheck(true);
                break;
            case Sequence.ABVersionCheck:
                coroutine = ABVersionCheck();
                break;
            case Sequence.RevisionCheck:
                coroutine = RevisionCheck(true);
                break;
            case Sequence.CreateUser:
                coroutine = CreateUser();
                break;
            case Sequence.GetProductList:
                coroutine = GetProductList();
                break;
            case Sequence.ShopMark:
                coroutine = ShopMark();
                break;
            case Sequence.LoadUser:
                coroutine = LoadUser();
                break;
            case Sequence.DownLoadMasterAB:
                coroutine = DownLoadMasterAB();
                break;
            case Sequence.ABManagerInit:
                coroutine = ABManagerInit();
                break;
            case Sequence.AdxInit:
                coroutine = AdxInit();
                break;
            case Sequence.LoadMasterForTitle:
                coroutine = LoadMasterForTitle();
                break;
            case Sequence.LoadMaster:
                coroutine = LoadMaster();
                break;
            case Sequence.LoadSound:
                coroutine = LoadSound();
                break;
            case Sequence.Flush:
                coroutine = Flush();
                break;
        }

        if (coroutine != null) {
            yield return App.Core.Coroutine.BeginCoroutine(coroutine, null);
        }
        Singleton<TimeReportManager>.Instance.Finish(seq.ToString());
    }

    /// <summary>
    /// Fails the step when the maintenance request gives no response or an error response.
    /// </summary>
    public IEnumerator MaintenanceCheck() {
        SetSequence(Sequence.MaintenanceCheck);
        MaintenanceService ms = new MaintenanceService();
        yield return App.Core.Coroutine.BeginCoroutine(ms.RequestCheck(), null);
        if (ms.ResponseCheck == null || ms.ResponseCheck.IsError) {
            IsError = true;
        }
    }

    /// <summary>
    /// Never sets IsError, so its outcome does not stop a range run.
    /// </summary>
    public IEnumerator PermissionCheck() {
        yield return App.Core.Coroutine.BeginCoroutine(Singleton<GameManager>.Instance.CheckPermission(), null);
    }

    public IEnumerator UsePermissionLibraryInit() {
        Singleton<GameManager>.Instance.UsePermissionLibraryInit();
        yield return null;
    }

    /// <summary>
    /// Retries the bridge login until authService reports a login, showing a blocking error popup
    /// before each retry. The popup is created once and reused. When the response is null its code
    /// falls back to 520. After success the popup is destroyed and the session and reset token are
    /// stored.
    /// </summary>
    public IEnumerator AuthBridge() {
        SetSequence(Sequence.AuthBridge);
        authService = new AuthService();
        CoroutineResponse<AuthResponse> bridgeResult = new CoroutineResponse<AuthResponse>();

        yield return App.Core.Coroutine.BeginCoroutine(authService.AuthBridge(bridgeResult), null);

        ErrorPopup popup = null;
        while(!authService.IsLogin) {
            if (popup == null) {
                popup = ModuleFactory.CreateModule<ErrorPopup>();
            }
            bool isClose = false;
            int errorcode = (bridgeResult.Value != null) ? bridgeResult.Value.error.Code : 520;
            AppError apperror = new AppError(errorcode.ToString(), Singleton<LocaleTextManager>.Instance.GetText("ERROR_NETWORK"), ErrorActionType.Return);
            Singleton<SceneManager>.Instance.AddPopup(popup, Singleton<LocaleTextManager>.Instance.GetText("ERROR"), _ => { isClose = true; }, new Hashtable { { ErrorPopup.Keys.Error, apperror } });

            // Waits one frame at a time until the popup's close callback sets isClose, so the
            // retry starts only after the player closes it.
            while (!isClose) {
                yield return 0;
            }
            yield return App.Core.Coroutine.BeginCoroutine(authService.AuthBridge(bridgeResult), null);
        }

        if (popup != null) {
            GameObject.Destroy(popup);
        }

        if (bridgeResult.Value != null) {
            SetSession(bridgeResult.Value.session);
        }

        TryUpdateResetToken(bridgeSession);
    }

    /// <summary>
    /// Applies a session reset token. A token that differs from the stored one is accepted and
    /// stored with the current time. A matching token is accepted only when it was stored less than
    /// 24 hours ago; otherwise both stored keys are blanked. For example, stored "A" from 10 hours
    /// ago with session "A" is kept, but from 30 hours ago it leaves ResetToken empty.
    /// </summary>
    protected void TryUpdateResetToken(Session session) {
        if (session == null || string.IsNullOrEmpty(session.ResetToken)) {
            return;
        }
        ClearResetToken();

        string token = PlayerPrefs.GetString(ResetTokenValue, string.Empty);
        string receivedAt = PlayerPrefs.GetString(ResetTokenReceivedAt, string.Empty);

        if (token != session.ResetToken) {
            this.ResetToken = session.ResetToken;
            PlayerPrefs.SetString(ResetTokenValue, session.ResetToken);
            PlayerPrefs.SetString(ResetTokenReceivedAt, AppTime.Now.ToString());
            return;
        }

        if (!string.IsNullOrEmpty(receivedAt)) {
            var datetime = DateTime.Parse(receivedAt);
            if (AppTime.Now.Subtract(datetime).TotalHours < 24) {
                this.ResetToken = token;
                return;
            }
        }
        PlayerPrefs.SetString(ResetTokenValue, string.Empty);
        PlayerPrefs.SetString(ResetTokenReceivedAt, string.Empty);
    }

    /// <summary>
    /// Uses the bridge session id to get a certificate from the app server and saves it through
    /// Cert. It fails without running when AuthBridge has not supplied both the session and the
    /// auth service.
    /// </summary>
    public IEnumerator AuthApp(bool isUpdate = false) {
        SetSequence(Sequence.AuthApp);

        if (bridgeSession == null || authService == null) {
            IsError = true;
            yield break;
        }

        CoroutineResponse<CertResponse> certResult = new CoroutineResponse<CertResponse>();
        yield return App.Core.Coroutine.BeginCoroutine(authService.AuthAppServer(bridgeSession.SessionId, certResult, isUpdate), null);

        CertResponse certResponse = certResult.Value;
        if (certResponse == null || certResponse.IsError) {
            IsError = true;
            yield break;
        }

        Cert.SetCertInfo(certResponse);
    }

    /// <summary>
    /// Keeps the response even when it is an error. A null or error response still fails the step,
    /// and the version checks that follow need this response.
    /// </summary>
    public IEnumerator BootCheck() {
        SetSequence(Sequence.BootCheck);
        BootService bs = new BootService();
        yield return App.Core.Coroutine.BeginCoroutine(bs.RequestCheck(), null);
        bootResponse = bs.ResponseCheck;
        if (bootResponse == null || bootResponse.IsError) {
            IsError = true;
        }
    }

    /// <summary>
    /// Same reset-token rules as TryUpdateResetToken, run as its own step. When isSave is true,
    /// PlayerPrefs is flushed after the keys are written.
    /// </summary>
    public IEnumerator ResetTokenCheck(bool isSave = false) {
        SetSequence(Sequence.ResetTokenCheck);
        var session = bridgeSession;
        if (session == null || string.IsNullOrEmpty(session.ResetToken)) {
            yield break;
        }
        ClearResetToken();

        string token = PlayerPrefs.GetString(ResetTokenValue, string.Empty);
        string receivedAt = PlayerPrefs.GetString(ResetTokenReceivedAt, string.Empty);

        if (token != session.ResetToken) {
            this.ResetToken = session.ResetToken;
            PlayerPrefs.SetString(ResetTokenValue, session.ResetToken);
            PlayerPrefs.SetString(ResetTokenReceivedAt, AppTime.Now.ToString());
            if (isSave) {
                PlayerPrefs.Flush();
            }
            yield break;
        }

        if (!string.IsNullOrEmpty(receivedAt)) {
            var datetime = DateTime.Parse(receivedAt);
            if (AppTime.Now.Subtract(datetime).TotalHours < 24) {
                this.ResetToken = token;
                yield break;
            }
        }
        PlayerPrefs.SetString(ResetTokenValue, string.Empty);
        PlayerPrefs.SetString(ResetTokenReceivedAt, string.Empty);
        if (isSave) {
            PlayerPrefs.Flush();
        }
    }

    /// <summary>
    /// Updates the stored master version and master server version from the boot response. When the
    /// master version changed, the asset bundle manager is reset and every loaded bundle is
    /// dropped, so ABManagerInit builds it again.
    /// </summary>
    public IEnumerator MasterVersionCheck(bool isSave = false) {
        SetSequence(Sequence.MasterVersionCheck);
        if (bootResponse == null) {
            Debug.LogWarning("bootResponse is null");
            IsError = true;
            yield break;
        }
        bool isUpdate = Versions.TryUpdateMasterVersionIfDiffOrEmpty(bootResponse.master_version, isSave);
        if (isUpdate) {
            AssetBundleManager.ResetInitialized();
            AssetBundleManager.UnloadAssetBundleAll();
        }
        Versions.TryUpdateMasterServerVersionIfDiffOrEmpty(bootResponse.master_server_version, isSave);
    }

    /// <summary>
    /// When the asset bundle version changed, both the bundle manager and the ADX asset loader are
    /// reset, so ABManagerInit and AdxInit run their setup again.
    /// </summary>
    public IEnumerator ABVersionCheck(bool isSave = false) {
        SetSequence(Sequence.ABVersionCheck);
        if (bootResponse == null) {
            Debug.LogWarning("bootResponse is null");
            IsError = true;
            yield break;
        }
        bool isUpdate = Versions.TryUpdateABVersionIfDiffOrEmpty(bootResponse.ab_version, isSave);
        if (isUpdate) {
            AssetBundleManager.ResetInitialized();
            AssetBundleManager.UnloadAssetBundleAll();
            Singleton<ResourceManager>.Instance.AdxAssetLoader.ResetInitialized();
        }
    }

    public IEnumerator RevisionCheck(bool isSave = false) {
        SetSequence(Sequence.RevisionCheck);
        if (bootResponse == null) {
            Debug.LogWarning("bootResponse is null");
            IsError = true;
            yield break;
        }
        Versions.TryUpdateRevisionIfDiffOrEmpty(bootResponse.revision, isSave);
    }

    /// <summary>
    /// Fails when the manager still reports itself uninitialized after the setup coroutine ends.
    /// </summary>
    public IEnumerator ABManagerInit() {
        SetSequence(Sequence.ABManagerInit);
        yield return App.Core.Coroutine.BeginCoroutine(AssetBundleManager.Initialize(), null);
        if (AssetBundleManager.IsInitialized == false) {
            IsError = true;
        }
    }

    /// <summary>
    /// Starts the loader through the ResourceManager instance but checks success through the static
    /// AdxAssetLoader flag.
    /// </summary>
    public IEnumerator AdxInit() {
        SetSequence(Sequence.AdxInit);
        yield return App.Core.Coroutine.BeginCoroutine(Singleton<ResourceManager>.Instance.AdxAssetLoader.Initialize(), null);
        if (AdxAssetLoader.IsInitialized == false) {
            IsError = true;
        }
    }

    /// <summary>
    /// Creates a user only for a guest certificate, then upgrades the guest to the returned uid.
    /// The step is skipped once AppTime.IsBefore reports false for the configured close date.
    /// </summary>
    public IEnumerator CreateUser() {
        SetSequence(Sequence.CreateUser);
        string appCloseDate = App.Data.Constant.GetStringValue("app_close_dt", string.Empty);
        if (!string.IsNullOrEmpty(appCloseDate) && AppTime.IsBefore(appCloseDate.ToDateTime()) == false) {
            //MEMO: 終了日を過ぎている場合はスキップする
            yield break;
        }
        //今回作ったSession（複垢で違うアカウントを作っていた場合）ではない可能性もあるが、GuestUpgradeの初期化データが変わるだけで複数ユーザーは作られない
        if (Cert.IsGuest == false) {
            yield break;
        }

        UserService us = new UserService();
        yield return App.Core.Coroutine.BeginCoroutine(us.RequestCreate(), null);
        long uid = us.CreateUserUid;
        if (Cert.GuestUpgrade(uid) == false) {
            Debug.LogError("login failed");
            IsError = true;
        }
    }

    /// <summary>
    /// An owner uid of 0 means no user exists. That fails the step, except past the close date,
    /// where it just ends the step quietly.
    /// </summary>
    public IEnumerator LoadUser() {
        SetSequence(Sequence.LoadUser);
        if (Cert.OwnerUid == 0) {
            string appCloseDate = App.Data.Constant.GetStringValue("app_close_dt", string.Empty);
            if (!string.IsNullOrEmpty(appCloseDate) && AppTime.IsBefore(appCloseDate.ToDateTime()) == false) {
                //MEMO: 終了日を過ぎている場合はエラー扱いにしない
                yield break;
            }
            //認証が完了しUserが作成されていないといけない
            Debug.LogErrorFormat("load user error. uid:{0}", Cert.OwnerUid);
            IsError = true;
            yield break;
        }
        UserService us = new UserService();
        yield return App.Core.Coroutine.BeginCoroutine(us.RequestLoad(), null);

        if (us.ResponseLoad == null || us.ResponseLoad.IsError) {
            IsError = true;
            yield break;
        }

        // Fills each UserData store from the one load response, then sets up news, popup and shop
        // data that reads the owner user set just above.
        ResponseUser loadResponse = us.ResponseLoad;
        UserData.OwnUser = loadResponse.user;
        UserData.Deck.Initialize(loadResponse.decks);
        UserData.Unit.Initialize(loadResponse.units);
        UserData.Emblem.Initialize(loadResponse.emblems);
        UserData.Item.Initialize(loadResponse.items);
        UserData.Icon.Initialize(loadResponse.icons);
        UserData.Bgm.Initialize(loadResponse.bgms);
        UserData.Area.Initialize(loadResponse.areas);
        UserData.Stage.Initialize(loadResponse.stages);
        UserData.Feature.Initialize(loadResponse.features);
        UserData.Paycoin.Initialize(loadResponse.paycoins);
        UserData.ItemCreateHistory.Initialize(loadResponse.item_create_histories);
        UserData.EmblemCreateHistory.Initialize(loadResponse.emblem_create_histories);

        // ニュースIDをPlayerPrefsに保存して既読数のチェックで使用
        NewsChecker.SetLastNewsId(loadResponse.last_news_id);
        // お知らせのチェック
        ImportantNewsChecker.Initialize(loadResponse.important_news_ids);

        // 次の一手
        if (loadResponse.whats_new != null) {
            loadResponse.whats_new.SetUpUserData();
        }

        if (loadResponse.choice_gasha != null) {
            UserData.OwnUser.SetChoiceGashaRecoverData(loadResponse.choice_gasha);
        }
        UserData.OwnUser.SetShopIdsForPopup(loadResponse.shop_ids_for_popup);

        // Stores the server-minus-local clock offset; a server time of 12:00:05 against a local
        // 12:00:00 gives +5 seconds.
        AppTime.DifferFromServer = loadResponse.server_time - DateTime.Now;
        SmartBeat.SmartBeat.setUserId(UserData.OwnUser.uid.ToString());
    }

    /// <summary>
    /// Fetches the store product list only for a session whose age-verified flag is stored in
    /// PlayerPrefs, and keeps the result for ShopMark.
    /// </summary>
    public IEnumerator GetProductList() {
        SetSequence(Sequence.GetProductList);
        string appCloseDate = App.Data.Constant.GetStringValue("app_close_dt", string.Empty);
        if (!string.IsNullOrEmpty(appCloseDate) && AppTime.IsBefore(appCloseDate.ToDateTime()) == false) {
            //MEMO: 終了日を過ぎている場合はスキップする
            yield break;
        }
        if (!PlayerPrefs.GetBool(Singleton<IAPManager>.Instance.GetAgeVerifiedKey(bridgeSession.Guid))) {
            yield break;
        }
        yield return App.Core.Coroutine.BeginCoroutine(Singleton<IAPManager>.Instance.AccessProductList(), null);
        isAccessProductListSuccess = Singleton<IAPManager>.Instance.IsAccessProductListSuccess;
    }

    /// <summary>
    /// Runs only after a successful product-list fetch; a failed shop mark request fails the step.
    /// </summary>
    public IEnumerator ShopMark() {
        SetSequence(Sequence.ShopMark);
        string appCloseDate = App.Data.Constant.GetStringValue("app_close_dt", string.Empty);
        if (!string.IsNullOrEmpty(appCloseDate) && AppTime.IsBefore(appCloseDate.ToDateTime()) == false) {
            //MEMO: 終了日を過ぎている場合はスキップする
            yield break;
        }
        if(!isAccessProductListSuccess) {
            yield break;
        }
        ShopService shopService = new ShopService();
        yield return App.Core.Coroutine.BeginCoroutine(shopService.RequestMark(), null);

        if (shopService.ResponseMark == null || shopService.ResponseMark.IsError) {
            IsError = true;
            yield break;
        }
    }

    /// <summary>
    /// Starts MasterAssetDownloadService.GetAll with a null argument and never sets IsError, so
    /// this step does not stop a range run.
    /// </summary>
    public IEnumerator DownLoadMasterAB() {
        SetSequence(Sequence.DownLoadMasterAB);
        Resource.MasterAssetDownloadService masterAssetService = new Resource.MasterAssetDownloadService();
        yield return App.Core.Coroutine.BeginCoroutine(masterAssetService.GetAll(null), null);
    }

    /// <summary>
    /// Loads the constant, book-unit and banner tables one after another and stops at the first
    /// table that reports an error. The error list is cleared first, so errors from an earlier run
    /// cannot fail this one.
    /// </summary>
    public IEnumerator LoadMasterForTitle() {
        SetSequence(Sequence.LoadMasterForTitle);
        MasterService ms = new MasterService();
        ms.onLoadError = OnLoadMasterError;
        loadMasterErrorList.Clear(); // 初回以外もエラーを出すためにクリアをここでも行う
        List<IEnumerator> reqs = new List<IEnumerator>() {
            ms.RequestLoadConstant(),
            ms.RequestLoadBookUnit(),
            ms.RequestLoadBanner(),
        };

        foreach (IEnumerator req in reqs) {
            yield return App.Core.Coroutine.BeginCoroutine(req, null);
            if (HasLoadMasterError()) {
                //MEMO: タイトルから遷移した際にここが呼ばれると確実に戻ってこれなくなるのでクリアをここではやらない
                IsError = true;
                break;
            }
        }
    }

    /// <summary>
    /// Skips when master data is already loaded. Otherwise it runs the table loaders in order and
    /// fails at the first reported error, before MasterLoaded can set the flag.
    /// </summary>
    public IEnumerator LoadMaster() {
        SetSequence(Sequence.LoadMaster);
        if (isMasterLoaded) {
            yield break;
        }
        loadMasterErrorList.Clear();

        foreach (IEnumerator req in GetLoadMasterSequences()) {
            yield return App.Core.Coroutine.BeginCoroutine(req, null);
            if (HasLoadMasterError()) {
                IsError = true;
                yield break;
            }
        }
    }

    /// <summary>
    /// Builds the table loaders on one MasterService that reports to OnLoadMasterError, with
    /// MasterLoaded last so the flag is set only after every table has run. When data is already
    /// loaded the list is empty.
    /// </summary>
    protected List<IEnumerator> GetLoadMasterSequences() {
        MasterService ms = new MasterService();
        ms.onLoadError = OnLoadMasterError;
        List<IEnumerator> list = new List<IEnumerator>();

        if (isMasterLoaded) {
            return list;
        }
        list.Add(ms.RequestLoadUnit());
        list.Add(ms.RequestLoadLevel());
        list.Add(ms.RequestLoadSummon());
        list.Add(ms.RequestLoadItem());
        list.Add(ms.RequestLoadItemRecipe());
        list.Add(ms.RequestLoadAp());
        list.Add(ms.RequestLoadBoost());
        list.Add(ms.RequestLoadEmblem());
        list.Add(ms.RequestLoadEmblemRecipe());
        list.Add(ms.RequestLoadEmblemLevel());
        list.Add(ms.RequestLoadIcon());
        list.Add(ms.RequestLoadBgm());
        list.Add(ms.RequestLoadHousingItem());
        list.Add(ms.RequestLoadAbility());
        list.Add(ms.RequestLoadAbilityDetail());
        list.Add(ms.RequestLoadExtraAction());
        list.Add(ms.RequestLoadSpecialSkill());
        list.Add(ms.RequestLoadSkillLevelUp());
        list.Add(ms.RequestLoadSpecialSkillEvolution());
        list.Add(ms.RequestLoadEvolutionRecipe());
        list.Add(ms.RequestLoadDliver());
        list.Add(ms.RequestLoadDliverGrowth());
        list.Add(ms.RequestLoadDliverRecipe());
        list.Add(ms.RequestLoadGrowth());
        list.Add(ms.RequestLoadUnitEffect());
        list.Add(ms.RequestLoadUnitAttribute());
        list.Add(ms.RequestLoadQuest());
        list.Add(ms.RequestLoadArea());
        list.Add(ms.RequestLoadStage());
        list.Add(ms.RequestLoadGuerrilla());
        list.Add(ms.RequestLoadFeature());
        list.Add(ms.RequestLoadSeries());
        list.Add(ms.RequestLoadCombo());
        list.Add(ms.RequestLoadComboMember());
        list.Add(ms.RequestLoadTutorial());
        list.Add(ms.RequestLoadBattleStateRate());
        list.Add(ms.RequestLoadGuildCondition());
        list.Add(MasterLoaded());

        return list;
    }
    /// <summary>
    /// Sets the flag only when this enumerator is advanced; calling the method alone does nothing.
    /// </summary>
    protected IEnumerator MasterLoaded() {
        isMasterLoaded = true;
        yield break;
    }

    /// <summary>
    /// Downloads each of the two sound data sets not yet held by SoundManager. The callback
    /// registers the loaded data under its cue sheet name.
    /// </summary>
    public IEnumerator LoadSound() {
        foreach (string filename in new string[] { "BGM_Game", "SE" }) {
            if (Singleton<App.SoundManager>.Instance.HasAdxData(filename) == false) {
                AdxAssetLoadData loadData = CreatePreloadData.AdxBgm(filename, (AdxPlayData adxPlayData) => {
                    Singleton<App.SoundManager>.Instance.AddAdxData(adxPlayData.CueSheetName, adxPlayData);
                });
                yield return App.Core.Coroutine.BeginCoroutine(Singleton<ResourceManager>.Instance.AdxAssetLoader.SubDownload(loadData, 0), null);
            }
        }
    }

    /// <summary>
    /// Records a table failure, replacing any earlier error for the same table.
    /// </summary>
    public void OnLoadMasterError(string table, AppError error) {
        if (loadMasterErrorList.ContainsKey(table)) {
            loadMasterErrorList[table] = error;
        } else {
            loadMasterErrorList.Add(table, error);
        }
    }

    /// <summary>
    /// True while any table error is recorded since the last clear.
    /// </summary>
    public bool HasLoadMasterError() {
        return loadMasterErrorList.Count > 0;
    }

    /// <summary>
    /// Writes pending PlayerPrefs changes, including reset-token and version values saved earlier
    /// without a flush.
    /// </summary>
    public IEnumerator Flush() {
        PlayerPrefs.Flush();
        yield break;
    }

    /// <summary>
    /// Declared order is the run order for range execution, so moving a value changes when its step
    /// runs. None is the idle value used by Init and Clear and maps to no step.
    /// </summary>
    public enum Sequence {
        None,
        MaintenanceCheck,
        PermissionCheck,
        UsePermissionLibraryInit,
        AuthBridge,
        AuthApp,
        BootCheck,
        ResetTokenCheck,
        MasterVersionCheck,
        ABVersionCheck,
        RevisionCheck,
        ABManagerInit,
        AdxInit,
        DownLoadMasterAB, //tips対応
        LoadMasterForTitle,
        CreateUser,           // このタイミングでクリアしないと、ユーザー作成中にpauseされた時にGetTitleで帰ってこないため。
        LoadUser,             // 上記より。
        GetProductList,       // IAP商品一覧取得。上記と同じく。
        ShopMark,             // 店マーク取得。上記と同じく。
        LoadMaster,
        LoadSound,
        Flush,
    }
}
