using System;
using UnityEngine.UI;

namespace UI.Module.Battle
{
	/// <summary>
	/// A number label shown as a gain, "+120".
	/// </summary>
	[Serializable]
	public class NumberPlusText
	{
		public Text numberText;

		private int numberValue = 0;

		public int number {
			get { return numberValue; }

			set {
				numberValue = value;
				numberText.text = "+" + value.ToString();
			}
		}
	}
}
