// Game-server stand-in, special-skill service: skill/execEvolve draws an evolved special skill for a
// rider whose skill is at its top level, for the evolution row's cash and one of its item;
// skill/commitEvolve keeps or drops the drawn skill where the rider already had one. Also the
// recipe and date helpers the emblem and dliver services share.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
	public partial class GameServer
	{
		private readonly Random skillLot = new Random();

		private void RegisterSkill()
		{
			On("skill/execEvolve", ExecEvolve);
			On("skill/commitEvolve", CommitEvolve);
		}

		private string ExecEvolve(Call c)
		{
			var u = c.User;
			var unit = FindUnit(u, c.GetInt("user_unit_id"));
			if (unit == null) return c.Error(400, "no such rider", "Return");
			var evolution = Rows("special_skill_evolution").FirstOrDefault(r => Long(r, "id") == c.GetLong("item_id"));
			if (evolution == null || !InSession(evolution)) return c.Error(400, "no such special skill evolution", "Return");
			var master = UnitMaster(Long(unit, "unit_id"));
			// The client's rules: the evolution is for the rider's rarity, and its special skill is at its top level.
			if (master == null || Long(master, "rarity") != Long(evolution, "target_rarity")) return c.Error(400, "not for this rider's rarity", "Return");
			long skillId = Long(master, Long(unit, "special_skill_evolve") == 1 ? "special_skill_id_2" : "special_skill_id");
			int maxLevel = Rows("special_skill").Where(r => Long(r, "id") == skillId).Select(r => (int)Long(r, "level")).DefaultIfEmpty(0).Max();
			if (skillId == 0 || Long(unit, "special_skill_level") < maxLevel) return c.Error(400, "special skill not at its top level", "Return");
			int cost = (int)Long(evolution, "cost");
			int itemId = (int)Long(evolution, "id");
			if (u.Cash < cost) return c.Error(400, "not enough cash", "Return");
			if (UnitItemCount(u, itemId) < 1) return c.Error(400, "no evolution item", "Return");

			var lots = Rows("special_skill_evolution_lot").Where(r => Long(r, "lot_group_id") == Long(evolution, "lot_group_id")).ToList();
			int total = lots.Sum(r => (int)Long(r, "weight"));
			if (total <= 0) return c.Error(400, "no special skill to draw", "Return");
			int pick = skillLot.Next(total);
			var drawn = lots.First(r => (pick -= (int)Long(r, "weight")) < 0);

			u.Cash -= cost;
			ConsumeUnitItem(u, itemId, 1);
			// A rider without an evolved skill takes the drawn one; one that has one keeps it as a
			// candidate until commitEvolve.
			if (Long(unit, "evolution_special_skill_id") == 0)
				unit["evolution_special_skill_id"] = Long(drawn, "special_skill_id");
			else
				unit["evolution_special_skill_candidate_id"] = Long(drawn, "special_skill_id");
			return Ok(new Dictionary<string, object> { { "after", unit }, { "cash", (long)u.Cash } });
		}

		private string CommitEvolve(Call c)
		{
			var unit = FindUnit(c.User, c.GetInt("user_unit_id"));
			if (unit == null) return c.Error(400, "no such rider", "Return");
			long candidate = Long(unit, "evolution_special_skill_candidate_id");
			if (candidate == 0 || candidate != c.GetLong("evolution_special_skill_candidate_id")) return c.Error(400, "no such candidate", "Return");
			if (c.Get("overwrite") == "1") unit["evolution_special_skill_id"] = candidate;
			unit["evolution_special_skill_candidate_id"] = 0L;
			return Ok(new Dictionary<string, object> { { "after", unit } });
		}

		/// <summary>A recipe row's materials (item_id1..6, item_count1..6) times n, by item id.</summary>
		private static Dictionary<int, int> RecipeItems(Dictionary<string, object> recipe, int n)
		{
			var items = new Dictionary<int, int>();
			for (int i = 1; i <= 6; i++)
			{
				int id = (int)Long(recipe, "item_id" + i), count = (int)Long(recipe, "item_count" + i);
				if (id > 0 && count > 0) items[id] = (items.ContainsKey(id) ? items[id] : 0) + count * n;
			}
			return items;
		}

		/// <summary>Now lies within the row's start_date and end_date (an empty one is open).</summary>
		private static bool InSession(Dictionary<string, object> row)
		{
			DateTime start, end;
			if (DateTime.TryParse(Str(row, "start_date"), out start) && DateTime.Now < start) return false;
			if (DateTime.TryParse(Str(row, "end_date"), out end) && DateTime.Now > end) return false;
			return true;
		}
	}
}
