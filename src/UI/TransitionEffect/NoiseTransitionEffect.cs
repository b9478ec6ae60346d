using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.TransitionEffect
{
	/// <summary>
	/// Covers the package with a noise image that flickers in, stays while the screens change,
	/// and fades out.
	/// </summary>
	public class NoiseTransitionEffect : TransitionEffectBase
	{
		private const float inTime = 0.2f;
		private const float outTime = 0.3f;

		[SerializeField]
		private Image noiseImage = null;

		public override IEnumerator Show()
		{
			noiseImage.enabled = true;
			noiseImage.color = Color.clear;
			iTween.ColorTo(noiseImage.gameObject, Color.white, inTime);
			yield return new WaitForSeconds(inTime);
		}

		public override IEnumerator Hide()
		{
			iTween.ColorTo(noiseImage.gameObject, Color.clear, outTime);
			yield return new WaitForSeconds(outTime);
			noiseImage.enabled = false;
		}
	}
}
