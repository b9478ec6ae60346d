/*
 * Shows the patrol end screen for one second, then moves to the patrol scene.
 */
using UnityEngine;
using System.Collections;
using UI;

/// <summary>
/// 巡回の終了画面のパッケージ
/// </summary>
public class PatrolEndPackage : PackageBase
{
    /// <summary>
    /// 起動時のオブジェクト設定
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// 開始処理
    /// </summary>
    protected override void Start()
    {
        base.Start();

        // Started by name, so it only runs while the method keeps the name "express".
        StartCoroutine("express");

    }

    private IEnumerator express()
    {
        yield return new WaitForSeconds(1);

		Singleton<SceneManager>.Instance.NextScene(SceneLabel.Patrol, true);

        yield return 0;
    }

}
