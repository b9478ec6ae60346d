/*
 * Holds the card parts that EnhancedBranchPlayer's ChangeCard retextures and tints.
 */
using UnityEngine;

namespace App.View.Direction
{
	public class EnhancedCard : MonoBehaviour
	{
		public GameObject	cardObject;
		public GameObject	cardLightObject;
		public GameObject	markObject;
		public GameObject	flashbject;
	}
}
