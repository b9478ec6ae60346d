using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.TransitionEffect
{
	/// <summary>
	/// No visible transition: only a clear blocker that keeps taps off the screens while they change.
	/// </summary>
	public class NoneTransitionEffect : TransitionEffectBase
	{
		[SerializeField]
		private Image blocker = null;

		public override IEnumerator Show()
		{
			if (blocker != null)
			{
				blocker.enabled = true;
			}
			yield break;
		}

		public override IEnumerator Hide()
		{
			if (blocker != null)
			{
				blocker.enabled = false;
			}
			yield break;
		}
	}
}
