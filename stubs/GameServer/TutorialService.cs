// Game-server stand-in, tutorial service: tutorial/done, tutorial/loadNavigationScript and
// tutorial/navigationDone from the tutorial rows, user/open at the tutorial's end, and the tutorial
// block user/load carries (the user's step and navigations done, the tutorial's stories, stage and
// battle from the tutorial_user row). A navigation's script is a server-only row (table
// "navigation"), written in the commands TutorialNavigation and the packages' extra commands read.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
	public partial class GameServer
	{
		/// <summary>TutorialManager.Step: Quest is the last step, Done the highest value.</summary>
		private const int TutorialStepQuest = 20;
		private const int TutorialStepDone = 21;

		/// <summary>new_user's type for coins (the client's Receivable.Type.Coin).</summary>
		private const int ReceivableCoin = 7;

		private void RegisterTutorial()
		{
			// A new user's coins (new_user): the tutorial's gasha draw is paid with them.
			onNewUser.Add(u =>
			{
				u.FreeCoin += Masters["new_user"].Where(r => Convert.ToInt32(r["type"]) == ReceivableCoin).Sum(r => Convert.ToInt32(r["count"]));
				u.Coin = u.FreeCoin + u.PayCoin;
			});
			On("tutorial/done", c =>
			{
				int step = c.GetInt("step");
				if (step <= 0 || step > TutorialStepDone) return c.Error(400, "no such tutorial step: " + c.Get("step"), "Return");
				if (c.User.Status != "open") SetTutorialStep(c.User, step);
				return Ok(new Dictionary<string, object> { { "step", c.User.TutorialStep } });
			});
			On("tutorial/loadNavigationScript", c =>
			{
				var row = TutorialRow(c.GetInt("id"));
				var script = Masters["navigation"].FirstOrDefault(r => Convert.ToInt32(r["id"]) == c.GetInt("id"));
				if (row == null || script == null) return c.Error(400, "no such navigation: " + c.Get("id"), "Return");
				return Ok(new Dictionary<string, object> { { "script", script["script"] } });
			});
			On("tutorial/navigationDone", c =>
			{
				var row = TutorialRow(c.GetInt("id"));
				if (row == null) return c.Error(400, "no such navigation: " + c.Get("id"), "Return");
				var u = c.User;
				int id = Convert.ToInt32(row["id"]);
				if (!u.DoneNavigationIds.Contains(id)) u.DoneNavigationIds.Add(id);
				// An init navigation brings the user to its step (the step TutorialManager.NextScene reads next).
				if ((string)row["type"] == "init" && u.Status != "open") SetTutorialStep(u, Convert.ToInt32(row["init_step"]));
				return Ok(new Dictionary<string, object> { { "step", u.TutorialStep } });
			});
		}

		/// <summary>The user's step goes forward only; the log says each change.</summary>
		private void SetTutorialStep(UserState u, int step)
		{
			if (step <= u.TutorialStep) return;
			Write("tutorial: user " + u.Uid + " step " + u.TutorialStep + " -> " + step);
			u.TutorialStep = step;
		}

		private Dictionary<string, object> TutorialRow(int id)
		{
			return Masters["tutorial"].FirstOrDefault(r => Convert.ToInt32(r["id"]) == id);
		}

		/// <summary>user/open: the tutorial is over once its last step is reached.</summary>
		private string OpenUser(Call c)
		{
			var u = c.User;
			if (u.Status == "open") return Ok();
			if (u.TutorialStep < TutorialStepQuest) return c.Error(400, "tutorial not finished (step " + u.TutorialStep + ")", "Return");
			SetTutorialStep(u, TutorialStepDone);
			u.Status = "open";
			Write("tutorial: user " + u.Uid + " is open");
			return Ok();
		}

		/// <summary>user/load's tutorial block (the client's UserTutorial).</summary>
		private Dictionary<string, object> TutorialBlock(UserState u)
		{
			var tutorial = Masters["tutorial_user"][0];
			int battleId = Convert.ToInt32(tutorial["battle_id"]);
			var battle = Masters["battle"].First(b => Convert.ToInt32(b["id"]) == battleId);
			return new Dictionary<string, object> {
				{ "done_navigation_ids", u.DoneNavigationIds }, { "step", u.TutorialStep }, { "default_name", "Player" + u.Uid },
				{ "adv_01_id", tutorial["adv_01_id"] }, { "adv_02_id", tutorial["adv_02_id"] }, { "stage_id", tutorial["stage_id"] },
				{ "battle", new Dictionary<string, object> {
					{ "id", battleId }, { "difficult_level", battle["difficult_level"] }, { "lose_condition", battle["lose_condition"] },
					{ "time_limit", battle["time_limit"] }, { "ap_cost", battle["ap_cost"] }, { "continue_limit", battle["continue_limit"] },
					{ "max_rank", 0 } } } };
		}
	}
}
