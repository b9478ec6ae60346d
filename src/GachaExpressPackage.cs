/*
 * Short pause screen between a gacha draw and its result: Start launches the express coroutine by
 * name, which waits one second and then requests the GachaResult scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// GachaExpressPackage
/// </summary>
public class GachaExpressPackage : PackageBase
{
    
    // -------------------------------------------------

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public GachaExpressPackage() 
        : base()
    {
    }

    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// 開始
    /// </summary>
    protected override void Start()
    {
        base.Start();
        // Started by string name, so the name must match the method exactly, and
        // StopCoroutine("express") can stop it.
        StartCoroutine("express");
    }

    /// <summary>
    /// 一瞬待機してからガチャの結果へ遷移する
    /// </summary>
    private IEnumerator express()
    {
        yield return new WaitForSeconds(1f);

        Singleton<SceneManager>.Instance.NextScene(SceneLabel.GachaResult, true);
        yield return 0;
    }
}
