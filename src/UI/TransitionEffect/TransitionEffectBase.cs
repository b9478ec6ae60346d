using System.Collections;
using UnityEngine;

namespace UI.TransitionEffect
{
	/// <summary>
	/// One screen-transition effect. TransitionEffectManager runs Show while the old screen leaves
	/// and Hide once the new one is ready; each routine ends when its animation has finished.
	/// </summary>
	public abstract class TransitionEffectBase : MonoBehaviour
	{
		public abstract IEnumerator Show();

		public abstract IEnumerator Hide();
	}
}
