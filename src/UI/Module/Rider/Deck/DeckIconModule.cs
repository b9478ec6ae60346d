/*
 * Fills a fixed row of icon slots with one rider each; the array initializer creates seven slots.
 */
using App;
using App.Model;
using UI.Parts.Common.Icon;
using UnityEngine;

namespace UI.Module.Rider.Deck
{
	public class DeckIconModule : MonoBehaviour
	{
		[SerializeField]
		private IconContent[] icons = new IconContent[7];

		public void CreateIcons( UserRider[] riders )
		{
			if( riders == null )
			{
				Debug.LogError("riders is null.");
				return;
			}

			// The lengths must match exactly. Null entries are allowed and show an empty icon with
			// the attribute-0 frame.
			if( icons.Length != riders.Length )
			{
				Debug.LogErrorFormat("does not match length {0} != {1}.", icons.Length, riders.Length);
				return;
			}

			for( int i = 0 ; i < riders.Length ; i++ )
			{
				icons [i].SetIconContent (riders[i]);
			}
		}
	}
}
