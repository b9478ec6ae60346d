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
	/// The patrol, the sound, and the errors the server answers, on one program started from the
	/// host and led to My page as a new user (JobRun). The tests run in the order written
	/// (GuildFeatureTests.WrittenOrder): the patrol's lock needs the new user below the patrol's
	/// level, which the patrol test then raises by battles as the game does.
	/// </summary>
	[TestCaseOrderer("Game.Tests.Jobs.GuildFeatureTests+WrittenOrder", "Game.Tests")]
	public class PatrolSoundErrorTests : IClassFixture<JobRun.AtMyPageFixture>
	{
		readonly long uid;

		public PatrolSoundErrorTests(JobRun.AtMyPageFixture program)
		{
			uid = program.Uid;
		}

		UserState User { get { return HostStart.Server.FindUser(uid); } }

		static string Run(string command) { return JobRun.Run(command); }

		/// <summary>A tap, and the frames after it until they settle (the requests it sent answered).</summary>
		static void Tap(string what)
		{
			Run("tap " + what);
			Run("wait 1");
		}

		/// <summary>The screen read out once the frames before have settled.</summary>
		static string Screen() { return Run("screen"); }

		static int Requests(string path, int status = 200) { return JobRun.Requests(path, status); }

		static int PatrolUnlockLevel
		{
			get { return Convert.ToInt32(HostStart.Server.Masters["constant"].First(r => (string)r["key"] == "patrol_unlock_level")["value"]); }
		}

		static UserPatrolState Patrol(UserState u, int id) { return u.Patrols[id]; }

		static int Searching(UserState u, int deckId)
		{
			return Convert.ToInt32(u.Decks.First(d => Convert.ToInt32(d["deck_id"]) == deckId)["searching"]);
		}

		static int ItemCount(UserState u, int itemId)
		{
			var item = u.Items.FirstOrDefault(i => i.ItemId == itemId);
			return item == null ? 0 : item.Count;
		}

		/// <summary>The shortcut's price the status popup shows.</summary>
		static int ShortcutCoin(string screen)
		{
			var shown = Regex.Match(screen, "PatrolStatusPopup\\(Clone\\)/shortcutCoinText: text \"(\\d+)\"");
			Assert.True(shown.Success, screen);
			return int.Parse(shown.Groups[1].Value);
		}

		/// <summary>The navigation's message typed out (3 frames a letter), a tap goes on past it.</summary>
		static void NavigationNext()
		{
			Run("wait 150");
			Tap("TutorialNavigation.OnTouchScreen");
			Run("wait 30");
		}

		/// <summary>From wherever the test before left the program, back to My page: the patrol's back key, or the footer.</summary>
		static void ToMyPage()
		{
			string screen = Screen();
			if (screen.Contains("screen: scene MyPage")) return;
			Run(screen.Contains("screen: scene Patrol") ? "back" : "tap Canvas3_HeaderFooter/FooterMenu/commandButtonObject/button");
			Run("until MyPage");
		}

		/// <summary>
		/// The patrol: below patrol_unlock_level the My page patrol button shows the lock popup and
		/// goes nowhere; at that level the patrol navigation leads to the patrol list, whose first
		/// patrol comes back at once with its rewards; then a patrol of the user's own goes out, is
		/// brought back by the shortcut for coins with its rewards, and another is called back.
		/// </summary>
		[Fact]
		public void PatrolLockedBelowItsLevelThenStartedShortcutAndCancelled()
		{
			ToMyPage();
			var u = User;
			int unlockLevel = PatrolUnlockLevel;
			Assert.True(u.Level < unlockLevel);
			int lists = Requests("patrol/list");
			Tap("MyPagePackage.OnClickPatrolButton");
			var screen = Screen();
			Assert.Contains("screen: scene MyPage", screen);
			Assert.Contains("popups: ConfirmPopup", screen);
			Assert.Equal(lists, Requests("patrol/list"));
			Tap("ConfirmPopup.OnClickOKButton");

			ReachLevel(u, unlockLevel);

			// The patrol's introduction, then the list of the patrols the user's level opens.
			Tap("MyPagePackage.OnClickPatrolButton");
			NavigationNext();
			Run("until Patrol");
			screen = Screen();
			Assert.Contains("List_1/title: text \"Patrol 1\"", screen);
			Assert.Contains("List_2/title: text \"Patrol 2\"", screen);
			Assert.DoesNotContain("Patrol 3", screen);

			// The navigation's patrol: the first is chosen, sent out and back at once with the low rewards.
			int coins = u.FreeCoin, items = ItemCount(u, 2);
			NavigationNext();
			Assert.Contains("PatrolStartConfirmPopup", Screen());
			Tap("PatrolStartConfirmPopup.OnClickStart");
			Run("wait 120");
			screen = Screen();
			Assert.Contains("PatrolResultPopup", screen);
			Assert.Contains("PatrolResultPopup(Clone)/levelText: text \"1\"", screen);
			Assert.Equal("complete", Patrol(u, 1).Status);
			Assert.Equal(coins + 10, u.FreeCoin);
			Assert.Contains("HeaderMenu/coinText: text \"" + u.FreeCoin + "\"", screen);
			Assert.Equal(items + 1, ItemCount(u, 2));
			Assert.Equal(0, Searching(u, 1));
			NavigationNext();
			Assert.Contains("popups: none", Screen());
			Assert.Contains(204001, u.DoneNavigationIds);

			// A patrol of the user's own: deck 1 goes out for 60 minutes.
			Tap("PatrolListNode.OnClick in List_1");
			Assert.Contains("PatrolStartConfirmPopup(Clone)/deckNameText: text \"1\"", Screen());
			Tap("PatrolStartConfirmPopup.OnClickStart");
			Assert.Equal("start", Patrol(u, 1).Status);
			Assert.Equal(60, Patrol(u, 1).Duration);
			Assert.Equal(1, Searching(u, 1));

			// Its status: the shortcut costs a coin for every 10 minutes left (a minute more on a device
			// clock a second behind the server's), and brings it back now.
			Tap("PatrolListNode.OnClick in List_1");
			int cost = ShortcutCoin(Screen());
			Assert.InRange(cost, 6, 7);
			coins = u.FreeCoin;
			Tap("PatrolStatusPopup.OnClickShortcut");
			Run("wait 120");
			screen = Screen();
			Assert.Contains("PatrolResultPopup(Clone)/levelText: text \"1\"", screen);
			Assert.Equal(coins - cost + 10, u.FreeCoin);
			Assert.Equal("complete", Patrol(u, 1).Status);
			Assert.Equal(0, Searching(u, 1));
			Assert.Contains("coinText: text \"" + u.FreeCoin + "\"", screen);
			Tap("PatrolResultPopup.OnClickClose");
			// The patrol screen's cover (DummyPopup) goes resultWait (0.5 s) after the result.
			Run("wait 60");
			Assert.Contains("popups: none", Screen());

			// Another goes out; with too few coins its shortcut is refused and it stays out. It is called
			// back: no rewards, the deck is free again.
			coins = u.FreeCoin;
			Tap("PatrolListNode.OnClick in List_1");
			Tap("PatrolStartConfirmPopup.OnClickStart");
			Assert.Equal("start", Patrol(u, 1).Status);
			Tap("PatrolListNode.OnClick in List_1");
			u.FreeCoin = 0;
			Tap("PatrolStatusPopup.OnClickShortcut");
			Tap("ErrorPopup.OnClickConfirm");
			u.FreeCoin = coins;
			Assert.Equal("start", Patrol(u, 1).Status);
			Tap("PatrolStatusPopup.OnClickClose");
			Tap("PatrolListNode.OnClick in List_1");
			Assert.Contains("popups: PatrolStatusPopup", Screen());
			Tap("PatrolStatusPopup.OnClickCancel");
			Assert.Contains("popups: none", Screen());
			Assert.Equal("cancel", Patrol(u, 1).Status);
			Assert.Equal(0, Searching(u, 1));
			Assert.Equal(coins, u.FreeCoin);
		}

		/// <summary>
		/// The sound: each scene plays its SceneTable BGM and the buttons their SE, through the sound
		/// manager and the CRI stand-in, from the cue sheets of the ADX files downloaded from the
		/// server; the log names each cue that plays and the screen the BGM playing.
		/// </summary>
		[Fact]
		public void ScenesPlayTheirBgmAndButtonsTheirSe()
		{
			ToMyPage();
			// The cue sheets come from the sound zips the server's resource server handed out.
			foreach (var zip in new[] { "Sounds/BGM_Game.zip", "Sounds/SE.zip" })
				Assert.Contains(HostStart.Server.Requests, r => r.Path.EndsWith(zip) && r.Status == 200);
			Assert.Contains("sound: BGM '" + SceneTable.GetSceneData(SceneLabel.MyPage).bgm + "' (cue sheet BGM_Game)", Screen());

			string log = Run("tap Canvas3_HeaderFooter/FooterMenu/riderButtonObject/button");
			Assert.Contains("[sound] seSource plays cue 'SE0003' of cue sheet 'SE' (ACB SE.acb downloaded)", log);
			log = Run("until Rider");
			Assert.Contains("[sound] bgmSource plays cue '" + SceneTable.GetSceneData(SceneLabel.Rider).bgm + "' of cue sheet 'BGM_Game' (ACB BGM_Game.acb downloaded)", log);
			Assert.Contains("sound: BGM 'BGM0004' (cue sheet BGM_Game), last SE 'SE0003' (cue sheet SE)", Screen());

			ToMyPage();
			Assert.Contains("sound: BGM 'BGM0002' (cue sheet BGM_Game)", Screen());
			// The footer button of the screen shown plays the refusal SE.
			log = Run("tap Canvas3_HeaderFooter/FooterMenu/commandButtonObject/button");
			Assert.Contains("[sound] seSource plays cue 'SE0006' of cue sheet 'SE'", log);
		}

		/// <summary>
		/// The errors: the server's refusals go through CommonResponseRoutine, ErrorHandler, AppError,
		/// ErrorActionFactory and ErrorManager to the ErrorPopup, and each action runs. A maintenance
		/// refuses My page's what's-new poll (Title: back to the title), then the title's sign-in
		/// (Retry: sent again, refused again, and once the maintenance is over, sent again and
		/// answered); a patrol sent with a deck holding no rider is refused (Return: the popup closes).
		/// </summary>
		[Fact]
		public void RefusalsRetryReturnAndGoBackToTheTitle()
		{
			ToMyPage();
			var u = User;
			int refused = Requests("whatsnew/index", 503);
			Run("maintenance on");
			// My page polls what's new every whatsnew_load_interval_seconds (60 s: 3600 frames).
			Run("wait 3700");
			Assert.Equal(refused + 1, Requests("whatsnew/index", 503));
			Assert.Contains("popups: ErrorPopup", Screen());
			Tap("ErrorPopup.OnClickConfirm");
			Run("wait 200");
			var screen = Screen();
			Assert.Contains("screen: scene Title", screen);
			Assert.Contains("popups: ErrorPopup", screen);
			int certRefused = Requests("cert/index", 503), certs = Requests("cert/index");
			Assert.True(certRefused > 0);

			Tap("ErrorPopup.OnClickRetry");
			Run("wait 100");
			Assert.Equal(certRefused + 1, Requests("cert/index", 503));
			Assert.Contains("popups: ErrorPopup", Screen());
			Run("maintenance off");
			Tap("ErrorPopup.OnClickRetry");
			Run("wait 300");
			Assert.Equal(certs + 1, Requests("cert/index"));
			screen = Screen();
			Assert.Contains("popups: none", screen);
			Assert.Contains("touchScreenButton: button, interactable", screen);
			Tap("TitlePackage.OnTapScreen");
			if (Screen().Contains("ConfirmPopup")) Run("tap ConfirmPopup.OnClickYesButton");
			Run("until MyPage");
			Assert.Equal(uid, UserData.OwnUser.uid);

			// Return: a deck without riders, chosen in the start popup, is refused; the popup closes and the list is read again.
			if (u.Level < PatrolUnlockLevel) ReachLevel(u, PatrolUnlockLevel);
			var empty = u.Decks.First(d => ((IEnumerable<int>)d["rider_ids"]).All(id => id == 0));
			string emptyId = Convert.ToString(empty["deck_id"]);
			Tap("MyPagePackage.OnClickPatrolButton");
			Run("until Patrol");
			Tap("PatrolListNode.OnClick in List_1");
			for (int i = 0; i < u.Decks.Count && !Screen().Contains("deckNameText: text \"" + emptyId + "\""); i++)
				Tap("PatrolStartConfirmPopup.OnClickNextDeck");
			int lists = Requests("patrol/list");
			Tap("PatrolStartConfirmPopup.OnClickStart");
			screen = Screen();
			Assert.Contains("popups: PatrolStartConfirmPopup", screen);
			Assert.Contains("ErrorPopup(Clone)/note: text \"the deck holds no rider\"", screen);
			Tap("ErrorPopup.OnClickConfirm");
			Assert.Contains("popups: none", Screen());
			Assert.Equal(lists + 1, Requests("patrol/list"));
			Assert.NotEqual("start", Patrol(u, 1).Status);
			Assert.Equal(0, Convert.ToInt32(empty["searching"]));
		}

		/// <summary>
		/// The user's level raised to level the way the game raises it: battles won from quest select
		/// (stage 20101, its stories skipped; battle/win's exp against the level table).
		/// </summary>
		static void ReachLevel(UserState u, int level)
		{
			for (int i = 0; i < 5 && u.Level < level; i++)
			{
				QuestBattleTests.ToQuestSelect();
				QuestBattleTests.Sortie(4, "Stage 20101", 0);
				if (Screen().Contains("screen: scene Adv")) Run("tap skipButton");
				QuestBattleTests.PlayUntil("WinPopup");
				Run("tap WinPopup.OnClickOK");
				JobRun.UntilShown("popups: BonusPopup", 10);
				Run("tap BonusPopup.OnClickConfirm");
				Run("wait 60");
				if (Screen().Contains("screen: scene Adv")) Run("tap skipButton");
				Run("until QuestSelect");
			}
			Assert.Equal(level, u.Level);
			ToMyPage();
		}
	}
}
