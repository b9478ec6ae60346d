/*
 * Maps each effect location type to a broader category through a static table that is built once.
 * Body-part locations and the shadow belong to the character category, the whole-area type belongs
 * to the map category, and none is unknown.
 */
using System.Collections.Generic;

namespace App.View.Common
{
    public class LocationTypeUtility
    {
        private static Dictionary<LocationType, LocationCategory> locationTypeToCategory;

        /// <summary>
        /// The static constructor runs before the first lookup, so the table is always filled when
        /// it is read.
        /// </summary>
        static LocationTypeUtility()
        {
            var dictionary = new Dictionary<LocationType, LocationCategory>();
            dictionary.Add(LocationType.none, LocationCategory.unknown);
            dictionary.Add(LocationType.effect_root, LocationCategory.character);
            dictionary.Add(LocationType.effect_head_top, LocationCategory.character);
            dictionary.Add(LocationType.effect_head_front, LocationCategory.character);
            dictionary.Add(LocationType.effect_spine, LocationCategory.character);
            dictionary.Add(LocationType.effect_spine_center, LocationCategory.character);
            dictionary.Add(LocationType.effect_breath, LocationCategory.character);
            dictionary.Add(LocationType.effect_scale, LocationCategory.character);
            dictionary.Add(LocationType.shadow, LocationCategory.character);
            dictionary.Add(LocationType.all, LocationCategory.map);
            locationTypeToCategory = dictionary;
        }

        /// <summary>
        /// Only types placed in the table resolve, and any other value throws KeyNotFoundException.
        /// For example, effect_breath gives character and all gives map.
        /// </summary>
        public static LocationCategory GetCategoryLocationType(LocationType type)
        {
            return locationTypeToCategory[type];
        }
    }
}
