/*
 * Plays the evolution animation. OnCreate takes the Evolve model from the scene parameters under
 * "Update", reads its base and evolved resource ids, and pulls the preloaded rider models, card
 * texture and item sprites from the asset loader. It then resizes the serialized colour list to
 * match the sprite count. OnStart hides the UI camera, instantiates the branch prefab and passes
 * all of this to ArousalBranchPlayer. When the animation ends, the touch effect appears; the click
 * handler forwards the same parameters to the result scene, and OnFinish destroys the branch and
 * restores the camera.
 */
using System.Collections;
using System.Collections.Generic;
using App;
using App.Model.UnitUpdate.Evolve;
using App.View.Direction;
using UnityEngine;

public class RiderEvolutionPlayPackage : PackageBase {
    [SerializeField]
    public GameObject evolutionBranchPrefab;
    [SerializeField]
    List<Sprite> itemTextureList;
    [SerializeField]
    private List<Color> itemColors;
    /// <summary>
    /// Serialized defaults, overwritten from the Evolve model whenever scene parameters are given.
    /// </summary>
    [SerializeField]
    private long baseUnitId = 116020122010;
    [SerializeField]
    private long evolvedUnitId = 103010133010;
    [SerializeField]
    protected GameObject touchScreenEffect;

    GameObject sourceRiderModelObject;
    GameObject arousalRiderModelObject;
    GameObject evolutionBranchObject;
    ArousalBranchPlayer evolutionBranchPlayer;
    protected Evolve evolve;
    protected Hashtable evolveParams;
    protected Texture2D baseUnitCardTex;

    /// <summary>
    /// Returning false turns off the Android back key while the animation plays.
    /// </summary>
    public override bool AndroidBackKeyEnabled() {
        return false;
    }

    public override IEnumerator OnCreate(Hashtable sceneParams) {
        // Kept so the same table can be forwarded unchanged to the result scene.
        evolveParams = sceneParams;
        if (sceneParams != null) {
            evolve = (Evolve)sceneParams["Update"];
            baseUnitId = evolve.GetBase().resource_unit_id;
            evolvedUnitId = evolve.GetEvolvedUnit().resource_unit_id;
        }

        RiderEvolutionPlayAssetLoader assetLoader =
            Singleton<ResourceManager>.Instance
            .GetAssetLoader<RiderEvolutionPlayAssetLoader>();
        RiderEvolutionPlayLoadedAssets loadedAssets =
            assetLoader.GetLoadedAssets();

        sourceRiderModelObject           = loadedAssets.sourceRiderModelObject  ;
        arousalRiderModelObject          = loadedAssets.arousalRiderModelObject ;
        baseUnitCardTex                  = loadedAssets.baseUnitCardTex         ;
        itemTextureList                  = loadedAssets.itemTextureList         ;

        // Must run after itemTextureList is replaced by the loaded sprites, because it sizes the
        // colours to that list.
        TryFixColorsList();
        yield break;
    }

    /// <summary>
    /// Repeats the colours in order until their count equals the sprite count: with colours [A,B]
    /// and 5 sprites it gives A,B,A,B,A, and with 4 colours and 3 sprites it keeps the first 3. It
    /// returns early when the counts already match or either list is empty; that check also
    /// guarantees the loop ends, since bufList then holds at least one colour.
    /// </summary>
    protected void TryFixColorsList(){
        int bufSize = itemTextureList.Count;
        if( itemColors.Count == bufSize || itemColors.Count == 0 || bufSize == 0){
            return;
        }
        bool isEnableFixList = false;
        List<Color> bufList = new List<Color>(itemColors);
        itemColors.Clear();
        while( isEnableFixList == false ){
            foreach(Color col in bufList){
                itemColors.Add(col);
                if(itemColors.Count == bufSize){
                    isEnableFixList = true;
                    break;
                }
            }
        }
    }

    public override void OnStart() {
        base.OnStart();
        Singleton<SoundManager>.Instance.PlayBGM("j_kakusei_MA", false);
        // The UI camera stays off while the branch plays and is turned back on in OnFinish.
        Singleton<SceneManager>.Instance.UiCamera.enabled = false;

        evolutionBranchObject =
            (GameObject)Instantiate(evolutionBranchPrefab);
        evolutionBranchPlayer =
            evolutionBranchObject.GetComponentInChildren<ArousalBranchPlayer>();
        // The end callback is set before Arousal starts, so the touch effect can appear when the
        // animation finishes.
        evolutionBranchPlayer.OnEndAnimation = ShowTouchScreen;
        evolutionBranchPlayer.Arousal(
            sourceRiderModelObject,
            arousalRiderModelObject,
            baseUnitCardTex,
            itemTextureList.Count,
            itemTextureList.ToArray(),
            itemColors.ToArray());
    }

    public override void OnFinish() {
        base.OnFinish();

        Destroy(evolutionBranchObject);
        evolutionBranchObject = null;

        Singleton<SceneManager>.Instance.UiCamera.enabled = true;
    }

    /// <summary>
    /// Passes the same parameter table on, and the result scene also reads the model from its
    /// "Update" key.
    /// </summary>
    void ChagePowerwupResultScene() {
        Singleton<SceneManager>.Instance
            .NextScene(SceneLabel.RiderEvolutionResult,
                       true,
                       UI.TransitionEffect.EffectType.None,
                       evolveParams);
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
