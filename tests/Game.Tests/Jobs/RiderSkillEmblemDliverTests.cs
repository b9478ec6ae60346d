using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using HostStandIn;
using Xunit;

namespace Game.Tests.Jobs
{
	/// <summary>
	/// The rider jobs of RiderTests (the same class and program) that go past the riders
	/// themselves: special-skill evolution, emblem create and equip, dliver enhance.
	/// </summary>
	public partial class RiderTests
	{
		static void Open(string riderMenuButton, string scene)
		{
			ToRider();
			Go("tap " + riderMenuButton);
			Go("until " + scene);
		}

		static long Long(Dictionary<string, object> row, string field)
		{
			return Convert.ToInt64(row[field]);
		}

		static List<Dictionary<string, object>> Rows(string table)
		{
			return HostStart.Server.Masters[table];
		}

		/// <summary>The rider's special skill is at its top level (UserRider.IsSpecialSkillMax).</summary>
		bool SkillAtTop(Dictionary<string, object> row)
		{
			long skillId = Long(UnitMaster(row), Long(row, "special_skill_evolve") == 1 ? "special_skill_id_2" : "special_skill_id");
			return skillId > 0 && Long(row, "special_skill_level") >= Rows("special_skill").Where(s => Long(s, "id") == skillId).Max(s => Long(s, "level"));
		}

		/// <summary>The index of the first row of a list on the screen whose line (after the row's path) ends so.</summary>
		static int RowOf(string screen, string rowPrefix, string lineEnd)
		{
			var match = screen.Split('\n').Select(l => Regex.Match(l, Regex.Escape(rowPrefix) + "(\\d+)/" + Regex.Escape(lineEnd) + "$")).FirstOrDefault(m => m.Success);
			Assert.True(match != null, "no row " + rowPrefix + "*/" + lineEnd + " on the screen:\n" + screen);
			return int.Parse(match.Groups[1].Value);
		}

		/// <summary>
		/// Special-skill evolution: a rider whose special skill is at its top level, the evolution
		/// row of its rarity (its cash and one of its item). Without an item chosen the evolution
		/// button stays disabled. The first evolution sets the drawn skill (OK); the next two draw
		/// candidates that the result's overwrite and invalid buttons keep or drop (skill/commitEvolve).
		/// </summary>
		[Fact]
		public void SpecialSkillEvolutionDrawsASkillAndTheResultKeepsOrDropsTheNextOnes()
		{
			// The list holds every rider at its skill's top level (SpecialSkillEvolution.IsEffective); the one taken has an evolution row for its rarity.
			var listed = User.Units.Where(SkillAtTop).OrderByDescending(Id).ToList();
			var rider = listed.First(u => Long(u, "evolution_special_skill_id") == 0 && Rows("special_skill_evolution").Any(e => Long(e, "target_rarity") == Long(UnitMaster(u), "rarity")));
			var evolution = Rows("special_skill_evolution").First(e => Long(e, "target_rarity") == Long(UnitMaster(rider), "rarity"));
			int itemId = (int)Long(evolution, "id"), cost = (int)Long(evolution, "cost");
			int cash = User.Cash, items = ItemCount(itemId);
			var drawable = Rows("special_skill_evolution_lot").Where(l => Long(l, "lot_group_id") == Long(evolution, "lot_group_id")).Select(l => Long(l, "special_skill_id")).ToList();
			Func<long, string> skillName = id => (string)Rows("special_skill").First(s => Long(s, "id") == id)["name"];

			Open("specialSkillEvolutionButton", "RiderSpecialSkillEvolution");
			Go("tap baseSelect/list/scrollList/scrollRect/m_Content/Node" + listed.IndexOf(rider) + "/icon/buttonObject");
			Assert.Equal(UnitName(rider), Text(Look(), "baseStatus/unitName"));
			Go("tap SpecialSkillEvolutionUnitSelectModule.OnClickSelectButton");
			string items0 = "materialItem/list/scrollList/scrollRect/m_Content/Node0/";
			string screen = Look();
			Assert.Equal(cost.ToString(), Text(screen, items0 + "costText"));
			Assert.Equal(items.ToString(), Text(screen, items0 + "ownText"));
			// Mistake: no item chosen: the evolution button stays disabled.
			Assert.False(Interactable(screen, "materialItem/evolutionButton"));

			foreach (var decide in new[] { "OnOk", "OnOverWrite", "OnInvalid" })
			{
				long before = Long(rider, "evolution_special_skill_id");
				Go("tap " + items0 + "button");
				Assert.True(Interactable(Look(), "materialItem/evolutionButton"));
				Go("tap evolutionButton");
				Go("tap SpecialSkillEvolutionConfirmPopup.OnClickEvolutionButton");
				Go("until RiderSpecialSkillEvolutionPlay");
				Go("tap RiderSpecialSkillEvolutionPlayPackage.OnClickOverallButton");
				Go("until RiderSpecialSkillEvolutionResult");

				cash -= cost;
				items--;
				Assert.Equal(cash, User.Cash);
				Assert.Equal(items, ItemCount(itemId));
				long drawn = decide == "OnOk" ? Long(rider, "evolution_special_skill_id") : Long(rider, "evolution_special_skill_candidate_id");
				Assert.Contains(drawn, drawable);
				screen = Look();
				Assert.Equal("+" + skillName(drawn) + ", level 1", Text(screen, "RiderSpecialSkillEvolutionResult/newEvolutionSkillText"));
				Assert.Equal(cash.ToString(), Text(screen, "HeaderMenu/cashText"));
				// OK alone without an evolved skill yet; overwrite and invalid once there is one.
				Assert.Equal(decide == "OnOk", Line(screen, "RiderSpecialSkillEvolutionResult/okButton") != null);
				Assert.Equal(decide != "OnOk", Line(screen, "RiderSpecialSkillEvolutionResult/invalidButton") != null);

				Go("tap RiderSpecialSkillEvolutionResultPackage." + decide);
				screen = Look();
				long kept = decide == "OnInvalid" ? before : drawn;
				Assert.Equal(kept, Long(rider, "evolution_special_skill_id"));
				Assert.Equal(0, Long(rider, "evolution_special_skill_candidate_id"));
				Assert.Equal(skillName(kept), Text(screen, "SpecialSkillEvolutionConfirmPopup(Clone)/evolutionSkillText"));
				Go("tap SpecialSkillEvolutionConfirmPopup.OnClickEvolutionButton");
				Go("until RiderSpecialSkillEvolution");
			}
		}

		/// <summary>
		/// Emblem create: a recipe whose items the user lacks has its create button disabled; one the
		/// user can pay is made for its cash and items (emblem/create's user_emblems shows in the
		/// result). Emblem equip: on a rider's first slot the list holds only the emblems of that
		/// slot's category; the new emblem goes on (emblem/equip), and unequip all takes it off
		/// (emblem/unequip).
		/// </summary>
		[Fact]
		public void AnEmblemIsMadeWornInAFittingSlotAndTakenOff()
		{
			Func<Dictionary<string, object>, Dictionary<string, object>> emblemMaster = e => Rows("emblem").First(m => Long(m, "id") == Long(e, "emblem_id"));
			Func<Dictionary<string, object>, bool> affordable = r => Long(r, "cost") <= User.Cash
				&& Enumerable.Range(1, 6).All(i => Long(r, "item_id" + i) == 0 || ItemCount((int)Long(r, "item_id" + i)) >= Long(r, "item_count" + i));
			var lacking = Rows("emblem_recipe").First(r => !affordable(r));
			var recipe = Rows("emblem_recipe").First(r => affordable(r));
			int itemId = (int)Long(recipe, "item_id1"), itemNum = (int)Long(recipe, "item_count1"), cost = (int)Long(recipe, "cost");
			int cash = User.Cash, items = ItemCount(itemId), made = User.Emblems.Count;
			string recipes = "emblemCreateModule/scrollListController/scrollList/scrollRect/m_Content/Node";
			Func<Dictionary<string, object>, string> name = r => (string)Rows("emblem").First(m => Long(m, "id") == Long(r, "emblem_id"))["name"];

			Open("emblemCreateButton", "RiderEmblemCreate");
			string screen = Look();
			// Mistake: the recipe the user cannot pay: its create button is disabled.
			Go("tap " + recipes + RowOf(screen, recipes, "nameText/text: text \"" + name(lacking) + "\"") + "/button");
			screen = Look();
			Assert.Equal(name(lacking), Text(screen, "EmblemCreatePopup(Clone)/emblemNode/nameText"));
			Assert.False(Interactable(screen, "EmblemCreatePopup(Clone)/createButton"));
			Go("tap EmblemCreatePopup.OnClickClose");
			Assert.Equal(made, User.Emblems.Count);

			Go("tap " + recipes + RowOf(Look(), recipes, "nameText/text: text \"" + name(recipe) + "\"") + "/button");
			screen = Look();
			Assert.Equal(cost.ToString(), Text(screen, "EmblemCreatePopup(Clone)/consumeCashParts/consumeCostText"));
			Assert.True(Interactable(screen, "EmblemCreatePopup(Clone)/createButton"));
			Go("tap EmblemCreatePopup(Clone)/createButton");
			screen = Look();
			Assert.Equal(name(recipe), Text(screen, "EmblemCreateResultPopup(Clone)/emblemNode/nameText"));
			Assert.Equal(cash - cost, User.Cash);
			Assert.Equal((cash - cost).ToString(), Text(screen, "HeaderMenu/cashText"));
			Assert.Equal(items - itemNum, ItemCount(itemId));
			Assert.Equal(made + 1, User.Emblems.Count);
			var emblem = User.Emblems.Last();
			Assert.Equal(Long(recipe, "emblem_id"), Long(emblem, "emblem_id"));
			Go("tap confirmButton");

			// Equip: a rider out of the decks (the list lets no deck rider through), its slot of the new emblem's category.
			Open("emblemEquipButton", "RiderEmblemEquip");
			var rider = User.Units.Where(u => !InDeck(u)).OrderByDescending(Id).First();
			long category = Long(emblemMaster(emblem), "category");
			int slot = Enumerable.Range(1, 4).First(s => Long(UnitMaster(rider), "slot_type_" + s) == category);
			Go("tap unitSelect/list/scrollList/scrollRect/m_Content/Node" + Place(rider) + "/icon/buttonObject");
			Assert.Equal(UnitName(rider), Text(Look(), "UnitEmblemEquip/unitStatus/unitName"));
			Go("tap UnitSelectModule.OnClickSelectButton");
			Slide();
			Go("tap EmblemIcon.OnClick in UnitEmblemEquip/unitEmblem/icons/icons" + (slot - 1) + "/button");
			Slide();
			// The slot's list: the blank row, then one row for each emblem and level of the slot's
			// category (EmblemEquip.CreateDict); the user's emblems of another category are left out.
			var groups = User.Emblems.Where(e => Long(emblemMaster(e), "is_limited") == 0).GroupBy(e => Long(e, "emblem_id") + "_" + Long(e, "level")).ToList();
			var fitting = groups.Where(g => Long(emblemMaster(g.First()), "category") == category).ToList();
			Assert.True(fitting.Count < groups.Count, "the user holds no emblem of another category");
			screen = Look();
			string rows = "UnitEmblemEquip/emblemList/list/listParent/List_";
			Assert.Equal(1 + fitting.Count, screen.Split('\n').Count(l => Regex.IsMatch(l, Regex.Escape(rows) + "\\d+/button: ")));
			int row = 2 + fitting.FindIndex(g => g.Contains(emblem));
			Assert.Equal(fitting.First(g => g.Contains(emblem)).Count().ToString(), Text(screen, rows + row + "/numText"));
			Go("tap EmblemEquipListNode.OnClick in " + rows + row + "/button");
			Go("tap UnitEmblemListModule.OnClickConfirmButton");
			Slide();
			Go("tap UnitEmblemModule.OnClickConfirmButton");
			Go("tap ConfirmPopup.OnClickOKButton");
			Assert.True(Interactable(Look(), "UnitEmblemEquip/unequipAllButton"));
			var worn = User.Emblems.Single(e => Long(e, "rider_id") == Id(rider));
			Assert.Equal(Long(emblem, "emblem_id"), Long(worn, "emblem_id"));
			Assert.Equal(slot, Long(worn, "slot_no"));
			Assert.Equal(Long(worn, "id"), ((int[])rider["emblem_ids"])[slot - 1]);

			Go("tap UnitEmblemEquipPackage.OnClickRemoveAllButton");
			Go("tap EmblemUnequipAllConfirmPopup.OnClickAll");
			screen = Look();
			Assert.All(User.Emblems, e => Assert.Equal(0, Long(e, "rider_id")));
			Assert.Equal(new int[4], (int[])rider["emblem_ids"]);
			Assert.Contains("ConfirmPopup", Popups(screen));
			Assert.False(Interactable(screen, "UnitEmblemEquip/unequipAllButton"));
			Go("tap ConfirmPopup.OnClickOKButton");
		}

		/// <summary>
		/// Dliver enhance: a rider with a dliver shows its detail (the popup goes when the screen is
		/// left), picks growth tree 1 (dliver/setGrowthTree: its level 1), the diff popup shows level 2,
		/// and the level-up charges that level's recipe (cash and items). The level after wants an item the user lacks: the enhance button stays disabled
		/// and a tap sends nothing.
		/// </summary>
		[Fact]
		public void ADliverTakesAGrowthTreeAndALevelAndRefusesALevelItsMaterialsLack()
		{
			var listed = User.Units.Where(u => Long(UnitMaster(u), "dliver_id") > 0).OrderByDescending(Id).ToList();
			var rider = listed.First(u => !InDeck(u) && Long(u, "dliver_growth_tree_num") == 0);
			var dliver = Rows("dliver").First(d => Long(d, "id") == Long(UnitMaster(rider), "dliver_id"));
			Func<int, Dictionary<string, object>> growth = level => Rows("dliver_growth").First(g => Long(g, "id") == Long(dliver, "growth_tree_id_1") && Long(g, "level") == level);
			Func<int, Dictionary<string, object>> recipe = level => Rows("dliver_recipe").First(r => Long(r, "id") == Long(growth(level), "recipe_id"));
			int cost = (int)Long(recipe(2), "cost"), itemId = (int)Long(recipe(2), "item_id1"), itemNum = (int)Long(recipe(2), "item_count1");
			int cash = User.Cash, items = ItemCount(itemId);
			string status = "RiderDliverEnhance/unitStatus/";

			Open("driverPowerupButton", "RiderDliverEnhance");
			Go("tap unitSelect/list/scrollList/scrollRect/m_Content/Node" + listed.IndexOf(rider) + "/icon/buttonObject");
			string screen = Look();
			Assert.Equal(UnitName(rider), Text(screen, status + "unitName"));
			int hp = int.Parse(Text(screen, status + "hp"));
			// The rider's detail from the status panel; its popup goes when the screen is left (below).
			Func<int> riderPopups = () => UnityEngine.EngineLoop.GameObjects.Count(g => g.GetComponent<UI.Module.UserRiderPopup.UserRiderPopup>() != null);
			int popups = riderPopups();
			Go("tap " + status + "detailButton");
			Assert.Contains("UserRiderPopup", Popups(Look()));
			Go("tap UserRiderPopup.OnClickClose");
			Go("tap DliverUnitSelectModule.OnClickSelectButton");
			Assert.Contains("DliverGrowthTreeSelectPopup", Popups(Look()));
			Go("tap DliverGrowthTreeSelectPopup(Clone)/selects0/button");
			Go("tap decideButton");
			Go("tap ConfirmPopup.OnClickOKButton");
			Slide();
			Assert.Equal(1, Long(rider, "dliver_growth_tree_num"));
			Assert.Equal(1, Long(rider, "dliver_level"));
			screen = Look();
			Assert.Equal((hp + Long(growth(1), "health")).ToString(), Text(screen, status + "hp"));
			Assert.Equal("1", Text(screen, "materialMenu/growthTreeStatus/nowGradeText"));
			Assert.Equal("2", Text(screen, "materialMenu/growthTreeStatus/enhanceGradeText"));
			Assert.Equal(cost.ToString(), Text(screen, "materialMenu/costText"));

			Go("tap enhanceButton");
			screen = Look();
			Assert.Equal((hp + Long(growth(1), "health")).ToString(), Text(screen, "RiderDiffPopup(Clone)/baseUnitStatus/hp"));
			Assert.Equal((hp + Long(growth(2), "health")).ToString(), Text(screen, "RiderDiffPopup(Clone)/updateUnitStatus/hp"));
			Go("tap updateButton");
			Go("until RiderDliverEnhancePlay");
			Assert.Equal(popups, riderPopups());
			Go("tap RiderDliverEnhancePlayPackage.OnClickOverallButton");
			Go("until RiderDliverEnhanceResult");
			screen = Look();
			Assert.Equal((hp + Long(growth(2), "health")).ToString(), Text(screen, "RiderDliverEnhanceResult/resultStatus/hp"));
			Assert.Equal((cash - cost).ToString(), Text(screen, "HeaderMenu/cashText"));
			Assert.Equal(2, Long(rider, "dliver_level"));
			Assert.Equal(cash - cost, User.Cash);
			Assert.Equal(items - itemNum, ItemCount(itemId));

			// Mistake: level 3's recipe wants an item the user lacks: the enhance button is disabled and sends nothing.
			Assert.Contains(Enumerable.Range(1, 6), i => Long(recipe(3), "item_id" + i) > 0 && ItemCount((int)Long(recipe(3), "item_id" + i)) < Long(recipe(3), "item_count" + i));
			Go("tap ResultRiderStatusModule.OnClickClose");
			Go("until RiderDliverEnhance");
			Go("tap DliverUnitSelectModule.OnClickSelectButton");
			Slide();
			screen = Look();
			Assert.Equal("2", Text(screen, "materialMenu/growthTreeStatus/nowGradeText"));
			Assert.Equal(Long(recipe(3), "cost").ToString(), Text(screen, "materialMenu/costText"));
			Assert.False(Interactable(screen, "materialMenu/enhanceButton"));
			int requests = HostStart.Server.Requests.Count;
			Go("tap enhanceButton");
			Assert.DoesNotContain(HostStart.Server.Requests.Skip(requests), r => r.Path == "dliver/levelup");
			Assert.Equal(2, Long(rider, "dliver_level"));
			Assert.Equal(cash - cost, User.Cash);
		}
	}
}
