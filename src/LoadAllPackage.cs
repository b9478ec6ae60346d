/*
 * Shows a completion popup when the full data download screen starts. When that popup's callback
 * fires, it moves on to one of two scenes: the scene passed in at creation, or else the scene the
 * scene manager returns for index 1. The popup is created once per instance and destroyed when the
 * package finishes.
 */
using System.Collections;
using UnityEngine;
using UI.Module.Common;
using UI.Module.LoadingData;


/// <summary>
/// 全データDL画面のパッケージ
/// </summary>
public class LoadAllPackage : PackageBase
{
    [SerializeField]
    private LoadingDataModule dataModule;//ロードモジュール

    private Hashtable param;

    private CommonPopup downloadFinishPopup;

    private const string NextSceneKey = "nextScene";

    private SceneLabel nextScene = SceneLabel.Logo;


    /// <summary>
    /// 作成
    /// </summary>
    public override IEnumerator OnCreate(Hashtable data)
    {
        yield return StartCoroutine(base.OnCreate(data));
        // Kept so the popup callback can read the "nextScene" entry later; the callback also
        // handles a null table.
        this.param = data;
    }

    /// <summary>
    /// 開始
    /// </summary>
    public override void OnStart()
    {
        if (downloadFinishPopup == null)
        {
            downloadFinishPopup = ModuleFactory.CreateModule<CommonPopup>();
        }

        var popData = new Hashtable();
        popData.Add(
            "MainText",
            Singleton<LocaleTextManager>.Instance.GetText("DOWNLOAD_FINISH_POPUP_MESSAGE")
            );
        Singleton<SceneManager>.Instance.AddPopup(downloadFinishPopup,
            Singleton<LocaleTextManager>.Instance.GetText("DOWNLOAD_FINISH_POPUP_TITLE"),

            popup =>
            {
                // A stored value must be a boxed SceneLabel, or the cast throws.
                nextScene = this.param != null && this.param.ContainsKey(NextSceneKey)
                            ? (SceneLabel)this.param[NextSceneKey]
                            : Singleton<SceneManager>.Instance.GetSceneLabel(1);
                Singleton<SceneManager>.Instance.NextScene(nextScene, true, UI.TransitionEffect.EffectType.Fade);
            },
            popData
            );
    }

    /// <summary>
    /// 終了処理
    /// </summary>
    public override void OnFinish()
    {
        base.OnFinish();

        if (downloadFinishPopup != null)
        {
            // Removes the popup created in OnStart together with this package.
            Destroy(downloadFinishPopup.gameObject);
        }
    }
}
