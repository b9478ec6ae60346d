/*
 * Runs the scene for creating and enhancing emblems and for creating or exchanging items. In
 * collection view only the item module is shown, as an exchange screen; otherwise a tab bar
 * switches between the emblem create, emblem enhance and item create modules. A module asks for a
 * result effect through OnPlayEffect. That call blocks input, then PlayEffectRoutine swaps the
 * matching icons into the SpriteStudio animation's texture slots, plays it, and WaitEffectStop
 * restores input and BGM once the animation stops. The shared fields isSkipDisabled,
 * captchaTexture and androidBackKeyEnabled tie these steps and the skip button together. After
 * base creation, a first-time tutorial may drive the emblem create module through navigation
 * callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UI.Module.Common;
using UI.Module.Common.Header;
using UI.Module.Common.Window;
using App.Util;
using UI.Module.Emblem;

public class RiderEmblemCreatePackage : PackageBase
{
    /// <summary>
    /// Each name is turned into a Hashtable key through ToString() when scene parameters are read.
    /// </summary>
    public enum Keys
    {
        ViewType,
        BackLabel,
        BackAreaId
    }

    /// <summary>
    /// Index 0 serves both as the effect index for emblem creation and as the list entry picked
    /// automatically during the tutorial.
    /// </summary>
    public const int TutorialCreateEmblemIndex = 0;

    [SerializeField]
    private Text titleText;
    [SerializeField]
    private TweenPosition mainWindowTweenPosition;
    [SerializeField]
    private EmblemCreateModule emblemCreateModule;
    [SerializeField]
    private EmblemEnhanceModule emblemEnhanceModule;
    [SerializeField]
    private ItemCreateModule itemCreateModule;
    [SerializeField]
    private Button filterButton;
    [SerializeField]
    private TabButtonController tabButtonController;
    [SerializeField]
    private GameObject itemExchangeLabel;
    [SerializeField]
    private Graphic spriteStudioRoot;
    [SerializeField]
    private Button skipButton;
    [SerializeField]
    private Sprite closeSprite;

    private App.EmblemCreateBatchAssetLoader assetLoader;
    private Script_SpriteStudio_Root ssRootScript;
    /// <summary>
    /// Created on the first effect and reused for every later one; destroyed in OnFinish.
    /// </summary>
    private App.CaptchaTexture captchaTexture;
    /// <summary>
    /// True from the start of OnPlayEffect until the animation has begun, so the skip button cannot
    /// stop an effect whose textures are still being replaced.
    /// </summary>
    private bool isSkipDisabled;
    /// <summary>
    /// Scene parameters are kept here; this stays null when the package is created without any.
    /// </summary>
    private Hashtable paramsCache;

    /// <summary>
    /// A null argument leaves any earlier cache in place rather than clearing it.
    /// </summary>
    public override IEnumerator OnCreate(Hashtable sceneParams)
    {
        if (sceneParams != null)
        {
            paramsCache = sceneParams;
        }
        yield return OnCreate();
    }

    /// <summary>
    /// Callbacks and the recipe type are set before any module is shown, and the effect object is
    /// built before base.OnCreate; the tutorial starts only after base creation has finished.
    /// </summary>
    public override IEnumerator OnCreate()
    {
        string headerTextKey;
        if (IsViewTypeCollection())
        {
            headerTextKey = "RETURN";
        }
        else
        {
            headerTextKey = "HEADER_BUTTON_RIDER";
        }
        SceneManager.Instance.SetHeaderMenuButton(LocaleTextManager.Instance.GetText(headerTextKey), OnClickReturnButton);
        SceneManager.Instance.ChangeFormHeaderMenu(HeaderMenuModule.FormType.Minimum);

        assetLoader = ResourceManager.Instance.GetAssetLoader<App.EmblemCreateBatchAssetLoader>();

        App.SoundManager.Instance.PlayBGM(assetLoader.assets.BgmDefault, "BGM0004");

        filterButton.onClick.AddListener(OnClickFilter);

        skipButton.onClick.AddListener(OnSkipEffect);

        // The recipe type must be set before ShowItemCreateModule calls Initialize below.
        if (IsViewTypeCollection())
        {
            itemCreateModule.SetRecipeType(App.Model.ItemRecipe.ItemRecipeType.collection);
        }

        emblemCreateModule.onPlayEffect = OnPlayEffect;
        emblemCreateModule.onFinish = OnEmblemProcessFinish;
        emblemEnhanceModule.onPlayEffect = OnPlayEffect;
        emblemEnhanceModule.onFinish = OnEmblemProcessFinish;
        // Only outside collection view does the item module get an effect callback; its finish
        // callback is set in both views.
        if (!IsViewTypeCollection())
        {
            itemCreateModule.onPlayEffect = OnPlayEffect;
        }
        itemCreateModule.onFinish = OnEmblemProcessFinish;
        // In collection view the tabs are hidden, so OnChangeSelect can never switch away from the
        // item module.
        if (IsViewTypeCollection())
        {
            ShowItemCreateModule();

            tabButtonController.gameObject.SetActive(false);

            itemExchangeLabel.SetActive(true);
        }
        else
        {
            ShowEmblemCreateModule();

            tabButtonController.Initialize();
            tabButtonController.OnChangeSelect = OnChangeSelect;
        }

        // The effect layer lets taps pass through until an effect plays; OnPlayEffect turns this
        // on and WaitEffectStop turns it off.
        spriteStudioRoot.raycastTarget = false;
        GameObject go = (GameObject)UnityEngine.Object.Instantiate(assetLoader.assets.skillPrefab);
        addObject(go, "Skill", spriteStudioRoot.transform);
        ssRootScript = Library_SpriteStudio.Utility.Parts.RootGetChild(go);
        // The animation is kept stopped and hidden until PlayEffectRoutine starts it.
        ssRootScript.FlagAnimationStopInitial = true;
        ssRootScript.gameObject.SetActive(false);

        yield return StartCoroutine(base.OnCreate());

        // Not awaited, so OnCreate completes while the tutorial check runs.
        StartCoroutine(TryPlayFuncTutorialNavigation());
    }

    protected bool IsViewTypeCollection()
    {
        // The comparison ignores case, so a ViewType of "Collection" or "COLLECTION" both match;
        // missing params or a missing key give false.
        return paramsCache!=null && paramsCache.ContainsKey(Keys.ViewType.ToString()) && paramsCache[Keys.ViewType.ToString()].ToString().ToLower() == App.Model.ItemRecipe.ItemRecipeType.collection.ToString().ToLower();
    }

    void OnEmblemProcessFinish()
    {
        // Re-enables the back key after OnPlayEffect disabled it for a module process.
        androidBackKeyEnabled = true;
    }

    public override void OnFinish()
	{
        base.OnFinish();
        emblemCreateModule.DestroyPopup();
        emblemEnhanceModule.DestroyPopup();
        itemCreateModule.DestroyPopup();
        if (captchaTexture != null)
        {
            UnityEngine.Object.Destroy(captchaTexture.gameObject);
        }
	}

    /// <summary>
    /// Callers hide the other modules; the Show helpers only set the title and initialize and show
    /// their own module.
    /// </summary>
    void ShowEmblemCreateModule()
    {
        UpdateTitle("EMBLEM_CREATE");
        emblemCreateModule.gameObject.SetActive(true);
        emblemCreateModule.Initialize();
        emblemCreateModule.Show();
    }

    void ShowEmblemEnhanseModule()
    {
        UpdateTitle("EMBLEM_ENHANCE");
        emblemEnhanceModule.gameObject.SetActive(true);
        emblemEnhanceModule.Initialize();
        emblemEnhanceModule.Show();
    }

    void ShowItemCreateModule()
    {
        // The same module is titled as an exchange in collection view and as creation otherwise.
        string key = IsViewTypeCollection() ? "ITEM_EXCHANGE" : "ITEM_CREATE";
        UpdateTitle(key);
        itemCreateModule.gameObject.SetActive(true);
        itemCreateModule.Initialize();
        itemCreateModule.Show();
    }

    void UpdateTitle(string key)
    {
        titleText.text = LocaleTextManager.Instance.GetText(key);
    }

    void OnClickReturnButton()
    {
        // With no tween assigned, the button does nothing at all, not even the cancel sound.
        if (mainWindowTweenPosition == null)
        {
            return;
        }

        App.SoundManager.Instance.PlaySE(App.SeId.CancelOrBack);

        if (!IsViewTypeCollection())
        {
            SceneManager.Instance.NextScene(SceneLabel.Rider, true, UI.TransitionEffect.EffectType.Wipe);
        }
        else
        {
            // MyPage is the fallback when no BackLabel was passed.
            SceneLabel backScene = SceneLabel.MyPage;
            Hashtable param = null;
            if (paramsCache != null)
            {
                if (paramsCache.ContainsKey(Keys.BackLabel.ToString()))
                {
                    // Enum.Parse throws if the stored label is not a SceneLabel name.
                    backScene = (SceneLabel)Enum.Parse(typeof(SceneLabel), paramsCache[Keys.BackLabel.ToString()].ToString());
                    if (backScene == SceneLabel.QuestSelect)
                    {
                        // An area id is forwarded only when returning to QuestSelect. For example,
                        // BackLabel "QuestSelect" with BackAreaId 12 passes AreaId "12".
                        if (paramsCache.ContainsKey(Keys.BackAreaId.ToString()))
                        {
                            param = new Hashtable();
                            param.Add(QuestSelectPackage.Keys.AreaId.ToString(), paramsCache[Keys.BackAreaId.ToString()].ToString());
                        }
                    }
                }
            }
            SceneManager.Instance.NextScene(backScene, true, UI.TransitionEffect.EffectType.Wipe, param);
        }
    }

    /// <summary>
    /// The filter request goes to whichever module is active, checked in this order.
    /// </summary>
    void OnClickFilter()
    {
        if (emblemCreateModule.gameObject.activeSelf)
        {
            emblemCreateModule.FilterPopup();
        }
        else if (emblemEnhanceModule.gameObject.activeSelf)
        {
            emblemEnhanceModule.FilterPopup();
        }
        else if (itemCreateModule.gameObject.activeSelf)
        {
            itemCreateModule.FilterPopup();
        }
    }

    /// <summary>
    /// Tabs are numbered 1 to 3: create, enhance, item. The other two modules are hidden before the
    /// chosen one is shown, and any other number is only logged.
    /// </summary>
    void OnChangeSelect(int lastTab, int currentTab)
    {
        switch (currentTab)
        {
            case 1:
                emblemEnhanceModule.gameObject.SetActive(false);
                itemCreateModule.gameObject.SetActive(false);
                ShowEmblemCreateModule();
                break;
            case 2:
                emblemCreateModule.gameObject.SetActive(false);
                itemCreateModule.gameObject.SetActive(false);
                ShowEmblemEnhanseModule();
                break;
            case 3:
                emblemCreateModule.gameObject.SetActive(false);
                emblemEnhanceModule.gameObject.SetActive(false);
                ShowItemCreateModule();
                break;
            default:
                Debug.LogErrorFormat("invalid tab id:{0}", currentTab);
                break;
        }
    }

    /// <summary>
    /// Blocks taps under the effect layer, the header and footer buttons and the back key, then
    /// starts the routine without waiting for it.
    /// </summary>
    void OnPlayEffect(int index, App.Model.ModelBase model, System.Action onFinish)
    {
        spriteStudioRoot.raycastTarget = true;
        SceneManager.Instance.SetActiveHeaderFooterButtons(false);
        androidBackKeyEnabled = false;

        if (captchaTexture == null)
        {
            captchaTexture = App.CaptchaTexture.Create();
        }

        isSkipDisabled = true;

        StartCoroutine(PlayEffectRoutine(index, model, onFinish));
    }

    /// <summary>
    /// Index 0 is emblem create, 1 is item create and 2 is emblem enhance. BGM changes only after
    /// the textures are in place.
    /// </summary>
    IEnumerator PlayEffectRoutine(int index, App.Model.ModelBase model, System.Action onFinish)
    {
        switch (index)
        {
            case RiderEmblemCreatePackage.TutorialCreateEmblemIndex:
                yield return StartCoroutine(ReplaceEffectTexture(model as App.Model.EmblemCreate));
                App.SoundManager.Instance.PlayBGM(assetLoader.assets.BgmCreate);
                break;
            case 1:
                App.Model.ItemCreate itemCreate = model as App.Model.ItemCreate;
                yield return StartCoroutine(ReplaceEffectTexture(itemCreate));
                App.SoundManager.Instance.PlayBGM(assetLoader.assets.BgmCreate);
                // An item recipe that yields an emblem plays emblem animation 0. For example,
                // index 1 with IsEmblem() true plays animation 0.
                if (itemCreate.recipe.IsEmblem())
                {
                    index = 0;
                }
                break;
            case 2:
                yield return StartCoroutine(ReplaceEffectTexture(model as App.Model.EmblemEnhance));
                App.SoundManager.Instance.PlayBGM(assetLoader.assets.BgmEnhance);
                break;
            default:
                Debug.LogError("index out of range.");
                yield break;
        }

        ssRootScript.gameObject.SetActive(true);
        ssRootScript.AnimationPlay(index, 1, -1, 0f, Script_SpriteStudio_Root.PlayStyle.NO_CHANGE, string.Empty, int.MinValue, string.Empty, int.MaxValue);

        // Skip becomes possible only once the animation is running.
        isSkipDisabled = false;

        StartCoroutine(WaitEffectStop(onFinish));
    }

    /// <summary>
    /// Only stops and hides the animation and re-enables the back key; WaitEffectStop, which polls
    /// AnimationCheckPlay, does the rest of the restoring.
    /// </summary>
    void OnSkipEffect()
    {
        if (isSkipDisabled == false)
        {
            ssRootScript.AnimationStop();
            ssRootScript.gameObject.SetActive(false);
            androidBackKeyEnabled = true;
        }
    }

    /// <summary>
    /// Puts the emblem icon in texture slot 0 and the recipe's items in slots 3 and up; if any
    /// sprite is missing, it logs and leaves the later slots unchanged.
    /// </summary>
    IEnumerator ReplaceEffectTexture(App.Model.EmblemCreate model)
    {
        if (model == null)
        {
            Debug.LogError("EmblemCreate is null.");
            yield break;
        }

        var service=new Resource.ImageDownloadService();

        Sprite emblemSprite = null;
        
        yield return StartCoroutine(service.GetAtlasSprite
            (
                Resource.ImageBundleType.Global,
                "Emblem",
                string.Format("Emb_{0}", model.recipe.GetEmblem().icon_id),
                (s) => { emblemSprite = s; }
            ));

        if (emblemSprite == null)
        {
            Debug.LogErrorFormat("emblem sprite does not exist. emblem id:{0}", model.recipe.GetTargetId());
            yield break;
        }

        // The sprite goes through captchaTexture, and its Tex is what is applied to the slot.
        yield return StartCoroutine(captchaTexture.CaptchaRoutine(emblemSprite));
        ssRootScript.TextureChangeTableMaterial(0, captchaTexture.Tex);

        yield return StartCoroutine(ReplaceEffectItemTexture(model.recipe.ItemIds));
    }

    /// <summary>
    /// Enhancing puts the base emblem's icon into slots 0, 1 and 2 and sets no item slots.
    /// </summary>
    IEnumerator ReplaceEffectTexture(App.Model.EmblemEnhance model)
    {
        if (model == null)
        {
            Debug.LogError("EmblemEnhance is null.");
            yield break;
        }

        var service=new Resource.ImageDownloadService();

        Sprite sprite = null;

        yield return StartCoroutine(service.GetAtlasSprite
        (
            Resource.ImageBundleType.Global,
            "Emblem",
            string.Format("Emb_{0}", model.baseUserEmblem.Emblem.icon_id),
            (s) => { sprite = s; }
        ));

        if (sprite == null)
        {
            Debug.LogErrorFormat("emblem sprite does not exist. emblem id:{0}", model.baseUserEmblem.emblem_id);
            yield break;
        }

        yield return StartCoroutine(captchaTexture.CaptchaRoutine(sprite));
        Texture2D replaceTex = captchaTexture.Tex;
        ssRootScript.TextureChangeTableMaterial(0, replaceTex);
        ssRootScript.TextureChangeTableMaterial(1, replaceTex);
        ssRootScript.TextureChangeTableMaterial(2, replaceTex);
    }

    /// <summary>
    /// The icon comes from the model itself instead of an atlas download. The nested routines are
    /// yielded directly, which Unity runs inside this coroutine.
    /// </summary>
    IEnumerator ReplaceEffectTexture(App.Model.ItemCreate model)
    {
        if (model == null)
        {
            Debug.LogError("ItemCreate is null.");
            yield break;
        }

        Sprite sprite = null;

        Action<Sprite> onSuccess = (s) =>
        {
            // Null sprites are ignored, and so are callbacks after this component has been
            // destroyed, through Unity's null check on this.
            if (this !=null && s != null)
            {
                sprite = s;
            }
        };

        yield return model.LoadIconSprite(onSuccess);

        if (sprite == null)
        {
            Debug.LogErrorFormat("item sprite does not exist. item id:{0}", model.recipe.GetTargetId());
            yield break;
        }

        yield return captchaTexture.CaptchaRoutine(sprite);
        ssRootScript.TextureChangeTableMaterial(0, captchaTexture.Tex);

        yield return ReplaceEffectItemTexture(model.recipe.ItemIds);
    }

    /// <summary>
    /// Fills one slot per entry of itemIds, in order from slot 3. An id of 0 gets closeSprite.
    /// Sprites are cached per id, so ids [5, 0, 5] give slot 3 icon 5, slot 4 the close sprite and
    /// slot 5 icon 5 without a second download.
    /// </summary>
    IEnumerator ReplaceEffectItemTexture(List<int> itemIds)
    {
        var service=new Resource.ImageDownloadService();
        int texIndex = 3;
        Dictionary<int, Sprite> itemSprites = new Dictionary<int, Sprite>();

        foreach (var itemid in itemIds)
        {
            Texture2D replaceTex = null;
            if (itemid != 0)
            {
                Sprite itemSprite;
                if (!itemSprites.TryGetValue(itemid, out itemSprite))
                {
                    var iconId = App.Data.Item.GetByKey(itemid).icon_id;
                    yield return StartCoroutine(service.GetAtlasSprite
                    (
                        Resource.ImageBundleType.Global,
                        AtlasNameManager.ConvertItemIconAtlasName(iconId),
                        string.Format("icon_{0}", iconId),
                        (s) => { itemSprite = s; }
                    ));
                    itemSprites.Add(itemid, itemSprite);
                }

                if (itemSprite == null)
                {
                    Debug.LogErrorFormat("item sprite does not exist. item id:{0}", itemid);
                    // A missing sprite ends the loop, so the remaining slots keep their previous
                    // textures.
                    break;
                }

                yield return StartCoroutine(captchaTexture.CaptchaRoutine(itemSprite));
                replaceTex = captchaTexture.Tex;
            }
            else
            {
                yield return StartCoroutine(captchaTexture.CaptchaRoutine(closeSprite));
                replaceTex = captchaTexture.Tex;
            }

            ssRootScript.TextureChangeTableMaterial(texIndex, replaceTex);

            texIndex++;
        }
    }

    /// <summary>
    /// Checks once per frame, at end of frame, until the animation stops, either by finishing or
    /// through OnSkipEffect.
    /// </summary>
    IEnumerator WaitEffectStop(System.Action onFinish)
    {
        while (ssRootScript.AnimationCheckPlay())
        {
            yield return new WaitForEndOfFrame();
        }

        spriteStudioRoot.raycastTarget = false;
        isSkipDisabled = false;
        SceneManager.Instance.SetActiveHeaderFooterButtons(true);
        App.SoundManager.Instance.PlayBGM(assetLoader.assets.BgmDefault, "BGM0004");
        if (onFinish != null)
        {
            onFinish();
        }
        else
        {
            Debug.LogError("onFinish is null.");
        }
    }

    /// <summary>
    /// エンブルシステムの初回案内処理.
    /// </summary>
    IEnumerator TryPlayFuncTutorialNavigation()
    {
        // チュートリアル案内予定かどうか
        if (TutorialManager.Instance.CanPlayNavigation(TutorialManager.NavigationId.FuncEmblemCreate) == false) yield break;

        // エンブル作成モードでなければ戻る
        if (emblemCreateModule.IsCreateEmblem() == false) yield break;

        // エンブルリスト作成
        emblemCreateModule.SetIsTutorial(true);
        emblemCreateModule.CreateTutorialEmblemList();

        // チュートリアル案内システム呼び出し
        TutorialManager.Instance.onNavigationCallback = OnNavigationSystemCallback;
        // The callback must be registered before navigation starts, because navigation steps call
        // it with their keys.
        yield return StartCoroutine(TutorialManager.Instance.PlayNavigation(TutorialManager.NavigationId.FuncEmblemCreate));
        // Once navigation ends, tutorial mode is cleared and the callback is detached.
        emblemCreateModule.SetIsTutorial(false);
        TutorialManager.Instance.onNavigationCallback = null;
    }

    /// <summary>
    /// チュートリアル案内イベント処理.
    /// </summary>
    IEnumerator OnNavigationSystemCallback(string key)
    {
        // Unknown keys do nothing and complete at once.
        switch (key)
        {
            // エンブル選択
            case "selectEmblem":
                // Picks the same entry index used for the tutorial emblem effect.
                emblemCreateModule.OnSelectAuto(RiderEmblemCreatePackage.TutorialCreateEmblemIndex);
                break;

            // 作成開始
            case "createEmblem":
                emblemCreateModule.OnConfirmCreateAuto();
                break;

            // 作成完了待機
            case "waitCreateEmblem":
                yield return StartCoroutine(FuncTutorialWaitCreateEmblem());
                break;

            // リザルト閉じ
            case "closeResult":
                emblemCreateModule.HideEmblemCreateResultPopup();
                break;
        }
    }

    protected IEnumerator FuncTutorialWaitCreateEmblem()
    {
        // Blocks the navigation step until the module reports its result popup as shown.
        yield return new WaitUntil(() => { return emblemCreateModule.IsShowEmblemCreateResultPopup(); });
    }
}
