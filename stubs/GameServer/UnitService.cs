// Game-server stand-in, unit service: the user's riders (rows with UserRider's field names), the new
// user's start riders and cash (UserState.Cash), user/load's units, unit/lock, unit/enhance, unit/evolve and
// unit/sell, each computed from the master tables (unit, growth, constant, item, skill_levelup,
// special_skill, evolution_recipe) and the user's state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
	public partial class UserState
	{
		/// <summary>The last user rider id handed out.</summary>
		public int LastUnitId;
	}

	public partial class GameServer
	{
		/// <summary>new_user's types (the client's Receivable.Type) this service gives.</summary>
		private const int ReceivableItem = 1, ReceivableUnit = 2, ReceivableCash = 6;
		/// <summary>The client's Item.ResourceType values the enhance reads.</summary>
		private const int ResourceRankUp = 8, ResourceLevelUp = 9, ResourceSpecialSkillUpgrade = 10, ResourceSpecialSkillLimitBreak = 12;
		private const int RankDiffMaxLevel = 10;
		/// <summary>TutorialManager.NavigationId.FuncUnitEnhance.</summary>
		private const int FuncUnitEnhanceNavigation = 200000;
		private readonly Random unitRandom = new Random(1);

		private void RegisterUnit()
		{
			onNewUser.Add(u =>
			{
				foreach (var row in Masters["new_user"])
				{
					int type = Convert.ToInt32(row["type"]), count = Convert.ToInt32(row["count"]);
					long id = Convert.ToInt64(row["id"]);
					if (type == ReceivableUnit)
						for (int i = 0; i < count; i++) AddUnit(u, id);
					else if (type == ReceivableCash)
						u.Cash += count;
					// StartItems already names items 1 and 2; the other item rows (materials) are given here.
					else if (type == ReceivableItem && !StartItems.Any(s => s.ItemId == id))
						AddUnitItem(u, (int)id, count);
				}
				NewUserDecks(u);
			});
			onLoadUser.Add((u, reply) => reply["units"] = u.Units);
			On("unit/lock", UnitLock);
			On("unit/enhance", UnitEnhance);
			On("unit/evolve", UnitEvolve);
			On("unit/sell", UnitSell);
		}

		/// <summary>Gives the user a new rider of that unit at level 1 (as a new UserRider row) and returns its row.</summary>
		internal Dictionary<string, object> AddUnit(UserState u, long unitId)
		{
			var unit = UnitMaster(unitId);
			var row = new Dictionary<string, object> {
				{ "id", ++u.LastUnitId }, { "unit_id", unitId }, { "exp", 0 }, { "level", 1 },
				// A rider whose unit has a special skill starts it at level 1, as UserRider.CreateFromUnit does.
				{ "special_skill_level", UnitSkillId(unit, 0) > 0 ? 1 : 0 }, { "special_skill_evolve", 0 },
				{ "evolution_special_skill_candidate_id", 0L }, { "evolution_special_skill_id", 0L },
				{ "dliver_growth_tree_num", 0 }, { "dliver_level", 0 }, { "rank", 1 }, { "emblem_ids", new int[4] },
				{ "is_protected", 0 }, { "ins_date", Now() } };
			u.Units.Add(row);
			return row;
		}

		private static Dictionary<string, object> FindUnit(UserState u, long id)
		{
			return u.Units.FirstOrDefault(r => Convert.ToInt64(r["id"]) == id);
		}

		private Dictionary<string, object> UnitMaster(long unitId)
		{
			return Masters["unit"].FirstOrDefault(r => Convert.ToInt64(r["id"]) == unitId);
		}

		private Dictionary<string, object> UnitItemMaster(long itemId)
		{
			return Masters["item"].FirstOrDefault(r => Convert.ToInt64(r["id"]) == itemId);
		}

		private static int UnitInt(Dictionary<string, object> row, string field)
		{
			return Convert.ToInt32(row[field]);
		}

		private static long UnitSkillId(Dictionary<string, object> unit, int limitBreak)
		{
			return Convert.ToInt64(unit[limitBreak == 0 ? "special_skill_id" : "special_skill_id_2"]);
		}

		private double UnitConstant(string key)
		{
			var row = Masters["constant"].First(r => (string)r["key"] == key);
			return double.Parse(Convert.ToString(row["value"]), System.Globalization.CultureInfo.InvariantCulture);
		}

		private int UnitGrowthValue(long growthId, int level)
		{
			var row = Masters["growth"].FirstOrDefault(r => Convert.ToInt64(r["id"]) == growthId && UnitInt(r, "level") == level);
			return row != null ? UnitInt(row, "value") : 0;
		}

		/// <summary>The highest level whose growth value the exp reaches (GrowthData.GetLevelByValue).</summary>
		private int UnitLevelByExp(long growthId, int exp)
		{
			var rows = Masters["growth"].Where(r => Convert.ToInt64(r["id"]) == growthId).OrderByDescending(r => UnitInt(r, "level")).ToList();
			var reached = rows.FirstOrDefault(r => UnitInt(r, "value") <= exp);
			return UnitInt(reached ?? rows.First(), "level");
		}

		/// <summary>The level cap of a rider at a rank (UserRider.GetMaxLevel).</summary>
		private static int UnitMaxLevel(Dictionary<string, object> unit, int rank)
		{
			return UnitInt(unit, "max_level_base") + (rank - 1) * RankDiffMaxLevel;
		}

		private static int UnitItemCount(UserState u, int itemId)
		{
			var item = u.Items.FirstOrDefault(i => i.ItemId == itemId);
			return item != null ? item.Count : 0;
		}

		private static void AddUnitItem(UserState u, int itemId, int count)
		{
			var item = u.Items.FirstOrDefault(i => i.ItemId == itemId);
			if (item == null) u.Items.Add(new ItemState { ItemId = itemId, Count = count });
			else item.Count += count;
		}

		private static void ConsumeUnitItem(UserState u, int itemId, int count)
		{
			var item = u.Items.First(i => i.ItemId == itemId);
			item.Count -= count;
			if (item.Count <= 0) u.Items.Remove(item);
		}

		/// <summary>The indexed list a form sends as key[000], key[001]... (HttpClient.AddListedPostDataIndexSafe).</summary>
		private static List<long> UnitFormList(Call c, string key)
		{
			return c.Form.Where(kv => kv.Key.StartsWith(key + "[")).OrderBy(kv => kv.Key).Select(kv => long.Parse(kv.Value)).ToList();
		}

		/// <summary>The id-to-count pairs a form sends as key[id]=count (HttpClient.AddDictionaryPostData).</summary>
		private static Dictionary<int, int> UnitFormCounts(Call c, string key)
		{
			return c.Form.Where(kv => kv.Key.StartsWith(key + "[")).ToDictionary(
				kv => int.Parse(kv.Key.Substring(key.Length + 1).TrimEnd(']')), kv => int.Parse(kv.Value));
		}

		private static bool UnitInDeck(UserState u, long id)
		{
			return u.Decks.Any(d => ((int[])d["rider_ids"]).Any(r => r != 0 && r == id));
		}

		/// <summary>Why a rider cannot be used up (sold, or a material): not the user's, locked or in a deck (UserRider.CanCousume); null when it can.</summary>
		private static string UnitConsumeRefusal(UserState u, Dictionary<string, object> row)
		{
			if (row == null) return "no such unit";
			long id = Convert.ToInt64(row["id"]);
			if (UnitInt(row, "is_protected") == 1) return "unit is locked";
			if (UnitInDeck(u, id)) return "unit is in a deck";
			return null;
		}

		private string UnitLock(Call c)
		{
			var row = FindUnit(c.User, c.GetLong("user_unit_id"));
			if (row == null) return c.Error(400, "no such unit", "Return");
			// UserRiderPopup keeps a favourite rider's lock as it is.
			if (c.User.FavoriteId != 0 && c.User.FavoriteId == Convert.ToInt64(row["id"])) return c.Error(400, "the favorite's lock cannot change", "Return");
			row["is_protected"] = c.GetInt("is_lock") == 1 ? 1 : 0;
			return Ok();
		}

		private string UnitEnhance(Call c)
		{
			var u = c.User;
			var baseRow = FindUnit(u, c.GetLong("base_id"));
			if (baseRow == null) return c.Error(400, "no such unit", "Return");
			var unit = UnitMaster(Convert.ToInt64(baseRow["unit_id"]));
			bool tutorial = c.Get("is_tutorial") == "1";
			var materialIds = UnitFormList(c, "unit_ids");
			var itemCounts = UnitFormCounts(c, "item_ids");
			if (materialIds.Count + itemCounts.Count == 0) return c.Error(400, "no material", "Return");
			// The enhance tutorial (navigation FuncUnitEnhance) enhances with items it shows, not the user's: nothing is used up.
			int tutorialItem = (int)UnitConstant("tutorial_enhance_item_id"), tutorialNum = (int)UnitConstant("tutorial_enhance_item_num");
			if (tutorial && (u.DoneNavigationIds.Contains(FuncUnitEnhanceNavigation) || materialIds.Count > 0 || itemCounts.Count != 1 || !itemCounts.TryGetValue(tutorialItem, out int shown) || shown != tutorialNum))
				return c.Error(400, "not the enhance tutorial", "Return");
			var materials = new List<Dictionary<string, object>>();
			foreach (var id in materialIds.Distinct())
			{
				var row = FindUnit(u, id);
				string refusal = row == baseRow ? "the base cannot be its own material" : UnitConsumeRefusal(u, row);
				if (refusal != null) return c.Error(400, refusal, "Return");
				materials.Add(row);
			}
			foreach (var kv in itemCounts)
			{
				var item = UnitItemMaster(kv.Key);
				if (item == null || kv.Value <= 0 || (!tutorial && UnitItemCount(u, kv.Key) < kv.Value)) return c.Error(400, "not enough items", "Return");
				int type = UnitInt(item, "resource_type");
				if (type != ResourceLevelUp && type != ResourceRankUp && type != ResourceSpecialSkillUpgrade && type != ResourceSpecialSkillLimitBreak)
					return c.Error(400, "item cannot enhance", "Return");
			}
			int level = UnitInt(baseRow, "level"), rank = UnitInt(baseRow, "rank"), limitBreak = UnitInt(baseRow, "special_skill_evolve");
			int materialCount = materials.Count + itemCounts.Values.Sum();

			// Cash: n * level^m per material (Enhance.CalcCash); the tutorial's enhance is free.
			float baseCost = (float)UnitConstant("unit_enhance_cost_n") * (float)Math.Pow(level, (float)UnitConstant("unit_enhance_cost_m"));
			int cost = tutorial ? 0 : (int)Math.Round(baseCost * materialCount);
			if (u.Cash < cost) return c.Error(400, "not enough cash", "Return");

			// Exp: n * level^m per material rider, x more of the base's rider category; exp items give their value (Enhance.CalcExp).
			int gained = 0, skillWeight = 0, rankUps = 0;
			long resource = Convert.ToInt64(baseRow["unit_id"]) / 10;
			foreach (var m in materials)
			{
				var mUnit = UnitMaster(Convert.ToInt64(m["unit_id"]));
				bool sameCategory = UnitInt(mUnit, "rider_category") == UnitInt(unit, "rider_category");
				float exp = (float)UnitConstant("unit_enhance_exp_n") * (float)Math.Pow(UnitInt(m, "level"), (float)UnitConstant("unit_enhance_exp_m"));
				gained += (int)Math.Round(exp * (sameCategory ? (float)UnitConstant("unit_enhance_exp_x") : 1f));
				var levelUp = Masters["skill_levelup"].FirstOrDefault(r => UnitInt(r, "levelup_type") == (sameCategory ? 1 : 2) && UnitInt(r, "unit_rarity") == UnitInt(mUnit, "rarity"));
				if (levelUp != null) skillWeight += UnitInt(levelUp, "probability");
				if (Convert.ToInt64(m["unit_id"]) / 10 == resource) rankUps++;
			}
			int limitBreakUp = 0;
			foreach (var kv in itemCounts)
			{
				var item = UnitItemMaster(kv.Key);
				int type = UnitInt(item, "resource_type");
				long attribute = Convert.ToInt64(item["attribute"]), value = Convert.ToInt64(item["value"]);
				if (type == ResourceLevelUp) gained += (int)(value * kv.Value);
				else if (type == ResourceSpecialSkillUpgrade && attribute == UnitInt(unit, "battle_style")) skillWeight += (int)(value * kv.Value);
				else if (type == ResourceSpecialSkillLimitBreak) limitBreakUp = 1;
				// A rank-up item counts where the base's rarity lies in [attribute, value] (Item.IsUsableRankUp).
				else if (type == ResourceRankUp && UnitInt(unit, "rarity") >= attribute && (value == 0 || UnitInt(unit, "rarity") <= value)) rankUps += kv.Value;
			}

			// Rank: only below unit_rank_max, at most up to it (Enhance.CalcRankUpNum).
			int rankMax = (int)UnitConstant("unit_rank_max");
			rank = rank < rankMax ? Math.Min(rank + rankUps, rankMax) : rank;
			// Level from the total exp, at most the rank's cap; exp stops at that level's value.
			int maxLevel = UnitMaxLevel(unit, rank);
			int totalExp = UnitInt(baseRow, "exp") + gained;
			int newLevel = Math.Min(UnitLevelByExp(Convert.ToInt64(unit["exp_growth_id"]), totalExp), maxLevel);
			if (newLevel == maxLevel) totalExp = Math.Min(totalExp, Math.Max(UnitInt(baseRow, "exp"), UnitGrowthValue(Convert.ToInt64(unit["exp_growth_id"]), maxLevel)));

			// Special skill: a level up at the rate the weights give (Enhance.CalcSpecialSkillUpRate), below its max level.
			long skillId = UnitSkillId(unit, limitBreak);
			int skillLevel = UnitInt(baseRow, "special_skill_level");
			if (skillId > 0 && skillWeight > 0)
			{
				var skillRows = Masters["special_skill"].Where(r => Convert.ToInt64(r["id"]) == skillId).ToList();
				int skillMax = skillRows.Max(r => UnitInt(r, "level"));
				var current = skillRows.FirstOrDefault(r => UnitInt(r, "level") == skillLevel);
				int rate = Math.Min((skillWeight + (current != null ? UnitInt(current, "weight") : 0) + (int)UnitConstant("unit_enhance_special_skill_weight_boost")) / 100, 100);
				if (skillLevel < skillMax && unitRandom.Next(100) < rate) skillLevel++;
			}
			// Limit break: one step, where the unit has a skill for it and the current one is at its max.
			if (limitBreakUp > 0 && UnitSkillId(unit, limitBreak + 1) > 0)
			{
				limitBreak++;
				skillLevel = 1;
			}

			var updateEmblems = UnitEnhanceEmblems(u, baseRow, materials);
			foreach (var m in materials) u.Units.Remove(m);
			if (!tutorial)
				foreach (var kv in itemCounts) ConsumeUnitItem(u, kv.Key, kv.Value);
			u.Cash -= cost;
			baseRow["exp"] = totalExp;
			baseRow["level"] = newLevel;
			baseRow["rank"] = rank;
			baseRow["special_skill_level"] = skillLevel;
			baseRow["special_skill_evolve"] = limitBreak;
			return Ok(new Dictionary<string, object> { { "after", baseRow }, { "cash", u.Cash }, { "update_emblems", updateEmblems } });
		}

		/// <summary>
		/// The emblems of the riders an enhance uses up: a limited emblem of a rider of the base's
		/// resource moves to the base's slot (or levels up the same emblem there), other limited
		/// emblems go with their rider, normal ones come off (EnhanceEstimate.MigrateLimitedEmblems,
		/// UserRider.OnRemove).
		/// </summary>
		private Dictionary<string, object> UnitEnhanceEmblems(UserState u, Dictionary<string, object> baseRow, List<Dictionary<string, object>> materials)
		{
			var enhance = new List<Dictionary<string, object>>();
			var inherit = new List<Dictionary<string, object>>();
			var unequip = new List<Dictionary<string, object>>();
			long baseId = Convert.ToInt64(baseRow["id"]), resource = Convert.ToInt64(baseRow["unit_id"]) / 10;
			var baseIds = (int[])baseRow["emblem_ids"];
			foreach (var m in materials)
			{
				long materialId = Convert.ToInt64(m["id"]);
				foreach (var emblem in u.Emblems.Where(e => Convert.ToInt64(e["rider_id"]) == materialId).ToList())
				{
					var master = Masters["emblem"].First(r => Convert.ToInt64(r["id"]) == Convert.ToInt64(emblem["emblem_id"]));
					if (UnitInt(master, "is_limited") != 1)
					{
						emblem["rider_id"] = 0L;
						emblem["slot_no"] = 0;
						unequip.Add(emblem);
						continue;
					}
					int slot = UnitInt(emblem, "slot_no");
					if (Convert.ToInt64(m["unit_id"]) / 10 == resource && slot >= 1 && slot <= baseIds.Length)
					{
						var held = baseIds[slot - 1] == 0 ? null : u.Emblems.FirstOrDefault(e => UnitInt(e, "id") == baseIds[slot - 1]);
						var heldMaster = held == null ? null : Masters["emblem"].First(r => Convert.ToInt64(r["id"]) == Convert.ToInt64(held["emblem_id"]));
						if (held == null || UnitInt(heldMaster, "is_limited") != 1)
						{
							if (held != null)
							{
								held["rider_id"] = 0L;
								held["slot_no"] = 0;
								unequip.Add(held);
							}
							emblem["rider_id"] = baseId;
							baseIds[slot - 1] = UnitInt(emblem, "id");
							inherit.Add(emblem);
							continue;
						}
						if (Convert.ToInt64(held["emblem_id"]) == Convert.ToInt64(emblem["emblem_id"]))
						{
							held["level"] = Math.Min(UnitInt(held, "level") + 1, UnitEmblemMaxLevel(heldMaster));
							if (!enhance.Contains(held)) enhance.Add(held);
						}
					}
					u.Emblems.Remove(emblem);
				}
			}
			return new Dictionary<string, object> { { "enhance", enhance }, { "inherit", inherit }, { "unequip", unequip } };
		}

		/// <summary>An emblem's level cap: its ability's lowest detail cap, at most 9 (Emblem.GetMaxLevel).</summary>
		private int UnitEmblemMaxLevel(Dictionary<string, object> emblem)
		{
			var ability = Masters["ability"].First(r => Convert.ToInt64(r["id"]) == Convert.ToInt64(emblem["ability_id"]));
			int max = 0;
			for (int i = 1; i <= 6; i++)
			{
				long detail = Convert.ToInt64(ability["detail_" + i]);
				if (detail == 0) continue;
				int detailMax = Masters["ability_detail"].Where(r => Convert.ToInt64(r["id"]) == detail).Max(r => UnitInt(r, "level"));
				if (max == 0 || detailMax < max) max = detailMax;
			}
			return Math.Min(max, 9);
		}

		private string UnitEvolve(Call c)
		{
			var u = c.User;
			var row = FindUnit(u, c.GetLong("base_id"));
			if (row == null) return c.Error(400, "no such unit", "Return");
			var unit = UnitMaster(Convert.ToInt64(row["unit_id"]));
			long recipeId = Convert.ToInt64(unit["evolution_id"]), evolvedId = Convert.ToInt64(unit["evolution_unit_id"]);
			var evolved = evolvedId > 0 ? UnitMaster(evolvedId) : null;
			var recipe = Masters["evolution_recipe"].FirstOrDefault(r => Convert.ToInt64(r["id"]) == recipeId);
			if (recipeId <= 0 || evolved == null || recipe == null) return c.Error(400, "unit cannot evolve", "Return");
			// A final evolution (the unit's final_evolve_start_date set) opens at that date, for a rider at its level cap,
			// the base rank cap and its special skill's top level with no limit break left (UserRider.CanEvolve).
			bool final = unit.TryGetValue("final_evolve_start_date", out var finalStart) && !string.IsNullOrEmpty(finalStart as string);
			if (final)
			{
				int rank = UnitInt(row, "rank"), skillStage = UnitInt(row, "special_skill_evolve");
				long skillId = UnitSkillId(unit, skillStage);
				int skillMax = skillId > 0 ? Masters["special_skill"].Where(r => Convert.ToInt64(r["id"]) == skillId).Max(r => UnitInt(r, "level")) : 0;
				if (DateTime.Parse((string)finalStart, System.Globalization.CultureInfo.InvariantCulture) > DateTime.Now || UnitInt(row, "level") < UnitMaxLevel(unit, rank)
					|| rank != (int)UnitConstant("unit_rank_max") || skillId == 0 || UnitInt(row, "special_skill_level") < skillMax || (skillStage == 0 && UnitSkillId(unit, 1) > 0))
					return c.Error(400, "unit cannot evolve yet", "Return");
			}
			int cost = UnitInt(recipe, "cost");
			var needs = ((List<object>)recipe["items"]).Cast<Dictionary<string, object>>().ToList();
			if (needs.Any(n => UnitItemCount(u, UnitInt(n, "id")) < UnitInt(n, "count"))) return c.Error(400, "not enough items", "Return");
			if (u.Cash < cost) return c.Error(400, "not enough cash", "Return");

			foreach (var n in needs) ConsumeUnitItem(u, UnitInt(n, "id"), UnitInt(n, "count"));
			u.Cash -= cost;
			// The evolved rider keeps its level; on another exp curve its exp is that level's value there (Evolve.GetEvolvedUnit).
			if (Convert.ToInt64(unit["exp_growth_id"]) != Convert.ToInt64(evolved["exp_growth_id"]))
				row["exp"] = UnitGrowthValue(Convert.ToInt64(evolved["exp_growth_id"]), UnitInt(row, "level"));
			int limitBreak = UnitInt(row, "special_skill_evolve");
			if (UnitSkillId(evolved, limitBreak) > 0 && UnitInt(row, "special_skill_level") == 0) row["special_skill_level"] = 1;
			row["unit_id"] = evolvedId;
			// The final evolution brings the rider to the last rank (Evolve.GetEvolvedUnit).
			if (final) row["rank"] = (int)UnitConstant("unit_rank_max_last");
			return Ok(new Dictionary<string, object> { { "after", row }, { "cash", u.Cash }, { "decks", u.Decks } });
		}

		private string UnitSell(Call c)
		{
			var u = c.User;
			var ids = UnitFormList(c, "user_unit_ids");
			var itemCounts = UnitFormCounts(c, "item_ids");
			if (ids.Count + itemCounts.Count == 0) return c.Error(400, "nothing to sell", "Return");
			var rows = new List<Dictionary<string, object>>();
			foreach (var id in ids.Distinct())
			{
				var row = FindUnit(u, id);
				string refusal = UnitConsumeRefusal(u, row);
				if (refusal != null) return c.Error(400, refusal, "Return");
				rows.Add(row);
			}
			foreach (var kv in itemCounts)
				if (UnitItemMaster(kv.Key) == null || kv.Value <= 0 || UnitItemCount(u, kv.Key) < kv.Value) return c.Error(400, "not enough items", "Return");

			// Each rider sells for n * rarity * level^m (UserRider.CaclSellCash), each item for its sell_price.
			int cash = 0;
			foreach (var row in rows)
			{
				var unit = UnitMaster(Convert.ToInt64(row["unit_id"]));
				cash += (int)Math.Round((float)UnitConstant("unit_sell_n") * UnitInt(unit, "rarity") * (float)Math.Pow(UnitInt(row, "level"), (float)UnitConstant("unit_sell_m")));
			}
			foreach (var kv in itemCounts) cash += UnitInt(UnitItemMaster(kv.Key), "sell_price") * kv.Value;
			cash = Math.Min(cash, (int)UnitConstant("user_cash_max") - u.Cash);

			// A sold rider's normal emblems come off; its limited ones go with it (UserRider.OnRemove).
			foreach (var row in rows)
			{
				long id = Convert.ToInt64(row["id"]);
				foreach (var emblem in u.Emblems.Where(e => Convert.ToInt64(e["rider_id"]) == id).ToList())
				{
					var master = Masters["emblem"].First(r => Convert.ToInt64(r["id"]) == Convert.ToInt64(emblem["emblem_id"]));
					if (UnitInt(master, "is_limited") == 1) u.Emblems.Remove(emblem);
					else
					{
						emblem["rider_id"] = 0L;
						emblem["slot_no"] = 0;
					}
				}
				u.Units.Remove(row);
			}
			foreach (var kv in itemCounts) ConsumeUnitItem(u, kv.Key, kv.Value);
			u.Cash += cash;
			// cash is what the sale adds (Sell.Sold adds it); the bonus block holds no more than the sale gave.
			var bonus = new Dictionary<string, object> {
				{ "rewards", new object[0] }, { "user_items", new object[0] }, { "user_units", new object[0] },
				{ "user_emblems", new object[0] }, { "user_housing_items", new object[0] }, { "user_icons", new object[0] },
				{ "user_bgms", new object[0] }, { "coin", 0 }, { "cash", 0 }, { "exp", 0 }, { "friend_point", 0 }, { "medal", 0 } };
			return Ok(new Dictionary<string, object> { { "cash", cash }, { "bonus", bonus } });
		}
	}
}
