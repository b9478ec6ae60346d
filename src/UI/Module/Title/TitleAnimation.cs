using UnityEngine;

namespace UI.Module.Title
{
	/// <summary>
	/// Title screen animation: the logo plays in first, and the "touch screen" prompt appears once
	/// the title can be tapped.
	/// </summary>
	public class TitleAnimation : MonoBehaviour
	{
		[SerializeField]
		private Animator logoAnimator = null;

		[SerializeField]
		private GameObject touchScreen = null;

		private const string LogoStateName = "Logo";

		public void PlayLogoAnimation()
		{
			if (touchScreen != null)
			{
				touchScreen.SetActive(false);
			}
			if (logoAnimator != null)
			{
				logoAnimator.Play(LogoStateName, 0, 0f);
			}
		}

		public void ShowTouchScreen()
		{
			if (touchScreen != null)
			{
				touchScreen.SetActive(true);
			}
		}
	}
}
