/*
 * Runs the rider evolution screen around one shared Evolve model. OnCreate sets up the header,
 * hands the model to the unit select module and routes that module's icon and confirm callbacks
 * back into this class. Once a base unit is held and can evolve, a diff popup is shown. Confirming
 * the popup sends an evolve request through UnitService. A non-error response is recorded on the
 * model, and the scene then changes to the evolution play scene with the model's animation
 * parameters. A tutorial coroutine, started after base creation, can preselect a rider and drive
 * the selection and the popup through navigation callbacks.
 */
using System;
using System.Collections;
using App;
using App.Model.UnitUpdate;
using App.Model.UnitUpdate.Evolve;
using App.Service;
using UI.Module.Common.Header;
using UI.Module.Common.Popup;
using UI.Module.Common.Window;
using UI.Module.Rider.Evolution;
using UnityEngine;
using UnityEngine.Events;

public class RiderEvolutionPackage : PackageBase {
    [SerializeField]
    protected EvolveUnitSelectModule baseSelect;
    [SerializeField]
    protected MaterialItemMenuModule materialList;
    [SerializeField]
    private TweenPosition mainWindowTweenPosition;
    /// <summary>
    /// Created on the first ShowDiffPopup call and reused for later ones, so its callbacks are
    /// wired only once; it is destroyed in OnFinish.
    /// </summary>
    protected RiderDiffPopup diffPopup;
    /// <summary>
    /// The one model read and written by the select module, the material list, the diff popup and
    /// the evolve request; it is cleared at creation and on every icon click.
    /// </summary>
    protected Evolve evolve = new Evolve();

    public override IEnumerator OnCreate() {
        Singleton<SceneManager>.Instance
            .ChangeFormHeaderMenu(HeaderMenuModule.FormType.Minimum);
        Singleton<SceneManager>.Instance
            .SetHeaderMenuButton(
                Singleton<LocaleTextManager>.Instance
                .GetText("HEADER_BUTTON_RIDER"),
                new UnityAction(OnClickReturnButton));

        // Resets the model before it is handed to the select module, so the screen starts with no
        // base chosen.
        evolve.Clear();

        baseSelect.InitializeEvolve(evolve);
        baseSelect.OnClickIconCallback = OnClickUnitIconButton;
        baseSelect.OnClickSelectCallback = OnClickRiderIconSelectConfirmButton;
        materialList.Initialize();

        // Modules are wired before the base creation runs; the tutorial is started without being
        // awaited, so creation does not wait for the navigation to end.
        yield return StartCoroutine(base.OnCreate());
        StartCoroutine(PlayTutorialNavigation());
    }

    public override void OnFinish() {
        base.OnFinish();

        // Each reference may be null (a popup that was never opened, for example); the module's
        // own Destroy runs before its GameObject is removed.
        if (baseSelect != null) {
            baseSelect.Destroy();
            Destroy(baseSelect.gameObject);
        }

        if (materialList != null) {
            materialList.Destroy();
            Destroy(materialList.gameObject);
        }

        if (diffPopup != null) {
            diffPopup.Destroy();
            Destroy(diffPopup.gameObject);
        }
        // Turns the overlay collider off in case the package finishes while the tutorial coroutine
        // still has it on.
        Singleton<SceneManager>.Instance.SetOverlayCollider(false);
    }

    private void OnClickReturnButton() {
        Singleton<SoundManager>.Instance
            .PlaySE(SeId.CancelOrBack);
        Singleton<SceneManager>.Instance
            .NextScene(SceneLabel.Rider, true,
                       UI.TransitionEffect.EffectType.Wipe);
    }

    private void OnClickUnitIconButton(UnitMaterial um,
                                              bool isSelected) {
        // Clearing first means the model holds at most one base; a deselect, or a material that is
        // not a unit, leaves it empty.
        evolve.Clear();

        if (isSelected && um.IsUnit) {
            evolve.SetBase(um.unit);
        }

        UpdateModuleViews();
    }

    private void OnClickRiderIconSelectConfirmButton() {
        // Both the model's readiness and the base unit's own CanEvolve must pass, otherwise the
        // confirm click does nothing.
        if (evolve.IsReady() && evolve.GetBase().unit.CanEvolve()) {
            ShowDiffPopup();
        }
    }

    private void ShowDiffPopup() {
        if (diffPopup == null) {
            diffPopup = ModuleFactory.CreateModule<RiderDiffPopup>();
            diffPopup.ConfirmButtonCallBack = OnClickDiffConfirmButton;
            diffPopup.SetUpdateProtectCallback(UpdateProtect);
        }

        // The popup receives the shared model, not a copy, under the key "EvolveData".
        Hashtable hashtable = new Hashtable();
        hashtable.Add("EvolveData", evolve);
        Singleton<SceneManager>.Instance
            .AddPopup(diffPopup,
                      Singleton<LocaleTextManager>.Instance
                      .GetText("UNIT_EVOLVE_DIFF_POPUP_TITLE"),
                      (Action<PopupBase>)null,
                      CanvasLabel.ForeFront,
                      hashtable);
    }

    protected void OnClickDiffConfirmButton() {
        // ShowEvolveAnimation is passed as the success callback, so the scene changes only after a
        // successful server response.
        StartCoroutine(EvolveExecute(ShowEvolveAnimation));
    }

    protected void UpdateProtect() {
        // Called by the popup through its protect-update callback and refreshes the select list.
        baseSelect.List.RefreshList();
    }

    protected void UpdateModuleViews(bool isListReload = false) {
        baseSelect.UpdateView();
        materialList.UpdateView(evolve);
    }

    /// <summary>
    /// Stops with a warning if the model cannot evolve, and stops silently on a null or error
    /// response; in either case no callback runs. Only after Evolved has applied the response is
    /// onSuccessEvent invoked.
    /// </summary>
    protected IEnumerator EvolveExecute(Action onSuccessEvent = null) {
        if (!evolve.CanEvolve()) {
            Debug.LogWarning("can not evolve now");
            yield break;
        }
        UnitService service = new UnitService();
        yield return StartCoroutine(
            service.RequestEvolve(evolve.GetBaseUnitId()));
        if (service.ResponseEvolve == null ||
            service.ResponseEvolve.IsError) {
            yield break;
        }
        evolve.Evolved(service.ResponseEvolve);
        if (onSuccessEvent != null) {
            onSuccessEvent();
        }
    }

    void ShowEvolveAnimation() {
        Singleton<SceneManager>.Instance
            .NextScene(SceneLabel.RiderEvolutionPlay,
                       true,
                       UI.TransitionEffect.EffectType.None,
                       evolve.GetAnimationParams());
    }

    /// <summary>
    /// Runs only when the FuncUnitEvolve navigation may play and the user owns a unit that can
    /// evolve. The overlay collider and the navigation callback stay set only while the navigation
    /// plays.
    /// </summary>
    IEnumerator PlayTutorialNavigation() {
        if (!TutorialManager.Instance.CanPlayNavigation(
                TutorialManager.NavigationId.FuncUnitEvolve)) {
            yield break;
        }
        App.Model.UserRider target = UserData.Unit.GetCanEvolveUnit();
        if(target == null) {
            yield break;
        }
        Singleton<SceneManager>.Instance
           .SetOverlayCollider(true);
        evolve.SetTutorial(true);
        baseSelect.InitTutorial(target);
        TutorialManager.Instance.onNavigationCallback = OnNavigationSystemCallback;
        yield return StartCoroutine(TutorialManager.Instance.PlayNavigation(TutorialManager.NavigationId.FuncUnitEvolve, false));
        TutorialManager.Instance.onNavigationCallback = null;
        Singleton<SceneManager>.Instance
          .SetOverlayCollider(false);
    }

    /// <summary>
    /// Handles two navigation keys and ignores all others. "openDiffPopup" calls ShowDiffPopup
    /// directly, skipping the readiness check made by the confirm button handler.
    /// </summary>
    IEnumerator OnNavigationSystemCallback(string key){
        switch(key){
            case "selectTargetRider" :
                baseSelect.ForceClickTargetNode();
                break;
            case "openDiffPopup":
                ShowDiffPopup();
                break;
        }
        yield break;
    }
}
