// Game-server stand-in, deck service: the user's decks (rows with Deck's field names), the new user's
// start decks, user/load's decks, active_deck and max_deck_cost (from the level table), and deck/edit
// with the client's RiderDeckPackage.SettingDeckError result codes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
	public partial class UserState
	{
		public int ActiveDeck = 1;
	}

	public partial class GameServer
	{
		/// <summary>Riders a deck holds (Deck.MaxRiderNum).</summary>
		private const int DeckRiderNum = 7;
		/// <summary>deck/edit's results (RiderDeckPackage.SettingDeckError; 0 is success).</summary>
		private const int DeckSameRider = 2, DeckCostOver = 3, DeckNoRider = 4, DeckNoLeader = 5, DeckPatrolling = 6;

		private void RegisterDeck()
		{
			onLoadUser.Add((u, reply) =>
			{
				AddDecksToLevel(u);
				reply["decks"] = u.Decks;
				var user = (Dictionary<string, object>)reply["user"];
				user["max_deck_cost"] = DeckMaxCost(u);
				user["active_deck"] = u.ActiveDeck;
			});
			On("deck/edit", DeckEdit);
		}

		private Dictionary<string, object> DeckLevel(UserState u)
		{
			return Masters["level"].First(r => Convert.ToInt32(r["level"]) == u.Level);
		}

		private int DeckMaxCost(UserState u)
		{
			return Convert.ToInt32(DeckLevel(u)["max_deck_cost"]);
		}

		/// <summary>Adds empty decks up to the user's level's max_deck_num.</summary>
		private void AddDecksToLevel(UserState u)
		{
			int num = Convert.ToInt32(DeckLevel(u)["max_deck_num"]);
			for (int id = u.Decks.Count + 1; id <= num; id++)
				u.Decks.Add(new Dictionary<string, object> {
					{ "deck_id", id }, { "searching", 0 }, { "leader_id", 0 }, { "rider_ids", new int[DeckRiderNum] }, { "bgm_id", 0 } });
		}

		/// <summary>The new user's decks: the first holds the start riders, in order, as Deck.Change lets them in (one of each combo category, within the cost).</summary>
		private void NewUserDecks(UserState u)
		{
			AddDecksToLevel(u);
			var ids = (int[])u.Decks[0]["rider_ids"];
			int slot = 0, cost = 0;
			var categories = new HashSet<int>();
			foreach (var row in u.Units)
			{
				var unit = UnitMaster(Convert.ToInt64(row["unit_id"]));
				int category = Convert.ToInt32(unit["combo_category"]), unitCost = Convert.ToInt32(unit["deck_cost"]);
				if (slot >= DeckRiderNum || categories.Contains(category) || cost + unitCost > DeckMaxCost(u)) continue;
				categories.Add(category);
				cost += unitCost;
				ids[slot++] = Convert.ToInt32(row["id"]);
			}
			u.Decks[0]["leader_id"] = ids[0];
		}

		private string DeckEdit(Call c)
		{
			var u = c.User;
			int deckId = c.GetInt("deck_id");
			var deck = u.Decks.FirstOrDefault(d => Convert.ToInt32(d["deck_id"]) == deckId);
			if (deck == null) return c.Error(400, "no such deck", "Return");
			var ids = new int[DeckRiderNum];
			for (int i = 0; i < DeckRiderNum; i++) ids[i] = c.GetInt("riders[" + (i + 1) + "]");

			var riders = new List<Dictionary<string, object>>();
			foreach (var id in ids.Where(id => id != 0))
			{
				var row = FindUnit(u, id);
				if (row == null) return c.Error(400, "no such unit", "Return");
				riders.Add(row);
			}
			var units = riders.Select(r => UnitMaster(Convert.ToInt64(r["unit_id"]))).ToList();
			int result = 0;
			if (Convert.ToInt32(deck["searching"]) == 1) result = DeckPatrolling;
			// The same rider twice, or two of one combo category (Deck.IsExistSameCategory).
			else if (riders.Distinct().Count() < riders.Count || units.Select(n => Convert.ToInt32(n["combo_category"])).Distinct().Count() < units.Count) result = DeckSameRider;
			else if (units.Sum(n => Convert.ToInt32(n["deck_cost"])) > DeckMaxCost(u)) result = DeckCostOver;
			else if (riders.Count == 0 && u.Decks.All(d => d == deck || ((int[])d["rider_ids"]).All(id => id == 0))) result = DeckNoRider;
			else if (riders.Count > 0 && ids[0] == 0) result = DeckNoLeader;
			if (result != 0) return Ok(new Dictionary<string, object> { { "result", result }, { "active_deck", u.ActiveDeck } });

			deck["rider_ids"] = ids;
			deck["leader_id"] = ids[0];
			// The deck set becomes the active one; an emptied active deck hands that to the first deck with riders.
			if (riders.Count > 0) u.ActiveDeck = deckId;
			else if (u.ActiveDeck == deckId)
				u.ActiveDeck = Convert.ToInt32(u.Decks.First(d => ((int[])d["rider_ids"])[0] != 0)["deck_id"]);
			return Ok(new Dictionary<string, object> { { "result", 0 }, { "active_deck", u.ActiveDeck } });
		}
	}
}
