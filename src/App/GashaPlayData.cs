/*
 * Holds the results and assets of one Gasha draw: the drawn riders, their card sprites keyed by
 * unit id, request data, cost and box results. Rarity queries choose which effects to play. They
 * compare the highest drawn rarity with the thresholds 4 and 7. When a choice is set, they also
 * check the best rarity among the choice's target units. CardTextureList and GetCardSprite look up
 * sprites by unit id.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace App
{
	namespace View
	{
		namespace Direction
		{
			public class GashaPlayData
			{
				/// <summary>
				/// At or above this rarity the rare effect is used; at or above the next one the
				/// rainbow effect is used.
				/// </summary>
				private const int GashaRareLevel = 4;
				private const int GashaRainbowLevel = 7;
				private List<Model.UserRider> userRiderList;

				public Model.GashaChoice choice;

				public GashaPlayData ()
				{
					this.UserRiderList = new List<Model.UserRider> ();
					this.CardSpriteDic = new Dictionary<long, Sprite> ();
				}

				public GashaRequestData GashaRequestData { get; set; }

				public int GashaCost { get; set; }

				public GameObject MainRiderPrefab { get; set; }

				public Dictionary<long, Sprite> CardSpriteDic { get; set; }

				public List<Model.UserRider> UserRiderList {
					get  {
						return userRiderList;
					}
					set {
						userRiderList = value;
					}
				}

				public List<Model.UserRider> FixedUserRiderList { get; set; }

				public List<IReceivable> BoxResults {
					get; 
					set;
				}

				/// <summary>
				/// Builds a new list on each read, with one entry per rider in list order and null
				/// where no sprite is stored for its unit id.
				/// </summary>
				public List<Texture2D> CardTextureList {
					get {
						var list = new List<Texture2D> ();
						foreach (var userRider in UserRiderList) {
							Texture2D texture = null;
							if (CardSpriteDic.ContainsKey (userRider.unit_id)) {
								texture = CardSpriteDic [userRider.unit_id].texture;
							}
							list.Add (texture);
						}
						return list;
					}
				}

				public Model.GashaType GashaType {
					get { 
						if (this.GashaRequestData == null) {
							return Model.GashaType.Unknown; 
						}
						return this.GashaRequestData.GashaType; 
					}
				}

				/// <summary>
				/// Example: a highest drawn rarity of 3 and a choice whose target units reach 5
				/// give true.
				/// </summary>
				public bool IsUseRareEffect ()
				{
					if (GetMaxRarity () >= GashaRareLevel) {
						return true;
					} else if (IsChoice ()) {
						return (choice.GetTargetUnits ().Max (u => u.rarity) >= GashaRareLevel);
					}
					return false;
				}

				public bool IsUseRainbowEffect ()
				{
					if (GetMaxRarity () >= GashaRainbowLevel) {
						return true;
					} else if (IsChoice ()) {
						return (choice.GetTargetUnits ().Max (u => u.rarity) >= GashaRainbowLevel);
					}
					return false;
				}

				public Sprite GetCardSprite (long unitId)
				{
					Sprite sprite;
					if (CardSpriteDic.TryGetValue (unitId, out sprite)) {
						return sprite;
					} else {
						Debug.LogWarningFormat ("sprite does not exists. unit id:{0}.", unitId);
						return null;
					}
				}

				/// <summary>
				/// Returns 0 when the list is null; otherwise returns the highest unit rarity among
				/// the drawn riders.
				/// </summary>
				public int GetMaxRarity ()
				{
					if (userRiderList == null) {
						Debug.LogWarning ("userRiderList is null");
						return 0;
					}
					return userRiderList.Max (m => m.unit.rarity);
				}

				public bool IsChoice ()
				{
					return (choice != null);
				}

				/// <summary>
				/// A unit picked through the choice decides the rarity; otherwise the highest drawn
				/// rarity is used.
				/// </summary>
				public int GetRarityForSS ()
				{
					if (IsChoice () && choice.IsChose ()) {
						return choice.choseData.Unit.rarity;
					}
					return GetMaxRarity ();
				}
			}
		}
	}
}
