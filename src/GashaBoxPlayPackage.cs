/*
 * Plays the gacha box animation and then hands off to the gacha result screen. OnCreate takes the
 * play data from the scene parameters and instantiates the animation prefab with the UI camera
 * turned off; the prefab's manager calls the base ShowTouchScreen when its animation ends. A press
 * on the overall button skips a running animation and, once it has ended, opens the Gasha scene
 * with the same play data. OnDestroy turns the UI camera back on and destroys the prefab instance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using App.View.Direction;

/// <summary>
/// GashaBoxPlayPackage
/// </summary>
public class GashaBoxPlayPackage : GashaPlayBasePackage
{
    #region フィールド
    /// <summary>
    /// ガチャ箱演出プレハブ
    /// </summary>
    [SerializeField]
    public GameObject gashaBoxBranchPrefab = null;

    #endregion // フィールド
 
    #region 自動プロパティ

    /// <summary>
    /// ガチャ箱演出のGameObject
    /// </summary>
    private GameObject gashaBoxBranchGo = null;
    
    /// <summary>
    /// GachaBoxPlayManager
    /// </summary>
    private GachaBoxPlayManager gachaBoxPlayManager;

    /// <summary>
    /// ガチャ演出データ
    /// </summary>
    private GashaPlayData gashaPlayData;
    #endregion // プロパティ

    public GashaBoxPlayPackage()
    {
    }

    public override IEnumerator OnCreate(Hashtable sceneParams)
    {
        yield return StartCoroutine(base.OnCreate(sceneParams));
        // The as cast yields null when the key is missing or holds another type, and that null is
        // passed on to the result scene.
        gashaPlayData = sceneParams[GashaPlayPackage.Keys.GashaPlayData] as GashaPlayData;

        // Runs only after base creation and after gashaPlayData is set, so the play data is in
        // place before the animation starts.
        PlayGasha();
    }

    /// <summary>
    /// 取り巻きのOnStop実行時には発行中のcoroutineを止めておきます
    /// </summary>
    public override void OnStop()
    {
        // CoroutineのCreateが優先で処理される為
        base.StopCoroutine("OnCreate");
        base.StopCoroutine("EnableSkip");

        base.OnStop();
    }

    /// <summary>
    /// ガッシャーーン！
    /// </summary>
    private void PlayGasha()
    {
        // UIのカメラを切っておく
        Singleton<SceneManager>.Instance.UiCamera.enabled = false;

        // ガチャ演出を再生するプレハブを生成
        gashaBoxBranchGo = (GameObject)GameObject.Instantiate(gashaBoxBranchPrefab);

        // 演出の管理スクリプト
        gachaBoxPlayManager = gashaBoxBranchGo.GetComponent<GachaBoxPlayManager>();


        // 演出終了時に呼ばれるコールバック
        gachaBoxPlayManager.OnEndAnimation = ShowTouchScreen;
        // 初期化
        gachaBoxPlayManager.Initialize();
    }

    protected override void OnDestroy()
    {
        // UIのカメラはきり忘れないように戻しておく
        Singleton<SceneManager>.Instance.UiCamera.enabled = true;

        // The check covers a destroy before PlayGasha has run, when no instance exists.
        if(gashaBoxBranchGo != null)
        {
            Destroy(gashaBoxBranchGo);
            gashaBoxBranchGo = null;
        }
    }

    /// <summary>
    /// ガチャ結果に移る
    /// </summary>
    private void ChageGashaResultScene()
    {
        // ハッシュテーブルの用意
        Hashtable nextSceneParam = new Hashtable();
        // Hands the same play data on to the result scene.
        nextSceneParam.Add(GashaPackage.Keys.GashaPlayData , gashaPlayData);
        
        // Gasha scene opens with no transition effect.
        Singleton<SceneManager>.Instance.NextScene(SceneLabel.Gasha, true ,UI.TransitionEffect.EffectType.None , nextSceneParam ,false);

    }

    /// <summary>
    /// オーバーオールボタンを押し時のコールバックです
    /// </summary>
    public void OnClickOverallButton()
    {
        // 演出が終了しているならガチャ結果に移る
        if (gachaBoxPlayManager.IsEndAnimation())
        {
            // A press after the animation has ended goes to the results; a press during it only
            // skips.
            ChageGashaResultScene();
        }
        else
        {
            gachaBoxPlayManager.Skip();
        }
    }
}
