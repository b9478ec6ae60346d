/*
 * On the first Update, SSInit looks up a Script_SpriteStudio_Root on the attached button object.
 * It plays animation 0 there and hooks the play-end callback to PlayEndSSAnimation.
 */
using UnityEngine;

namespace UI.Parts.Common
{
	public class SSAnimationButton : MonoBehaviour
	{
		protected bool isSSInit;

		public GameObject goSSAnimSupportButton;

		protected Script_SpriteStudio_Root partsRootSupportButton;

		public virtual void Start()
		{
		}

		public virtual void Update()
		{
			if(!isSSInit)
			{
				SSInit();
			}
		}

		protected virtual void SSInit(int type = 0)
		{
			if(isSSInit)
			{
				return;
			}

			if(goSSAnimSupportButton != null)
			{
				partsRootSupportButton = goSSAnimSupportButton.GetComponent<Script_SpriteStudio_Root>();
				if(partsRootSupportButton != null)
				{
					partsRootSupportButton.AnimationPlay(type);
					partsRootSupportButton.FunctionPlayEnd = PlayEndSSAnimation;
				}
			}

			// Set even when no root is found, so a missing component is not searched for again on
			// every frame.
			isSSInit = true;
		}

		public virtual void SetAnimation(int type, int times = -1)
		{
			if(partsRootSupportButton != null)
			{
				partsRootSupportButton.AnimationPlay(type, times);
			}
		}

		public virtual bool PlayEndSSAnimation(Script_SpriteStudio_Root root, GameObject ObjectControl)
		{
			return true;
		}

		protected virtual void OnDestroy()
		{
			goSSAnimSupportButton = null;
			partsRootSupportButton = null;
		}
	}
}
