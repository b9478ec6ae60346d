using System.Collections;
using UnityEngine;
using UI.Module.Gasha;
using App;
using App.View.Direction;


//ガチャ演出のPackageクラス
public class GashaPlayPackage : GashaPlayBasePackage
{
    /// <summary>
    /// Preloaded assets must already be loaded by GashaPlayBatchAssetLoader before OnCreate runs.
    /// </summary>
    private const CanvasLabel ChoicePopupLabel = CanvasLabel.Overlay;

    // フィールド
    [SerializeField]
    public GameObject gashaBranchPrefab;

    [SerializeField]
    protected GameObject rareAnimePosition;

    [SerializeField]
    private BatchAssetLoader batchAssetLoader;

    [SerializeField]
    private Camera choicePopupCamera = null;

    private Camera mainCamera = null; // Camera(Event)用

    private GameObject gashaBranchGo;
    private GashaBranchPlayer gashaBranchPlayer;

    private GameObject rider;

    // 読み込み済みアセット
    private GashaPlayLoadedAssets loadedAssets;

    // レア演出アニメ
    private Script_SpriteStudio_Root rareAnime;

    // 選択ポップアップ
    private GashaChoicePopup choicePopup;
    private bool isLoadingModel = false;

    // パッケージ開始コルーチンを作成する
    public override IEnumerator OnCreate(Hashtable sceneParams)
    {
        yield return StartCoroutine(base.OnCreate(sceneParams));
        // The overlay collider stays off until the animation ends or the tutorial path turns it
        // back on.
        Singleton<SceneManager>.Instance.SetOverlayCollider(false);

        GashaPlayBatchAssetLoader assetLoader = Singleton<ResourceManager>.Instance.GetAssetLoader<GashaPlayBatchAssetLoader>();
        this.loadedAssets = assetLoader.GetLoadedAssets();

        this.rareAnime = this.loadedAssets.rareAnimeObj != null
            ? Instantiate(this.loadedAssets.rareAnimeObj).GetComponent<Script_SpriteStudio_Root>()
            : null;

        if (this.rareAnime != null)
        {
            this.rareAnime.transform.SetParent(this.rareAnimePosition.transform, false);
            // Hidden now and shown by ShowRarityAnime once the presentation ends.
            this.rareAnime.HideSetForce(-1, true, false);
        }

        this.PlayGasha(loadedAssets.GashaPlayData);
    }

    public override void OnStop()
    {
        // These string overloads stop only coroutines started by name.
        this.StopCoroutine("OnCreate");
        this.StopCoroutine("EnableSkip");
        base.OnStop();
    }

    /// <summary>
    /// ガチャを演出再生する
    /// </summary>
    /// <param name="gashaPlayData">ガチャ演出データ</param>
    private void PlayGasha(GashaPlayData gashaPlayData)
    {
        // UIカメラを無効化
        Singleton<SceneManager>.Instance.UiCamera.enabled = false;
        
        this.gashaBranchGo = Instantiate(this.gashaBranchPrefab);
        this.gashaBranchPlayer = this.gashaBranchGo.GetComponent<GashaBranchPlayer>();
        // The callbacks are wired before Gasha runs so that no early event is lost.
        this.gashaBranchPlayer.OnReadyShowChoicePopup = this.ShowChoicePopup;
        this.gashaBranchPlayer.OnEndAnimation = this.OnEndAnimation;

        if (this.gashaBranchPlayer == null)
        {
            Debug.LogError("Gasha Player Not Found.");
            Singleton<SceneManager>.Instance.NextScene(SceneLabel.Title);
        }

        this.gashaBranchPlayer.Gasha(gashaPlayData);
    }

    protected override void OnDestroy()
    {
        // Undoes PlayGasha turning off the UI camera.
        Singleton<SceneManager>.Instance.UiCamera.enabled = true;

        // 演出のガチャ分岐
        if (this.gashaBranchGo != null)
        {
            Destroy(this.gashaBranchGo);
            this.gashaBranchGo = null;
        }

        // メインカメラを有効化
        if (this.mainCamera != null)
        {
            this.mainCamera.gameObject.name = "Main Camera";
            this.mainCamera.enabled = true;
        }

        // レア演出のアニメを破棄する
        if (this.rareAnime != null)
        {
            Destroy(this.rareAnime.gameObject);
            this.rareAnime = null;
        }
    }

    /// <summary>
    /// ガチャ演出終了、結果画面遷移処理
    /// </summary>
    private void ChageGashaResultScene()
    {
        System.Collections.Hashtable hashtable = new System.Collections.Hashtable();
        hashtable.Add(GashaPackage.Keys.GashaPlayData, this.loadedAssets.GashaPlayData);

        // 結果シーンへ遷移
        Singleton<SceneManager>.Instance.NextScene(SceneLabel.Gasha, true, UI.TransitionEffect.EffectType.None, hashtable, false);
    }

    /// <summary>
    /// オーバーレイボタン押下時
    /// </summary>
    public void OnClickOverallButton()
    {
        // During the tutorial a tap only skips and never opens the results scene; it turns the
        // overlay collider back on.
        if (TutorialManager.Instance.IsInTutorial)
        {
            if (this.gashaBranchPlayer != null && !this.gashaBranchPlayer.riderModel.activeSelf)
            {
                this.gashaBranchPlayer.Skip();
            }

            Singleton<SceneManager>.Instance.SetOverlayCollider(true);
        }
        else
        {
            // The first tap skips until the rider model appears; after that a tap moves to the
            // results scene.
            if (this.gashaBranchPlayer != null && !this.gashaBranchPlayer.riderModel.activeSelf)
            {
                // ガチャ演出スキップ
                this.gashaBranchPlayer.Skip();
            }
            else
            {
                // ガチャ結果シーンに遷移
                this.ChageGashaResultScene();
            }
        }
    }

    /// <summary>
    /// ガチャ演出終了時処理
    /// </summary>
    public void OnEndAnimation()
    {
        this.ShowTouchScreen();
        this.ShowRarityAnime();
        this.StartCoroutine(this.TryPlayTutorial());
    }

    /// <summary>
    /// 排出ライダーのレアリティでレア演出を表示
    /// </summary>
    private void ShowRarityAnime()
    {
        if (this.rareAnime == null)
        {
            return;
        }

        // SpriteStudio animation indexes start at zero, so rarity 3 plays animation 2.
        int index = this.loadedAssets.GashaPlayData.GetRarityForSS() - 1;
        this.rareAnime.HideSetForce(-1, false, false);
        this.rareAnime.AnimationPlay(index, 1, -1, 0.0f, Script_SpriteStudio_Root.PlayStyle.NO_CHANGE);
    }

    /// <summary>
    /// ガチャ演出終了後の選択ポップアップ表示
    /// </summary>
    private void ShowChoicePopup()
    {
        this.StartCoroutine(this.ShowChoicePopupRoutine());
    }

    /// <summary>
    /// After the popup hides, the chosen unit is added to UserRiderList so that the results scene
    /// includes it.
    /// </summary>
    private IEnumerator ShowChoicePopupRoutine()
    {
        if (!this.loadedAssets.GashaPlayData.IsChoice())
        {
            yield break;
        }

        this.SwitchChoicePopupCameras(true);

        bool isHide = false;
        Hashtable datas = new Hashtable();
        App.Model.GashaChoice choice = this.loadedAssets.GashaPlayData.choice;

        datas.Add("Choice", choice);

        if (this.choicePopup == null)
        {
            this.choicePopup = ModuleFactory.CreateModule<GashaChoicePopup>();
            this.choicePopup.onChose = this.OnChoseRoutine;
            // The callback is set only when the popup is created, so a reused popup keeps the
            // isHide flag of the first call.
            this.choicePopup.HideFinishCallBack = () => isHide = true;
        }

        Singleton<SceneManager>.Instance.AddPopup(this.choicePopup
                                                  , string.Empty
                                                  , null
                                                  , CanvasLabel.Overlay
                                                  , datas
                                                 );

        yield return new WaitUntil(() => isHide);

        this.loadedAssets.GashaPlayData.UserRiderList.Add(App.Model.UserRider.CreateFromUnit(choice.choseData.Unit, 1));

        this.SwitchChoicePopupCameras(true);

        this.gashaBranchPlayer.ChoiceComplete();
    }

    #region ::Edebug::

    /// <summary>
    /// isLoadingModel blocks a second load while one is running; the routine waits for a callback
    /// to clear it.
    /// </summary>
    private IEnumerator OnChoseRoutine()
    {
        App.View.Direction.GashaPlayData data = this.loadedAssets.GashaPlayData;

        // Nothing loads until a choice has actually been made.
        if (this.isLoadingModel || !data.IsChoice() || !data.choice.IsChose()) yield break;

        isLoadingModel = true;
        Resource.CharacterDownloadService svc = new Resource.CharacterDownloadService();
        yield return svc.GetModel(data.choice.choseData.unit_id, this.LoadModelSuccessCallback, this.LoadModelFailureCallback);

        yield return new WaitUntil(() => !isLoadingModel);
        yield return new WaitForFixedUpdate();
    }

    private void LoadModelSuccessCallback(GameObject model)
    {
        // Unity's overloaded == reports a destroyed package as null, so a callback that arrives
        // late is ignored.
        if (this == null) return;

        this.gashaBranchPlayer.InitRiderModel(model);
        this.isLoadingModel = false;
    }

    private void LoadModelFailureCallback(string errorMessage)
    {
        Debug.LogError(errorMessage);
        if (this == null) return;

        this.isLoadingModel = false;
    }

    #endregion  ::Edebug::

    public override void OnFinish()
    {
        // Hands the overlay canvas back to the UI camera before the popup is destroyed.
        this.SwitchChoicePopupCameras(false);
        if(this.choicePopup != null)
        {
            this.choicePopup.Destroy();
            Destroy(this.choicePopup.gameObject);
        }
    }

    /// <summary>
    /// Points the overlay canvas at the popup camera or back at the UI camera, and turns the popup
    /// camera on or off to match.
    /// </summary>
    public void SwitchChoicePopupCameras(bool isEnable)
    {
        Canvas canvas = Singleton<SceneManager>.Instance.GetCanvasRoot(CanvasLabel.Overlay).canvas;
        Camera camera = isEnable ? this.choicePopupCamera : Singleton<SceneManager>.Instance.UiCamera;
        canvas.worldCamera = camera;
        this.choicePopupCamera.enabled = isEnable;
    }

    protected IEnumerator TryPlayTutorial()
    {
        // Only users who have not yet opened the feature get the lottery tutorial step.
        if(UserData.OwnUser.IsOpen()) yield break;

        Singleton<SceneManager>.Instance.SetOverlayCollider(true);
        yield return StartCoroutine(TutorialManager.Instance.PlayNavigation(TutorialManager.NavigationId.InitGashaLot));
        TutorialManager.Instance.NextScene(false);
    }

    /// <summary>
    /// Keys of the scene params passed into this package.
    /// </summary>
    public enum Keys
    {
        GashaPlayData,
        GashaCost,
        IsTicket,
    }
}
