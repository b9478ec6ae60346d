/*
 * Runs the startup sequence. A black cover fades away to reveal the startup warning, fades back to
 * black, and waits a little more. It then moves to the opening movie on the first launch recorded
 * in PlayerPrefs, or to the title otherwise. OnCreate reads the viewed flag before starting
 * ShowRoutine, which drives the timing with iTween fades and matching waits and ends in
 * OnCompleteFadeout. A timing record named "Logo" spans from OnCreate to that transition.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using App.Util;
using App.Core;

/// <summary>
/// ロゴシーンのパッケージ
/// </summary>
public class LogoPackage : PackageBase
{
    public const string OpeningMovieKey = "OpeningMovieKey";

    /// <summary>
    /// 黒のカバー
    /// </summary>
    [SerializeField]
    private Image coverImg;

    /// <summary>
    /// 起動時注意画像
    /// </summary>
    [SerializeField]
    private GameObject startupWarning;

    /// <summary>
    /// ロゴ画像
    /// </summary>
    [SerializeField]
    private GameObject logo;

    /// <summary>
    /// オープニング動画視聴済みフラグ
    /// </summary>
    private bool isViewedMovie;

    /// <summary>
    /// 起動時のオブジェクト設定
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        if (startupWarning == null || logo == null || coverImg == null)
        {
            Debug.LogError("Object is Null");
        }

        // 初期化
        coverImg.color = Color.black;
        startupWarning.SetActive(true);
        logo.SetActive(false);
    }

    /// <summary>
    /// 作成開始処理
    /// </summary>
    public override IEnumerator OnCreate()
    {
        Singleton<TimeReportManager>.Instance.Record("Logo", string.Empty);

        // Read before the fades start, so the choice in OnCompleteFadeout uses the value from
        // launch time.
        isViewedMovie = PlayerPrefs.GetBool(OpeningMovieKey, false);

        yield return StartCoroutine(base.OnCreate());

        StartCoroutine(ShowRoutine());
    }

    /// <summary>
    /// 表示
    /// </summary>
    private IEnumerator ShowRoutine()
    {
        // 起動注意のフェードイン
        iTween.FadeTo(coverImg.gameObject,
            iTween.Hash("alpha", 0, "time", Core.EffectConfig.warningFadeinWait));

        yield return new WaitForSeconds(Core.EffectConfig.warningFadeinWait);

        // 起動注意のフェードアウト
        iTween.FadeTo(coverImg.gameObject,
            iTween.Hash(
                "alpha", 1,
                "delay", Core.EffectConfig.warningFadeoutDelay,
                "time", Core.EffectConfig.warningFadeoutWait
            ));

        // Waits for the fade-out's delay plus its duration, so the routine resumes only once the
        // cover is fully black again.
        yield return new WaitForSeconds(Core.EffectConfig.warningFadeoutDelay + Core.EffectConfig.warningFadeoutWait);

        yield return new WaitForSeconds(Core.EffectConfig.logoAfterWait);

        OnCompleteFadeout();
    }

    /// <summary>
    /// フェードアウト完了
    /// </summary>
    private void OnCompleteFadeout()
    {
        if (!isViewedMovie)
        {
            // Stored before leaving so every later launch goes straight to the title.
            PlayerPrefs.SetBool(OpeningMovieKey, true);
            Singleton<SceneManager>.Instance.NextScene(SceneLabel.Opening, true);
        }
        else { 
            Singleton<SceneManager>.Instance.NextScene(SceneLabel.Title, true);
        }

        // Closes the timing record started in OnCreate.
        Singleton<TimeReportManager>.Instance.Finish("Logo");
    }
}
