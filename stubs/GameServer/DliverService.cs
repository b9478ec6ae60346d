// Game-server stand-in, dliver service: dliver/setGrowthTree (a rider with a dliver picks one of its
// growth trees, starting at level 1) and dliver/levelup (the next level of that tree, for the cash
// and items of the level's recipe).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
	public partial class GameServer
	{
		private void RegisterDliver()
		{
			On("dliver/setGrowthTree", SetGrowthTree);
			On("dliver/levelup", DliverLevelup);
		}

		/// <summary>The growth tree id of the rider's dliver for that tree number (1 to 3), or 0.</summary>
		private long GrowthTreeId(Dictionary<string, object> unit, long treeNum)
		{
			var master = UnitMaster(Long(unit, "unit_id"));
			var dliver = master == null ? null : Rows("dliver").FirstOrDefault(r => Long(r, "id") == Long(master, "dliver_id"));
			return dliver == null || treeNum < 1 || treeNum > 3 ? 0 : Long(dliver, "growth_tree_id_" + treeNum);
		}

		private string SetGrowthTree(Call c)
		{
			var unit = FindUnit(c.User, c.GetInt("user_unit_id"));
			if (unit == null) return c.Error(400, "no such rider", "Return");
			long treeNum = c.GetLong("dliver_growth_tree_num");
			if (GrowthTreeId(unit, treeNum) == 0) return c.Error(400, "no such growth tree", "Return");
			if (Long(unit, "dliver_growth_tree_num") != 0) return c.Error(400, "growth tree already chosen", "Return");
			unit["dliver_growth_tree_num"] = (int)treeNum;
			// The client reads the growth row of the rider's level once a tree is chosen: the tree starts at level 1.
			unit["dliver_level"] = 1;
			return Ok(new Dictionary<string, object> { { "after", unit } });
		}

		private string DliverLevelup(Call c)
		{
			var u = c.User;
			var unit = FindUnit(u, c.GetInt("user_unit_id"));
			if (unit == null) return c.Error(400, "no such rider", "Return");
			long treeNum = Long(unit, "dliver_growth_tree_num");
			int target = c.GetInt("target_level");
			if (treeNum == 0 || c.GetLong("dliver_growth_tree_num") != treeNum || target != Long(unit, "dliver_level") + 1)
				return c.Error(400, "not the rider's next dliver level", "Return");
			long treeId = GrowthTreeId(unit, treeNum);
			var growth = Rows("dliver_growth").FirstOrDefault(r => Long(r, "id") == treeId && Long(r, "level") == target);
			DateTime open;
			if (growth == null || DateTime.TryParse(Str(growth, "open_date"), out open) && open > DateTime.Now)
				return c.Error(400, "dliver at its top level", "Return");
			var recipe = Rows("dliver_recipe").FirstOrDefault(r => Long(r, "id") == Long(growth, "recipe_id"));
			if (recipe == null || c.GetLong("recipe_id") != Long(recipe, "id")) return c.Error(400, "no such recipe", "Return");
			int cost = (int)Long(recipe, "cost");
			var items = RecipeItems(recipe, 1);
			if (u.Cash < cost) return c.Error(400, "not enough cash", "Return");
			if (items.Any(i => UnitItemCount(u, i.Key) < i.Value)) return c.Error(400, "not enough items", "Return");

			u.Cash -= cost;
			foreach (var i in items) ConsumeUnitItem(u, i.Key, i.Value);
			unit["dliver_level"] = target;
			return Ok(new Dictionary<string, object> { { "after", unit }, { "cash", u.Cash } });
		}
	}
}
