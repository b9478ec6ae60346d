/*
 * Shows the evolved rider's status after the animation: it reads the Evolve model from "Update",
 * fills the status module with the updated unit, and on close returns to the evolution scene. If
 * the model is in tutorial mode, a completion navigation plays after one frame.
 */
using System.Collections;
using App.Model.UnitUpdate.Evolve;
using UI.Module.Rider.Powerup;
using UnityEngine;

public class RiderEvolutionResultPackage : PackageBase {
    [SerializeField]
    protected ResultRiderStatusModule resultStatus;

    protected Evolve evolve;

    public override IEnumerator OnCreate(Hashtable sceneParams) {
        evolve = (Evolve)sceneParams["Update"];
        resultStatus.Initialize();
        resultStatus.closeButtonCallback = OnClose;
        resultStatus.SetUnit(evolve.GetUpdated(), true);
        // Waits until the end of the frame before the tutorial is started.
        yield return new WaitForEndOfFrame();
        StartCoroutine(PlayTutorialNavigation());
    }

    public override void OnStart() {
        base.OnStart();
    }

    public void OnClose() {
        resultStatus.Hide();
        Singleton<SceneManager>.Instance
            .NextScene(SceneLabel.RiderEvolution, true);
    }
    
    IEnumerator PlayTutorialNavigation(){
        if(!evolve.IsTutorial){
            yield break;
        }
        // The status module's buttons stay disabled for the whole navigation, so the user cannot
        // close the screen partway through.
        resultStatus.SwitchActiveButton(false);
        yield return StartCoroutine(TutorialManager.Instance.PlayNavigation(TutorialManager.NavigationId.FuncUnitEvolveComplete, true));
        resultStatus.SwitchActiveButton(true);
    }

}
