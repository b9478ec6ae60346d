/*
 * Extends the gauge with a boss marker and a retreat-line marker. SetData runs the base setup,
 * shows the boss image only for the Boss type, and places the retreat line when the value source
 * asks for it and its rate falls inside the allowed band.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBattleHpGauge : UIBattleGauge
{
	public enum UIBattleHpGaugeType
	{
		Carrier,
		Boss,
		Rival,
		Lesser,
	}

	public interface IUIBattleHpGaugeAttribute : IUIBattleGaugeAttribute
	{
		UIBattleHpGaugeType GetType();
		float GetRetreatHpRate();
		bool IsRetreatLineVisible();
	}

	[SerializeField]
	private Image imageBoss = null;
	[SerializeField]
	private Image RetreatLine = null;

	// 撤退線を表示しないHP割合 (1に近いと見えなくなるので、1に近い値はセットしないこと)
	private const float HideRetreatLineRate = 0.084f;

	public void SetData(IUIBattleGaugeTarget target, IUIBattleHpGaugeAttribute attr)
	{
		base.SetData(target, attr);

		imageBoss.gameObject.SetActive(attr.GetType() == UIBattleHpGaugeType.Boss);

		// 撤退線の位置を設定する
		if (attr.IsRetreatLineVisible())
		{
			float retreatRate = attr.GetRetreatHpRate();
			// The line is positioned and activated only for rates strictly between 0.084 and
			// 0.916; other rates leave it as it is.
			if (HideRetreatLineRate < retreatRate && retreatRate < 0.916f)
			{
				// The line's existing x position is treated as the full-HP position and scaled by
				// the rate. For example, an x of 200 with a rate of 0.5 moves the line to 100.
				RetreatLine.rectTransform.anchoredPosition =
						new Vector2(RetreatLine.rectTransform.anchoredPosition.x * retreatRate, 0);
				RetreatLine.gameObject.SetActive(true);
			}
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		imageBoss = null;
		RetreatLine = null;
	}
}
