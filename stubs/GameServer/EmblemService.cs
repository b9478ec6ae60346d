// Game-server stand-in, emblem service: emblem/create (an emblem recipe's cash and items for new
// emblems), emblem/equip and emblem/unequip (a rider's four slots, kept in the rider rows'
// emblem_ids and the emblem rows' rider_id/slot_no), emblem/enhance (a material emblem for a chance
// of a level). The new user's emblems are master.json's new_user rows of emblems; user/load sends
// the emblems and the creation histories.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
	public partial class UserState
	{
		/// <summary>Emblem creations of recipes with a limit, rows with UserEmblemCreateHistory's field names.</summary>
		public List<Dictionary<string, object>> EmblemCreateHistories = new List<Dictionary<string, object>>();
		/// <summary>The last user emblem id handed out.</summary>
		public long LastEmblemId;
	}

	public partial class GameServer
	{
		private const int FuncEmblemCreateNavigation = 202000;
		private readonly Random emblemLot = new Random();

		private void RegisterEmblem()
		{
			onNewUser.Add(NewUserEmblems);
			onLoadUser.Add((u, reply) =>
			{
				reply["emblems"] = u.Emblems;
				reply["emblem_create_histories"] = u.EmblemCreateHistories;
			});
			On("emblem/create", CreateEmblem);
			On("emblem/equip", EquipEmblems);
			On("emblem/unequip", UnequipEmblems);
			On("emblem/enhance", EnhanceEmblem);
		}

		/// <summary>The new_user rows of emblems (the client's Receivable.Type.Emblem, 3).</summary>
		private void NewUserEmblems(UserState u)
		{
			foreach (var r in Rows("new_user").Where(r => Long(r, "type") == 3))
				for (int n = 0; n < Long(r, "count"); n++) u.Emblems.Add(NewEmblem(u, (int)Long(r, "id")));
		}

		private static Dictionary<string, object> NewEmblem(UserState u, int emblemId)
		{
			return new Dictionary<string, object> { { "id", ++u.LastEmblemId }, { "emblem_id", emblemId }, { "level", 1 }, { "rider_id", 0L }, { "slot_no", 0 } };
		}

		private string CreateEmblem(Call c)
		{
			var u = c.User;
			var recipe = Rows("emblem_recipe").FirstOrDefault(r => Long(r, "emblem_id") == c.GetLong("emblem_id"));
			if (recipe == null || !InSession(recipe)) return c.Error(400, "no such emblem recipe", "Return");
			int count = c.GetInt("create_count");
			if (count < 1 || count > 10) return c.Error(400, "bad create count", "Return");
			var history = CreateHistory(u, recipe);
			if (history != null && !WithinLimits(recipe, history, count)) return c.Error(400, "emblem creation limit reached", "Return");
			// The emblem-create navigation's one creation is free (TutorialManager.NavigationId.FuncEmblemCreate).
			bool tutorial = c.Get("is_tutorial") == "1" && !u.DoneNavigationIds.Contains(FuncEmblemCreateNavigation);
			int cost = tutorial ? 0 : (int)Long(recipe, "cost") * count;
			var items = RecipeItems(recipe, count);
			if (u.Cash < cost) return c.Error(400, "not enough cash", "Return");
			if (items.Any(i => UnitItemCount(u, i.Key) < i.Value)) return c.Error(400, "not enough items", "Return");

			u.Cash -= cost;
			foreach (var i in items) ConsumeUnitItem(u, i.Key, i.Value);
			var made = new List<Dictionary<string, object>>();
			for (int n = 0; n < count; n++)
			{
				var emblem = NewEmblem(u, (int)Long(recipe, "emblem_id"));
				u.Emblems.Add(emblem);
				made.Add(emblem);
			}
			if (history != null)
			{
				foreach (var key in new[] { "count_day", "count_week", "count_month", "count_total" }) history[key] = Long(history, key) + count;
				history["last_create_date"] = Now();
			}
			return Ok(new Dictionary<string, object> { { "user_emblems", made } });
		}

		/// <summary>The user's history row of a recipe with a limit (made on first use), or null for a recipe without one.</summary>
		private static Dictionary<string, object> CreateHistory(UserState u, Dictionary<string, object> recipe)
		{
			if (!new[] { "limit_day", "limit_week", "limit_month", "limit_total" }.Any(k => Long(recipe, k) > 0)) return null;
			long id = Long(recipe, "emblem_id");
			var history = u.EmblemCreateHistories.FirstOrDefault(h => Long(h, "recipe_id") == id);
			if (history == null)
			{
				history = new Dictionary<string, object> { { "recipe_id", id }, { "count_day", 0L }, { "count_week", 0L }, { "count_month", 0L }, { "count_total", 0L }, { "last_create_date", Now() } };
				u.EmblemCreateHistories.Add(history);
			}
			// A new day, week or month starts its count again.
			DateTime last, now = DateTime.Now;
			DateTime.TryParse(Str(history, "last_create_date"), out last);
			if (last.Date != now.Date) history["count_day"] = 0L;
			if (last.Date.AddDays(-(int)last.DayOfWeek) != now.Date.AddDays(-(int)now.DayOfWeek)) history["count_week"] = 0L;
			if (last.Year != now.Year || last.Month != now.Month) history["count_month"] = 0L;
			return history;
		}

		private static bool WithinLimits(Dictionary<string, object> recipe, Dictionary<string, object> history, int count)
		{
			foreach (var period in new[] { "day", "week", "month", "total" })
			{
				long limit = Long(recipe, "limit_" + period);
				if (limit > 0 && Long(history, "count_" + period) + count > limit) return false;
			}
			return true;
		}

		private string EquipEmblems(Call c)
		{
			var u = c.User;
			var unit = FindUnit(u, c.GetInt("user_unit_id"));
			if (unit == null) return c.Error(400, "no such rider", "Return");
			var master = UnitMaster(Long(unit, "unit_id"));
			var ids = new long[4];
			for (int slot = 1; slot <= 4; slot++)
			{
				long id = c.GetLong("equip_emblems[" + slot + "]");
				if (id == 0) continue;
				var emblem = u.Emblems.FirstOrDefault(e => Long(e, "id") == id);
				if (emblem == null || ids.Contains(id)) return c.Error(400, "no such emblem", "Return");
				if (!FitsSlot(master, slot, emblem)) return c.Error(400, "emblem does not fit the slot", "Return");
				ids[slot - 1] = id;
			}
			// The rider's emblems come off, and those it takes from other riders leave their slots.
			foreach (var e in u.Emblems.Where(e => Long(e, "rider_id") == Long(unit, "id")).ToList()) TakeOff(u, e);
			foreach (var id in ids.Where(id => id != 0)) TakeOff(u, u.Emblems.First(e => Long(e, "id") == id));
			for (int slot = 1; slot <= 4; slot++)
			{
				if (ids[slot - 1] == 0) continue;
				var emblem = u.Emblems.First(e => Long(e, "id") == ids[slot - 1]);
				emblem["rider_id"] = Long(unit, "id");
				emblem["slot_no"] = slot;
			}
			unit["emblem_ids"] = ids.Select(id => (int)id).ToArray();
			return Ok();
		}

		private Dictionary<string, object> EmblemMaster(Dictionary<string, object> emblem)
		{
			return Rows("emblem").FirstOrDefault(r => Long(r, "id") == Long(emblem, "emblem_id"));
		}

		private bool IsLimited(Dictionary<string, object> emblem)
		{
			var master = EmblemMaster(emblem);
			return master != null && Long(master, "is_limited") == 1;
		}

		/// <summary>The slot takes the emblem: the slot's category is All or the emblem's, and the emblem is for every rider or matches the rider's unit id.</summary>
		private bool FitsSlot(Dictionary<string, object> unitMaster, int slot, Dictionary<string, object> emblem)
		{
			var master = EmblemMaster(emblem);
			if (unitMaster == null || master == null) return false;
			long slotType = Long(unitMaster, "slot_type_" + slot);
			if (slotType != 10 && slotType != Long(master, "category")) return false;
			if (Long(master, "type") == 0) return true;
			string pattern = "^" + Str(master, "target_pattern").Replace("*", "[0-9]") + "$";
			return Long(master, "type") == 1 && System.Text.RegularExpressions.Regex.IsMatch(Long(unitMaster, "id").ToString(), pattern);
		}

		/// <summary>The emblem leaves the rider that wears it (its slot in the rider's emblem_ids becomes 0).</summary>
		private static void TakeOff(UserState u, Dictionary<string, object> emblem)
		{
			var owner = FindUnit(u, Long(emblem, "rider_id"));
			int slot = (int)Long(emblem, "slot_no");
			if (owner != null && slot >= 1 && slot <= 4)
			{
				var ids = EmblemIds(owner);
				ids[slot - 1] = 0;
				owner["emblem_ids"] = ids;
			}
			emblem["rider_id"] = 0L;
			emblem["slot_no"] = 0;
		}

		/// <summary>A rider row's emblem_ids as four ints.</summary>
		private static int[] EmblemIds(Dictionary<string, object> unit)
		{
			object v;
			var ids = new int[4];
			if (unit.TryGetValue("emblem_ids", out v) && v is System.Collections.IEnumerable)
			{
				int i = 0;
				foreach (var id in (System.Collections.IEnumerable)v) if (i < 4) ids[i++] = Convert.ToInt32(id);
			}
			return ids;
		}

		/// <summary>Each rider named loses its emblems but the limited ones, as the client's UnequipEmblems does.</summary>
		private string UnequipEmblems(Call c)
		{
			var u = c.User;
			var units = c.Form.Where(kv => kv.Key.StartsWith("user_unit_ids[")).Select(kv => FindUnit(u, long.Parse(kv.Value))).ToList();
			if (units.Count == 0 || units.Contains(null)) return c.Error(400, "no such rider", "Return");
			foreach (var unit in units)
				foreach (var e in u.Emblems.Where(e => Long(e, "rider_id") == Long(unit, "id") && !IsLimited(e)).ToList())
					TakeOff(u, e);
			return Ok();
		}

		/// <summary>
		/// The material (same emblem, not above the base's level, worn by no rider) is used up; the
		/// base gains a level by the emblem level row's chance (hundredths of a percent) for the cost
		/// EmblemEnhance computes.
		/// </summary>
		private string EnhanceEmblem(Call c)
		{
			var u = c.User;
			var baseEmblem = u.Emblems.FirstOrDefault(e => Long(e, "id") == c.GetLong("base_user_emblem_id"));
			var material = u.Emblems.FirstOrDefault(e => Long(e, "id") == c.GetLong("material_user_emblem_id"));
			if (baseEmblem == null || material == null || baseEmblem == material) return c.Error(400, "no such emblem", "Return");
			var master = EmblemMaster(baseEmblem);
			var level = master == null ? null : Rows("emblem_level").FirstOrDefault(r => Long(r, "id") == Long(master, "emblem_level_id"));
			int baseLevel = (int)Long(baseEmblem, "level");
			if (level == null || baseLevel >= UnitEmblemMaxLevel(master)) return c.Error(400, "emblem at its top level", "Return");
			if (Long(material, "emblem_id") != Long(baseEmblem, "emblem_id") || Long(material, "level") > baseLevel || Long(material, "rider_id") != 0)
				return c.Error(400, "not a material for this emblem", "Return");
			var recipe = Rows("emblem_recipe").FirstOrDefault(r => Long(r, "emblem_id") == Long(baseEmblem, "emblem_id"));
			double unitCost = recipe != null ? Long(recipe, "cost") : UnitConstant("emblem_enhance_cost");
			int cost = (int)Math.Floor(unitCost * baseLevel * UnitConstant("emblem_enhance_n"));
			if (u.Cash < cost) return c.Error(400, "not enough cash", "Return");

			int chance = (int)Long(level, "probability" + (baseLevel + 1)) + (int)Long(level, "boost") + (int)UnitConstant("emblem_enhance_probability_boost");
			bool success = emblemLot.Next(10000) < chance;
			u.Cash -= cost;
			u.Emblems.Remove(material);
			if (success) baseEmblem["level"] = baseLevel + 1;
			return Ok(new Dictionary<string, object> { { "is_success", success } });
		}
	}
}
