// Stand-in for the Xffect effect system (namespace Xft): XffectEndParticleHide hides the object it
// sits on once the effect it belongs to has stopped playing; ResetStatus shows it again.
using UnityEngine;

namespace Xft
{
	public class XffectEndParticleHide : MonoBehaviour
	{
		public bool Hidden { get; private set; }

		public void ResetStatus()
		{
			Hidden = false;
		}

		private void Update()
		{
			XffectComponent effect = GetComponentInParent<XffectComponent>();
			if (!Hidden && effect != null && !effect.IsPlaying)
			{
				Hidden = true;
			}
		}
	}
}
