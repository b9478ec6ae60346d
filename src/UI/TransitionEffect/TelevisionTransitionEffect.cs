/*
 * Show resets the three images, enables them, then runs two half-second phases: the masks grow
 * from zero height while the line fades in, then the line thins and fades out. Hide only disables
 * the images, with no animation.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.TransitionEffect
{
	/// <summary>
	/// The television switch-off: two black masks close from the top and bottom onto a blue line,
	/// which then fades. Its partner TelevisionTransitionEndEffect opens the picture again.
	/// </summary>
	public class TelevisionTransitionEffect : TransitionEffectBase
	{
		[SerializeField] private Image blackMaskUp;
		[SerializeField] private Image blackMaskDown;
		[SerializeField] private Image blueLine;

		/// <summary>
		/// Only the Y parts are read: the masks tween up to 1.2 in Y, and the line starts each Show
		/// at 0.5.
		/// </summary>
		private readonly Vector3 maskScale = new Vector3(1f, 1.2f, 1f);
		private readonly Vector3 lineScale = new Vector3(1f, .5f, 1f);

		/// <summary>
		/// Each phase waits this long, so Show lasts 0.5 + 0.5 = 1 second.
		/// </summary>
		private const float animationTime = 0.5f;
		private const float lineEndScaleY = 0.1f;

		public override IEnumerator Show()
		{
			// 塗りつぶしを閉じて水平線にする
			blackMaskUp.transform.localScale = new Vector3(1f, 0f, 1f);
			blackMaskDown.transform.localScale = new Vector3(1f, 0f, 1f);
			blueLine.transform.localScale = lineScale;
			// Starting clear lets the first phase fade the line in to white.
			blueLine.color = Color.clear;
			ChangeEnabledEffects(true);

			iTween.ScaleTo(blackMaskUp.gameObject, iTween.Hash(
				"y", maskScale.y,
				"time", animationTime,
				"easetype", iTween.EaseType.linear
			));
			iTween.ScaleTo(blackMaskDown.gameObject, iTween.Hash(
				"y", maskScale.y,
				"time", animationTime,
				"easetype", iTween.EaseType.linear
			));
			iTween.ColorTo(blueLine.gameObject, Color.white, animationTime);
			yield return new WaitForSeconds(animationTime);

			// 水平線を細くして消す
			iTween.ScaleTo(blueLine.gameObject, iTween.Hash(
				"y", lineEndScaleY,
				"time", animationTime,
				"easetype", iTween.EaseType.linear
			));
			iTween.ColorTo(blueLine.gameObject, Color.clear, animationTime);
			yield return new WaitForSeconds(animationTime);
		}

		public override IEnumerator Hide()
		{
			// Scales and colours stay as Show left them; Show resets them before its next run.
			ChangeEnabledEffects(false);
			yield return null;
		}

		private void ChangeEnabledEffects(bool isEnabled)
		{
			blackMaskUp.enabled = isEnabled;
			blackMaskDown.enabled = isEnabled;
			blueLine.enabled = isEnabled;
		}
	}
}
