using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Parts.Tutorial
{
	/// <summary>
	/// The navigator's speech balloon. It pops open, the message is typed into it, and it shrinks
	/// away when the message is done.
	/// </summary>
	public class Balloon : MonoBehaviour
	{
		private const float PopTime = 0.15f;

		[SerializeField]
		private Text messageText = null;

		public IEnumerator ShowBalloon(string allText)
		{
			// Typing starts from an empty balloon; allText is the message it will hold.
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
