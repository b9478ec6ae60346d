/*
 * Scene package that requests the Adv scene as soon as it wakes. Its handlers either reopen Adv
 * with AdvStage as the next-scene parameter or return to the previous scene.
 */
using UnityEngine;
using System.Collections;

public class AdvStagePackage : PackageBase
{
    protected override void Awake()
    {
        base.Awake();
    
        Singleton<SceneManager>.Instance.NextScene(SceneLabel.Adv, true);
    }
    
    #region 一覧へ遷移

    private void onListButton(GameObject obj) {
        Hashtable next_params = new Hashtable();
        // The AdvStage label is stored as a string under AdvPackage's next-scene key, and this
        // table is passed to NextScene.
        next_params.Add(AdvPackage.Keys.NextSceneLabel, SceneLabel.AdvStage.ToString());

        Singleton<SceneManager>.Instance.NextScene(SceneLabel.Adv, true, UI.TransitionEffect.EffectType.None, next_params, false);
    }
    #endregion
    #region 戻るボタン
    private void onReturnButton() {
        Singleton<SceneManager>.Instance.PrevScene(true);
    }
    #endregion
}
