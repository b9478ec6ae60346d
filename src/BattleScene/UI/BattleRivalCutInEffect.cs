using UnityEngine;

namespace BattleScene.UI
{
	/// <summary>
	/// The rival cut-in effect prefab: it holds the root the rival's model is placed under and one
	/// decoration object per cut-in type, of which only the chosen type's is shown.
	/// </summary>
	public class BattleRivalCutInEffect : MonoBehaviour
	{
		public enum Type
		{
			Rival,
			BigRival,
			ArchEnemy,
		}

		[SerializeField]
		private GameObject characterRoot;

		/// <summary>
		/// Indexed by Type.
		/// </summary>
		[SerializeField]
		private GameObject[] typeObjects;

		public GameObject GetCharacterRoot()
		{
			return characterRoot;
		}

		public void SetType(Type type)
		{
			if (typeObjects == null)
			{
				return;
			}
			for (int i = 0; i < typeObjects.Length; i++)
			{
				if (typeObjects[i] != null)
				{
					typeObjects[i].SetActive(i == (int)type);
				}
			}
		}
	}
}
