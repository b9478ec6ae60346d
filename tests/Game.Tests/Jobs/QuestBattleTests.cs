using System;
using System.Collections.Generic;
using System.Linq;
using GameServerStandIn;
using HostStandIn;
using Xunit;

namespace Game.Tests.Jobs
{
	/// <summary>
	/// Quest select and the sortie with its AP recovery, the battle from the sortie played by frames
	/// to a win and to a defeat, and the stage's stories, on one program started from the host and led
	/// to My page as a new user (JobRun). The tests run in the order written
	/// (GuildFeatureTests.WrittenOrder): each goes on from the screen and AP the one before left.
	/// </summary>
	[TestCaseOrderer("Game.Tests.Jobs.GuildFeatureTests+WrittenOrder", "Game.Tests")]
	public class QuestBattleTests : IClassFixture<JobRun.AtMyPageFixture>
	{
		const string Areas = "listAreas/scrollList/scrollRect/m_Content/";
		const string Stages = "listStages/scrollList/scrollRect/m_Content/";
		readonly long uid;

		public QuestBattleTests(JobRun.AtMyPageFixture program)
		{
			uid = program.Uid;
		}

		UserState User { get { return HostStart.Server.FindUser(uid); } }

		static string Run(string command) { return JobRun.Run(command); }

		static string Screen() { return Run("screen"); }

		static int Requests(string path, int status = 200) { return JobRun.Requests(path, status); }

		/// <summary>The stage's node in the stage window, found by its title.</summary>
		internal static string StageNode(string title)
		{
			string screen = Screen();
			for (int i = 0; i < 10; i++)
				if (screen.Contains(Stages + "Node" + i + "/title: text \"" + title + "\"")) return Stages + "Node" + i + "/button";
			throw new Xunit.Sdk.XunitException("no stage " + title + " listed\n" + screen);
		}

		/// <summary>Quest select opened anew from My page (its footer buttons).</summary>
		internal static void ToQuestSelect()
		{
			if (!Screen().Contains("screen: scene MyPage"))
			{
				Run("tap Canvas3_HeaderFooter/FooterMenu/commandButtonObject/button");
				Run("until MyPage");
			}
			Run("tap Canvas3_HeaderFooter/FooterMenu/battleButtonObject/button");
			Run("until QuestSelect");
		}

		/// <summary>From quest select: the area, the stage and the stage, the difficulty plate, then the battle button.</summary>
		internal static void Sortie(int areaNode, string stage, int plate)
		{
			// Back from the stage window quest select reopened on, to the areas.
			for (int i = 0; i < 2 && !Screen().Contains(Areas + "Node" + areaNode + "/button"); i++) Run("tap Canvas3_HeaderFooter/HeaderMenu/menuButton");
			Run("tap " + Areas + "Node" + areaNode + "/button");
			// An area of one stage opens its sortie window at once.
			if (!Screen().Contains("SortieConfirmationWindow/stageTitleText: text \"" + stage + "\""))
			{
				Run("tap " + StageNode(stage));
				Run("wait 60");
			}
			Run("tap difficultyPlates" + plate + "/button");
			Run("tap battleButton");
			Run("wait 60");
		}

		/// <summary>
		/// The battle played by frames: once a round runs, the second and third riders are summoned
		/// (their slots touched) and touched again for boosts, until the battle ends in the popup named.
		/// </summary>
		internal static void PlayUntil(string popup, int seconds = 240)
		{
			Run("until Battle");
			for (int i = 0; i < seconds && !Screen().Contains("popups: " + popup); i += 5)
			{
				if (Screen().Contains("pauseButton/button: button, interactable"))
				{
					Run("tap battleFooterModule/listRiderSlot1");
					Run("tap battleFooterModule/listRiderSlot2");
				}
				if (Screen().Contains("prefabLevelUpParam(Clone)/levelText")) Run("tap BattleEffectLevelUpParam.OnClickOk");
				Run("wait 300");
			}
			JobRun.UntilShown("popups: " + popup, 5);
		}

		/// <summary>
		/// The sortie, its stage's story first: quest select lists the user's areas, an area its
		/// stages, a stage its battles' plates (battle/list); the sortie of stage 20101 plays its story
		/// first (adv/get, skipped: adv/done) and starts the battle (AP charged). The battle given up
		/// from the pause, a plate costing more AP than is left opens the recovery instead; the AP
		/// bought with coins (shop/recoverap), the sortie goes on, and is given up again.
		/// </summary>
		[Fact]
		public void SortieTooLittleApOpensTheRecovery()
		{
			var u = User;
			Run("tap Canvas3_HeaderFooter/FooterMenu/battleButtonObject/button");
			Run("until QuestSelect");
			var screen = Screen();
			Assert.Contains(Areas + "Node4/title: text \"Chapter 1   Area 201\"", screen);
			Assert.Contains(Areas + "Node0/title: text \"Chapter 1   Area 601\"", screen);
			Run("tap " + Areas + "Node4/button");
			screen = Screen();
			Assert.Contains("StageSelectWindow/areaTitle: text \"Area 201\"", screen);
			int lists = Requests("battle/list");
			Run("tap " + StageNode("Stage 20101"));
			Run("wait 60");
			Assert.Equal(lists + 1, Requests("battle/list"));
			screen = Screen();
			Assert.Contains("SortieConfirmationWindow/stageTitleText: text \"Stage 20101\"", screen);
			Assert.Contains("difficultyPlates0/apCostText: text \"5\"", screen);
			Assert.Contains("difficultyPlates1/apCostText: text \"7\"", screen);

			// The story before the battle, then the battle: 5 AP charged.
			Assert.Equal(10, u.Ap);
			Run("tap battleButton");
			Run("wait 60");
			screen = Screen();
			Assert.Contains("screen: scene Adv", screen);
			Assert.Contains("messageWindow/messageText: text \"Stage 20101:", screen);
			Run("tap skipButton");
			Run("until Battle");
			Assert.Equal(1, u.StageRecordOf(20101).BeforeAdvDone);
			Assert.Equal(5, u.Ap);
			Assert.NotNull(u.Battle);

			// Given up from the pause: battle/lose, back to quest select; nothing thrown on the way (EngineLoop.Exceptions).
			int loses = Requests("battle/lose");
			JobRun.UntilShown("pauseButton/button: button, interactable");
			int thrown = UnityEngine.EngineLoop.Exceptions.Count;
			Run("tap PauseButton.OnClick");
			Run("tap PausePopup.OnClickGiveUp");
			Run("tap RetirePopup.OnClickOK");
			Run("until QuestSelect");
			Assert.Equal(loses + 1, Requests("battle/lose"));
			Assert.Empty(UnityEngine.EngineLoop.Exceptions.Skip(thrown));

			// 7 AP with 5 left: the recovery popup, not the battle.
			int coins = u.FreeCoin + u.PayCoin;
			Run("tap " + StageNode("Stage 20101"));
			Run("wait 60");
			Run("tap difficultyPlates1/button");
			Run("tap battleButton");
			screen = Screen();
			Assert.Contains("screen: scene QuestSelect", screen);
			Assert.Contains("APRecoverConfirmPopup", screen);
			Assert.Equal(5, u.Ap);
			// The coins' row: 5 of the user's coins for the recovery.
			Assert.Contains("APRecoverConfirmPopup(Clone)/listController/scrollList/scrollRect/m_Content/Node0/countText: text \"5/" + coins + "\"", screen);
			Run("tap APRecoverConfirmPopup(Clone)/listController/scrollList/scrollRect/m_Content/Node0/button");
			screen = Screen();
			Assert.Contains("APRecoverUsePopup(Clone)/beforeText: text \"" + coins + "\"", screen);
			Assert.Contains("APRecoverUsePopup(Clone)/afterText: text \"" + (coins - 5) + "\"", screen);
			Assert.Contains("APRecoverUsePopup", Screen());
			int recovers = Requests("shop/recoverap");
			Run("tap APRecoverUsePopup.OnClickUse");
			screen = Screen();
			Assert.Contains("APRecoverFinishPopup", screen);
			Assert.Equal(recovers + 1, Requests("shop/recoverap"));
			Assert.Equal(coins - 5, u.FreeCoin + u.PayCoin);
			Assert.True(u.Ap >= 7, "AP after the recovery: " + u.Ap);
			Run("tap APRecoverFinishPopup.OnClickOK");
		}

		/// <summary>
		/// The battle from the sortie (stage 20101, its story before already done) played by
		/// frames to a win: battle/win clears the stage on the server and gives exp (a level up), the
		/// level-up, win and bonus popups, then OnStateEnd plays the after-story and returns to quest
		/// select. Then stage 30101's hard battle (a 30 s time limit) is lost: a continue is charged
		/// battle_continue_coin (battle/continue), the second defeat with too few coins opens the
		/// payment instead, and giving up sends battle/lose and returns to quest select.
		/// </summary>
		[Fact]
		public void BattleWonByFramesThenLostAndContinuedForCoins()
		{
			var u = User;
			ToQuestSelect();
			int level = u.Level, exp = u.Exp, wins = Requests("battle/win");
			Sortie(4, "Stage 20101", 0);
			Assert.DoesNotContain("screen: scene Adv", Screen());
			PlayUntil("WinPopup");
			Assert.Equal(wins + 1, Requests("battle/win"));
			Assert.True(u.StageRecordOf(20101).Cleared);
			Assert.True(u.Exp > exp);
			Assert.True(u.Level > level);
			var screen = Screen();
			Assert.Contains("WinPopup(Clone)/textSubTitle: text \"Stage 20101\"", screen);
			Assert.Contains("WinPopup(Clone)/currentLevel/numberText: text \"" + u.Level + "\"", screen);
			Run("tap WinPopup.OnClickOK");
			JobRun.UntilShown("popups: BonusPopup", 10);
			Run("tap BonusPopup.OnClickConfirm");
			// OnStateEnd: the stage's story after the battle, then quest select.
			Run("until Adv");
			Run("wait 200");
			Assert.Contains("messageText: text \"Stage 20101: the story after the battle.\"", Screen());
			Run("tap Canvas1_PackageMain/Adv/button");
			Run("until QuestSelect");
			Assert.Equal(1, u.StageRecordOf(20101).AfterAdvDone);

			// The defeat: the time limit passes; a continue for coins, then too few coins.
			int coin = Convert.ToInt32(HostStart.Server.Masters["constant"].First(r => (string)r["key"] == "battle_continue_coin")["value"]);
			int coins = u.FreeCoin + u.PayCoin, continues = Requests("battle/continue"), loses = Requests("battle/lose");
			Assert.InRange(coins, coin, 2 * coin - 1);
			Sortie(3, "Stage 30101", 1);
			PlayUntil("DefeatPopup");
			screen = Screen();
			Assert.Contains("DefeatPopup(Clone)/coinCondition/remainingCount/numberText: text \"" + coins + "\"", screen);
			Assert.Contains("DefeatPopup(Clone)/coinCondition/priceCount/numberText: text \"" + coin + "\"", screen);
			Run("tap DefeatPopup.OnClickCoinButton");
			Run("wait 60");
			Assert.Equal(continues + 1, Requests("battle/continue"));
			Assert.Equal(coins - coin, u.FreeCoin + u.PayCoin);
			PlayUntil("DefeatPopup");
			Run("tap DefeatPopup.OnClickCoinButton");
			Run("wait 60");
			screen = Screen();
			Assert.Contains("AgeVerifyInputPopup", screen);
			Assert.Equal(continues + 1, Requests("battle/continue"));
			Run("tap AgeVerifyInputPopup.OnClickClose");
			Run("tap DefeatPopup.OnClickGiveUp");
			Assert.Contains("RetirePopup", Screen());
			Run("tap RetirePopup.OnClickOK");
			Run("until QuestSelect");
			Assert.Equal(loses + 1, Requests("battle/lose"));
			Assert.Null(u.Battle);
			Assert.False(u.StageRecordOf(30101).Cleared);
		}

		/// <summary>
		/// A stage whose story before the battle is done goes from the sortie straight to the
		/// battle (no Adv, no adv/get), as UserStage.IsDoneBeforeAdv reads the flag adv/done set.
		/// </summary>
		[Fact]
		public void StoryDoneIsNotPlayedAgain()
		{
			var u = User;
			ToQuestSelect();
			Assert.Equal(1, u.StageRecordOf(20101).BeforeAdvDone);
			int gets = Requests("adv/get"), starts = Requests("battle/start");
			Sortie(4, "Stage 20101", 0);
			Assert.DoesNotContain("scene QuestSelect -> Adv", Run("until Battle"));
			Assert.Equal(gets, Requests("adv/get"));
			Assert.Equal(starts + 1, Requests("battle/start"));
			JobRun.UntilShown("pauseButton/button: button, interactable");
			Run("tap PauseButton.OnClick");
			Run("tap PausePopup.OnClickGiveUp");
			Run("tap RetirePopup.OnClickOK");
			Run("until QuestSelect");
		}
	}
}
