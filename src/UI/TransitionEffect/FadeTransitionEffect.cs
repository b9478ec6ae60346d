using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.TransitionEffect
{
	/// <summary>
	/// Fades a full-screen image to black while the screens change and back to clear afterwards.
	/// </summary>
	public class FadeTransitionEffect : TransitionEffectBase
	{
		private const float fadeTime = 0.3f;

		[SerializeField]
		private Image fadeImage = null;

		public override IEnumerator Show()
		{
			fadeImage.enabled = true;
			fadeImage.color = Color.clear;
			iTween.ColorTo(fadeImage.gameObject, Color.black, fadeTime);
			yield return new WaitForSeconds(fadeTime);
		}

		public override IEnumerator Hide()
		{
			iTween.ColorTo(fadeImage.gameObject, Color.clear, fadeTime);
			yield return new WaitForSeconds(fadeTime);
			fadeImage.enabled = false;
		}
	}
}
