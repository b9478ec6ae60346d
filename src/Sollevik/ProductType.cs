/*
 * Groups three string constants used as lowercase, hyphenated product type identifiers.
 */
using UnityEngine;
using Sollevik;

namespace Sollevik
{
	public class ProductType
	{
		public const string Consumable = "consumable";
		
		public const string NonConsumable = "non-consumable";

		public const string Subscription = "subscription";	
	}
}
