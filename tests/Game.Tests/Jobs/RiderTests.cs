using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GameServerStandIn;
using HostStandIn;
using Xunit;

namespace Game.Tests.Jobs
{
	/// <summary>
	/// The rider jobs (the footer's rider button, then RiderPackage's buttons), each driven through
	/// the device from My page (the user who finished the tutorial) to its result, checked on the
	/// screen and in the server's state. One class in two files (this one: lists and lock, deck,
	/// power-up, evolution, sell; RiderSkillEmblemDliverTests.cs: special-skill evolution, emblems,
	/// dliver), so the eight share one program and its user: each picks its riders from the server's
	/// state as it finds it, and leaves the deck and locks as they were.
	/// </summary>
	public partial class RiderTests : IClassFixture<JobRun.AtMyPageFixture>
	{
		const string Carousel = "Canvas1_PackageMain/RiderDeck/riderCarouselController/carousel/content/Node0/";
		const string DeckSlots = "Canvas1_PackageMain/RiderDeck/deckListModule/parent/deckPrefab(Clone)#0/parent/";

		readonly long uid;

		public RiderTests(JobRun.AtMyPageFixture fixture)
		{
			uid = fixture.Uid;
		}

		UserState User { get { return HostStart.Server.FindUser(uid); } }

		static string Go(string command)
		{
			return JobRun.Run(command);
		}

		/// <summary>The screen once what the last touch started has settled (its request answered): the device settles before a command, and `screen` runs no frames.</summary>
		static string Look()
		{
			Go("wait 1");
			return Go("screen");
		}

		/// <summary>The screen's line for the object whose path ends with pathEnd (the first, back to front).</summary>
		static string Line(string screen, string pathEnd)
		{
			return screen.Split('\n').FirstOrDefault(l => Regex.IsMatch(l, "^  \\S*" + Regex.Escape(pathEnd) + ": "));
		}

		static string Text(string screen, string pathEnd)
		{
			var line = Line(screen, pathEnd);
			Assert.True(line != null, "no " + pathEnd + " on the screen:\n" + screen);
			return Regex.Match(line, ": (text|input) \"(.*)\"$").Groups[2].Value;
		}

		static bool Interactable(string screen, string pathEnd)
		{
			var line = Line(screen, pathEnd);
			Assert.True(line != null, "no " + pathEnd + " on the screen:\n" + screen);
			return line.EndsWith("button, interactable");
		}

		static string Popups(string screen)
		{
			return screen.Split('\n').First(l => l.StartsWith("  popups: "));
		}

		string UnitName(Dictionary<string, object> row)
		{
			long unitId = Convert.ToInt64(row["unit_id"]);
			return (string)HostStart.Server.Masters["unit"].First(u => Convert.ToInt64(u["id"]) == unitId)["name"];
		}

		Dictionary<string, object> UnitMaster(Dictionary<string, object> row)
		{
			long unitId = Convert.ToInt64(row["unit_id"]);
			return HostStart.Server.Masters["unit"].First(u => Convert.ToInt64(u["id"]) == unitId);
		}

		static int Id(Dictionary<string, object> row)
		{
			return Convert.ToInt32(row["id"]);
		}

		int[] DeckIds(int deckId = 1)
		{
			return (int[])User.Decks.First(d => Convert.ToInt32(d["deck_id"]) == deckId)["rider_ids"];
		}

		bool InDeck(Dictionary<string, object> row)
		{
			return User.Decks.Any(d => ((int[])d["rider_ids"]).Contains(Id(row)));
		}

		/// <summary>Where a rider stands in the lists and the carousel: newest first (UnitSort.InsDate, the user unit id).</summary>
		int Place(Dictionary<string, object> row)
		{
			return User.Units.Count(u => Id(u) > Id(row));
		}

		/// <summary>The user's riders, their levels and items, as the server holds them.</summary>
		int ItemCount(int itemId)
		{
			var item = User.Items.FirstOrDefault(i => i.ItemId == itemId);
			return item == null ? 0 : item.Count;
		}

		/// <summary>The power-up's modules slide for 0.3 s (iTween), and a tap while they slide is ignored: the user waits.</summary>
		static void Slide()
		{
			Go("wait 30");
		}

		static void ToRider()
		{
			Go("tap riderButtonObject/button");
			Go("until Rider");
		}

		/// <summary>Riders list and detail: the sell list and the deck's carousel show the user's riders; a detail shows one; its lock goes to the server and stays.</summary>
		[Fact]
		public void RidersShowInListsAndDetailAndTheLockIsKept()
		{
			ToRider();
			Go("tap riderSellButton");
			Go("until RiderSell");
			string list = "unitSelect/list/scrollList/scrollRect/m_Content/Node";
			var screen = Look();
			foreach (var row in User.Units.Where(u => Place(u) < 8))
				Assert.Equal(row["level"].ToString(), Text(screen, list + Place(row) + "/icon/levelText"));
			// One for sale (out of the decks, unlocked), tapped: the status panel shows it, its detail too.
			var newest = User.Units.Where(u => !InDeck(u) && Convert.ToInt32(u["is_protected"]) == 0).OrderByDescending(Id).First();
			Go("tap " + list + Place(newest) + "/icon/buttonObject");
			Assert.Equal(UnitName(newest), Text(Look(), "unitStatus/unitName"));
			Go("tap unitStatus/detailButton");
			screen = Look();
			Assert.Contains("UserRiderPopup", Popups(screen));
			Assert.Equal(UnitName(newest), Text(screen, "UserRiderPopup(Clone)/titleObj"));
			Go("tap UserRiderPopup.OnClickClose");

			// The deck's carousel: each rider's level and cost; a tap on one opens its detail, whose lock the server keeps.
			ToRider();
			Go("tap deckButton");
			Go("until RiderDeck");
			screen = Look();
			foreach (var row in User.Units.Where(u => Place(u) < 12))
			{
				Assert.Equal(row["level"].ToString(), Text(screen, "RiderIconNode" + Place(row) + "/levelText"));
				Assert.Equal(UnitMaster(row)["deck_cost"].ToString(), Text(screen, "RiderIconNode" + Place(row) + "/costText"));
			}
			var target = User.Units.First(u => Convert.ToInt32(u["is_protected"]) == 0 && Id(u) != User.FavoriteId);
			Go("tap RiderIconNodeModule.OnClickIcon in " + Carousel + "RiderIconNode" + Place(target) + "/buttonObject");
			Assert.Equal(UnitName(target), Text(Look(), "UserRiderPopup(Clone)/titleObj"));
			Go("tap UserRiderPopup.OnClickProtectButton");
			Go("tap UserRiderPopup.OnClickClose");
			Look();
			Assert.Equal(1, Convert.ToInt32(target["is_protected"]));
			var locked = HostStart.Server.Requests.Last(r => r.Path == "unit/lock");
			Assert.Equal(Id(target).ToString(), locked.Form["user_unit_id"]);
			// Opened again, it shows locked: a tap unlocks it, and the server keeps that too.
			Go("tap RiderIconNodeModule.OnClickIcon in " + Carousel + "RiderIconNode" + Place(target) + "/buttonObject");
			Go("tap UserRiderPopup.OnClickProtectButton");
			Go("tap UserRiderPopup.OnClickClose");
			Look();
			Assert.Equal(0, Convert.ToInt32(target["is_protected"]));

			// Mistake: a favourite rider's lock cannot be toggled. The favourite is chosen in the profile.
			var leader = User.Units.First(u => Id(u) == DeckIds()[0]);
			Go("tap userIconImage");
			Go("tap changeFavoriteButton");
			Go("tap UnitSelectPopup(Clone)/scrollListController/scrollList/scrollRect/m_Content/Node" + User.Units.IndexOf(leader) + "/button");
			Go("tap UnitSelectPopup(Clone)/confirmButton");
			Go("tap MyDataPopup.OnClickClose");
			Look();
			Assert.Equal(Id(leader), User.FavoriteId);
			Go("tap RiderIconNodeModule.OnClickIcon in " + Carousel + "RiderIconNode" + Place(leader) + "/buttonObject");
			screen = Look();
			Assert.Equal(UnitName(leader), Text(screen, "UserRiderPopup(Clone)/titleObj"));
			Assert.False(Interactable(screen, "UserRiderPopup(Clone)/protectButton"));
			Go("tap UserRiderPopup.OnClickClose");
		}

		/// <summary>Deck edit: a rider from the carousel into the deck and back out, each set (deck/edit); leaving with a change asks first.</summary>
		[Fact]
		public void DeckEditMovesRidersAndSetsTheDeck()
		{
			ToRider();
			Go("tap deckButton");
			Go("until RiderDeck");
			int[] before = DeckIds();
			var leader = User.Units.First(u => Id(u) == before[0]);
			int combo = Convert.ToInt32(UnitMaster(leader)["combo_category"]);
			var bench = User.Units.First(u => !InDeck(u) && Convert.ToInt32(UnitMaster(u)["combo_category"]) == combo);
			int empty = Array.IndexOf(before, 0);

			// Mistake: the leader a second time, into an empty slot: the same rider twice.
			Go("drag " + Carousel + "RiderIconNode" + Place(leader) + "/dragNode " + DeckSlots + "cardPrefab(Clone)#" + empty + "/dragNode");
			Assert.Contains("ErrorPopup", Popups(Look()));
			Go("tap ConfirmPopup.OnClickOKButton");

			// The rider from the bench takes the leader's slot (same combo category), and the deck is set.
			Go("drag " + Carousel + "RiderIconNode" + Place(bench) + "/dragNode " + DeckSlots + "cardPrefab(Clone)#0/dragNode");
			Go("tap setDeckButton");
			Assert.Contains("ConfirmPopup", Popups(Look()));
			Go("tap ConfirmPopup.OnClickOKButton");
			Look();
			Assert.Equal(Id(bench), DeckIds()[0]);
			Assert.Equal(Id(bench), Convert.ToInt32(User.Decks[0]["leader_id"]));
			Assert.Equal(1, User.ActiveDeck);
			Assert.Equal(before.Skip(1), DeckIds().Skip(1));

			// And back: the leader takes its slot again.
			Go("drag " + Carousel + "RiderIconNode" + Place(leader) + "/dragNode " + DeckSlots + "cardPrefab(Clone)#0/dragNode");
			Go("tap setDeckButton");
			Go("tap ConfirmPopup.OnClickOKButton");
			Look();
			Assert.Equal(before, DeckIds());

			// A rider dragged out of the deck, then the return button: the leaving popup; No keeps the saved deck.
			Go("drag " + DeckSlots + "cardPrefab(Clone)#1/dragNode off");
			Go("tap menuButton");
			var screen = Look();
			Assert.True(Interactable(screen, "ConfirmPopup(Clone)/yesButton") && Interactable(screen, "ConfirmPopup(Clone)/noButton"), screen);
			int edits = HostStart.Server.Requests.Count(r => r.Path == "deck/edit");
			Go("tap ConfirmPopup.OnClickNoButton");
			Go("until Rider");
			Look();
			Assert.Equal(before, DeckIds());
			Assert.Equal(edits, HostStart.Server.Requests.Count(r => r.Path == "deck/edit"));
		}

		/// <summary>
		/// Power-up: the first visit's navigation powers up the base the user picks with the items it
		/// shows (free, nothing used up); then a base, an exp item as material, the confirm popup; the
		/// result shows the level the server computed, which took the item and the cash. No material:
		/// nothing happens; a base with everything at its cap (after a power-up and its final
		/// evolution): the all-max popup.
		/// </summary>
		[Fact]
		public void PowerupRaisesTheLevelWithTheMaterialsGone()
		{
			ToRider();
			Go("tap riderPowerupButton");
			Go("until RiderPowerup");
			// The navigation's message typed out, a tap past it; the user picks the base, the navigation does the rest.
			Go("wait 150");
			Go("tap TutorialNavigation.OnTouchScreen");
			Go("wait 30");
			var baseRow = User.Units.Where(u => !InDeck(u)).OrderBy(Id).First();
			int cash = User.Cash, items = ItemCount(2);
			Go("tap baseSelect/list/scrollList/scrollRect/m_Content/Node" + Place(baseRow) + "/icon/buttonObject");
			Go("tap EnhanceUnitSelectModule.OnClickSelectButton");
			Go("until RiderPowerupPlay");
			Go("tap RiderPowerupPlayPackage.OnClickOverallButton");
			Go("until RiderPowerupResult");
			Go("wait 150");
			var screen = Look();
			Assert.Equal(UnitName(baseRow), Text(screen, "resultStatus/unitName"));
			Assert.Equal(baseRow["level"].ToString(), Text(screen, "resultStatus/levelCurrent"));
			Assert.Equal(3 * 500, Convert.ToInt32(baseRow["exp"]));
			Assert.Equal(items, ItemCount(2));
			Assert.Equal(cash, User.Cash);
			Go("tap TutorialNavigation.OnTouchScreen");
			Go("wait 30");
			Assert.Contains(200000, User.DoneNavigationIds);
			// After the navigation the result closes to My page.
			Go("tap ResultRiderStatusModule.OnClickClose");
			Go("until MyPage");
			ToRider();
			Go("tap riderPowerupButton");
			Go("until RiderPowerup");
			Go("tap baseSelect/list/scrollList/scrollRect/m_Content/Node" + Place(baseRow) + "/icon/buttonObject");
			Go("tap EnhanceUnitSelectModule.OnClickSelectButton");
			Slide();

			// Mistake: no material: the power-up button does nothing.
			int requests = HostStart.Server.Requests.Count;
			Go("tap MaterialStockMenuModule.OnClickEnhanceButton");
			Assert.Equal("popups: none", Popups(Look()).Trim());
			Assert.DoesNotContain(HostStart.Server.Requests.Skip(requests), r => r.Path == "unit/enhance");

			// An exp item (item 2) from the material list.
			Go("tap UnitMaterialListNode.OnClick in materialStock/list/listParent/List_1");
			Slide();
			screen = Look();
			string node = screen.Split('\n').Select(l => Regex.Match(l, "materialSelect/list/scrollList/scrollRect/m_Content/(Node\\d+)/icon/buttonObject: button, interactable").Groups[1].Value)
				.First(n => n.Length > 0 && Line(screen, "m_Content/" + n + "/icon/levelText") == null);
			Go("tap materialSelect/list/scrollList/scrollRect/m_Content/" + node + "/icon/buttonObject");
			Go("tap EnhanceMaterialUnitSelectModule.OnClickSelectButton");
			Slide();
			cash = User.Cash;
			int exp = Convert.ToInt32(baseRow["exp"]);
			Go("tap MaterialStockMenuModule.OnClickEnhanceButton");
			screen = Look();
			Assert.Equal(cash.ToString(), Text(screen, "UnitEnhanceConfirmPopup(Clone)/currentCash"));
			int cost = int.Parse(Text(screen, "UnitEnhanceConfirmPopup(Clone)/consumeCash").Trim());
			Go("tap UnitEnhanceConfirmPopup.OnClickEnhanceButton");
			Go("until RiderPowerupPlay");
			Go("tap RiderPowerupPlayPackage.OnClickOverallButton");
			Go("until RiderPowerupResult");

			screen = Look();
			Assert.Equal(UnitName(baseRow), Text(screen, "resultStatus/unitName"));
			Assert.Equal(baseRow["level"].ToString(), Text(screen, "resultStatus/levelCurrent"));
			Assert.True(Convert.ToInt32(baseRow["level"]) > 1);
			Assert.Equal(exp + 500, Convert.ToInt32(baseRow["exp"]));
			Assert.Equal(items - 1, ItemCount(2));
			Assert.Equal(cash - cost, User.Cash);
			Assert.Equal(User.Cash.ToString(), Text(screen, "HeaderMenu/cashText"));

			// Mistake: a base with all maxed: the all-max popup. The rider with a final evolution needs no exp for its
			// levels (exp growth 1): a power-up with two more of it brings it to the base rank cap and its level cap there,
			// its final evolution to the last rank, where its level cap is the same.
			var finalUnit = HostStart.Server.Masters["unit"].First(u => u.ContainsKey("final_evolve_start_date"));
			var same = User.Units.Where(u => Convert.ToInt64(u["unit_id"]) == Convert.ToInt64(finalUnit["id"]) && !InDeck(u)).OrderBy(Id).ToList();
			Go("tap ResultRiderStatusModule.OnClickClose");
			Go("until RiderPowerup");
			// The result leaves the powered-up rider as the base: the change button goes back to the list.
			Go("tap baseStatus/changeButton");
			Slide();
			Go("tap baseSelect/list/scrollList/scrollRect/m_Content/Node" + Place(same[0]) + "/icon/buttonObject");
			Go("tap EnhanceUnitSelectModule.OnClickSelectButton");
			Slide();
			Go("tap UnitMaterialListNode.OnClick in materialStock/list/listParent/List_1");
			Slide();
			// The material list shows the riders as the base list does.
			Go("tap materialSelect/list/scrollList/scrollRect/m_Content/Node" + Place(same[1]) + "/icon/buttonObject");
			Go("tap materialSelect/list/scrollList/scrollRect/m_Content/Node" + Place(same[2]) + "/icon/buttonObject");
			Go("tap EnhanceMaterialUnitSelectModule.OnClickSelectButton");
			Slide();
			Go("tap MaterialStockMenuModule.OnClickEnhanceButton");
			Go("tap UnitEnhanceConfirmPopup.OnClickEnhanceButton");
			Go("until RiderPowerupPlay");
			Go("tap RiderPowerupPlayPackage.OnClickOverallButton");
			Go("until RiderPowerupResult");
			int rankMax = UserRiderRank("unit_rank_max"), levelCap = Convert.ToInt32(finalUnit["max_level_base"]) + (rankMax - 1) * 10;
			Assert.Equal(rankMax, Convert.ToInt32(same[0]["rank"]));
			Assert.Equal(levelCap, Convert.ToInt32(same[0]["level"]));
			Assert.Equal(levelCap.ToString(), Text(Look(), "resultStatus/levelCurrent"));
			Assert.DoesNotContain(same[1], User.Units);

			ToRider();
			Go("tap riderEvolutionButton");
			Go("until RiderEvolution");
			Go("tap baseSelect/list/scrollList/scrollRect/m_Content/Node" + Place(same[0]) + "/icon/buttonObject");
			Go("tap EvolveUnitSelectModule.OnClickSelectButton");
			Go("tap RiderDiffPopup(Clone)/evolveButton");
			Go("until RiderEvolutionPlay");
			Go("tap RiderEvolutionPlayPackage.OnClickOverallButton");
			Go("until RiderEvolutionResult");
			Assert.Equal(Convert.ToInt64(finalUnit["evolution_unit_id"]), Convert.ToInt64(same[0]["unit_id"]));
			Assert.Equal(UserRiderRank("unit_rank_max_last"), Convert.ToInt32(same[0]["rank"]));
			Assert.Equal(levelCap.ToString(), Text(Look(), "resultStatus/levelCurrent"));

			ToRider();
			Go("tap riderPowerupButton");
			Go("until RiderPowerup");
			requests = HostStart.Server.Requests.Count;
			Go("tap baseSelect/list/scrollList/scrollRect/m_Content/Node" + Place(same[0]) + "/icon/buttonObject");
			Go("tap EnhanceUnitSelectModule.OnClickSelectButton");
			screen = Look();
			Assert.Contains("ConfirmPopup", Popups(screen));
			Assert.NotNull(Line(screen, "baseSelect/list/scrollList/scrollRect/m_Content/Node" + Place(same[0]) + "/icon/buttonObject"));
			Go("tap ConfirmPopup.OnClickOKButton");
			Assert.DoesNotContain(HostStart.Server.Requests.Skip(requests), r => r.Path == "unit/enhance");
		}

		static int UserRiderRank(string constant)
		{
			return Convert.ToInt32(HostStart.Server.Masters["constant"].First(r => (string)r["key"] == constant)["value"]);
		}

		/// <summary>Evolution: a base with a recipe, the diff popup, the evolved rider in the result; the recipe's items and cash gone on the server. The evolved rider cannot evolve again.</summary>
		[Fact]
		public void EvolutionGivesTheEvolvedRider()
		{
			ToRider();
			Go("tap riderEvolutionButton");
			Go("until RiderEvolution");
			string list = "baseSelect/list/scrollList/scrollRect/m_Content/Node";

			// The evolution recipe of a rider (none for a unit without an evolution) and the items it needs.
			Func<Dictionary<string, object>, Dictionary<string, object>> recipeOf = u => HostStart.Server.Masters["evolution_recipe"].FirstOrDefault(r => Convert.ToInt64(UnitMaster(u)["evolution_unit_id"]) > 0 && Convert.ToInt64(r["id"]) == Convert.ToInt64(UnitMaster(u)["evolution_id"]));
			Func<Dictionary<string, object>, Dictionary<int, int>> needsOf = r => ((List<object>)r["items"]).Cast<Dictionary<string, object>>().ToDictionary(n => Convert.ToInt32(n["id"]), n => Convert.ToInt32(n["count"]));
			var baseRow = User.Units.First(u => !InDeck(u) && recipeOf(u) != null && needsOf(recipeOf(u)).All(n => ItemCount(n.Key) >= n.Value));
			var recipe = recipeOf(baseRow);
			var needs = needsOf(recipe);
			var held = needs.Keys.ToDictionary(id => id, ItemCount);
			long evolvedId = Convert.ToInt64(UnitMaster(baseRow)["evolution_unit_id"]);
			string evolvedName = (string)HostStart.Server.Masters["unit"].First(u => Convert.ToInt64(u["id"]) == evolvedId)["name"];
			int cash = User.Cash, level = Convert.ToInt32(baseRow["level"]);

			Go("tap " + list + Place(baseRow) + "/icon/buttonObject");
			Go("tap EvolveUnitSelectModule.OnClickSelectButton");
			var screen = Look();
			Assert.Equal(UnitName(baseRow), Text(screen, "RiderDiffPopup(Clone)/oldUnitStatus/unitName"));
			Assert.Equal(evolvedName, Text(screen, "RiderDiffPopup(Clone)/evolveUnitStatus/unitName"));
			int thrown = UnityEngine.EngineLoop.Exceptions.Count;
			Go("tap RiderDiffPopup(Clone)/evolveButton");
			Go("until RiderEvolutionPlay");
			Go("tap RiderEvolutionPlayPackage.OnClickOverallButton");
			Go("until RiderEvolutionResult");
			// The evolution's play threw nothing (the engine keeps what it caught: EngineLoop.Exceptions).
			Assert.Empty(UnityEngine.EngineLoop.Exceptions.Skip(thrown));

			screen = Look();
			Assert.Equal(evolvedName, Text(screen, "resultStatus/unitName"));
			Assert.Equal(level.ToString(), Text(screen, "resultStatus/levelCurrent"));
			Assert.Equal(evolvedId, Convert.ToInt64(baseRow["unit_id"]));
			foreach (var need in needs) Assert.Equal(held[need.Key] - need.Value, ItemCount(need.Key));
			Assert.Equal(cash - Convert.ToInt32(recipe["cost"]), User.Cash);
			Assert.Equal(User.Cash.ToString(), Text(screen, "HeaderMenu/cashText"));
			Go("tap ResultRiderStatusModule.OnClickClose");
			Go("until RiderEvolution");

			// Mistake: the evolved rider has no evolution of its own: its confirm opens no diff popup, and nothing is sent.
			int requests = HostStart.Server.Requests.Count;
			Go("tap " + list + Place(baseRow) + "/icon/buttonObject");
			Go("tap EvolveUnitSelectModule.OnClickSelectButton");
			Assert.Equal("popups: none", Popups(Look()).Trim());
			Assert.DoesNotContain(HostStart.Server.Requests.Skip(requests), r => r.Path == "unit/evolve");
		}

		/// <summary>Sell: nothing selected sells nothing; a chosen rider sells for the cash the server adds, and leaves the server's list.</summary>
		[Fact]
		public void SellGivesCashAndTheRiderLeaves()
		{
			ToRider();
			Go("tap riderSellButton");
			Go("until RiderSell");

			// Mistake: nothing selected: the sell button opens nothing.
			Go("tap SellUnitSelectModule.OnClickSelectButton");
			Assert.Equal("popups: none", Popups(Look()).Trim());

			var sold = User.Units.Where(u => !InDeck(u) && Convert.ToInt32(u["is_protected"]) == 0).OrderBy(u => Convert.ToInt32(UnitMaster(u)["rarity"])).ThenByDescending(Id).First();
			int cash = User.Cash, count = User.Units.Count;
			Go("tap unitSelect/list/scrollList/scrollRect/m_Content/Node" + Place(sold) + "/icon/buttonObject");
			string price = Text(Look(), "unitSelect/cashText");
			Go("tap SellUnitSelectModule.OnClickSelectButton");
			Go("tap UI.Module.Rider.Sell.ConfirmPopup.OnClickSell");

			var screen = Look();
			Assert.Contains("UnitSellResultPopup", Popups(screen));
			Assert.Equal(price, Text(screen, "UnitSellResultPopup(Clone)/cashText"));
			Assert.Equal(cash + int.Parse(price), User.Cash);
			Assert.Equal(count - 1, User.Units.Count);
			Assert.DoesNotContain(User.Units, u => Id(u) == Id(sold));
			Assert.Equal(User.Cash.ToString(), Text(screen, "HeaderMenu/cashText"));
			Go("tap UnitSellResultPopup.OnClickClose");
		}
	}
}
