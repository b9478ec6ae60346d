/*
 * Runs one battle screen from setup to teardown. OnCreate reads the stage, battle, deck and start
 * response from the hash, sets up the serialized UI modules, registers them on the BattleUIManager
 * singleton, and builds a BattleManager. OnStart then starts the battle, and Update advances the
 * manager each frame. App pause and the back key are forwarded to the manager. OnFinish releases
 * the manager, shows the background canvas again and destroys the UI manager. SmartBeat
 * breadcrumbs mark each phase.
 */
using App.Service;
using BattleScene.Logic;
using BattleScene.UI;
using SmartBeat;
using System.Collections;
using UI.Module.Battle;
using UnityEngine;
using App.Model;
using App;

public class BattlePackage : PackageBase
{
    [SerializeField] private BattleHeaderModule battleHeaderModule;
    [SerializeField] private BattleFooterModule battleFooterModule;
    [SerializeField] private BattleEffectBattleState battleEffectBattleState;
    [SerializeField] private BattleEffect battleEffect;
    [SerializeField] private BattlePopups battlePopups;
    [SerializeField] private SpecialSkillDetail specialSkillDetail;
    [SerializeField] private SkillDetail secondarySkillDetail;
    [SerializeField] private BattleComboButton battleComboButton;

    private GameObject bgCanvas;
    private BattleManager battleManager;

    public BattlePackage()
    {

    }

    /// <summary>
    /// Coroutine. The "Stage", "Battle" and "Deck" entries are required: a missing or mistyped
    /// entry becomes null through `as`, logs an error and ends setup early, leaving battleManager
    /// null. "BattleStart" is not checked and may pass through as null.
    /// </summary>
    public override IEnumerator OnCreate(Hashtable hash)
    {

        SmartBeat.SmartBeat.leaveBreadcrumb("Battle package start to initialize ...");

        bgCanvas = Singleton<SceneManager>.Instance.GetCanvas(CanvasLabel.BackGround);
        // The background canvas stays hidden for the whole battle and is reactivated in OnFinish.
        bgCanvas.SetActive(false);

        // Only logs missing references; setup continues either way.
        CheckNullObject();

        User user = UserData.OwnUser;

        Stage stage = hash["Stage"] as Stage;
        App.Model.Battle battle = hash["Battle"] as App.Model.Battle;
        Deck activeDeck = hash["Deck"] as Deck;

        ResponseBattleStart resultBattleStart = hash["BattleStart"] as ResponseBattleStart;

        if (stage == null || battle == null || activeDeck == null)
        {
            Debug.LogError("invalid battle or stage.");
            yield break;
        }

        BattleUIManager uiManager = Singleton<BattleUIManager>.Instance;
        uiManager.BattlePackageObj = gameObject;

        SmartBeat.SmartBeat.leaveBreadcrumb("Battle initializing modules ...");

        battleHeaderModule.Initialize();
        battleFooterModule.Initialize();
        battleEffect.Initialize();
        // The battle-state effect sets itself up as a coroutine, so it is awaited; one more
        // end-of-frame wait follows before the modules are handed to the UI manager.
        yield return StartCoroutine(battleEffectBattleState.Initialize());

        yield return new WaitForEndOfFrame();

        uiManager.HeaderModule = battleHeaderModule;
        uiManager.FooterModule = battleFooterModule;
        uiManager.EffectBattleState = battleEffectBattleState;
        uiManager.BattleEffect = battleEffect;
        uiManager.BattlePopups = battlePopups;
        uiManager.SpecialSkillDetail = specialSkillDetail;
        uiManager.SecondarySkillDetail = secondarySkillDetail;
        uiManager.BattleComboButton = battleComboButton;

        if(battleFooterModule != null)
        {
            battleFooterModule.SetDeckData(activeDeck);
        }

        Singleton<SoundManager>.Instance.StopBGM();

        SmartBeat.SmartBeat.leaveBreadcrumb("Battle initializing battle manager  ...");

        // Built only after every module has been assigned to the UI manager.
        battleManager = new BattleManager(user, activeDeck);
        battleManager.Initialize(stage, battle, resultBattleStart);

        // Both special-skill callbacks are routed to the manager, so resuming or pressing back
        // during a special skill acts on the battle itself.
        uiManager.BattleEffect.SpecialSkillResumeAction = battleManager.Resume;
        uiManager.BattleEffect.SpecialSkillBackKeyAction = battleManager.OnClickPauseButton;

        SmartBeat.SmartBeat.leaveBreadcrumb("Battle initialized .");
    }

    /// <summary>
    /// base.OnFinish runs before the battle resources are released.
    /// </summary>
    public override void OnFinish()
    {

        SmartBeat.SmartBeat.leaveBreadcrumb("Battle finalizing ...");

        base.OnFinish();

        if (battleManager != null)
        {
            battleManager.Release();
        }

        Singleton<SoundManager>.Instance.StopBGM();

        bgCanvas.SetActive(true);

        battleHeaderModule = null;
        battleFooterModule = null;
        battleEffectBattleState = null;
        battleEffect = null;
        battlePopups = null;
        specialSkillDetail = null;
        secondarySkillDetail = null;

        bgCanvas = null;

        battleManager = null;

        // Destroys the BattleUIManager instance, which still holds the module references assigned
        // in OnCreate.
        Destroy(Singleton<BattleUIManager>.Instance);

        SmartBeat.SmartBeat.leaveBreadcrumb("Battle finalized .");
    }

    /// <summary>
    /// Needs a completed OnCreate, because battleManager is used here without a null check.
    /// </summary>
    public override void OnStart()
    {
        base.OnStart();

        SmartBeat.SmartBeat.leaveBreadcrumb("Battle package start to battle.");

        battleManager.Start();
    }

    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Replaces the base Update without calling it; does nothing until the manager exists.
    /// </summary>
    protected override void Update()
    {

        if (battleManager != null)
        {
            battleManager.Update();
        }
    }

    /// <summary>
    /// battleEffect and battleComboButton are not checked here.
    /// </summary>
    private void CheckNullObject()
    {
        if (battleHeaderModule == null)
        {
            Debug.LogError("BattleHeader is null");
        }

        if (battleFooterModule == null)
        {
            Debug.LogError("BattleFooter is null");
        }

        if (battleEffectBattleState == null)
        {
            Debug.LogError("BattleEffectBattleState is null");
        }

        if (battlePopups == null)
        {
            Debug.LogError("BattlePause is null");
        }
      
        if (specialSkillDetail == null)
        {
            Debug.LogError("SpecialSkillDetail is null");
        }

        if (secondarySkillDetail == null)
        {
            Debug.LogError("SecondarySkillDetail is null");
        }
    }

    /// <summary>
    /// Unity calls this with true when the app is paused and false when it resumes; events that
    /// arrive before the manager exists are ignored.
    /// </summary>
    void OnApplicationPause(bool bPause)
    {
        if (battleManager != null)
        {
            if (bPause)
            {
                SmartBeat.SmartBeat.leaveBreadcrumb("Battle package suspend.");

                battleManager.Suspend();
            }
            else
            {
                SmartBeat.SmartBeat.leaveBreadcrumb("Battle package resume.");

                battleManager.Resume();
            }
        }
    }

    /// <summary>
    /// Pauses the battle first, then passes the key on to the special-skill effect if one is
    /// active.
    /// </summary>
    public void OnClickBackKey()
    {
        battleManager.OnClickPauseButton();

        if (Singleton<BattleUIManager>.Instance.BattleEffect.battleEffectSpecial != null)
        {
            Singleton<BattleUIManager>.Instance.BattleEffect.battleEffectSpecial.OnClickBackKey();
        }
    }

    /// <summary>
    /// Returns an empty string when no battle manager exists.
    /// </summary>
    public override string GetDebugInfo()
    {
        if (battleManager != null)
        {
            return battleManager.GetDebugInfo();
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns false unconditionally while this package is active.
    /// </summary>
    public override bool OnShowNextDayPopup()
    {
        return false;
    }
}
