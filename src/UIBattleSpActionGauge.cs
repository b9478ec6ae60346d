/*
 * Fades a set of images in or out on top of the base gauge's behavior. SetVisible sets the images
 * to a start alpha and arms the fade, then Update lerps the alpha toward the opposite end over
 * fadeTime using Time.deltaTime.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 味方必殺発動ゲージ.
/// </summary>
public class UIBattleSpActionGauge : UIBattleGauge
{
    [SerializeField]
    private float fadeTime = 0.5f;

    [SerializeField]
    private Image[] fadeImages;

    private float startAlpha;

    private float countTime;

    public override void SetData(IUIBattleGaugeTarget target, IUIBattleGaugeAttribute attr)
    {
        base.SetData(target, attr);

        // Starts hidden, at alpha 0, with no fade.
        this.SetVisible(false, false);
    }

    /// <summary>
    /// Set Visibility.
    /// </summary>
    /// <param name="isVisible"> Is Visible </param>
    /// <param name="isFade"> Is Fade </param>
    public void SetVisible(bool isVisible, bool isFade)
    {
        // Visible without fade is 1 and hidden without fade is 0, while a fade starts from the
        // other end, so a fade-in starts at 0 and a fade-out at 1.
        float goalAlpha = (isVisible != isFade) ? 1.0f : 0.0f;

        foreach (Image image in this.fadeImages)
        {
            Color c = image.color;
            c.a = goalAlpha;
            image.color = c;
        }

        // countTime equal to fadeTime marks the fade as done, so a call without fade stops Update
        // from changing alpha.
        this.countTime = isFade ? 0 : this.fadeTime;
        this.startAlpha = goalAlpha;
    }

    protected override void Update()
    {
        base.Update();

        if (!this.IsInitialized || this.countTime >= this.fadeTime)
        {
            return;
        }

        this.countTime += Time.deltaTime;
        // Lerps to 1 when the fade began at 0, otherwise to 0; with fadeTime 0.5, a fade-in is at
        // alpha 0.5 after 0.25 seconds.
        float nowAlpha = Mathf.Lerp(this.startAlpha, (this.startAlpha < float.Epsilon) ? 1.0f : 0.0f, this.countTime / this.fadeTime);

        foreach (Image image in this.fadeImages)
        {
            Color c = image.color;
            c.a = nowAlpha;
            image.color = c;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        this.fadeImages = null;
    }
}
