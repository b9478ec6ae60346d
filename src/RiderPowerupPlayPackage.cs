/*
 * Plays the rider enhancement animation. OnCreate waits for the base creation, then takes the
 * Enhance model from "Update" and pulls the base model and card textures from the asset loader. It
 * also reads the material count, hides the UI camera, instantiates the branch prefab and wires the
 * end and sound callbacks. OnStart starts the BGM and calls Enhanced with one colour per used
 * material and the level, rank and skill flags. The click handler forwards the same parameters to
 * the result scene, and OnFinish destroys the branch and restores the camera.
 */
using System.Collections;
using System.Collections.Generic;
using App;
using App.Model.UnitUpdate;
using App.Model.UnitUpdate.Enhance;
using App.View.Direction;
using UnityEngine;


public class RiderPowerupPlayPackage : PackageBase {

    private Hashtable powerupParams;
    [SerializeField]
    private Texture2D baseCardTexture;
    [SerializeField]
    private List<Texture2D> materialCardTextures =new List<Texture2D>();
    [SerializeField]
    public GameObject powerupBranchPrefab;
    [SerializeField]
    protected GameObject touchScreenEffect;


    GameObject baseRiderModelObject;

    GameObject powerupBranchObject;
    EnhancedBranchPlayer powerupBranchPlayer;

    int materialCount;
    protected Enhance enhance;

    public override bool AndroidBackKeyEnabled() {
        return false;
    }

    public override IEnumerator OnCreate(Hashtable sceneParams) {
        // The base creation finishes before the scene parameters are read.
        yield return StartCoroutine(base.OnCreate());
        powerupParams = sceneParams;
        enhance = (Enhance)sceneParams["Update"];
        RiderPowerupPlayAssetLoader assetLoader =
            Singleton<ResourceManager>.Instance
            .GetAssetLoader<RiderPowerupPlayAssetLoader>();
        RiderPowerupPlayLoadedAssets loadedAssets =
            assetLoader.GetLoadedAssets();

        baseRiderModelObject  = loadedAssets.baseRiderModelObject;
        baseCardTexture       = loadedAssets.baseCardTexture;
        materialCardTextures  = loadedAssets.materialCardTextures;
        materialCount         = enhance.GetMaterialCount();

        // The UI camera is off from creation onward and is turned back on in OnFinish.
        Singleton<SceneManager>.Instance.UiCamera.enabled = false;

        powerupBranchObject =
            (GameObject)Instantiate(powerupBranchPrefab);
        powerupBranchPlayer =
            powerupBranchObject.GetComponentInChildren<EnhancedBranchPlayer>();
        powerupBranchPlayer.OnEndAnimation = ShowTouchScreen;
        // Routes the player's sound events to PlaySE, which chooses the sound cue.
        powerupBranchPlayer.OnPlaySE = PlaySE;
    }

    public override void OnStart() {
        base.OnStart();
        Singleton<SoundManager>.Instance.StopBGM();
        Singleton<SoundManager>.Instance.PlayBGM("kyouka_JNG",false);
        // The last flag is true for either a special skill level-up or a special skill limit
        // break.
        powerupBranchPlayer.Enhanced(baseRiderModelObject,
                                     baseCardTexture,
                                     materialCount,
                                     materialCardTextures.ToArray(),
                                     GetColors().ToArray(),
                                     enhance.IsLevelUp(),
                                     enhance.IsRankUp(),
                                     enhance.IsSpecialSkillUp() || enhance.IsSpecialSkillLimitBreak());
    }

    /// <summary>
    /// Stops the BGM once the out animation ends.
    /// </summary>
    public override void OnFinishOutAnimation() {
        Singleton<SoundManager>.Instance.StopBGM();
    }

    /// <summary>
    /// Adds one colour per use of each material: white for items, the unit's attribute colour
    /// otherwise. An item used twice followed by a unit used once gives [white, white, unitColour];
    /// a useCount of 0 adds nothing.
    /// </summary>
    protected List<Color> GetColors() {
        List<Color> list = new List<Color>();
        foreach (ConsumeMaterial material in enhance.GetMaterials()) {
            Color color = material.IsItem
                                    ? Color.white
                                    : material.masterUnit.GetAttributeColor();

            for (int i = 0; i < material.useCount; i++) {
                list.Add(color);
            }
        }
        return list;
    }

    public override void OnFinish() {
        base.OnFinish();

        Destroy(powerupBranchObject);
        powerupBranchObject = null;

        Singleton<SceneManager>.Instance.UiCamera.enabled = true;
    }

    protected void PlaySE(EnhancedBranchPlayer.SEType type) {
        // SE types not listed here play no sound.
        switch(type){
            case EnhancedBranchPlayer.SEType.Appear:
                Singleton<SoundManager>.Instance.PlaySE("kyouka_01", string.Empty);
                break;
            case EnhancedBranchPlayer.SEType.Flash:
                Singleton<SoundManager>.Instance.PlaySE("kyouka_02", string.Empty);
                break;
            case EnhancedBranchPlayer.SEType.LevelUp:
                Singleton<SoundManager>.Instance.PlaySE("kyouka_03", string.Empty);
                break;
            case EnhancedBranchPlayer.SEType.RankUp:
                Singleton<SoundManager>.Instance.PlaySE("kyouka_04", string.Empty);
                break;
            case EnhancedBranchPlayer.SEType.CardInsert:
                Singleton<SoundManager>.Instance.PlaySE("kyouka_card", string.Empty);
                break;
        }
    }

    /// <summary>
    /// Passes the same parameter table on, which the result scene reads under "Update".
    /// </summary>
    void ChagePowerwupResultScene() {
        Singleton<SceneManager>.Instance
            .NextScene(SceneLabel.RiderPowerupResult,
                       true,
                       UI.TransitionEffect.EffectType.None,
                       powerupParams);
    }

    public void OnClickOverallButton() {
        ChagePowerwupResultScene();
    }

    protected void ShowTouchScreen() {
        if (touchScreenEffect != null) {
            touchScreenEffect.SetActive(true);
        }
    }
}
