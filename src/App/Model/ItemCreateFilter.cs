/*
 * Matches recipes against a set of filter keys. Item recipes match by item category, unit and
 * emblem recipes match only their own key, and any other recipe never matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Model
{
	public class ItemCreateFilter
	{
		public enum Keys
		{
			ItemSSUp,
			ItemExpUp,
			ItemRankUp,
			Unit,
			Emblem,
			Evolution,
			Other,
		}

		public static bool IsMatch(List<Keys> filterKeys, ItemRecipe recipe)
		{
			if (recipe.IsItem()) { return IsMatchItem(filterKeys, recipe.GetItem()); }
			else if (recipe.IsUnit()) { return filterKeys.Contains(Keys.Unit); }
			else if (recipe.IsEmblem()) { return filterKeys.Contains(Keys.Emblem); }
			return false;
		}

		public static bool IsMatchItem(List<Keys> filterKeys, Item item)
		{
			// An empty key list matches nothing.
			return filterKeys.Any(key => IsMatchItem(key, item));
		}

		public static bool IsMatchItem(Keys filterKey, Item item)
		{
			// Unit and Emblem keys never match an item here. Other covers items that are neither
			// unit-enhancement nor evolution items.
			switch (filterKey)
			{
				case Keys.ItemSSUp: return item.IsSpecialUp();
				case Keys.ItemExpUp: return item.IsExp();
				case Keys.ItemRankUp: return item.IsRankUp() || item.IsSpecialLimitBreak();
				case Keys.Evolution: return item.IsEvolution();
				case Keys.Other: return !item.IsUnitEnhance() && !item.IsEvolution();
				default: return false;
			}
		}
	}
}
