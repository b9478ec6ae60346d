/*
 * Builds the rider top menu. One SpriteStudio animation is cloned from the loaded prefab for each
 * serialized slot and placed under spriteStudioRoot. Each menu button gets a handler that changes
 * scene with a noise transition unless a change is already under way. Each animation's label comes
 * from buttonAnimationDefs by slot index. The driver powerup slot switches to its lock label and
 * hides its button when the user has no driver unit. A user-data callback replays the idle
 * animation at random, and a tutorial runs for users whose IsOpen check fails.
 */
using System.Collections;
using System.Collections.Generic;
using App;
using UI.Module.Common.Header;
using UnityEngine;
using UnityEngine.Events;


public class RiderPackage : PackageBase {

    /// <summary>
    /// Pairs a normal label with a lock label; in the table below only the DriverPowerup entry uses
    /// two different labels.
    /// </summary>
    class ButtonAnime {
        readonly AnimationLabel normalAnimeLabel;
        readonly AnimationLabel lockAnimeLabel;
        public ButtonAnime(AnimationLabel normalAnime, AnimationLabel lockAnime) {
            normalAnimeLabel = normalAnime;
            lockAnimeLabel = lockAnime;
        }
        public AnimationLabel normalAnime {
            get { return normalAnimeLabel; }
        }
        public AnimationLabel lockAnime {
            get { return lockAnimeLabel; }
        }
    }
    /// <summary>
    /// Indexed by the loop counter in InitButtons, so entry order must match the order of
    /// buttonAnimations slots and ButtonDefs. With 8 entries, more than 8 animation slots would
    /// index past the end.
    /// </summary>
    static readonly ButtonAnime[] buttonAnimationDefs = new ButtonAnime[] {
        new ButtonAnime(AnimationLabel.Powerup,  AnimationLabel.Powerup),
        new ButtonAnime(AnimationLabel.Deck,     AnimationLabel.Deck),
        new ButtonAnime(AnimationLabel.Evolution,AnimationLabel.Evolution),
        new ButtonAnime(AnimationLabel.EmblemEquip,AnimationLabel.EmblemEquip),
        new ButtonAnime(AnimationLabel.Sell,     AnimationLabel.Sell),
        new ButtonAnime(AnimationLabel.EmblemCreate,    AnimationLabel.EmblemCreate),
        new ButtonAnime(AnimationLabel.DriverPowerup,    AnimationLabel.DriverPowerupLock),
        new ButtonAnime(AnimationLabel.SpecialSkillEvolution,    AnimationLabel.SpecialSkillEvolution),
    };

    /// <summary>
    /// Cast to int, these values are the animation numbers played, from Powerup = 0 to
    /// SpecialSkillEvolution = 8. DriverPowerupLock (7) has no button of its own, so the values do
    /// not line up with ButtonDefs after DriverPowerup.
    /// </summary>
    private enum AnimationLabel {
        Powerup = 0,
        Deck,
        Evolution,
        EmblemEquip,
        Sell,
        EmblemCreate,
        DriverPowerup,
        DriverPowerupLock,
        SpecialSkillEvolution,
        None,
    }

    /// <summary>
    /// Button slot indexes into buttonAnimationDefs; DriverPowerup = 6 is the only one checked in
    /// GetButtonAnimationLabel.
    /// </summary>
    private enum ButtonDefs {
        Powerup = 0,
        Deck,
        Evolution,
        EmblemEquip,
        Sell,
        EmblemCreate,
        DriverPowerup,
        SpecialSkillEvolution,
    }

    [SerializeField]
    private GameObject deckButton;

    [SerializeField]
    private GameObject emblemCreateButton;

    [SerializeField]
    private GameObject emblemEquipButton;

    [SerializeField]
    private GameObject riderPowerupButton;

    [SerializeField]
    private GameObject riderEvolutionButton;

    [SerializeField]
    private GameObject riderSellButton;

    [SerializeField]
    private GameObject driverPowerupButton;

    [SerializeField]
    private GameObject specialSkillEvolutionButton;

    [SerializeField]
    private Script_SpriteStudio_Root[] buttonAnimations;

    [SerializeField]
    private GameObject spriteStudioRoot;

    [SerializeField]
    private float waitToIdle = 1.5f;


    public override IEnumerator OnCreate() {
        RiderBatchAssetLoader assetLoader =
            Singleton<ResourceManager>.Instance
            .GetAssetLoader<RiderBatchAssetLoader>();
        RiderLoadedAssets myPageAssets  =
            assetLoader.GetLoadedAssets();
        // Each serialized slot is replaced by a fresh clone of the prefab. HideSetForce(-1, true,
        // false) keeps the clones hidden until InitButtons shows them.
        for (int idx = 0; idx < buttonAnimations.Length; idx++) {
            buttonAnimations[idx] = Instantiate(myPageAssets.riderTopPrefab).GetComponent<Script_SpriteStudio_Root>();
            buttonAnimations[idx].transform.SetParent(spriteStudioRoot.transform, false);
            buttonAnimations[idx].HideSetForce(-1, true, false);
        }

        Singleton<SceneManager>.Instance.SetHeaderDefaultMenuButton();

        // The collection initializer adds each key in turn, so a null button reference or two
        // fields pointing at the same object would throw here.
        var buttonEvents = new Dictionary<GameObject, UnityAction> {
            { deckButton,               onDeckButton},
            { emblemCreateButton,       OnEmblemCreateButton},
            { emblemEquipButton,        OnEmblemEquipButton},
            { riderPowerupButton,       OnRiderPowerupButton},
            { riderEvolutionButton,     OnRiderEvolutionButton},
            { riderSellButton,          OnRiderSellButton},
            { driverPowerupButton,          OnDriverPowerupButton},
            { specialSkillEvolutionButton,   OnRiderSpecialSkillEvolution}
        };
        AddBtnEventListeners(buttonEvents);

        Singleton<SceneManager>.Instance.ChangeFormHeaderMenu(HeaderMenuModule.FormType.Minimum);
        // InitButtons yields one frame; the tutorial starts only after the buttons are set up.
        yield return InitButtons();
        StartCoroutine(TryPlayTutorial());
    }

    public override void OnStartOutAnimation() {
        base.OnStartOutAnimation();
        // Also stops the tutorial coroutine started in OnCreate.
        StopAllCoroutines();
    }

    public override void OnFinish() {
        base.OnFinish();
    }
    /// <summary>
    /// Also has a side effect for the DriverPowerup slot: it sets that button's active state. For
    /// example, at idx 6 with no driver unit it returns DriverPowerupLock (7) and hides the button.
    /// </summary>
    private AnimationLabel GetButtonAnimationLabel(int idx) {
        AnimationLabel label = buttonAnimationDefs[idx].normalAnime;
        if (idx == (int)ButtonDefs.DriverPowerup) {
            bool isOpen = true;
            if (!UserData.Unit.IsExistHasDliverUnit()) {
                label = buttonAnimationDefs[idx].lockAnime;
                isOpen = false;
            }
           driverPowerupButton.SetActive(isOpen);
        }
        return label;
    }
    protected IEnumerator InitButtons() {
        int animeCnt = 0;

        // animeCnt follows the foreach order, so slot n gets the label for definition n.
        foreach(Script_SpriteStudio_Root ani in buttonAnimations) {
            ani.gameObject.SetActive(true);
            ani.AnimationStop();
            ani.HideSetForce(-1, false, false);
            ani.FunctionUserData = CallBackUserDataIdleAnimation;
            ani.AnimationPlay((int)GetButtonAnimationLabel(animeCnt), 0, -1, 0f, Script_SpriteStudio_Root.PlayStyle.NO_CHANGE);
            animeCnt++;
        }
        yield return new WaitForEndOfFrame();
    }

    private void onDeckButton() {
        OnChangeSceneByButton(SceneLabel.RiderDeck);
    }

    private void OnRiderPowerupButton() {
        OnChangeSceneByButton(SceneLabel.RiderPowerup);
    }

    private void OnRiderEvolutionButton() {
        OnChangeSceneByButton(SceneLabel.RiderEvolution);
    }

    private void OnEmblemCreateButton() {
        OnChangeSceneByButton(SceneLabel.RiderEmblemCreate);
    }

    private void OnEmblemEquipButton() {
        OnChangeSceneByButton(SceneLabel.RiderEmblemEquip);
    }

    /// <summary>
    /// Ignores presses while a scene change is already in progress, so a second tap cannot start
    /// another transition.
    /// </summary>
    private void OnChangeSceneByButton(SceneLabel label) {
        if (Singleton<SceneManager>.Instance.IsSceneChanging) {
            return;
        }
        Singleton<SceneManager>
            .Instance
            .NextScene(label, true, UI.TransitionEffect.EffectType.Noise);
    }


    private void OnRiderSellButton() {
        OnChangeSceneByButton(SceneLabel.RiderSell);
    }

    private void OnDriverPowerupButton() {
        OnChangeSceneByButton(SceneLabel.RiderDliverEnhance);
    }

    private void OnRiderSpecialSkillEvolution() {
        OnChangeSceneByButton(SceneLabel.RiderSpecialSkillEvolution);
    }

    /// <summary>
    /// Random.Range(0, 10) with ints returns 0 to 9, so the same animation is replayed from this
    /// callback 9 times in 10; on a 0 it is not replayed.
    /// </summary>
    private void CallBackUserDataIdleAnimation(Script_SpriteStudio_Root root,string partsName,int partsId,int animationNo,int frameNoDecode,int frameNoKeyData,Library_SpriteStudio.Data.AttributeUserData Data,bool FlagWayBack){
        if(UnityEngine.Random.Range(0, 10) != 0) {
            root.AnimationPlay(animationNo,-1,-1,0f,Script_SpriteStudio_Root.PlayStyle.NO_CHANGE);
        }
    }

    /// <summary>
    /// Runs only when UserData.OwnUser.IsOpen() is false. The overlay collider is turned on and not
    /// reset here, and TutorialManager then moves to the next scene itself.
    /// </summary>
    protected IEnumerator TryPlayTutorial(){
        if(UserData.OwnUser.IsOpen()){
            yield break;
        }
        Singleton<SceneManager>.Instance.SetOverlayCollider(true);
        yield return StartCoroutine(
            TutorialManager.Instance.PlayNavigation(TutorialManager.NavigationId.InitRidrerToDeck, false));
        TutorialManager.Instance.NextScene(false);
    }
}
