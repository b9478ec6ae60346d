/*
 * Plays the opening movie with a skip button. Once the movie reaches its end or skip is pressed,
 * it stops the movie and leaves for the Other scene if that was the previous scene, or for the
 * title otherwise. Awake hides the player and the button, and Start switches the main canvas
 * scaler to Expand and reveals them. Update polls IsSetNextScene each frame and restores the
 * scaler mode before the transition.
 */
using UnityEngine;
using UnityEngine.UI;
using UI;

/// <summary>
/// オープニングシーンのパッケージ
/// </summary>
public class OpeningPackage : PackageBase
{
    /// <summary>
    /// ロードされた動画を再生するスクリプト
    /// </summary>
    [SerializeField]
    private CriManaMovieController manaMovieController;

    /// <summary>
    /// ロードされた動画を再生するスクリプト(Obj)
    /// </summary>
    [SerializeField]
    private GameObject manaPlayerObj;

    /// <summary>
    /// スキップボタンオブジェクトの指定
    /// </summary>
    [SerializeField]
    private GameObject skipButton;

    /// <summary>
    /// 次への遷移済みならtrue
    /// </summary>
    private bool bNextScene;

    /// <summary>
    /// スキップボタンクリック時にtrue
    /// </summary>
    private bool bClickSkip;

    /// <summary>
    /// 起動時のオブジェクト設定
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        manaPlayerObj.SetActive(false);
        skipButton.SetActive(false);
    }

    /// <summary>
    /// 開始処理
    /// </summary>
    protected override void Start()
    {
        base.Start();

        //CanvasScaler設定
        CanvasRoot cRoot = Singleton<SceneManager>.Instance.GetCanvasRoot(CanvasLabel.PackageMain);
        cRoot.scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
		
        PlayMovie();
    }

    /// <summary>
    /// 更新処理
    /// </summary>
    protected override void Update() 
    {
        base.Update();

        //動画終了、スキップボタンクリックでの遷移判定
        if (IsSetNextScene())
        {
            manaMovieController.Stop();
            // Latched so IsSetNextScene returns false from now on, and the transition is requested
            // only once.
            bNextScene = true;
			
            //CanvasScaler設定戻す
            CanvasRoot cRoot = Singleton<SceneManager>.Instance.GetCanvasRoot(CanvasLabel.PackageMain);
            // Undoes the Expand mode set in Start so later scenes get the usual scaling.
            cRoot.scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;

            // Coming from the Other scene, for example through its movie button, returns there;
            // every other origin goes to the title.
            if (Singleton<SceneManager>.Instance.OldScene == SceneLabel.Other)
            {
                Singleton<SceneManager>.Instance.NextScene(SceneLabel.Other, true);
            }
            else
            {
                Singleton<SceneManager>.Instance.NextScene(SceneLabel.Title, true);
            }
			
        }
    }

    /// <summary>
    /// 動画再生
    /// </summary>
    private void PlayMovie()
    {
        manaPlayerObj.SetActive(true);
        skipButton.SetActive(true);
    }

    /// <summary>
    /// 次への遷移を行うか判定する
    /// </summary>
    private bool IsSetNextScene()
    {
        if (bNextScene)
        {
            return false;
        }

        if (bClickSkip)
        {
            return true;
        }

        // Polled every frame, so a movie that finishes without a skip leaves through this branch.
        if (manaMovieController.player.status == CriMana.Player.Status.PlayEnd)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Skipボタンを押した
    /// </summary>
    public void OnClickSkipButton()
    {
        // シーン遷移中は何もしない
        if (Singleton<SceneManager>.Instance.IsSceneChanging) { return; }

        Singleton<App.SoundManager>.Instance.PlaySE(App.SeId.OkOrSkip);
        // Only sets a flag; the stop and the transition happen in the next Update.
        bClickSkip = true;
    }
}
