/*
 * Shows a shop screen that loads the user's shop entries from a service, filters them by the
 * selected tab and by whether this is the guild shop, sorts them by priority and shows them in a
 * scroll list. Selecting an entry opens one of three popups by entry kind. A choice entry first
 * opens a unit picker, and the picked unit is stored on the remembered entry before the normal
 * purchase confirm opens. Popups are created on first use, reused and destroyed in OnFinish.
 * Closing a result popup reloads the list and restores the scroll position saved at selection
 * time, and closing an error popup also reloads the list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UI.Module.Common;
using UI.Module.Common.Header;
using UI.Module.Common.Popup;
using UI.Module.Common.Window;
using UI.Module.Shop;
using UnityEngine;
using UnityEngine.UI;

public class ShopPackage : PackageBase
{
    /// <summary>
    /// Shop tab
    /// </summary>
    protected enum Tabs
    {
        /// <summary>
        /// コイン
        /// </summary>
        Coin = 1,
        /// <summary>
        /// その他
        /// </summary>
        Other
    }

	/// <summary>
	/// タイトル
	/// </summary>
    [SerializeField]
    private Text titleText;

    /// <summary>
    /// タブボタン
    /// </summary>
    [SerializeField]
    private TabButtonController tabButtonController;

    /// <summary>
    /// スクロールリスト
    /// </summary>
    [SerializeField]
    private ScrollListController scrollListController;

    /// <summary>
    /// Drives the slide of the main window in InAnimation and OutAnimation.
    /// </summary>
    [SerializeField]
    private TweenPosition mainWindowTweenPosition;

    /// <summary>
    /// Each popup is created by ModuleFactory the first time it is needed and then reused; OnFinish
    /// destroys every one that exists and clears its field.
    /// </summary>
    private ShopPurchaseConfirmPopup shopPurchaseConfirmPopup = null;
    private ShopPurchaseResultPopup shopPurchaseResultPopup = null;
    private ShopStartDashUnitPopup startDashUnitPopup = null;
    private ShopBgmConfirmPopup shopBgmConfirmPopup = null;
    private UI.Module.Common.ConfirmPopup confirmPopup = null;

    /// <summary>
    /// The choice entry and its list node are remembered here because the unit picker reports its
    /// selection later, through OnSelectStartDashPopup, which needs both to open the purchase
    /// confirm.
    /// </summary>
    private App.Model.UserShop startDashShopData;
    private ShopItemListNode startDashNode;
    /// <summary>
    /// Set in OnCreate; it chooses the list request sent to the service, the tab filters in
    /// UpdateShopList and the title keys in UpdateShopTitle.
    /// </summary>
    private bool isGuildShop;
    /// <summary>
    /// When null, the return button goes to the Gasha scene instead.
    /// </summary>
    private SceneTransitionData returnScene;
    /// <summary>
    /// Holds the last successful response; a failed load leaves it as it was.
    /// </summary>
    private List<App.Model.UserShop> userShopList;
    /// <summary>
    /// Tab whose filter UpdateShopList applies; changed by OnChangeTab.
    /// </summary>
    private Tabs selectedTab;

    /// <summary>
    /// Replaced from the response on each successful LoadUserShop.
    /// </summary>
    [HideInInspector]
    public List<App.Model.GuildAbility> guildAbilityList;

    protected App.Service.ShopService shopService = new App.Service.ShopService();

    /// <summary>
    /// パッケージ作成
    /// </summary>
    /// <returns>The create.</returns>
    public override IEnumerator OnCreate()
    {
        yield return base.OnCreate();
        // The empty table makes isGuildShop false and returnScene null, so this path opens the
        // normal shop and returns to Gasha.
        yield return this.OnCreate(new Hashtable());
    }

    /// <summary>
    /// パッケージ作成時処理
    /// </summary>
    /// <returns>The on create.</returns>
    /// <param name="datas">Datas.</param>
    public override IEnumerator OnCreate(Hashtable datas)
    {
        yield return base.OnCreate(datas);

        // IsGuildShop is looked up by the enum's string name and cast to bool; a missing key gives
        // false.
        this.isGuildShop = datas.Contains(Keys.IsGuildShop.ToString()) &&
                            (bool)datas[Keys.IsGuildShop.ToString()];

        // ReturnScene is looked up by the enum value itself, not its name, so callers must use
        // that key form; a value of another type becomes null through "as".
        if (datas.Contains(Keys.ReturnScene))
        {
            returnScene = datas[Keys.ReturnScene] as SceneTransitionData;
        }

        // ヘッダー
        Singleton<SceneManager>.Instance.SetHeaderMenuButton(
            Singleton<GameManager>.Instance.LocaleTextManager.GetText("RETURN"),
            new UnityEngine.Events.UnityAction(OnClickReturnButton)
        );
        // The header gets a return button that calls OnClickReturnButton and is switched to its
        // minimum form.
        Singleton<SceneManager>.Instance.ChangeFormHeaderMenu(HeaderMenuModule.FormType.Minimum);

        // 初期化
        this.scrollListController.Initialize();
        // Every tap on a list node goes through OnSelectShopItem.
        this.scrollListController.onSelectNode = this.OnSelectShopItem;

        this.tabButtonController.Initialize();
        this.tabButtonController.OnChangeSelect = OnChangeTab;
        // The default button number is cast straight to Tabs, so buttons are numbered to match: 1
        // is Coin, 2 is Other.
        this.selectedTab = (Tabs) this.tabButtonController.defaultButtonNumber;

        // The title depends only on isGuildShop, so it can be set before any data loads.
        this.UpdateShopTitle();

        // Links the scroll list to the tab controller so StoreScrollPosition and
        // RestoreScrollPosition have a list to act on.
        this.tabButtonController.InitScrollPosStack(this.scrollListController);

        // OnCreate finishes only after the first list request completes.
        yield return StartCoroutine(LoadUserShop());
    }

    public override IEnumerator InAnimation()
    {
        // Passes 1250 on x as the first position argument and zero as the second; OutAnimation
        // swaps them, so the two calls move the window in opposite directions over the same span.
        yield return StartCoroutine(this.mainWindowTweenPosition.Play(
            new Vector3(1250f, 0f, 0f),
            0f,
            new Vector2(0, 0),
            0.5f,
            null
        ));
    }

    public override IEnumerator OutAnimation()
    {
        yield return StartCoroutine(this.mainWindowTweenPosition.Play(
            new Vector3(0f, 0f, 0f),
            0f,
            new Vector2(1250f, 0),
            0.5f,
            null
        ));
    }

    /// <summary>
    /// 終了処理.
    /// </summary>
    public override void OnFinish()
    {
        // Base cleanup runs first, then each cached popup is destroyed.
        base.OnFinish();

        if (this.shopPurchaseConfirmPopup != null)
        {
            Destroy(this.shopPurchaseConfirmPopup.gameObject);
            this.shopPurchaseConfirmPopup = null;
        }

        if (this.startDashUnitPopup != null)
        {
            Destroy(this.startDashUnitPopup.gameObject);
            this.startDashUnitPopup = null;
        }

        if (this.shopPurchaseResultPopup != null)
        {
            Destroy(this.shopPurchaseResultPopup.gameObject);
            this.shopPurchaseResultPopup = null;
        }

        if (this.confirmPopup != null)
        {
            Destroy(this.confirmPopup.gameObject);
            this.confirmPopup = null;
        }

        if (this.shopBgmConfirmPopup != null)
        {
            Destroy(this.shopBgmConfirmPopup.gameObject);
            this.shopBgmConfirmPopup = null;
        }
    }

    /// <summary>
    /// 課金処理の起動
    /// </summary>
    public void ShowPaymentPopup()
    {
        // The payment coroutine runs on this component, so it stops if this object is deactivated
        // or destroyed.
        StartCoroutine(Singleton<IAPManager>.Instance.StartPayment());
    }

    /// <summary>
    /// HashのキーIDの定義
    /// </summary>
    public enum Keys
    {
        IsGuildShop,
        ReturnScene,
    }

    /// <summary>
    /// 購入期限切れポップアップ表示
    /// </summary>
    public void ShowErrorExpired()
    {
        // Closing this popup reloads the shop list through ShowErrorPopup.
        var data = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.ErrorExpired);
        ShowErrorPopup(data);
    }

    /// <summary>
    /// ギルドアビリティ交換失敗時
    /// </summary>
    public void ShowErrorGuildAbility()
    {
        var data = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
        // The simple message preset gets the localized guild ability error as its note.
        data.Add(ConfirmPopup.keys.Note, Singleton<LocaleTextManager>.Instance.GetText("SHOP_GUILD_ABILITY_EXTEND_ERROR"));
        ShowErrorPopup(data);
    }

    /// <summary>
    /// エラーポップアップ表示
    /// </summary>
    /// <param name="datas"></param>
    private void ShowErrorPopup(Hashtable datas)
    {
        // One confirm popup is shared by all error messages.
        if (this.confirmPopup == null)
        {
            this.confirmPopup = ModuleFactory.CreateModule<UI.Module.Common.ConfirmPopup>()
                as UI.Module.Common.ConfirmPopup;
        }

        var sceneManager = Singleton<SceneManager>.Instance;
        sceneManager.AddPopup(this.confirmPopup, Singleton<LocaleTextManager>.Instance.GetText("ERROR"),
            (popup) =>
            {
                // Closing the error reloads the list so entries reflect the server's current
                // state.
                StartCoroutine(LoadUserShop());
            }, datas);
    }

    /// <summary>
    /// 結果ポップアップ表示
    /// </summary>
    /// <param name="userShop"></param>
    public void ShowResultPopup(App.Model.UserShop userShop)
    {
        // An open unit picker is closed first so the result does not appear on top of it.
        if (this.startDashUnitPopup != null &&
            this.startDashUnitPopup.IsShow)
        {
            this.startDashUnitPopup.OnClickClose();
        }

        if (this.shopPurchaseResultPopup == null)
        {
            this.shopPurchaseResultPopup = ModuleFactory.CreateModule<UI.Module.Shop.ShopPurchaseResultPopup>()
                as UI.Module.Shop.ShopPurchaseResultPopup;
        }

        var purchaseData = new Hashtable();
        // The result popup reads its entry under "UserShopItem", while the confirm popups use
        // "UserShop".
        purchaseData["UserShopItem"] = userShop;
        // Closing the result reloads the list and restores the stored scroll position.
        Singleton<SceneManager>.Instance.AddPopup(this.shopPurchaseResultPopup, purchaseData, this.OnClosePurchaseResultPopup);
    }

    /// <summary>
    /// 戻りボタン押下
    /// </summary>
    public void OnClickReturnButton()
    {
        Singleton<GameManager>.Instance.SoundManager.PlaySE(App.SeId.CancelOrBack);

        // A caller-supplied return target wins; otherwise the Gasha scene opens with its reverse
        // animation flag set.
        if (returnScene != null)
        {
            Singleton<SceneManager>.Instance.NextScene(returnScene.label, true, returnScene.effect, returnScene.datas);
        }
        else
        {
            var datas = new Hashtable();
            datas.Add(GashaPackage.Keys.IsReverseAnimation, true);
            Singleton<SceneManager>.Instance.NextScene(SceneLabel.Gasha, true, UI.TransitionEffect.EffectType.None, datas);
        }
    }

    /// <summary>
    /// 選択時のイベントリスナー
    /// </summary>
    /// <param name="index"></param>
    /// <param name="data"></param>
    private void OnSelectShopItem(int index, object data, ScrollListNode node)
    {
        // Taps during a scene transition are ignored.
        if (Singleton<SceneManager>.Instance.IsSceneChanging)
        {
            return;
        }

        // The position is saved here so LoadUserShopAfterRestoreScrollPosition can return to it
        // after the list is rebuilt.
        this.tabButtonController.StoreScrollPosition();

        var shop = data as App.Model.UserShop;
        var shopNode = node as ShopItemListNode;

        // Choice is checked first, then BGM; anything else takes the normal purchase confirm.
        if (shop.IsChoiceShop())
        {
            this.ShowStartDashUnitListPopup(shop, shopNode);
        }
        else if(shop.IsBgmShop())
        {
            this.ShowBgmPurchaseConfirmPopup(shop, shopNode);
        }
        else
        {
            this.ShowPurchaseConfirmPopup(shop, shopNode);
        }
    }

    /// <summary>
    /// 購入ポップアップ表示
    /// </summary>
    private void ShowPurchaseConfirmPopup(App.Model.UserShop data, ShopItemListNode node)
    {
        if (this.shopPurchaseConfirmPopup == null)
        {
            this.shopPurchaseConfirmPopup = ModuleFactory.CreateModule<ShopPurchaseConfirmPopup>()
                as ShopPurchaseConfirmPopup;
            // Gives the popup a reference back to this package.
            this.shopPurchaseConfirmPopup.shopPackage = this;
        }

        var hashtable = new Hashtable();
        hashtable["UserShop"] = data;
        // Status text and purchasability come from the node's current display state, not from the
        // entry.
        hashtable["PurchaseStatusText"] = node.purchaseStatusText;
        hashtable["PurchaseAvailable"] = node.canPurchase;
        Singleton<SceneManager>.Instance.AddPopup(this.shopPurchaseConfirmPopup, hashtable);
    }

    /// <summary>
    /// BGM購入確認ポップアップ表示
    /// </summary>
    private void ShowBgmPurchaseConfirmPopup(App.Model.UserShop data, ShopItemListNode node)
    {
        if (this.shopBgmConfirmPopup == null)
        {
            this.shopBgmConfirmPopup =
                ModuleFactory.CreateModule<ShopBgmConfirmPopup>() as ShopBgmConfirmPopup;
            this.shopBgmConfirmPopup.shopPackage = this;
        }

        Hashtable hashtable = new Hashtable();
        hashtable["UserShop"] = data;
        hashtable["PurchaseStatusText"] = node.purchaseStatusText;
        hashtable["PurchaseAvailable"] = node.canPurchase;
        Singleton<SceneManager>.Instance.AddPopup(this.shopBgmConfirmPopup, hashtable);
    }

    /// <summary>
    /// 開始ダッシュユニット選択ポップアップ表示
    /// </summary>
    private void ShowStartDashUnitListPopup(App.Model.UserShop data, ShopItemListNode node)
    {
        // Stored before the picker opens, and replaced on each choice selection.
        this.startDashShopData = data;
        this.startDashNode = node;
        if (this.startDashUnitPopup == null)
        {
            this.startDashUnitPopup = ModuleFactory.CreateModule<ShopStartDashUnitPopup>()
                as ShopStartDashUnitPopup;
            // The selection callback is set only once, when the picker is first created.
            this.startDashUnitPopup.onSelectUnit = this.OnSelectStartDashPopup;
        }

        var sceneManager = Singleton<SceneManager>.Instance;
        sceneManager.AddPopup(this.startDashUnitPopup, string.Empty);
    }

    /// <summary>
    /// 開始ダッシュユニットポップアップ選択時
    /// </summary>
    /// <param name="unit">Unit</param>
    private void OnSelectStartDashPopup(App.Model.Unit unit)
    {
        // Guards against a unit selection arriving with no remembered entry.
        if (this.startDashShopData == null || this.startDashNode == null)
        {
            UnityEngine.Debug.LogError("data or node is null");
            return;
        }
        // The chosen unit is set on the entry, then the same confirm used for normal entries opens
        // with the remembered node.
        this.startDashShopData.SelectStartDashUnit(unit);
        this.ShowPurchaseConfirmPopup(this.startDashShopData, this.startDashNode);
    }

    /// <summary>
    /// Called when [close purchase result popup].
    /// </summary>
    private void OnClosePurchaseResultPopup(PopupBase popupBase)
    {
        StartCoroutine(this.LoadUserShopAfterRestoreScrollPosition());
    }

    /// <summary>
    /// スクロールポジションを保持し復帰
    /// </summary>
    /// <returns></returns>
    public IEnumerator LoadUserShopAfterRestoreScrollPosition()
    {
        // The restore waits for the reload, because rebuilding the list would otherwise override
        // the restored position.
        yield return StartCoroutine(this.LoadUserShop());
        this.tabButtonController.RestoreScrollPosition();
    }

    /// <summary>
    /// ショップ一覧読み込み
    /// </summary>
    public IEnumerator LoadUserShop()
    {
        yield return StartCoroutine(shopService.RequestShopList(this.isGuildShop));

        var responseShopList = shopService.ReponseShopList;

        // On no response or an error the method stops, leaving userShopList, guildAbilityList and
        // the shown list unchanged.
        if (responseShopList == null || responseShopList.IsError)
        {
            yield break;
        }

        this.userShopList = responseShopList.shop_list;
        this.guildAbilityList = responseShopList.guild_abilities;

        this.UpdateShopList();
    }

    /// <summary>
    /// タブ変更
    /// </summary>
    /// <param name="lastTab"></param>
    /// <param name="currentTab"></param>
    private void OnChangeTab(int lastTab, int currentTab)
    {
        // The tab number is cast to Tabs and the cached list is filtered again without a new
        // request.
        this.selectedTab = (Tabs) currentTab;
        this.UpdateShopList();
    }

    /// <summary>
    /// リスト更新
    /// </summary>
    private void UpdateShopList()
    {
        List<App.Model.UserShop> dataList;
        // Filters: guild Coin keeps coin entries and guild Other keeps friend point entries;
        // normal Coin keeps coin and choice entries, plus start dash entries only while the user
        // is in start dash; normal Other keeps medal entries.
        if (this.isGuildShop)
        {
            if (this.selectedTab == Tabs.Coin)
            {
                dataList = this.userShopList.Where(m => m.IsCoin()).ToList();
            }
            else
            {
                dataList = this.userShopList.Where(m => m.IsUseFriendPoint()).ToList();
            }
        }
        else if (this.selectedTab == Tabs.Coin)
        {
            // The start dash state is read once before filtering, not per entry.
            var isInStartDash = UserData.OwnUser.IsInStartdash();
            dataList = this.userShopList.Where(
                m => (isInStartDash && m.IsStartdash()) || m.IsChoice() || m.IsCoin()).ToList();
        }
        else
        {
            dataList = this.userShopList.Where(m => m.IsMedal()).ToList();
        }

        // Sorts by ascending priority: for priorities 3 and 1, 3 - 1 = 2 is positive, so the entry
        // with priority 1 comes first; equal priorities may come out in any order.
        dataList.Sort((a, b) =>
        {
            return a.priority - b.priority;
        });

        this.scrollListController.UpdateList(dataList);
    }

    /// <summary>
    /// タイトルテキスト更新
    /// </summary>
    private void UpdateShopTitle()
    {
        // These default keys are replaced by the guild keys when isGuildShop is set.
        var titleText = "SHOP";
        var shopSubtitleText = "MEDAL";

        if (this.isGuildShop)
        {
            titleText = "SHOP_TITLE_GUILD";
            shopSubtitleText = "FRIENDPOINT";
        }

        this.titleText.text = Singleton<LocaleTextManager>.Instance.GetText(titleText);
        // Only the Other tab's label changes between shops; the Coin tab keeps its own label.
        this.tabButtonController.SetTitleText((int)Tabs.Other,
            Singleton<LocaleTextManager>.Instance.GetText(shopSubtitleText));
    }
}
