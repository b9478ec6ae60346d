/*
 * Drives the gacha screen: it fetches the gacha list into a scrolling list, shows the chosen entry
 * in a main view, and opens a confirm popup for that entry's type when it is tapped. After the
 * player picks an option, it requests the draw, applies the returned coins, items and units to
 * local user data, and moves to the draw animation scene. When a scene comes back here with play
 * data, OnCreate finds the same gacha in the list and shows a result popup that can lead straight
 * into another draw. The clickActive flag lets only one tap through at a time: TryClick takes it,
 * and every path that stays on this screen has to give it back. The overlay collider and the
 * Android back key are always switched together, so input stays blocked while a confirm popup
 * closes and the draw request runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using App.Util;

public class GashaPackage : PackageBase
{
    /// <summary>
    /// Keys for the scene parameter Hashtable: GashaPlayData carries a finished draw back to this
    /// screen, and IsReverseAnimation chooses which side the main window slides in from.
    /// </summary>
    public enum Keys
    {
        GashaPlayData,
        IsReverseAnimation,
    }

    [SerializeField]
    private UI.Module.Gasha.GashaMainView gashaMainView;

    [SerializeField]
    private ScrollListController listController;

    /// <summary>
    /// The service keeps the last response in GashaList or GashaResult, and those are read after
    /// each request coroutine has finished.
    /// </summary>
    protected App.Service.GashaService service = new App.Service.GashaService();

    [SerializeField]
    private UI.Module.Common.Window.TweenPosition mainWindowTweenPosition;

    [SerializeField]
    private GameObject ExpiryDate;

    [SerializeField]
    private Text ExpiryDateText;

    [SerializeField]
    private GameObject saleIcon;

    [SerializeField]
    private Image saleFlash;

    [SerializeField]
    private Button exchangeRewardButton;

    [SerializeField]
    private Text exchangeRewardButtonText;

    private UI.Module.Gasha.GashaResultPopup gashaResultPopup;

    private UI.Module.Gasha.GashaBoxResultPopup gashaBoxResultPopup;

    private UI.Module.Gasha.PayGashaSelectPopup payGashaSelectPopup;

    private UI.Module.Gasha.PremiumGashaSelectPopup premiumGashaSelectPopup;

    private UI.Module.Gasha.FreeGashaSelectPopup freeGashaSelectWindow;

    private UI.Module.Gasha.BoxGashaSelectPopup boxGashaSelectWindow;

    private UI.Module.Common.ConfirmPopup confirmPopup;

    private UI.Module.Gasha.GashaBounsPopup gashaBounsPopup;

    /// <summary>
    /// Set while the main view loads an entry chosen by scrolling. During that time, later scroll
    /// stops only overwrite lastSkipIndex, where -1 means nothing is waiting.
    /// </summary>
    private bool nowLoading;

    /// <summary>
    /// Counts only pay, premium, free and box entries; other-gasha links are added to the list
    /// after this count is taken.
    /// </summary>
    private int gashaCount;

    /// <summary>
    /// The shared input lock. It is true only after a successful list fetch, and it is reset on
    /// every early-return path that leaves the player on this screen.
    /// </summary>
    protected bool clickActive;

    /// <summary>
    /// The server's last pay-only draw date, which CanPayOnly uses to decide whether the sale icon
    /// and the pay-only option appear.
    /// </summary>
    private DateTime lastPayGashaDate;

    private int lastSkipIndex = -1;

    public bool isReverseAnimation;

    /// <summary>
    /// Set only by the transitions that leave from this screen (other-gasha link, shop, reward
    /// exchange), so OutAnimation plays only for those.
    /// </summary>
    private bool isPlayOutAnimation;

    /// <summary>
    /// True for a user past IsOpen with no drawable entries. A list that holds nothing but
    /// other-gasha links still counts as empty.
    /// </summary>
    private bool IsGashaNothing { get { return UserData.OwnUser.IsOpen() && gashaCount == 0; } }

    public override IEnumerator OnCreate(Hashtable sceneParams)
    {
        yield return StartCoroutine(base.OnCreate(sceneParams));

        // The flag stays at its default unless a scene passes it in.
        if (sceneParams.ContainsKey(Keys.IsReverseAnimation))
        {
            isReverseAnimation = (bool)sceneParams[Keys.IsReverseAnimation];
        }

        SceneManager.Instance.SetHeaderDefaultMenuButton();
        SceneManager.Instance.ChangeFormHeaderMenu(UI.Module.Common.Header.HeaderMenuModule.FormType.Minimum);

        gashaMainView.Initialize();
        gashaMainView.onClickGasha = OnClickGashaMainView;

        // Tapping a node scrolls it into place over 0.2 seconds, and the main view reloads through
        // onMoveEnd once the scroll stops.
        listController.onSelectNode = (index, data, node) =>
        {
            listController.MoveToIndexPosition(index, 0.2f, false);
        };
        // Pull-to-refresh does not fetch again; it only snaps the list back to its current
        // position.
        listController.onStartPullToRefresh = refresh =>
        {
            listController.AdjustToCurrentPosition();
        };
        listController.onMoveEnd = OnLoadGashaMainView;
        listController.Initialize(null);

        // The list has to be filled before the button state, the empty check and the index lookup
        // below, because each of them reads it.
        yield return StartCoroutine(UpdateGashaList());

        // 限定アイテム引換がそもそもこのセッション内に一つもなければ非活性
        exchangeRewardButton.interactable = IsInSessionCollectionItemRecipe();
        exchangeRewardButtonText.color = exchangeRewardButton.interactable ? Color.white : App.Colors.Disable;

        // Stops without loading the main view. OnStart later sees the same condition and shows the
        // error popup.
        if (IsGashaNothing)
        {
            mainWindowTweenPosition.gameObject.SetActive(false);
            yield break;
        }

        var gashaIdx = 0;
        // The play data is present when coming back from a draw. Both ID and type must match for
        // the result popup to offer another draw of that gacha.
        if (sceneParams.ContainsKey(Keys.GashaPlayData))
        {
            var gashaPlayData = (App.View.Direction.GashaPlayData)sceneParams[Keys.GashaPlayData];
            var selectGasha = gashaPlayData.GashaRequestData.SelectedGasha;
            gashaIdx = listController.GetList<App.Model.IGasha>().FindIndex(x => x.GetGashaID() == selectGasha.GetGashaID() && x.GetGashaType() == selectGasha.GetGashaType());
            if (gashaIdx >= 0)
            {
                var gasha = listController.GetDataAtIndex<App.Model.IGasha>(gashaIdx);
                ShowGashaResult(gashaPlayData, gasha, true);
            }
            else
            {
                // もし見つからなくてもエラーは出さず単にガシャ結果だけ表示する
                gashaIdx = 0;
                ShowGashaResult(gashaPlayData, null, false);
            }
            // Jumps with zero duration so the list already sits on the matched entry, or on entry
            // 0, before the main view loads it.
            listController.MoveToIndexPosition(gashaIdx, 0f, true);
        }

        yield return StartCoroutine(LoadGashaMainView(gashaIdx));

        TryPlayTutorial();
    }

    public override IEnumerator OnCreate()
    {
        // Clears loading state left over from an earlier run before delegating to the Hashtable
        // overload with no parameters.
        nowLoading = false;
        lastSkipIndex = -1;
        yield return StartCoroutine(base.OnCreate());

        // 実際の処理
        yield return StartCoroutine(OnCreate(new Hashtable()));
    }

    /// <summary>
    /// A scroll stop during a load only records its index. Example: while index 1 loads, stops at 3
    /// and then 5 leave lastSkipIndex at 5, so 5 is loaded after 1 and 3 is never loaded.
    /// </summary>
    private void OnLoadGashaMainView(int index)
    {
        listController.isPullToRefresh = false;
        if (nowLoading)
        {
            lastSkipIndex = index;
            return;
        }

        nowLoading = true;
        App.SoundManager.Instance.PlaySE(App.SeId.Click);
        StartCoroutine(LoadGashaMainView(index));
    }

    private IEnumerator LoadGashaMainView(int index)
    {
        // Expiry and sale markers are hidden first so a marker from the previous entry never stays
        // on screen when the new one lacks it.
        ExpiryDate.SetActive(false);
        saleIcon.SetActive(false);

        var iGasha = listController.GetDataAtIndex<App.Model.IGasha>(index);
        if (iGasha == null)
        {
            Debug.LogErrorFormat("data does not exists at index {0}.", index);
            yield break;
        }

        // A rider popup title or sale state is only set after the view has finished loading this
        // entry.
        yield return StartCoroutine(gashaMainView.Load(iGasha));

        if (iGasha.ShowExpiry())
        {
            // 有効期間の表示　×日×時間まで
            string dateFormat = LocaleTextManager.Instance.GetText("GASHA_EXPIRY_DATE");
            ExpiryDateText.text = iGasha.GetExpiryDate().ToString(dateFormat);
            ExpiryDate.SetActive(true);
        }

        // The sale marker is shown only for pay gachas that allow pay-only draws at the stored
        // date.
        App.Model.PayGasha payGasha = iGasha as App.Model.PayGasha;
        if (payGasha != null && payGasha.CanPayOnly(lastPayGashaDate))
        {
            saleIcon.SetActive(true);
            StartSaleFlashAnimation();
        }

        nowLoading = false;
        // Clearing nowLoading first lets the pending index start its own load. That load runs
        // until its first yield before the call returns, and only then is the pending index
        // cleared.
        if (lastSkipIndex != -1)
        {
            OnLoadGashaMainView(lastSkipIndex);
            lastSkipIndex = -1;
        }
        yield break;
    }

    private void StartSaleFlashAnimation()
    {
        // Resets the flash to y -120 each time so the sweep starts over, then moves it to y 100
        // over 1 second after a 1 second delay.
        saleFlash.transform.localPosition = new Vector3(0f, -120f, 0f);
        iTween.MoveTo(saleFlash.gameObject, iTween.Hash(
                                                "y", 100f,
                                                "delay", 1f,
                                                "time", 1f,
                                                "isAnchors", true
                                            ));
    }

    public override void OnStart()
    {
        base.OnStart();
        if (IsGashaNothing)
        {
            ShowErrorNothing();
        }
    }

    private IEnumerator UpdateGashaList()
    {
        yield return StartCoroutine(service.RequestGashaList());
        var gashas = service.GashaList;
        // On a failed fetch the list, gashaCount and clickActive are all left unchanged.
        if (gashas == null || gashas.IsError)
        {
            yield break;
        }

        var iGashaList = new List<App.Model.IGasha>();
        AddIGashaList(gashas.pay_gasha_list, iGashaList);
        AddIGashaList(gashas.premium_gasha_list, iGashaList);
        AddIGashaList(gashas.free_gasha_list, iGashaList);
        AddIGashaList(gashas.box_gasha_list, iGashaList);

        // Ascending Priority: entries with priorities 30, 10 and 20 end up in the order 10, 20,
        // 30.
        iGashaList.Sort((a, b) => a.Priority - b.Priority);
        gashaCount = iGashaList.Count;

        // Other links are added after sorting and counting, so they always come last and never
        // affect IsGashaNothing.
        AddIGashaList(gashas.other_gasha_list, iGashaList);

        lastPayGashaDate = gashas.last_gasha_pay_date;
        // Copies the server date into the shared user record and notifies listeners, so other
        // screens see the same pay-only state.
        UserData.OwnUser.last_gasha_pay_only_date = lastPayGashaDate;
        UserData.NotifyChangeOwnUser();

        listController.UpdateList(iGashaList);
        clickActive = true;
    }

    /// <summary>
    /// A null source list is skipped, so a response that leaves out a category simply adds nothing.
    /// </summary>
    private void AddIGashaList<T>(List<T> inlist, List<App.Model.IGasha> outlist) where T : App.Model.IGasha
    {
        if (inlist == null)
        {
            return;
        }
        foreach (var gasha in inlist)
        {
            outlist.Add(gasha);
        }
    }

    /// <summary>
    /// Builds the popup that shows a returning draw. nextGasha is the entry to draw again, or null
    /// when no matching entry is found, and isGashaExist tells the popup whether to offer another
    /// draw.
    /// </summary>
    private void ShowGashaResult(App.View.Direction.GashaPlayData gashaPlayData, App.Model.IGasha nextGasha, bool isGashaExist)
    {
        var callback = GashaResultCloseCallback(nextGasha);

        // Box results get their own popup. Its close callback is set through OnClose instead of
        // through AddPopup.
        if (gashaPlayData.GashaRequestData.GashaType == App.Model.GashaType.Box)
        {
            gashaBoxResultPopup = ModuleFactory.CreateModule<UI.Module.Gasha.GashaBoxResultPopup>();
            gashaBoxResultPopup.SetGashaPlayData(gashaPlayData);
            gashaBoxResultPopup.SetGashaExist(isGashaExist);
            SceneManager.Instance.AddPopup(gashaBoxResultPopup, string.Empty, null, null);
            gashaBoxResultPopup.OnClose = callback;

            UserData.NotifyChangeOwnUser();
            return;
        }

        var userRiders = gashaPlayData.UserRiderList;
        // Moves the last rider to the front. Because GetGashaPlayData places a highest-rarity
        // rider last, that rider is revealed first. This changes the list obtained from
        // UserRiderList itself.
        if (userRiders.Count >= 2)
        {
            var lastIndex = userRiders.Count - 1;
            var lastUserRider = userRiders[lastIndex];
            userRiders.Remove(lastUserRider);
            userRiders.Insert(0, lastUserRider);

            // List<GashaResult> 型に変換
            var gashaResults = new List<App.Model.GashaResult>();
            foreach (var userRider in userRiders)
            {
                // Fixed slots are matched by Contains against FixedUserRiderList. Each one is
                // inserted at index 0, so fixed riders come out in reverse order: for the rotated
                // list [D,A,B,C] with C and D fixed, the results become [C,D,A,B].
                var isFixed = gashaPlayData.FixedUserRiderList != null && gashaPlayData.FixedUserRiderList.Contains(userRider);
                var gashaResult = new App.Model.GashaResult
                {
                    rider = userRider,
                    sprite = gashaPlayData.GetCardSprite(userRider.unit_id),
                    is_fixed = isFixed
                };
                // 確定枠の場合はリストの最初に入れる
                if (isFixed)
                {
                    gashaResults.Insert(0, gashaResult);
                }
                else
                {
                    gashaResults.Add(gashaResult);
                }
            }

            gashaResultPopup = ModuleFactory.CreateModule<UI.Module.Gasha.GashaResultPopup>();
            gashaResultPopup.SetGashaPlayData(gashaPlayData);
            gashaResultPopup.SetGashaExist(isGashaExist);

            Hashtable datas = new Hashtable();
            datas.Add(UI.Module.Gasha.GashaResultPopup.Keys.GashaResults, gashaResults);
            SceneManager.Instance.AddPopup(gashaResultPopup, string.Empty, callback, datas);
        }
        else
        {
            // A single rider skips the results list and opens the rider detail popup, titled with
            // that unit's name.
            var userRiderPopup = ModuleFactory.CreateModule<UI.Module.UserRiderPopup.UserRiderPopup>();
            Hashtable datas = new Hashtable();
            datas.Add(UI.Module.UserRiderPopup.UserRiderPopup.Keys.Rider, userRiders[0]);
            datas.Add(UI.Module.UserRiderPopup.UserRiderPopup.Keys.Unit, userRiders[0].unit);
            datas.Add(UI.Module.UserRiderPopup.UserRiderPopup.Keys.User, UserData.OwnUser);
            datas.Add(UI.Module.UserRiderPopup.UserRiderPopup.Keys.IsFromGashaResult, true);
            datas.Add(UI.Module.UserRiderPopup.UserRiderPopup.Keys.CanGashaAgain, isGashaExist);

            SceneManager.Instance.AddPopup(userRiderPopup, userRiders[0].unit.name, callback, datas);
        }
    }

    /// <summary>
    /// Builds the close handler for any result popup. It reads the popup's draw-again flag, goes
    /// back through OnClickGashaMainView when that flag is set, and then destroys the popup.
    /// </summary>
    private Action<UI.Module.Common.Popup.PopupBase> GashaResultCloseCallback(App.Model.IGasha gasha)
    {
        return popupBase =>
        {
            var isGashaAgain = false;
            // The locals set to null here only shadow the fields of the same names; the fields are
            // cleared in OnFinish.
            if (popupBase is UI.Module.Gasha.GashaResultPopupBase)
            {
                var gashaResultPopup = popupBase as UI.Module.Gasha.GashaResultPopupBase;
                isGashaAgain = gashaResultPopup.GashaAgain;
                gashaResultPopup = null;
            }
            else if (popupBase is UI.Module.UserRiderPopup.UserRiderPopup)
            {
                // 成長おかわり以外でも開くので誤解を招く名称だが、どっちも同じ意味なので
                var userRiderPopup = popupBase as UI.Module.UserRiderPopup.UserRiderPopup;
                isGashaAgain = userRiderPopup.GashaAgain;
                userRiderPopup = null;
            }
            if (isGashaAgain)
            {
                // Going through the normal click path means a null gasha is only logged, and the
                // click lock still applies.
                OnClickGashaMainView(gasha);
            }
            Destroy(popupBase.gameObject);
        };
    }

    /// <summary>
    /// The sign of the 1250 offset sets the slide direction: -1250 for the reverse direction and
    /// +1250 otherwise. The flag is cleared so the next entry into this screen defaults to the
    /// normal direction.
    /// </summary>
    public override IEnumerator InAnimation()
    {
        var finishPos = 0f;
        if (isReverseAnimation)
        {
            finishPos = -1250f;
        }
        else
        {
            finishPos = 1250f;
        }
        isReverseAnimation = false;
        App.SoundManager.Instance.PlaySE(App.SeId.MenuSelect);
        yield return StartCoroutine(mainWindowTweenPosition.Play(new Vector3(finishPos, 0f, 0f), 0f, new Vector2(0f, 0f), 0.5f, null));
    }

    public override IEnumerator OutAnimation()
    {
        // Leaving for a draw does not set isPlayOutAnimation, so in that case the window does not
        // slide out.
        if (!isPlayOutAnimation)
        {
            yield break;
        }

        var finishPos = -1250f;
        isReverseAnimation = false;
        isPlayOutAnimation = false;
        App.SoundManager.Instance.PlaySE(App.SeId.MenuSelect);
        yield return StartCoroutine(mainWindowTweenPosition.Play(new Vector3(0f, 0f, 0f), 0f, new Vector2(finishPos, 0f), 0.5f, null));
    }

    public override void OnFinishOutAnimation()
    {
        // Lifts the input block that may still be on when the out animation ends.
        SceneManager.Instance.SetOverlayCollider(false);
    }

    public override void OnFinish()
    {
        base.OnFinish();
        // Destroys every popup cached in a field and then clears the fields, so a later run
        // creates new ones.
        var allPopups = new UI.Module.Common.Popup.PopupBase[] { gashaResultPopup, gashaBoxResultPopup, payGashaSelectPopup, premiumGashaSelectPopup, freeGashaSelectWindow, boxGashaSelectWindow, confirmPopup, gashaBounsPopup };
        foreach (var popup in allPopups)
        {
            if (popup != null) Destroy(popup.gameObject);
        }
        gashaResultPopup = null;
        gashaBoxResultPopup = null;
        payGashaSelectPopup = null;
        premiumGashaSelectPopup = null;
        freeGashaSelectWindow = null;
        boxGashaSelectWindow = null;
        confirmPopup = null;
        gashaBounsPopup = null;
    }

    /// <summary>
    /// Returns true only for the first caller while the lock is open, and closes the lock at the
    /// same time.
    /// </summary>
    protected bool TryClick()
    {
        if (!clickActive) return false;
        clickActive = false;
        return true;
    }

    protected void UnlockClick()
    {
        clickActive = true;
    }

    private void OnClickGashaMainView(App.Model.IGasha gasha)
    {
        if (gasha == null)
        {
            Debug.LogError("selected gasha is null.");
            return;
        }
        if (!TryClick()) return;

        // Each type has its own popup. The `as` casts give null on a mismatch, which the called
        // methods log and then return from.
        switch (gasha.GetGashaType())
        {
            case App.Model.GashaType.Free:
                ShowFreeGashaConfirmPopup(gasha as App.Model.FreeGasha);
                break;
            case App.Model.GashaType.Pay:
                ShowPayGashaConfirmPopup(gasha as App.Model.PayGasha);
                break;
            case App.Model.GashaType.Box:
                ShowBoxGashaConfirmPopup(gasha as App.Model.BoxGasha);
                break;
            case App.Model.GashaType.Premium:
                ShowPremiumGashaConfirmPopup(gasha as App.Model.PremiumGasha);
                break;
            case App.Model.GashaType.Other:
                TransitionOtherGasha(gasha as App.Model.OtherGasha);
                break;
            default:
                Debug.LogError("invalid gasha type.");
                break;
        }
    }

    private void ShowPayGashaConfirmPopup(App.Model.PayGasha gasha)
    {
        if (gasha == null)
        {
            Debug.Log("pay gasha is null.");
            return;
        }

        // Confirm popups are created once and reused. Their callbacks are set again on every show.
        if (payGashaSelectPopup == null)
        {
            payGashaSelectPopup = ModuleFactory.CreateModule<UI.Module.Gasha.PayGashaSelectPopup>();
        }
        Hashtable data = new Hashtable();
        data["gasha"] = gasha;
        // The popup receives the same pay-only check that controls the sale icon.
        data["can_pay_only"] = gasha.CanPayOnly(lastPayGashaDate);

        // ポップアップが隠れ始めたときにオーバーレイのコライダーをオンにする
        payGashaSelectPopup.HideStartCallBack = OnStartHideGashaConfirmPopup;
        // Lets the popup open the shared bonus popup through GashaBounsPopup.
        payGashaSelectPopup.GashaBounsPopupCallBack = GashaBounsPopup;

        SceneManager.Instance.AddPopup(payGashaSelectPopup, gasha.title, OnSelectedGasha, data);
    }

    private void ShowPremiumGashaConfirmPopup(App.Model.PremiumGasha gasha)
    {
        if (gasha == null)
        {
            Debug.Log("premium gasha is null.");
            return;
        }

        if (premiumGashaSelectPopup == null)
        {
            premiumGashaSelectPopup = ModuleFactory.CreateModule<UI.Module.Gasha.PremiumGashaSelectPopup>();
        }
        Hashtable data = new Hashtable();
        data["gasha"] = gasha;


        // ポップアップが隠れ始めたときにオーバーレイのコライダーをオンにする
        premiumGashaSelectPopup.HideStartCallBack = OnStartHideGashaConfirmPopup;
        premiumGashaSelectPopup.GashaBounsPopupCallBack = GashaBounsPopup;

        SceneManager.Instance.AddPopup(premiumGashaSelectPopup, gasha.title, OnSelectedGasha, data);
    }

    private void ShowFreeGashaConfirmPopup(App.Model.FreeGasha gasha)
    {
        if (gasha == null)
        {
            Debug.Log("free gasha is null.");
            return;
        }

        if (freeGashaSelectWindow == null)
        {
            freeGashaSelectWindow = ModuleFactory.CreateModule<UI.Module.Gasha.FreeGashaSelectPopup>();
        }
        Hashtable data = new Hashtable();
        data["gasha"] = gasha;

        // ポップアップが隠れ始めたときにオーバーレイのコライダーをオンにする
        freeGashaSelectWindow.HideStartCallBack = OnStartHideGashaConfirmPopup;

        SceneManager.Instance.AddPopup(freeGashaSelectWindow, gasha.title, OnSelectedGasha, data);
    }

    private void ShowBoxGashaConfirmPopup(App.Model.BoxGasha gasha)
    {
        if (gasha == null)
        {
            Debug.Log("box gasha is null.");
            return;
        }

        if (boxGashaSelectWindow == null)
        {
            boxGashaSelectWindow = ModuleFactory.CreateModule<UI.Module.Gasha.BoxGashaSelectPopup>();
        }
        Hashtable data = new Hashtable();
        data["gasha"] = gasha;

        // ポップアップが隠れ始めたときにオーバーレイのコライダーをオンにする
        boxGashaSelectWindow.HideStartCallBack = OnStartHideGashaConfirmPopup;

        SceneManager.Instance.AddPopup(boxGashaSelectWindow, gasha.title, OnSelectedGasha, data);
    }

    private void TransitionOtherGasha(App.Model.OtherGasha gasha)
    {
        if (gasha == null)
        {
            Debug.Log("other gasha is null.");
            return;
        }

        // The link becomes a custom action. If it cannot be parsed, the lock is released and the
        // player stays here.
        var action = App.CustomAction.Create(gasha.link);
        if (action == null)
        {
            clickActive = true;
            Debug.LogError("invalid custom action message.");
            return;
        }

        // Out of session, the expired error reloads the list once it is closed.
        if (gasha.IsInSession())
        {
            isReverseAnimation = true;
            isPlayOutAnimation = true;
            action.Transition();
        }
        else
        {
            clickActive = true;
            ShowErrorExpired();
        }
    }

    /// <summary>
    /// Creates the bonus popup once and shows it with whatever data the select popup passes in.
    /// </summary>
    private void GashaBounsPopup(Hashtable datas)
    {
        if (gashaBounsPopup == null)
        {
            gashaBounsPopup = ModuleFactory.CreateModule<UI.Module.Gasha.GashaBounsPopup>();
        }
        SceneManager.Instance.AddPopup(gashaBounsPopup, datas, null);

        return;
    }

    // 外部購入ボタンクリック
    public void OnClickShop()
    {
        if (!TryClick()) return;

        // Sets the reverse slide in both directions for the move to the shop.
        isReverseAnimation = true;
        isPlayOutAnimation = true;
        SceneManager.Instance.NextScene(SceneLabel.Shop, true, UI.TransitionEffect.EffectType.None);
    }

    // ライダーエンブレム変換ボタンクリック
    public void OnClickExchangeReward()
    {
        if (!TryClick()) return;

        // 活性させたり変換諸々含めて有効だったらOK
        // でもボタンが活性中だから普通は有効なはず
        if (IsInSessionCollectionItemRecipe())
        {
            isReverseAnimation = true;
            isPlayOutAnimation = true;
            var param = new Hashtable();
            // Tells the emblem screen to open its collection view and to return to this gacha
            // scene.
            param.Add(RiderEmblemCreatePackage.Keys.ViewType.ToString(), App.Model.ItemRecipe.ItemRecipeType.collection.ToString());
            param.Add(RiderEmblemCreatePackage.Keys.BackLabel.ToString(), SceneLabel.Gasha);
            SceneManager.Instance.NextScene(SceneLabel.RiderEmblemCreate, true, UI.TransitionEffect.EffectType.None, param, false);
        }
        else
        {
            // Disables the button right away so the player does not retry an expired recipe.
            exchangeRewardButton.interactable = false;
            exchangeRewardButtonText.color = App.Colors.Disable;
            ShowErrorExpired();
            clickActive = true;
        }
    }

    private bool IsInSessionCollectionItemRecipe()
    {
        // True when at least one collection-type item recipe is currently in session.
        return App.Data.ItemRecipe.GetSessionList(App.Model.ItemRecipe.ItemRecipeType.collection).Any();
    }

    private void OnSelectedGasha(UI.Module.Common.Popup.PopupBase popup)
    {
        // Reads the player's choice from the shared select-popup base type. A null SelectedGasha
        // means the popup was closed without a choice.
        var gashaSelectPopup = popup as UI.Module.Gasha.GashaSelectPopupBase;
        var gasha = gashaSelectPopup.SelectedGasha;
        if (gasha == null)
        {
            // Undoes the collider and back-key block that was set when the popup started to hide.
            clickActive = true;
            ToggleOverlayColliderAndAndroidBackKeyEnabled(false);
            return;
        }
        if (!gasha.IsInSession())
        {
            clickActive = true;
            ShowErrorExpired();
            ToggleOverlayColliderAndAndroidBackKeyEnabled(false);
            return;
        }

        var gashaRequestData = new GashaRequestData();
        gashaRequestData.SelectedGasha = gasha;
        // Ticket and lump options are used only when the popup asked for them and the gacha allows
        // them. Pay-only and key type are copied as they are.
        gashaRequestData.IsTicket = gashaSelectPopup.IsUseTicket && (gasha.IsUsableTicket());
        gashaRequestData.IsLump = gashaSelectPopup.IsLump && gasha.CanLump();
        gashaRequestData.IsPayOnly = gashaSelectPopup.IsPayOnly;
        gashaRequestData.KeyType = gashaSelectPopup.GashaKeyType;
        StartCoroutine(GashaPlayRoutine(gashaRequestData));
    }

    private void OnStartHideGashaConfirmPopup()
    {
        ToggleOverlayColliderAndAndroidBackKeyEnabled(true);
    }

    /// <summary>
    /// Packs a draw response into the data the animation and result screens use. It returns null on
    /// missing riders, a missing unit, a non-box gacha in the box case or an unknown type.
    /// </summary>
    private App.View.Direction.GashaPlayData GetGashaPlayData(GashaRequestData gashaRequestData, App.Service.GashaService.ResponseGashaResult result, List<App.IReceivable> boxResults)
    {
        var gashaPlayData = new App.View.Direction.GashaPlayData();
        gashaPlayData.GashaRequestData = gashaRequestData;
        gashaPlayData.choice = result.choice;

        switch (gashaRequestData.GashaType)
        {
            case App.Model.GashaType.Free:
            case App.Model.GashaType.Pay:
            case App.Model.GashaType.Premium:
                {
                    var riders = result.result_riders;

                    // An empty rider list aborts. Next, the fixed list takes the last
                    // fixed_rider_num riders: with 10 riders and fixed_rider_num 2,
                    // Skip(8).Take(2) returns riders 8 and 9.
                    if (riders == null || riders.Count == 0)
                    {
                        Debug.LogError("rider does not exist.");
                        return null;
                    }

                    // 演出で確定が光るようにするために確定演出分のユニットを取れるようにしておく
                    gashaPlayData.FixedUserRiderList = riders.Skip(riders.Count - result.fixed_rider_num).Take(result.fixed_rider_num).ToList();

                    // アレンジしやすいように rider を一覧化
                    // その際にレアリティ順になるようにしておかないと演出で困る
                    int maxRateity = 0;
                    // Each rider is inserted at the current end of the list, or one slot before it
                    // when its rarity is below the highest seen so far. Rarities 3, 5, 4 give [3],
                    // then [3,5], then [3,4,5], which keeps a highest-rarity rider in the last
                    // slot.
                    for (int i = 0; i < result.result_riders.Count; i++)
                    {
                        App.Model.UserRider rider = result.result_riders[i];
                        App.Model.Unit unit = rider.unit;
                        if (unit == null)
                        {
                            // A rider without a unit drops the whole result, and the caller then
                            // restores input.
                            return null;
                        }
                        // 自身を挿入するのに自身が挿入された場所を起点にするのが安全
                        var index = i;
                        if (maxRateity < unit.rarity)
                        {
                            maxRateity = unit.rarity;
                        }
                        else if (maxRateity != unit.rarity)
                        {
                            --index;
                        }
                        gashaPlayData.UserRiderList.Insert(index, rider);
                    }
                }
                break;
            case App.Model.GashaType.Box:
                {
                    var boxGasha = gashaRequestData.SelectedGasha as App.Model.BoxGasha;
                    if (boxGasha == null)
                    {
                        Debug.LogError("not a box gasha.");
                        return null;
                    }
                    // Copies the box and key item IDs into the request data so the later screens
                    // have them.
                    gashaPlayData.GashaRequestData.BoxId = boxGasha.box_id;
                    gashaPlayData.GashaRequestData.GoldKeyId = boxGasha.gold_key_id;
                    gashaPlayData.GashaRequestData.SilverKeyId = boxGasha.silver_key_id;
                    gashaPlayData.GashaRequestData.BronzeKeyId = boxGasha.bronze_key_id;
                    gashaPlayData.BoxResults = boxResults;
                }
                break;
            default:
                Debug.LogError("invalid gasha type.");
                return null;
        }

        return gashaPlayData;
    }

    /// <summary>
    /// Runs a draw from start to scene change. Every failure path restores input and stays on this
    /// screen, and only success leaves for the animation scene.
    /// </summary>
    public IEnumerator GashaPlayRoutine(GashaRequestData gashaRequestData)
    {
        // ガシャやポップアップの取得結果リストなどを消す
        SceneManager.Instance.CloseGameEndPopup();

        yield return StartCoroutine(
            service.RequestGashaPurchase(
                gashaRequestData.SelectedGasha,
                gashaRequestData.IsLump,
                gashaRequestData.IsTicket,
                gashaRequestData.KeyType,
                gashaRequestData.IsPayOnly
            )
        );
        var gashaResult = service.GashaResult;
        if (gashaResult == null || gashaResult.IsError)
        {
            ToggleOverlayColliderAndAndroidBackKeyEnabled(false);
            clickActive = true;
            // When the response is an error return, the list is fetched again so expired or
            // changed entries are refreshed.
            if (gashaResult != null && gashaResult.IsErrorReturn)
            {
                yield return StartCoroutine(ReloadGashaList());
            }
            yield break;
        }

        // データベースにモデルを反映させる
        App.Receivable.Receive(gashaResult.unit_response);
        // Keeps the received box items for the box result popup. The unit and option responses are
        // only applied to local data.
        List<App.IReceivable> boxResults = App.Receivable.Receive(gashaResult.box_response);
        App.Receivable.Receive(gashaResult.option_response);

        // ガシャ回数の集計
        var gashaCost = 0;
        if (gashaRequestData.GashaType == App.Model.GashaType.Pay || gashaRequestData.GashaType == App.Model.GashaType.Premium)
        {
            // A ticket draw costs 1 and removes one ticket locally, using the ticket ID of
            // whichever type was drawn.
            if (gashaRequestData.IsTicket)
            {
                gashaCost = 1;
                var ticket = UserData.Item.FindById(gashaRequestData.GashaType == App.Model.GashaType.Pay ? (gashaRequestData.SelectedGasha as App.Model.PayGasha).ticket_id : (gashaRequestData.SelectedGasha as App.Model.PremiumGasha).ticket_id);
                ticket.Consume(1);
            }
            else
            {
                // Coin cost is the drop in the balance: 500 coins before and 200 returned gives a
                // cost of 300.
                gashaCost = UserData.OwnUser.coin - gashaResult.coin;
                UserData.OwnUser.UpdateCoins(gashaResult.coin, gashaResult.free_coin, gashaResult.pay_coin);
                UserData.NotifyChangeOwnUser();
            }
        }
        else if (gashaRequestData.GashaType == App.Model.GashaType.Free)
        {
            // Friend-point cost is worked out the same way, from the balance before and after the
            // draw.
            gashaCost = UserData.OwnUser.friend_point - gashaResult.friend_point;
            UserData.OwnUser.friend_point = gashaResult.friend_point;
            UserData.NotifyChangeOwnUser();
        }
        else if (gashaRequestData.GashaType == App.Model.GashaType.Box)
        {
            var boxGasha = gashaRequestData.SelectedGasha as App.Model.BoxGasha;
            // Infinite boxes are never used up. Otherwise the box item goes down by the number of
            // lots drawn.
            if (!boxGasha.IsInfinityBox())
            {
                var box = UserData.Item.FindById(boxGasha.box_id);
                box.Consume(gashaResult.lot_num);
            }

            // A key type that matches no case leaves key null, so no key is consumed.
            App.Model.UserItem key = null;
            switch (gashaRequestData.KeyType)
            {
                case UI.Module.Gasha.GashaKeyType.Bronze:
                    key = UserData.Item.FindById(boxGasha.bronze_key_id);
                    break;
                case UI.Module.Gasha.GashaKeyType.Silver:
                    key = UserData.Item.FindById(boxGasha.silver_key_id);
                    break;
                case UI.Module.Gasha.GashaKeyType.Gold:
                    key = UserData.Item.FindById(boxGasha.gold_key_id);
                    break;
            }
            if (key != null)
            {
                key.Consume(gashaResult.lot_num);
            }
        }

        var datas = new Hashtable();
        // GetGashaPlayData can return null on bad rider data, in which case input is restored
        // and the scene stays.
        var gashaPlayData = GetGashaPlayData(gashaRequestData, gashaResult, boxResults);
        if (gashaPlayData == null)
        {
            ToggleOverlayColliderAndAndroidBackKeyEnabled(false);
            clickActive = true;
            yield break;
        }
        // The inventory and currency changes above have already been made by this point, even when
        // play data building failed.
        gashaPlayData.GashaCost = gashaCost;
        datas.Add(GashaPlayPackage.Keys.GashaPlayData, gashaPlayData);

        if (gashaRequestData.IsPayOnly)
        {
            // Stores the local time as the pay-only date so the sale state updates before the next
            // list fetch.
            UserData.OwnUser.last_gasha_pay_only_date = AppTime.Now;
            UserData.NotifyChangeOwnUser();
        }

        // Each gacha names its own animation scene, and the play data travels there under that
        // package's key.
        SceneManager.Instance.NextScene(gashaRequestData.SelectedGasha.GetGashaAnimeScene(), true, UI.TransitionEffect.EffectType.None, datas, false);
        yield break;
    }

    private void ToggleOverlayColliderAndAndroidBackKeyEnabled(bool isColliderActive)
    {
        SceneManager.Instance.SetOverlayCollider(isColliderActive);
        // While the collider is on, the Android back key is off, and the other way round.
        androidBackKeyEnabled = !isColliderActive;
    }

    private void ShowErrorNothing()
    {
        // Closing the error goes to MyPage for an opened user and to Title otherwise.
        var isTutorial = !UserData.OwnUser.IsOpen();
        if (isTutorial)
        {
            SceneManager.Instance.SetOverlayCollider(false);
        }

        // Uses the one shared confirm popup, filled with the simple-message preset and the
        // no-gacha note.
        var confirmPopup = CreateConfirmPopup();
        Hashtable datas = UI.Module.Common.ConfirmPopup.GetPreset(UI.Module.Common.ConfirmPopup.PresetKey.SimpleMessage);
        datas[UI.Module.Common.ConfirmPopup.keys.Note] = LocaleTextManager.Instance.GetText("GASHA_ERROR_NOTHING");
        SceneManager.Instance.AddPopup(confirmPopup, LocaleTextManager.Instance.GetText("ERROR_POPUP_TITLE"), _ =>
        {
            if (!isTutorial)
            {
                SceneManager.Instance.NextScene(SceneLabel.MyPage, true, UI.TransitionEffect.EffectType.Wipe);
            }
            else
            {
                SceneManager.Instance.NextScene(SceneLabel.Title, true);
            }
        }, datas);
    }

    private void ShowErrorExpired()
    {
        var confirmPopup = CreateConfirmPopup();
        Hashtable datas = UI.Module.Common.ConfirmPopup.GetPreset(UI.Module.Common.ConfirmPopup.PresetKey.ErrorExpired);
        // Closing the expired error always fetches the gacha list again.
        SceneManager.Instance.AddPopup(confirmPopup, LocaleTextManager.Instance.GetText("ERROR_POPUP_TITLE"), p =>
        {
            StartCoroutine(ReloadGashaList());
        }, datas);
    }

    private IEnumerator ReloadGashaList()
    {
        yield return StartCoroutine(UpdateGashaList());
        // After the fetch, an empty list hides the main window and shows the no-gacha error;
        // otherwise the first entry is loaded.
        if (IsGashaNothing)
        {
            mainWindowTweenPosition.gameObject.SetActive(false);
            ShowErrorNothing();
        }
        else
        {
            yield return StartCoroutine(LoadGashaMainView(0));
        }
    }

    /// <summary>
    /// Creates the confirm popup once and shares it among all error messages.
    /// </summary>
    private UI.Module.Common.ConfirmPopup CreateConfirmPopup()
    {
        if (confirmPopup == null)
        {
            confirmPopup = ModuleFactory.CreateModule<UI.Module.Common.ConfirmPopup>();
        }
        return confirmPopup;
    }

    // カードラインナップボタンクリック
    public void OnClickCardLineup()
    {
        if (!TryClick()) return;
        // The lock stays closed while the web view is open and is released in its close callback.
        SceneManager.Instance.ShowWebviewRelativeUrl("webview/gasha/lineup", () =>
        {
            UnlockClick();
        });
    }

    // 法に基づく掲載ボタンクリック
    public void OnClickTokusho()
    {
        if (!TryClick()) return;
        SceneManager.Instance.ShowWebviewRelativeUrl("webview/law/tokusho", () =>
        {
            UnlockClick();
        });
    }

    protected void TryPlayTutorial()
    {
        // The tutorial runs only for users not yet past IsOpen.
        if (UserData.OwnUser.IsOpen()) return;
        StartCoroutine(TryPlayInitTutorialGashaLot());
    }

    protected IEnumerator TryPlayInitTutorialGashaLot()
    {
        // コースト中の操作や画面遷移を禁止
        SceneManager.Instance.SetOverlayCollider(true);
        // Lets navigation commands call back into this screen, for example to open the pay confirm
        // popup.
        TutorialManager.Instance.onNavigationCallback = onNavigationCallback;
        yield return StartCoroutine(TutorialManager.Instance.PlayNavigation(TutorialManager.NavigationId.InitGasha, false));

        // After navigation the pay popup must already exist, because the one-pull button is
        // pressed on it by name.
        TutorialManager.Instance.ClearNavigationExtraCommandMethod();
        if (payGashaSelectPopup == null)
        {
            Debug.LogError("popup not found");
            yield break;
        }
        payGashaSelectPopup.SendMessage("OnClickOneGashaButton"); // 10連は指摘されたらいけないので1連を強制クリック
    }

    // 途中のコマンドから呼ばれる
    protected IEnumerator onNavigationCallback(string key)
    {
        // Opens the pay confirm popup for list entry 0 without taking the click lock, and waits
        // until it is showing before handing control back to the navigation.
        if (key == "showGashaConfirmPopup")
        {
            App.Model.PayGasha gasha = listController.GetDataAtIndex<App.Model.PayGasha>(0);
            ShowPayGashaConfirmPopup(gasha);
            yield return new WaitUntil(() => payGashaSelectPopup != null && payGashaSelectPopup.IsShow);
        }

        yield break;
    }
}
