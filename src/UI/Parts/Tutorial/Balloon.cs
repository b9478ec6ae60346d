using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Parts.Tutorial
{
	/// <summary>
	/// The navigator's speech balloon. It pops open sized for the whole message, the text is then
	/// typed into it, and it shrinks away when the message is done.
	/// </summary>
	public class Balloon : MonoBehaviour
	{
		private const float PopTime = 0.15f;

		[SerializeField]
		private Text messageText = null;

		[SerializeField]
		private ContentSizeFitter sizeFitter = null;

		public IEnumerator ShowBalloon(string allText)
		{
			// The full text lays the balloon out at its final size before typing starts.
			messageText.text = allText;
			if (sizeFitter != null)
			{
				sizeFitter.SetLayoutVertical();
			}
			messageText.text = string.Empty;
			transform.localScale = new Vector3(0f, 0f, 1f);
			gameObject.SetActive(true);
			iTween.ScaleTo(gameObject, iTween.Hash("x", 1f, "y", 1f, "time", PopTime, "easetype", iTween.EaseType.easeOutBack));
			yield return new WaitForSeconds(PopTime);
			transform.localScale = Vector3.one;
		}

		public void ShowMessage(string text)
		{
			messageText.text = text;
		}

		public IEnumerator HideBalloon()
		{
			iTween.ScaleTo(gameObject, iTween.Hash("x", 0f, "y", 0f, "time", PopTime));
			yield return new WaitForSeconds(PopTime);
			gameObject.SetActive(false);
			transform.localScale = Vector3.one;
			messageText.text = string.Empty;
		}
	}
}
