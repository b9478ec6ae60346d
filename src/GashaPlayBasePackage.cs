/*
 * Base package for gacha play screens: it turns off the Android back key, keeps the skip button
 * from responding for one second after Start, and gives subclasses ShowTouchScreen to reveal the
 * touch-screen effect when their animation ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// GashaBasePackage
/// </summary>
public class GashaPlayBasePackage : PackageBase
{
    #region フィールド

#pragma warning disable 0649 // 警告無視

    // -------------------------------------------------

    public Button overallButton;


    /// <summary>
    /// skipButton
    /// </summary>
    [SerializeField]
    protected Button SkipButton;

    /// <summary>
    /// TouchScreenビジュアルのエフェクト
    /// </summary>
    [SerializeField]
    protected GameObject touchScreenEffect;
#pragma warning restore 0649 // 警告無視

    // -------------------------------------------------
    #endregion // フィールド

    // -------------------------------------------------

    public GashaPlayBasePackage()
    {
    }

    /// <summary>
    /// androidの戻るボタンを無効
    /// </summary>
    public override bool AndroidBackKeyEnabled()
    {
        // 操作を受け付けない
        return false;
    }

    /// <summary>
    /// 開始
    /// </summary>
    protected override void Start()
    {
        // 演出中にskipボタンを二重に押されないように1秒間ボタンを無効にしておきます
        if (SkipButton != null)
        {
            // Disabling the Button component stops clicks while leaving the button visible;
            // EnableSkip turns it back on after the delay.
            SkipButton.enabled = false;
            StartCoroutine(EnableSkip(1f));
        }
    }

    /// <summary>
    /// skipボタンを指定秒数後に有効にさせる
    /// </summary>
    public IEnumerator EnableSkip(float delay)
    {
        yield return new WaitForSeconds(delay);
        // Start only runs this coroutine after checking that SkipButton is non-null.
        SkipButton.enabled = true;
    }

    /// <summary>
    /// 画面をタッチしてくださいビジュアルを表示
    /// </summary>
    protected void ShowTouchScreen()
    {
        // The effect is optional, and a screen without one just skips the reveal.
        if (touchScreenEffect != null)
        {
            touchScreenEffect.SetActive(true);
        }
    }
}
