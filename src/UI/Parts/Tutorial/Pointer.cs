using UnityEngine;
using UnityEngine.UI;

namespace UI.Parts.Tutorial
{
	/// <summary>
	/// The tutorial's pointing hand. Action starts its tapping motion, a small press repeated until
	/// the pointer is hidden.
	/// </summary>
	[RequireComponent(typeof(Image))]
	public class Pointer : MonoBehaviour
	{
		private const float PressScale = 0.85f;
		private const float PressTime = 0.4f;

		private Image image;

		public Image Image
		{
			get
			{
				if (image == null)
				{
					image = GetComponent<Image>();
				}
				return image;
			}
		}

		public void Action()
		{
			iTween.Stop(gameObject);
			transform.localScale = Vector3.one;
			iTween.ScaleTo(gameObject, iTween.Hash("x", PressScale, "y", PressScale, "time", PressTime, "looptype", iTween.LoopType.pingPong));
		}

		private void OnDisable()
		{
			transform.localScale = Vector3.one;
		}
	}
}
