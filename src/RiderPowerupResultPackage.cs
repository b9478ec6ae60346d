/*
 * Shows the result of an enhancement: it reads the Enhance model from "Update", shows the updated
 * unit and the info icons, and on close moves to nextScene with the updated unit under "Unit". In
 * tutorial mode a completion navigation plays with the buttons disabled, and nextScene is switched
 * to MyPage.
 */
using System.Collections;
using App.Model.UnitUpdate.Enhance;
using UI.Module.Rider.Powerup;
using UI.Parts.Unit.Enhance.Icon;
using UnityEngine;


public class RiderPowerupResultPackage : PackageBase {

    [SerializeField]
    protected ResultRiderStatusModule resultStatus;


    [SerializeField]
    protected EnhancedInfoIcons enhanedInfoIcons;


    protected Enhance enhance;


    /// <summary>
    /// Stays RiderPowerup unless the tutorial navigation runs, which sets it to MyPage.
    /// </summary>
    protected SceneLabel nextScene = SceneLabel.RiderPowerup;


    public override IEnumerator OnCreate(Hashtable sceneParams) {
        enhance = (Enhance)sceneParams["Update"];
        resultStatus.Initialize();
        resultStatus.closeButtonCallback = OnClose;
        resultStatus.SetUnit(enhance.GetUpdated(), true);
        enhanedInfoIcons.UpdateView(enhance);
        yield return new WaitForEndOfFrame();
        StartCoroutine(TryPlayFuncTutorialNavigation());
    }

    public override void OnStart() {
        base.OnStart();
    }

    public void OnClose() {
        resultStatus.Hide();
        // The next scene receives the updated unit under "Unit", not the whole Enhance model.
        var parameter = new Hashtable {
            {"Unit", enhance.GetUpdated()}
        };
        Singleton<SceneManager>.Instance
            .NextScene(nextScene, true,
                       UI.TransitionEffect.EffectType.None,parameter);
    }
    
    IEnumerator TryPlayFuncTutorialNavigation(){
        if(!enhance.IsTutorial){
            yield break;
        }
        resultStatus.SwitchActiveButton(false);
        // Set before the navigation starts, so a close after the tutorial leads to MyPage.
        nextScene = SceneLabel.MyPage;
        yield return StartCoroutine(TutorialManager.Instance.PlayNavigation(TutorialManager.NavigationId.FuncUnitEnhanceComplate, true));
        resultStatus.SwitchActiveButton(true);
    }

}
