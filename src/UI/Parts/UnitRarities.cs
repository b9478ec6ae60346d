using UnityEngine;

namespace UI.Parts
{
	/// <summary>
	/// Activates only the object at position rarity - 1, for example index 2 for rarity 3, and
	/// hides all for rarities out of range.
	/// </summary>
	public class UnitRarities : MonoBehaviour
	{
		[SerializeField]
		private GameObject[] objects = new GameObject[7];
		
		public void SetRarity(int rarity)
		{
			for (var i = 0; i < objects.Length; i++) {
				objects[i].SetActive (i == (rarity - 1));
			}
		}
	}
}
