/*
 * Summon button with a fill gauge and a point counter on top of SSAnimationButton. Awake sets both
 * to zero. SSInit swaps in the SpriteStudio root from an attached controller, and every animation
 * end sends the button back to its Off animation.
 */
using UnityEngine;
using UnityEngine.UI;
using BattleScene.UI;
using UI.Parts.Common;

public class SummonButton : SSAnimationButton
{
	public enum SSAnimTypeLevelUpButton
	{
		Off = 0, // 髱嶺ｺ､蜻ｳ
		On,	// 譖ｲ縺托ｼ枝討陦ｨ遉ｺ
	}

	/// <summary>
	/// Limits of the fill amount that SetSummonGauge clamps to.
	/// </summary>
	private const float gaugeRateMin = 0.0f;
	private const float gaugeRateMax = 1.0f;

    [SerializeField]
    private Image imgSummonBody;
    [SerializeField]
    private Text textSummonPoints;
	[SerializeField]
	private BattleSSAttachController attachController;

    void Awake()
    {
        this.SetSummonGauge(0.0f);
		this.UpdateSummonPoint (0);
    }

	protected override void SSInit (int type = 0)
	{
		if (attachController != null) {
			// When a BattleSSAttachController is assigned, its SpriteStudio root replaces
			// goSSAnimSupportButton before the base initialisation runs.
			goSSAnimSupportButton = attachController.TargetSSRoot.gameObject;
		}
		base.SSInit (type);
	}

	public override void SetAnimation (int type, int times = -1)
	{
		base.SetAnimation (type, times);
	}

	/// <summary>
	/// When any animation ends, the button goes back to the Off animation.
	/// </summary>
	public override bool PlayEndSSAnimation (Script_SpriteStudio_Root root, GameObject ObjectControl)
	{
		// Passes 0 as the times argument, where SetAnimation's default is -1.
		this.SetAnimation ((int)SSAnimTypeLevelUpButton.Off, 0);
		return true;
	}

    /// <summary>
    /// 蜿ｬ蝟壼勣謳阪ご繝ｼ繧ｸ・医・繝ｼ繧ｻ繝ｳ繝卵ｼ峨・險ｭ螳壹ｒ陦後≧
    /// </summary>
    /// <param name="aPercent">荳ｭ霄ｫ縺ｮ貍泌・鬪也茜蜿門ｾ丈ｸ企剞・・ｼ・ｼ・・ｼ・・ｼ・</param>
    public void SetSummonGauge(float aPercent)
    {
        // For example, 1.3 shows a full gauge and -0.2 an empty one.
        imgSummonBody.fillAmount = Mathf.Clamp(aPercent, gaugeRateMin, gaugeRateMax);
    }

    /// <summary>
    /// 蜿ｬ蝟壼勣謳阪・豕絶E荳頑枚蟄礼分蜿ｷ繧呈峩譁ｰ縺吶ｋ
    /// </summary>
    /// <param name="value">蜿ｬ蝟壼勣謳阪・豕絶E謨ｰ蛟､縲り｡ｨ遉ｺ繧貞､画峩縺吶ｋ蝣ｴ蜷医・SetSummonGauge繧貞茜逕ｨ縺吶ｋ</param>
    public void UpdateSummonPoint(int value)
    {
        // Shows the raw integer, for example 12 as "12", with no padding or separators.
        textSummonPoints.text = value.ToString ();
    }

	protected override void OnDestroy ()
	{
		base.OnDestroy ();
        this.imgSummonBody = null;
        this.textSummonPoints = null;
		this.attachController = null;
	}
}
