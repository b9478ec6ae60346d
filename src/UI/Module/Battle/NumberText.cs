/*
 * Shows an integer in a UI Text, and reading it parses the text back with int.Parse.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

namespace UI.Module.Battle
{
	[Serializable]
	public class NumberText
	{
		public Text numberText;

		public int number {
			get { return int.Parse (numberText.text); }

			set { numberText.text = value.ToString (); }
		}
	}
}
