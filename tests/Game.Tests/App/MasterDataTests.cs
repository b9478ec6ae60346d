/*
 * Loads the master tables through the game's own boot steps and checks that they hold together.
 * MasterLoadFixture runs the LoadMasterForTitle and LoadMaster steps once through the frame loop
 * and records the outcome, and xUnit hands that one instance to MasterDataTests. Its large fact
 * walks the tables read into App.Data and the server's raw Masters rows, and asserts that every id
 * a row names resolves through the lookups the game uses. Small helpers turn raw row dictionaries
 * into longs, lists and reward checks. ConstantRuleTests skips the server and fills the Constant
 * table directly with rows whose date windows are built around the current time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Model;
using Game.Tests.Net;
using Xunit;
using Data = App.Data;
using Seq = InitializeSequence.Sequence;

namespace Game.Tests.AppLayer
{
	/// <summary>The title's and the full master load, run once for the tests below.</summary>
	public class MasterLoadFixture
	{
		/// <summary>
		/// Finished holds what NetTestServer.Run returned for the two-step coroutine. Failed is
		/// true when the sequence reports either kind of error. Both are set only in the
		/// constructor, so every fact sees the same load.
		/// </summary>
		public readonly bool Finished;
		public readonly bool Failed;

		public MasterLoadFixture()
		{
			var server = NetTestServer.Server;
			NetTestServer.ResetEngine();
			var sequence = InitializeSequence.Instance;
			sequence.Init();
			// Both steps run in one list, title step first, so the full load follows the title
			// tables within a single run.
			Finished = NetTestServer.Run(sequence.ExecuteSequences(new List<Seq> { Seq.LoadMasterForTitle, Seq.LoadMaster }));
			// The facts check Failed before reading App.Data, because after a failed load the
			// lookups below would report misleading missing rows.
			Failed = sequence.IsError || sequence.HasLoadMasterError();
		}
	}

	/// <summary>
	/// Master tables as the game loads them: the boot steps ask the server for each table
	/// (master/loadall/&lt;table&gt;), the rows are read into the models and the game reads them back
	/// through App.Data. The server's tables come from its data file, so what one row names (a
	/// growth curve, an ability, a recipe's items, a stage's area...) must be found by the lookups
	/// the game makes.
	/// </summary>
	public class MasterDataTests : IClassFixture<MasterLoadFixture>
	{
		private readonly MasterLoadFixture load;

		/// <summary>
		/// xUnit builds MasterLoadFixture once for the class and passes that same instance to every
		/// MasterDataTests instance, so the load is not repeated for each fact.
		/// </summary>
		public MasterDataTests(MasterLoadFixture load)
		{
			this.load = load;
		}

		/// <summary>
		/// Takes object so any lookup's result can be checked. A null row fails with "&lt;what&gt;
		/// not found", for example "unit 12: bgm not found".
		/// </summary>
		private static void Found(object row, string what)
		{
			Assert.True(row != null, what + " not found");
		}

		/// <summary>
		/// Id 0 is skipped as an empty slot. For ids {0, 31} only item 31 is looked up.
		/// </summary>
		private static void ItemsFound(IEnumerable<int> itemIds, string owner)
		{
			foreach (int id in itemIds.Where(id => id != 0)) Found(Data.Item.GetByKey(id), owner + ": item " + id);
		}

		/// <summary>
		/// The raw type number is cast to App.Receivable.Type to choose the table. Ids are narrowed
		/// to int except for units, whose key is long. A type outside the listed cases passes
		/// without a check.
		/// </summary>
		private static void ReceivableFound(int type, long id, string owner)
		{
			switch ((App.Receivable.Type)type)
			{
				case App.Receivable.Type.Item: Found(Data.Item.GetByKey((int)id), owner + ": item " + id); break;
				case App.Receivable.Type.Unit: Found(Data.Unit.GetByKey(id), owner + ": unit " + id); break;
				case App.Receivable.Type.Emblem: Found(Data.Emblem.GetByKey((int)id), owner + ": emblem " + id); break;
				case App.Receivable.Type.Icon: Found(Data.Icon.GetByKey((int)id), owner + ": icon " + id); break;
				case App.Receivable.Type.Bgm: Found(Data.Bgm.GetByKey((int)id), owner + ": bgm " + id); break;
				case App.Receivable.Type.HousingItem: Found(Data.HousingItem.GetByKey((int)id), owner + ": housing item " + id); break;
			}
		}

		private static List<Dictionary<string, object>> Rows(string table)
		{
			// Indexing the dictionary throws for a table name the server does not hold, which
			// fails the test.
			return NetTestServer.Server.Masters[table];
		}

		private static long Long(Dictionary<string, object> row, string field)
		{
			// Convert.ToInt64 accepts whatever boxed numeric type the parsed row holds for the
			// field.
			return Convert.ToInt64(row[field]);
		}

		private static IEnumerable<Dictionary<string, object>> List(object value)
		{
			// A field that is not a List<object> of objects throws on the cast and fails the test.
			return ((List<object>)value).Cast<Dictionary<string, object>>();
		}

		private static void RewardsFound(object rewards, string owner)
		{
			// Each reward entry must carry both "type" and "id"; the pair is checked by
			// ReceivableFound.
			foreach (var r in List(rewards)) ReceivableFound((int)Long(r, "type"), Long(r, "id"), owner);
		}

		[Fact]
		public void EveryTableLoadsAndWhatItsRowsNameIsFound()
		{
			Assert.True(load.Finished);
			Assert.False(load.Failed);

			int rankMax = Data.Constant.GetIntValue(Constant.UnitRankMax);
			int rankMaxLast = Data.Constant.GetIntValue(Constant.UnitRankMaxLast);
			// rankMaxLast is used below as the rank for each rider's top level, so it must not be
			// below rankMax.
			Assert.True(rankMax > 1 && rankMaxLast >= rankMax);
			Assert.True(Data.Constant.IsExist(Constant.WhatsnewLoadIntervalSeconds));
			Assert.True(Data.Item.ItemMax > 0);

			// Riders and enemies: every id a unit names, and its growth curves up to one past its top level.
			Assert.True(Data.Unit.GetRiderList().Count >= 3);
			Assert.NotEmpty(Data.Unit.GetEnemyList());
			foreach (var unit in Data.Unit.GetList())
			{
				string u = "unit " + unit.id;
				// top is the level cap at the last rank. If top is 80, each of the nine curves
				// needs rows for levels 1 through 81, which makes 729 lookups for that unit.
				int top = UserRider.CreateFromUnit(unit).GetMaxLevel(rankMaxLast);
				foreach (int growth in new[] { unit.exp_growth_id, unit.health_growth_id, unit.attack_growth_id, unit.defense_growth_id,
					unit.attack_cool_time_growth_id, unit.defense_cool_time_growth_id, unit.move_speed_growth_id,
					unit.critical_rate_growth_id, unit.concurrent_attack_growth_id })
					for (int level = 1; level <= top + 1; level++)
						Found(Data.Growth.GetByKeys(growth, level), u + ": growth " + growth + " level " + level);
				Found(Data.Boost.GetByKey(unit.boost_id), u + ": boost");
				Found(Data.UnitEffect.GetByKey(unit.resource_unit_id), u + ": unit effect");
				// The attribute lookup returns a list of rows. Both a DamageRate row and a
				// CriticalRate row must be in it.
				Assert.NotNull(Data.UnitAttribute.GetByKey(unit.attribute).Find(a => a.vs_type == (int)UnitAttribute.UnitAttributeType.DamageRate));
				Assert.NotNull(Data.UnitAttribute.GetByKey(unit.attribute).Find(a => a.vs_type == (int)UnitAttribute.UnitAttributeType.CriticalRate));
				if (unit.HasAbility()) Found(unit.GetAbility(), u + ": ability");
				if (unit.HasLeaderAbility()) Found(unit.GetLeaderAbility(), u + ": leader ability");
				if (unit.HasSecondarySkill()) Found(unit.GetSecondarySkill(), u + ": secondary skill");
				// The bound is inclusive, so limit breaks 0 through MaxSpecialLimitBreak are all
				// checked.
				for (int limitBreak = 0; limitBreak <= Unit.MaxSpecialLimitBreak; limitBreak++)
					if (unit.HasSpecialSkill(limitBreak)) Found(unit.GetSpecialSkill(limitBreak), u + ": special skill " + limitBreak);
				if (unit.HasBattleStyleEx()) Assert.NotNull(App.Model.ExType.Create(unit.battle_style_ex).GetExtraAction());
				if (unit.HasBgm()) Found(Data.Bgm.GetByKey(unit.bgm_id), u + ": bgm");
				// Only non-enemy units must belong to a series.
				if (!unit.IsEnemy()) Found(Data.Series.GetByKey(unit.series_id), u + ": series");
				if (unit.CanEvolve())
				{
					Found(unit.GetEvolvedUnit(), u + ": evolved unit");
					ItemsFound(unit.GetEvolutionRecipe().items.Select(i => i.id), u + ": evolution");
				}
				if (unit.HasDliver())
					for (int tree = 1; tree <= 3; tree++)
					{
						long growthId = unit.GetDliver().GetGrowthTreeId(tree);
						// Each of the three trees must have more than one level. The loop below
						// then checks the recipe and materials at every level up to that maximum.
						Assert.True(Data.DliverGrowth.GetGrowthMaxLevel(growthId) > 1, u + ": dliver tree " + tree);
						for (int level = 1; level <= Data.DliverGrowth.GetGrowthMaxLevel(growthId); level++)
						{
							var step = Data.DliverGrowth.GetByIDAndLevel(growthId, level);
							// The recipe is asserted before its materials are read on the next
							// line. A missing recipe therefore stops here with a message instead
							// of throwing a null reference.
							Found(step.GetRecipe(), u + ": dliver recipe, level " + level);
							ItemsFound(step.GetRecipe().GetConsumeMaterials().Select(m => (int)m.idMaster), u + ": dliver level " + level);
							if (step.HasAbility()) Found(step.GetAbility(), u + ": dliver ability");
						}
					}
				if (unit.IsRare()) Found(Data.SkillLevelUp.GetByKeys(true, unit.rarity), u + ": skill level-up");
			}
			foreach (var ability in Data.Ability.GetList())
				foreach (long detail in new[] { ability.detail_1, ability.detail_2, ability.detail_3, ability.detail_4, ability.detail_5, ability.detail_6 }.Where(d => d != 0))
					Found(Data.AbilityDetail.GetByKey(detail), "ability " + ability.id + ": detail " + detail);
			// SpecialSkill.GetList yields groups of rows, which SelectMany flattens so every level
			// row is checked.
			foreach (var skill in Data.SpecialSkill.GetList().SelectMany(s => s))
			{
				if (skill.assist_ability_id != 0) Found(Data.Ability.GetByKey(skill.assist_ability_id), "special skill " + skill.id + ": assist ability");
				if (skill.HasBattleStateRate()) Found(Data.BattleStateRate.GetByKey(skill.battle_state_rate_id), "special skill " + skill.id + ": state rate");
			}
			foreach (var combo in Data.Combo.GetList())
			{
				// A combo names its special skill by id, and level 1 of that skill must exist.
				// Each combo member must also match at least one unit.
				Found(Data.SpecialSkill.GetByIDAndLevel(combo.special_skill_id, 1), "combo " + combo.id + ": special skill");
				foreach (var member in Data.ComboMember.GetByKey(combo.id))
					Assert.NotEmpty(Data.ComboMember.GetUnitsByComboMember(member));
			}
			Assert.NotEmpty(Data.SpecialSkillEvolution.GetContainRarities());

			// Items, recipes, emblems.
			foreach (var recipe in Data.ItemRecipe.GetList())
			{
				ItemsFound(recipe.ItemIds, "item recipe " + recipe.id);
				Found(recipe.GetReceivable().GetModel(), "item recipe " + recipe.id + ": product");
			}
			Assert.NotEmpty(Data.ItemRecipe.GetSessionList(ItemRecipe.ItemRecipeType.normal));
			foreach (var emblem in Data.Emblem.GetList())
			{
				Found(emblem.Ability, "emblem " + emblem.id + ": ability");
				Found(emblem.EmblemLevel, "emblem " + emblem.id + ": emblem level");
				// An emblem that cannot rise above level 1 fails this check.
				Assert.True(emblem.GetMaxLevel() > 1);
			}
			foreach (var recipe in Data.EmblemRecipe.GetList())
			{
				Found(Data.Emblem.GetByKey(recipe.emblem_id), "emblem recipe: emblem " + recipe.emblem_id);
				ItemsFound(recipe.ItemIds, "emblem recipe " + recipe.emblem_id);
			}

			// Levels, quests, the title's tables.
			for (int level = 1; level <= Data.Level.GetMaxLevel(); level++)
				Found(Data.Summon.GetByKey(Data.Level.GetByKey(level).summon_id).Find(s => s.level == 1), "level " + level + ": summon level 1");
			Found(Data.Bgm.GetDefaultBgm(), "default bgm");
			foreach (var stage in Data.Stage.GetList().SelectMany(s => s))
			{
				Found(stage.Area, "stage " + stage.id + ": area");
				// The area is asserted before its quest is read, so a missing area fails with its
				// own message.
				Found(stage.Area.Quest, "stage " + stage.id + ": quest");
				// Every stage and its area must be in session at the time the test runs.
				Assert.True(stage.IsInSession() && stage.Area.IsInSession(), "stage " + stage.id + " in session");
				if (stage.Area.Quest.IsFeature()) Found(stage.Feature, "stage " + stage.id + ": feature");
			}
			Assert.Contains(Data.Quest.GetList(), q => q.IsTutorial());
			Assert.Contains(Data.Quest.GetList(), q => q.IsStory());
			// At least one in-session feature quest must exist for each of the three feature
			// types.
			foreach (var type in new[] { "raid", "gvg", "gc" })
				Assert.Contains(Data.Quest.GetFeatureQuests(), q => q.IsInSession() && Data.Feature.GetByKey(q.feature_id).type == type);
			// Value 0 of NavigationId is skipped. Every other value needs a tutorial row.
			foreach (var id in Enum.GetValues(typeof(TutorialManager.NavigationId)).Cast<int>().Where(id => id != 0))
				Found(Data.Tutorial.GetByKey(id), "tutorial " + id);
			Assert.Contains(Data.Banner.GetList(), b => b.IsTitleBanner() && b.IsInSession());
			foreach (var book in Data.BookUnit.GetRequiredList()) Found(Data.Unit.GetByKey(book.unit_id), "book unit " + book.unit_id);
			Assert.NotEmpty(Data.GuildCondition.GetTypeList(GuildCondition.TYPE_STYLE));

			// The server's own tables name the same rows.
			foreach (var r in Rows("new_user")) ReceivableFound((int)Long(r, "type"), Long(r, "id"), "new user");
			// Only the first tutorial_user row is read. Its battle must exist and name the same
			// stage.
			var tutorial = Rows("tutorial_user")[0];
			Found(Data.Stage.GetByStageId((int)Long(tutorial, "stage_id")), "tutorial stage");
			var battles = Rows("battle");
			// Rounds are indexed by id. ToDictionary throws on a duplicate id, which fails the
			// test.
			var rounds = Rows("round").ToDictionary(r => Long(r, "id"));
			Assert.Contains(battles, b => Long(b, "id") == Long(tutorial, "battle_id") && Long(b, "stage_id") == Long(tutorial, "stage_id"));
			foreach (var stage in Data.Stage.GetList().SelectMany(s => s))
				Assert.Contains(battles, b => Long(b, "stage_id") == stage.id);
			foreach (var battle in battles)
			{
				Found(Data.Stage.GetByStageId((int)Long(battle, "stage_id")), "battle " + battle["id"] + ": stage");
				foreach (long roundId in ((List<object>)battle["round_ids"]).Select(Convert.ToInt64))
				{
					Assert.True(rounds.ContainsKey(roundId), "battle " + battle["id"] + ": round " + roundId);
					foreach (var ru in List(rounds[roundId]["round_units"]))
					{
						Found(Data.Unit.GetByKey(Long(ru, "unit_id")), "round " + roundId + ": unit " + ru["unit_id"]);
						// reward_box is optional on a round unit. When it is present, its item
						// must exist.
						if (ru.ContainsKey("reward_box")) ItemsFound(new[] { (int)Long((Dictionary<string, object>)ru["reward_box"], "item_id") }, "round " + roundId);
					}
				}
			}
			foreach (var table in new[] { "stage_reward" })
				foreach (var r in Rows(table))
					foreach (var field in new[] { "first_reward", "regular_reward", "defeat_reward" }) RewardsFound(r[field], table);
			foreach (var r in Rows("reward_set")) RewardsFound(r["rewards"], "reward set " + r["id"]);
			var rewardSets = Rows("reward_set").Select(r => Long(r, "id")).ToList();
			// Missions and patrols name reward sets by id, so each id must be among the reward_set
			// rows.
			foreach (var r in Rows("mission")) Assert.Contains(Long(r, "reward_id"), rewardSets);
			foreach (var r in Rows("patrol"))
				foreach (var field in new[] { "reward_low_id", "reward_middle_id", "reward_high_id" }) Assert.Contains(Long(r, field), rewardSets);
			var lineups = Rows("gasha_lineup");
			foreach (var r in lineups) Found(Data.Unit.GetByKey(Long(r, "unit_id")), "gasha lineup: unit " + r["unit_id"]);
			foreach (var table in new[] { "pay_gasha", "free_gasha", "premium_gasha" })
				foreach (var r in Rows(table))
				{
					// Each gasha row's lineup id must exist in gasha_lineup. ticket_id is
					// optional.
					Assert.Contains(lineups, l => Long(l, "id") == Long(r, "gasha_lineup_id"));
					foreach (long unitId in ((List<object>)r["unit_ids"]).Select(Convert.ToInt64)) Found(Data.Unit.GetByKey(unitId), table + ": unit " + unitId);
					if (r.ContainsKey("ticket_id")) ItemsFound(new[] { (int)Long(r, "ticket_id") }, table + " ticket");
				}
			foreach (var r in Rows("box_gasha"))
			{
				// A box gasha's box and its three keys must all be items. Each key must then have
				// at least one content row for that box.
				ItemsFound(new[] { "box_id", "bronze_key_id", "silver_key_id", "gold_key_id" }.Select(f => (int)Long(r, f)), "box gasha");
				foreach (var key in new[] { "bronze", "silver", "gold" })
					Assert.Contains(Rows("box_gasha_content"), c => Long(c, "box_gasha_id") == Long(r, "id") && (string)c["key"] == key);
			}
			foreach (var r in Rows("box_gasha_content")) ReceivableFound((int)Long(r, "type"), Long(r, "id"), "box content");
			foreach (var r in Rows("special_skill_evolution_lot"))
				Found(Data.SpecialSkill.GetByIDAndLevel(Long(r, "special_skill_id"), 1), "evolution lot: special skill " + r["special_skill_id"]);
			foreach (var bonus in Rows("login_bonus"))
				foreach (var day in List(bonus["login_bonus_rewards"])) RewardsFound(day["rewards"], "login bonus");
			foreach (var r in Rows("shop")) RewardsFound(r["rewards"], "shop " + r["id"]);
			foreach (var r in Rows("feature_rival"))
			{
				Found(Data.Feature.GetByKey((int)Long(r, "feature_id")), "rival: feature");
				Found(Data.Unit.GetByKey(Long(r, "unit_id")), "rival: unit");
				// Each stage the rival appears in must belong to the rival's own feature.
				foreach (long stageId in ((List<object>)r["encounter_stage_ids"]).Select(Convert.ToInt64))
					Assert.Equal((int)Long(r, "feature_id"), Data.Stage.GetByStageId((int)stageId).Feature.id);
			}
			foreach (var r in Rows("gc_floor"))
				foreach (var s in List(r["stages"])) Found(Data.Stage.GetByStageId((int)Long(s, "stage_id")), "gc floor: stage");
			foreach (var r in Rows("gc_supply_item")) ItemsFound(new[] { (int)Long(r, "item_id") }, "gc supply");
		}

		[Fact]
		public void AnAbilitysLevelsComeFromItsDetailRows()
		{
			Assert.False(load.Failed);
			// Emblem 1's ability has one detail with rows for levels 1 to 5; an emblem tops out at
			// the lower of that and its emblem level table's 9.
			var emblem = Data.Emblem.GetByKey(1);
			var ability = emblem.Ability;
			Assert.Equal(5, ability.GetMaxLeveL());
			Assert.Equal(5, emblem.GetMaxLevel());
			// The description is read at level 2 and compared as the full replaced string.
			Assert.Equal("Emblem effect 1: 4%", ability.GetReplacedDescription(2));
			// Single throws unless level 5 has exactly one detail row.
			Assert.Equal(10, ability.GetAbilityDetail(5).Single().value_1);
		}
	}

	/// <summary>
	/// A constant key may hold several rows: the one read is the in-session row (its date window,
	/// and its time window if any, hold now) with the lowest priority; with none in session the
	/// caller's default is returned. A float is read with its point on any device.
	/// </summary>
	public class ConstantRuleTests
	{
		private static Constant Row(long id, string key, string value, int priority, string start, string end)
		{
			// Every row is int-typed. A null end date leaves the row with no end, as row 3 below
			// shows.
			return new Constant { id = id, key = key, value = value, type = Constant.TypeInt, priority = priority, start_date = start, end_date = end };
		}

		public ConstantRuleTests()
		{
			NetTestServer.ResetEngine();
			// Dates are written from the local clock in "yyyy-MM-dd HH:mm:ss" form, ten days back,
			// one day back and one day ahead. The windows therefore hold whenever the tests run.
			string past = DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss");
			string yesterday = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss");
			string tomorrow = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss");
			// user_item_max has an ended row (1), a priority-2 row ending tomorrow (2) and a
			// priority-1 row with no end (3). user_coin_max has only an ended row.
			Data.Constant.InitFromArray(new[] {
				Row(1, "user_item_max", "100", 0, past, yesterday),
				Row(2, "user_item_max", "300", 2, past, tomorrow),
				Row(3, "user_item_max", "200", 1, past, null),
				Row(4, "user_coin_max", "50", 0, past, yesterday) });
		}

		[Fact]
		public void InSessionRowWithTheLowestPriorityIsRead()
		{
			// Row 1 ended yesterday; row 3 has no end and outranks row 2.
			Assert.Equal(200, Data.Constant.GetIntValue(Constant.ItemMax));
			// The key has three rows but only two are listed; row 1's window has closed.
			Assert.Equal(2, Data.Constant.GetListByKey(Constant.ItemMax).Count);
		}

		[Fact]
		public void KeyWithNoRowInSessionGivesTheDefault()
		{
			// The only coin row ended yesterday, so the key counts as absent.
			Assert.False(Data.Constant.IsExist(Constant.CoinMax));
			// With no row in session, the caller's default 7 is returned.
			Assert.Equal(7, Data.Constant.GetIntValue(Constant.CoinMax, 7));
		}

		[Fact]
		public void AFloatKeepsItsPointOnADeviceThatWritesDecimalsWithAComma()
		{
			// The table is filled with a single float row that has a start date and no end date.
			Data.Constant.InitFromArray(new[] { new Constant { id = 5, key = "battle_carrier_speed", value = "0.5", type = Constant.TypeFloat,
				start_date = DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss") } });
			var culture = CultureInfo.CurrentCulture;
			// The clone keeps the invariant culture's other settings but swaps the separators. A
			// parse that followed this culture would take the point in "0.5" as a group separator
			// and not read one half.
			var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
			comma.NumberFormat.NumberDecimalSeparator = ",";
			comma.NumberFormat.NumberGroupSeparator = ".";
			try
			{
				CultureInfo.CurrentCulture = comma;
				Assert.Equal(0.5f, Data.Constant.GetFloatValue("battle_carrier_speed"));
			}
			finally
			{
				// Restoring in finally keeps a failed assertion from leaving the comma culture in
				// place for later tests.
				CultureInfo.CurrentCulture = culture;
			}
		}
	}
}
