/*
 * Builds the Other menu screen. Each button slot gets a freshly instantiated SpriteStudio
 * animation and each button gets its click handler. The handlers open web views, reusable popups,
 * external links behind a confirm popup, the opening movie, or the data transfer flow. The
 * slide-in animation plays only the first time the screen is shown in the process, tracked by a
 * static flag; later visits set the buttons straight to their end state in OnCreate. Popups are
 * created lazily, kept in fields for reuse, and destroyed in OnFinish. Button animation indices
 * are twice the button position for idle and one more for slide-in.
 */
using UnityEngine;
using UI.Module.Common;
using UI.Module.Common.Header;
using UI.Module.Inherit;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// その他画面のパッケージ
/// </summary>
public class OtherPackage : PackageBase
{
    /// <summary>
    /// お知らせボタン
    /// </summary>
    [SerializeField]
    private GameObject notificationButton;

    /// <summary>
    /// オプションボタン
    /// </summary>
    [SerializeField]
    private GameObject optionButton;

    /// <summary>
    /// ヘルプボタン
    /// </summary>
    [SerializeField]
    private GameObject helpButton;

    /// <summary>
    /// 規約ボタン
    /// </summary>
    [SerializeField]
    private GameObject contractButton;

    /// <summary>
    /// 公式ホームページ
    /// </summary>
    [SerializeField]
    private GameObject siteButton;

    /// <summary>
    /// データ引継ぎボタン
    /// </summary>
    [SerializeField]
    private GameObject dataButton;

    /// <summary>
    /// よくある質問ボタン
    /// </summary>
    [SerializeField]
    private GameObject quetionButton;

    /// <summary>
    /// オープニング動画ボタン
    /// </summary>
    [SerializeField]
    private GameObject movieButton;

    /// <summary>
    /// ルートスプライトスタジオオブジェクト
    /// </summary>
    [SerializeField]
    private GameObject spriteStudioRoot;

    /// <summary>
    /// スプライトスタジオアニメーションスクリプト
    /// </summary>
    [SerializeField]
    private Script_SpriteStudio_Root[] buttonAnimations;

    // オプション画面Popup
    private OptionPopup optionPopup;

    // データ引継ぎPopup
    private InheritCodePopup inheritCodePopup;

    // データ引継ぎコンプリートPopup
    private InheritCodeCompletePopup inheritCodeCompletePopup;

    // 外部URL接続の注意喚起popup
    private ConfirmPopup otherSiteConfirmPopup;

    /// <summary>
    /// 徐々にスライドしてくるアニメーションコルーチン実行猶予(s)
    /// </summary>
    private const float waitToIdle = 1.5f;

    /// <summary>
    /// ボタンが選択されたら画面が切り替えが始まるまでの猶予(s)
    /// </summary>
    private const float waitToClose = 0.9f;

    /// <summary>
    /// 何番目のボタンから左から右に変更するか
    /// </summary>
    private const int SwitchAnimationBorder = 2;

    /// <summary>
    /// スライドアニメーションの再生間隔
    /// </summary>
    private const float SlideAnimationInterval = 0.05f;

    /// <summary>
    /// スライドアニメーションSE開始猶予(s)
    /// </summary>
    private float waitForSlideSE = 0.15f;

    /// <summary>
    /// インアニメーションを表示する場合、true
    /// </summary>
    private static bool isShowInAnimation = true;

    /// <summary>
    /// スプライトスタジオアニメーション状態を示す
    /// </summary>  
    private enum SSAnimationState
    {
        /// <summary>
        /// Values are used directly as SpriteStudio animation indices. The button at position i
        /// uses 2*i for its idle animation and 2*i+1 for its slide-in, so this order must match the
        /// animation order in the prefab.
        /// </summary>
        NotificationIdle,	// お知らせ停止
        NotificationIn,		// お知らせ始まり
        OptionIdle,			// オプション停止
        OptionIn,			// オプション始まり
        HelpIdle,			// ヘルプ停止
        HelpIn,				// ヘルプ始まり
        ContractIdle,		// 規約停止
        ContractIn,			// 規約始まり
        SiteIdle,			// ホームページ停止
        SiteIn,				// ホームページ始まり
        DataIdle,			// データ引継ぎ停止
        DataIn,				// データ引継ぎ始まり
        QuestionIdle,		// 質問停止
        QuestionIn,			// 質問始まり
        MovieIdle,			// オープニング動画停止
        MovieIn,			// オープニング動画始まり
    };

    /// <summary>
    /// 作成開始処理
    /// </summary>
    public override IEnumerator OnCreate()
    {
        // Must run first, because InitButtons and InAnimation work on the instances this puts into
        // buttonAnimations.
        SetLoadedSSAnimation();
        SetButtonEvents();

        //header表示設定
        Singleton<SceneManager>.Instance.SetHeaderDefaultMenuButton();
        Singleton<SceneManager>.Instance.ChangeFormHeaderMenu(HeaderMenuModule.FormType.Minimum);

        // On visits after the first the static flag is already false, so the buttons are put into
        // their final pose here instead of sliding in.
        if(!isShowInAnimation)
        {
            yield return InitButtons();
        }
    }

    /// <summary>
    /// 再開処理
    /// </summary>
    public override void OnResume()
    {
        base.OnResume();
        
        //header表示設定
        Singleton<SceneManager>.Instance.SetHeaderDefaultMenuButton();
        Singleton<SceneManager>.Instance.ChangeFormHeaderMenu(HeaderMenuModule.FormType.Minimum);
    }

    /// <summary>
    /// アウトアニメーションの演出前コール
    /// </summary>
    public override void OnStartOutAnimation()
    {
        // The call after this stops every coroutine on this component, not only the button
        // animations. That includes a pending confirm popup wait or data transfer request.
        base.OnStartOutAnimation();

        //ボタンアニメコルーチンが終了していない場合は、強制的に終了する
        StopAllCoroutines();
    }
    /// <summary>
    /// インアニメーション
    /// </summary>
    public override IEnumerator InAnimation()
    {
        if (isShowInAnimation)
        {
            // Cleared first, and being static it stays false for every later instance, so the
            // slide-in happens once per process.
            isShowInAnimation = false;
            float delay = 0;
            for (var i = 0; i < buttonAnimations.Length; i++)
            {
                Script_SpriteStudio_Root scobj = buttonAnimations[i];

                // 起動時のアニメーション状態を設定
                if (!scobj.gameObject.activeSelf)
                {
                    scobj.gameObject.SetActive(true);
                }

                scobj.AnimationStop();
                // Index 1 + 2*i is the slide-in animation for button i; for example, i = 3 gives 7
                // (ContractIn).
                scobj.AnimationPlay(1 + SwitchAnimationBorder * i, 1, -1);
                scobj.HideSetForce(-1);
                // delay grows by 0.05 s per button; for example, eight buttons give 0.4 s.
                delay += SlideAnimationInterval;
            }

            // 一定間隔で下から出現する停止アニメーションに移る
            StartCoroutine(StartIdling(waitToIdle));

            // アニメーション開始後から音がなるよう待つ
            yield return new WaitForSeconds(waitForSlideSE);

            // 右から左にスライドする時のSEを一回分だけ鳴らします
            Singleton<App.SoundManager>.Instance.PlaySE(App.SeId.MenuSelect);

            // Waits out the rest of the accumulated delay after the SE wait. With eight buttons
            // this is |0.4 - 0.15| = 0.25 s. With two buttons, 0.1 - 0.15 would be negative, and
            // Abs turns it into 0.05 s.
            yield return new WaitForSeconds(Mathf.Abs(delay - waitForSlideSE));
        }
    }

    /// <summary>
    /// アウトアニメーション
    /// </summary>
    public override IEnumerator OutAnimation()
    {
        // No out animation; the screen leaves without waiting.
        yield break;
    }

    /// <summary>
    /// ボタンのアニメーション設定
    /// </summary>
    protected IEnumerator InitButtons()
    {
        var animeCnt = 0;
        foreach (var animationScript in buttonAnimations)
        {
            animationScript.gameObject.SetActive(true);
            animationScript.AnimationStop();
            animationScript.HideSetForce(-1);
            // Plays each button's idle index 2*i directly, skipping the slide-in that InAnimation
            // would run.
            animationScript.AnimationPlay(SwitchAnimationBorder * animeCnt, 1, -1, 0, Script_SpriteStudio_Root.PlayStyle.NO_CHANGE, "_end");
            animeCnt++;
        }

        // Waits for the end of one frame, so OnCreate, which yields on this routine, resumes after
        // all animations were started.
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// BGM再生
    /// </summary>
    /// <param name="data">シーンテーブルデータ</param>
    public override void PlayBGM(SceneTable.SceneData data)
    {
        Singleton<App.SoundManager>.Instance.PlayBGM("BGM_Game", data.bgm);
    }

    /// <summary>
    /// 終了処理
    /// </summary>
    public override void OnFinish()
    {
        base.OnFinish();

        // A popup field stays null if its button was never pressed, hence the null check in the
        // loop.
        var popups = new System.Collections.Generic.List<UI.Module.Common.Popup.PopupBase> { optionPopup, inheritCodePopup, inheritCodeCompletePopup, otherSiteConfirmPopup };
        foreach(var popup in popups)
        {
            if (popup != null)
            {
                Destroy(popup.gameObject);
            }
        }
        // Cleared so a later reuse of this instance creates fresh popups instead of touching
        // destroyed ones.
        optionPopup = null;
        inheritCodePopup = null;
        inheritCodeCompletePopup = null;
        otherSiteConfirmPopup = null;
    }

    /// <summary>
    /// お知らせをクリックした
    /// </summary>
    public void OnClickNotificationButton()
    {
        // シーン遷移中は何もしない
        if (Singleton<SceneManager>.Instance.IsSceneChanging) { return; }

        Singleton<SceneManager>.Instance.ShowWebviewRelativeUrl("webview/news/index");
    }

    /// <summary>
    /// オプションボタンをクリックした
    /// </summary>
    public void OnClickOptionButton()
    {
        // シーン遷移中は何もしない
        if (Singleton<SceneManager>.Instance.IsSceneChanging) { return; }
        
        // Created on first use and reused on later clicks until OnFinish destroys it.
        if (optionPopup == null)
        {
            optionPopup = ModuleFactory.CreateModule<OptionPopup>();
        }

        Singleton<SceneManager>.Instance.AddPopup(optionPopup);
    }

    /// <summary>
    /// データ転送ボタンをクリックした
    /// </summary>
    public void OnClickDataButton()
    {
        // シーン遷移中は何もしない
        if (Singleton<SceneManager>.Instance.IsSceneChanging) { return; }
       
        if (inheritCodePopup == null)
        {
            inheritCodePopup = ModuleFactory.CreateModule<InheritCodePopup>();
        }

        // Reassigned on every open because the popup instance is shared and reused.
        inheritCodePopup.OnInheritCodeProcess = OnInheritCodeProcess;
        Singleton<SceneManager>.Instance.AddPopup(inheritCodePopup);
    }

    /// <summary>
    /// 公式サイトボタンをクリックした
    /// </summary>
    public void OnClickSiteButton()
    {
        // シーン遷移中は何もしない
        if (Singleton<SceneManager>.Instance.IsSceneChanging) { return; }

        string link = App.Data.Constant.GetStringValue("webview_url_official");
        // No popup is shown when the constant is missing or empty.
        if (!string.IsNullOrEmpty(link))
        {
            StartCoroutine(ShowAndWaitOtherSiteConfirmPopup(link));
        }
    }
    
    /// <summary>
    /// ヘルプボタンをクリックした
    /// </summary>
    public void OnClickHelpButton()
    {
        // シーン遷移中は何もしない
        if (Singleton<SceneManager>.Instance.IsSceneChanging) { return; }

        Singleton<SceneManager>.Instance.ShowWebviewRelativeUrl("webview/help/index");
    }
    
    
    /// <summary>
    /// 質問ボタンをクリックした
    /// </summary>
    public void OnClickQuestionButton()
    {
        // シーン遷移中は何もしない
        if (Singleton<SceneManager>.Instance.IsSceneChanging) { return; }

        string link = App.Data.Constant.GetCSUrl();
        if (!string.IsNullOrEmpty(link))
        {
            StartCoroutine(ShowAndWaitOtherSiteConfirmPopup(link));
        }
    }

    /// <summary>
    /// 規約ボタンをクリックした
    /// </summary>
    public void OnClickContractButton()
    {
        // シーン遷移中は何もしない
        if (Singleton<SceneManager>.Instance.IsSceneChanging) { return; }

        // Opened directly in the web view, without the external-link confirm popup used by the
        // site and question buttons.
        Singleton<SceneManager>.Instance.ShowWebviewAbsoluteUrl("https://legal.publisher.example/terms/game");
    }

    /// <summary>
    /// オープニング動画ボタンをクリックした
    /// </summary>
    public void OnClickMovieButton()
    {
        // シーン遷移中は何もしない
        if (Singleton<SceneManager>.Instance.IsSceneChanging) { return; }

        // Stops the menu BGM before the movie; OpeningPackage goes back to the Other scene when
        // that was the previous scene.
        Singleton<App.SoundManager>.Instance.StopBGM();
        Singleton<SceneManager>.Instance.NextScene(SceneLabel.Opening, true);
    }

    /// <summary>
    /// スプライトスタジオアニメーションをロードして取り込む
    /// </summary>
    private void SetLoadedSSAnimation()
    { 
        var assetLoader = Singleton<ResourceManager>.Instance.GetAssetLoader<App.OtherBatchAssetLoader>();
        var assets = assetLoader.GetLoadedAssets();
        
        for (var i=0; i < buttonAnimations.Length; i++)
        {
            // The array length set in the inspector decides how many instances are made; whatever
            // the slots held before is replaced.
            buttonAnimations[i] = UnityEngine.Object.Instantiate(assets.ssAnimationPrefab).GetComponent<Script_SpriteStudio_Root>();
            // Passing false keeps the prefab's local position, rotation and scale under the root
            // instead of its world placement.
            buttonAnimations[i].transform.SetParent(spriteStudioRoot.gameObject.transform, false);
            buttonAnimations[i].HideSetForce(-1, true);
        }   
    }
    
    /// <summary>
    /// ボタンのイベント設定
    /// </summary>
    private void SetButtonEvents()
    {
        // Every button field must be assigned and distinct, since the dictionary initializer
        // throws on a null or repeated key.
        var buttonEvents = new System.Collections.Generic.Dictionary<GameObject, UnityEngine.Events.UnityAction>{
            { notificationButton, OnClickNotificationButton },
            { optionButton, OnClickOptionButton },            
            { helpButton, OnClickHelpButton },
            { contractButton, OnClickContractButton },
            { siteButton, OnClickSiteButton },
            { dataButton, OnClickDataButton },
            { quetionButton, OnClickQuestionButton },
            { movieButton, OnClickMovieButton },
        };
        AddBtnEventListeners(buttonEvents);
    }

    /// <summary>
    /// 徐々にスライドしてくるアニメーションコルーチン
    /// </summary>
    /// <param name="waitTime">コルーチン実行猶予時間(秒)</param>
    private IEnumerator StartIdling(float waitTime)
    {
        // Gives the slide-in, started at the same moment in InAnimation, 1.5 s before the idle
        // animations replace it.
        yield return new WaitForSeconds(waitTime);

        // シーン遷移中は何もしない
        if (Singleton<SceneManager>.Instance.IsSceneChanging) { yield break; }

        for (var buttonCnt = 0; buttonCnt < buttonAnimations.Length; buttonCnt++)
        {
            Script_SpriteStudio_Root scobj = buttonAnimations[buttonCnt];

            // Only buttons that are still active are switched to idle.
            if (scobj.gameObject.activeSelf)
            {
                // The idle label is 2*i; for example, i = 3 gives 6 (ContractIdle). Each button
                // gets its own coroutine, so their random offsets run in parallel.
                StartCoroutine(PlayIdleAnimation(scobj, (SSAnimationState)(SwitchAnimationBorder * buttonCnt)));
            }
        }
    }

    /// <summary>
    /// アニメーションが一連の動作終了後、呼ばれ指定されたラベルのアニメーションをループ再生
    /// </summary>
    /// <param name="animationScript">スプライトスタジオのスクリプト</param>
    /// <param name="label">ラベル</param>
    private IEnumerator PlayIdleAnimation(Script_SpriteStudio_Root animationScript, SSAnimationState label)
    {
        // シーン遷移中は何もしない
        if (Singleton<SceneManager>.Instance.IsSceneChanging) { yield break; }

        // A random wait between 0 and 1 s staggers the buttons so their idle animations run out of
        // step.
        yield return new WaitForSeconds(UnityEngine.Random.value);

        animationScript.AnimationPlay((int)label, -1, -1);
    }

    // データ引き継ぎコードを入力した
    private void OnInheritCodeProcess(string inputPassword)
    {
        // Runs the server request as a coroutine so the popup callback returns at once.
        StartCoroutine(InheritCodeGenerate(inputPassword));
    }

    /// <summary>
    /// データ引継ぎ完了ポップアップの表示を行う
    /// </summary>
    /// <param name="id">引継ぎコード</param>
    /// <param name="password">引継ぎパスワード</param>
    private void ShowInheritCodeCompletePopup(string id, string password)
    {
        if (inheritCodeCompletePopup == null)
        {
            inheritCodeCompletePopup = ModuleFactory.CreateModule<InheritCodeCompletePopup>();
        }

        var data = new Hashtable();
        data.Add("InheritId", id);
        data.Add("InheritPassword", password);
        // Both the issued code and the password the user typed are passed to the completion popup.
        Singleton<SceneManager>.Instance.AddPopup(inheritCodeCompletePopup, data);
    }

    /// <summary>
    /// データ転送実行
    /// </summary>
    /// <param name="inputPassword">入力したパスワード</param>
    private IEnumerator InheritCodeGenerate(string inputPassword)
    {
        bool isFinished = false;
        Sollevik.InheritCode inheritCode = null;
        Sollevik.Error error = null;

        Sollevik.IInheritCodeService service = Sollevik.Service.GetService<Sollevik.IInheritCodeService>();

        // The two callbacks only store their result and set isFinished; the loop below polls that
        // flag once per frame.
        service.CreateWithPassword(inputPassword,
            (result) =>
            {
                inheritCode = result;
                isFinished = true;
            },
            (err) =>
            {
                error = err;
                isFinished = true;
            });

        while (!isFinished) { yield return null;  }

        // On error, the connection error text and the error's code go to ErrorHandler, and no
        // completion popup is shown.
        if (error != null)
        {
            // エラーのためポップアップ表示
            string logMessage = Singleton<LocaleTextManager>.Instance.GetText("ERROR_CONNECTION");
            App.Core.ErrorHandler errorHandler = new App.Core.ErrorHandler();
            StartCoroutine(errorHandler.OnErrorRoutine(error.Code, logMessage, App.Core.ErrorActionType.Return));

            yield break;
        }

        
        var logParams = new Dictionary<string, string>();
        logParams.Add("transfer_code", inheritCode.Code);
        // The issue event is logged with the code before Available is checked.
        App.Util.ActionLog.LogEvent("transfer_code::issue", logParams);

        // A code that comes back but is not Available ends the routine without any popup.
        if (inheritCode != null && inheritCode.Available)
        {
            // 成功したのでポップアップ表示
            ShowInheritCodeCompletePopup(inheritCode.Code, inputPassword);
        }
    }

    /// <summary>
    /// 外部リンクを踏む前に表示してからのコールバック
    /// </summary>
    /// <param name="link">別アプリ・ブラウザなど起動の場合、リンク先文字列</param>
    /// <param name="isAction">アクションカスタムの場合はtrue</param>
    protected IEnumerator ShowAndWaitOtherSiteConfirmPopup(string link, bool isAction = false)
    {
        if (otherSiteConfirmPopup == null)
        {
            otherSiteConfirmPopup = ModuleFactory.CreateModule<ConfirmPopup>();
        }
        var isClose = false;
        var datas = new Hashtable();
        // Popup size, OK-only button type, OK label, note text and note font size are passed as
        // keyed settings.
        datas.Add(ConfirmPopup.keys.Size, new Vector2(802, 472));
        datas.Add(ConfirmPopup.keys.Type, ConfirmPopup.ButtonType.OK);
        datas.Add(ConfirmPopup.keys.OK, Singleton<LocaleTextManager>.Instance.GetText("OK"));
        datas.Add(ConfirmPopup.keys.Note, Singleton<LocaleTextManager>.Instance.GetText("OTHER_SITE_CONFIRM"));
        datas.Add(ConfirmPopup.keys.NoteFontSize, 32);

        Singleton<SceneManager>.Instance.AddPopup(
            otherSiteConfirmPopup,
            Singleton<LocaleTextManager>.Instance.GetText("CONFIRM"),
            p =>
            {
                isClose = true;
            },
            CanvasLabel.Overlay,
            datas
        );
        // Resumes once the popup's close callback fires, whichever button closed it.
        yield return new WaitUntil(() => isClose);

        // IsOk is read from the shared popup after it closes; the link is followed only on OK.
        if (otherSiteConfirmPopup.IsOk() && !string.IsNullOrEmpty(link))
        {
            if (!isAction)
            {
                Application.OpenURL(link);
            }
            else
            {
                // アクションカスタム
                App.CustomAction action = App.CustomAction.Create(link);
                // A null action leads to nothing.
                if (action != null)
                {
                    action.Transition();
                }
            }
        }
    }
}
