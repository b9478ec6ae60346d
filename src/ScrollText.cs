using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ScrollText
/// </summary>
public class ScrollText : MonoBehaviour
{
	#region Fields

	/// <summary>
	/// マスクの大きさ
	/// </summary>
	[SerializeField]
	RectTransform maskRect;

	/// <summary>
	/// 描画クラス
	/// </summary>
	[SerializeField]
	Text text;

	/// <summary>
	/// アニメーションをループさせる際の余白
	/// </summary>
	[SerializeField]
	float textOffset;

	/// <summary>
	/// スクロールの速さ
	/// </summary>
	[SerializeField]
	float movementParSec;

	/// <summary>
	/// アニメーションをスタートさせるまでの待機時間
	/// </summary>
	[SerializeField]
	float startDelay;

	#endregion

	/// <summary>
	/// テキストを設定
	/// </summary>
	public void SetText(string inText)
	{
		text.text = inText;
	}

	/// <summary>
	/// 色を設定
	/// </summary>
	public void SetColor(Color color)
	{
		text.color = color;
	}

	/// <summary>
	/// テキストを新しく設定、通常再生
	/// </summary>
	public void SetTextWithAnimation(string text)
	{
		SetText(text);
		AnimationStart();
	}

	#region アニメーション

	/// <summary>
	/// アニメーションを開始
	/// </summary>
	public void AnimationStart()
	{
		// Stops any running scroll so that a restart never stacks a second tween.
		iTween.Stop(text.gameObject);

		Animation(new Vector3(textOffset, 0, 0), startDelay);
	}

	/// <summary>
	/// アニメーション(スクロール)
	/// </summary>
	/// <param name="pos"></param>
	/// <param name="delay"></param>
	void Animation(Vector3 pos, float delay)
	{
		text.rectTransform.localPosition = pos;

		var maskWidth = maskRect.sizeDelta.x;

		var textWidth = text.preferredWidth + textOffset;

		// Text that fits the mask stays still at the offset position.
		if (textWidth > maskWidth)
		{
			var param = new System.Collections.Hashtable();

			param.Add("x", -textWidth);
			param.Add("delay", delay);
			// Duration is distance over speed: starting at x 200 and ending at -300 at 100 per
			// second takes 5 seconds.
			param.Add("time", (pos.x + textWidth) / movementParSec);
			param.Add("isAnchors", true);
			param.Add("easetype", iTween.EaseType.linear);
			// Called by name on this object when a pass ends, so the loop restarts from the mask's
			// right edge with no delay.
			param.Add("oncomplete", "AnimationRestart");
			param.Add("oncompletetarget", gameObject);

			iTween.MoveTo(text.gameObject, param);
		}
	}

	/// <summary>
	/// アニメーションを再開
	/// </summary>
	void AnimationRestart()
	{
		var maskWidth = maskRect.sizeDelta.x;
		Animation(new Vector3(maskWidth, 0, 0), 0.0f);
	}
	#endregion
}
