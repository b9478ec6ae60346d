using System;
using System.Collections.Generic;
using System.Linq;
using HostStandIn;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Game.Tests.Jobs
{
	/// <summary>
	/// The guild (FriendPopup's guild tabs) and the feature events (My page's feature banner, the
	/// Feature scene, the feature quest's battle), driven through the host as users go: the user of
	/// the class's program founds the guild; a second phone, as a second user, is scouted; a third
	/// phone, in no guild, tries the GvG. The jobs build on each other (a guild before its guild
	/// feature), so the tests run in the order written.
	/// </summary>
	[TestCaseOrderer("Game.Tests.Jobs.GuildFeatureTests+WrittenOrder", "Game.Tests")]
	public class GuildFeatureTests : IClassFixture<JobRun.AtMyPageFixture>
	{
		const string Friend = "Canvas4_ForeFront/FriendPopup(Clone)/";
		const string Banner = "Canvas1_PackageMain/MyPage/featureBannerRoot/FeatureBanner(Clone)/gvgPlate/";
		const string Portal = "Canvas1_PackageMain/Feature/";
		/// <summary>The stage window's plates of the GvG and the GC (StageSelectFeatureModule's typePaltes).</summary>
		const string GvgPlate = "Canvas1_PackageMain/QuestSelect/StageSelectWindow/featureModule/typePaltes1/plate/";
		const string GcPlate = "Canvas1_PackageMain/QuestSelect/StageSelectWindow/featureModule/typePaltes2/plate/";

		/// <summary>The class's first user, on the main phone (the guild's founder).</summary>
		static long founder;
		/// <summary>The second user, on the phone named second.</summary>
		static long second;

		public GuildFeatureTests(JobRun.AtMyPageFixture fixture)
		{
			if (founder == 0) founder = fixture.Uid;
		}

		const string Areas = "Canvas1_PackageMain/QuestSelect/AreaSelectWindow/listAreas/scrollList/scrollRect/m_Content/";
		const string Stages = "Canvas1_PackageMain/QuestSelect/StageSelectWindow/listStages/scrollList/scrollRect/m_Content/";

		static string Run(string command) { return JobRun.Run(command); }

		/// <summary>
		/// The stage's sortie from its row, and the battle played (the deck fights by itself) until the
		/// server has its win, through the win's popups to the feature's result popup, whose OK ends the
		/// battle.
		/// </summary>
		static void WinStage(string row)
		{
			var server = HostStart.Server;
			Run("tap " + row);
			Run("tap Canvas1_PackageMain/QuestSelect/SortieConfirmationWindow/battleButton");
			Run("until Battle");
			int wins = server.Requests.Count(r => r.Path == "battle/win");
			for (int i = 0; i < 300 && server.Requests.Count(r => r.Path == "battle/win") == wins; i++) Run("wait 60");
			Assert.True(server.Requests.Count(r => r.Path == "battle/win") > wins, "the battle was not won\n" + JobRun.Screen() + "\n" + JobRun.LogTail(30));
			// The win's popups, then the feature's result (feature_result).
			// The level-up's panel shows only when the user's level rose (BattleEffectLevelUpParam.SetData).
			for (int i = 0; i < 200 && !JobRun.Screen().Contains("prefabLevelUpParam(Clone)") && !JobRun.Screen().Contains("WinPopup"); i++) Run("wait 60");
			if (JobRun.Screen().Contains("prefabLevelUpParam(Clone)")) Run("tap BattleEffectLevelUpParam.OnClickOk");
			JobRun.UntilShown("WinPopup");
			Run("tap WinPopup.OnClickOK");
			JobRun.UntilShown("BonusPopup");
			Run("tap BonusPopup.OnClickConfirm");
			Run("wait 60");
			var screen = Run("screen");
			Assert.Contains("popups: EventResultPopup", screen);
			Assert.Contains("EventResultPopup(Clone)/nextRewardNode/nextRewardPrefab(Clone)/textName", screen);
			// The result's OK ends the battle: back to the quest's stages.
			Run("tap EventResultPopup.OnClickOK");
			// A rival's defeat animates longer: the first OK then ends the animations, the next one the battle.
			if (Run("screen").Contains("popups: EventResultPopup")) Run("tap EventResultPopup.OnClickOK");
			Run("until QuestSelect");
		}

		/// <summary>The program started on a phone used before (`device <name>`), through the title to My page.</summary>
		static void AtMyPageOf(string phone)
		{
			Run("device " + phone);
			Run("tap TitlePackage.OnTapScreen");
			Run("tap ConfirmPopup.OnClickYesButton");
			Run("until MyPage");
			// The last run's login bonus shows again: the program starts again in the same process, whose
			// statics (UserData.LoginBonus) keep it.
			if (Run("screen").Contains("LoginBonusAnimation"))
			{
				Run("tap LoginBonusAnimation.OnClickEvent");
				Run("tap ItemConfirmPopup.OnClickScreen");
			}
		}

		/// <summary>
		/// Guild: the founder's blank name is refused as the code checks it (no request); a named guild
		/// is founded with the activity style picked in its popup, and its information and members
		/// show; messages go on its board (those posted on its Activity tab show once each on its All
		/// tab); a second user, found by id, is scouted, sees the guild among the scouts and accepts.
		/// The server keeps the guild, its style, master, board and new member.
		/// </summary>
		[Fact]
		public void AGuildIsFoundedWithAName_InformedOnItsBoard_AndAScoutedUserJoins()
		{
			var server = HostStart.Server;
			Run("tap MyPagePackage.OnClickFriendButton");
			// The tab buttons' ids are blank prefab values on the placeholder popup: the tab controller's SelectTab is the tap.
			Run("tap TabButtonController.SelectTab 6 in " + Friend + "tabButtonController");

			// Mistake: no name. The code refuses it before any request.
			int creates = server.Requests.Count(r => r.Path == "guild/create");
			Run("tap GuildEstablishModule.OnClickEstablishButton");
			Assert.Contains("ConfirmPopup", Run("screen"));
			Run("tap ConfirmPopup.OnClickYesButton");
			Assert.Equal(creates, server.Requests.Count(r => r.Path == "guild/create"));
			Assert.Empty(server.Guilds);

			Run("type " + Friend + "guildEstablishModuleScript/guildNameInput/inputField Riders");
			Run("type " + Friend + "guildEstablishModuleScript/guildCommentInput/inputField Ride together");
			// The activity style: the third row of the style select popup.
			Run("tap GuildActivityStyleSelect.OnClickSelectButton");
			Run("tap Canvas4_ForeFront/GuildStyleSelectPopup(Clone)/scrollListController/scrollList/scrollRect/m_Content/Node2/button");
			Run("tap GuildStyleSelectPopup.OnClickClose");
			Run("tap GuildEstablishModule.OnClickEstablishButton");
			Run("tap ConfirmPopup.OnClickYesButton");
			var guild = server.Guilds.Single();
			Assert.Equal("Riders", guild.Name);
			Assert.Equal("Ride together", guild.Comment);
			Assert.Equal(3, guild.StyleId);
			Assert.Equal("master", guild.Members.Single(m => m.Uid == founder).Type);
			Assert.Equal(guild.Id, UserData.OwnUser.guild_id);
			// Information: the popup goes on to the guild's tab.
			var screen = Run("screen");
			Assert.Contains("guildInformationModuleScript/guildName: text \"Riders\"", screen);
			Assert.Contains("guildInformationModuleScript/comment: text \"Ride together\"", screen);
			Assert.Contains("guildInformationModuleScript/memberNum: text \"1\"", screen);
			Assert.Contains("guildInformationModuleScript/level: text \"1\"", screen);

			// Members: the guild's own tab lists its master.
			Run("tap TabButtonController.SelectTab 2 in " + Friend + "guildInformationModuleScript/tabButtonController");
			Assert.Contains("guildInformationModuleScript/scrollListController/scrollList/scrollRect/m_Content/Node0/nameLabel: text \"" + server.FindUser(founder).Nickname + "\"", Run("screen"));
			Assert.DoesNotContain("guildInformationModuleScript/scrollListController/scrollList/scrollRect/m_Content/Node1/", Run("screen"));
			// A member's row opens that member's profile (user/profile).
			int profiles = server.Requests.Count(r => r.Path == "user/profile");
			Run("tap " + Friend + "guildInformationModuleScript/scrollListController/scrollList/scrollRect/m_Content/Node0/selectButton");
			Assert.Contains("UserProfilePopup(Clone)/nicknameText: text \"" + server.FindUser(founder).Nickname + "\"", Run("screen"));
			Assert.Equal(profiles + 1, server.Requests.Count(r => r.Path == "user/profile"));
			Run("tap UserProfilePopup.OnClickClose");

			// Board: the terms first, then a message.
			Run("tap GuildInformationModule.OnBoardButton");
			Run("tap Canvas4_ForeFront/GuildBoardTermsPopup(Clone)/agreeButton");
			Run("type Canvas4_ForeFront/GuildBoardPopup(Clone)/inputField Hello riders");
			Run("tap Canvas4_ForeFront/GuildBoardPopup(Clone)/submitButton");
			Assert.Contains("/myMessage/messageText: text \"Hello riders\"", Run("screen"));
			Assert.Contains(guild.Board, p => p.Uid == founder && p.Message == "Hello riders");
			Assert.True(server.FindUser(founder).TermBbsAccepted);
			// Messages posted on the Activity tab, which hides them, show once each on the All tab.
			const string Board = "Canvas4_ForeFront/GuildBoardPopup(Clone)/";
			Run("tap TabButtonController.SelectTab 3 in " + Board + "tabButtonController");
			Run("type " + Board + "inputField First ride");
			Run("tap " + Board + "submitButton");
			Run("type " + Board + "inputField Second ride");
			Run("tap " + Board + "submitButton");
			Run("tap TabButtonController.SelectTab 1 in " + Board + "tabButtonController");
			Assert.Single(Run("screen").Split('\n'), l => l.Contains("/messageText: text \"First ride\""));

			// A second phone makes the second user; the founder finds it by id and scouts it.
			second = JobRun.AtMyPage(device: "second");
			AtMyPageOf("main");
			Run("tap MyPagePackage.OnClickFriendButton");
			Run("tap TabButtonController.SelectTab 4 in " + Friend + "tabButtonController");
			Run("type " + Friend + "friendSearchModuleScript/textSearchID " + second);
			Run("tap FriendSearchModule.OnClickSearchUserButton");
			Run("tap FriendFollowListNode.OnClickProfile");
			Run("tap UserProfilePopup.OnGuildScout");
			Run("tap ConfirmPopup.OnClickYesButton");
			Assert.Contains(second, guild.Scouted);

			// The second user sees the guild among the scouts.
			AtMyPageOf("second");
			Run("tap MyPagePackage.OnClickFriendButton");
			Run("tap TabButtonController.SelectTab 7 in " + Friend + "tabButtonController");
			const string Scouts = Friend + "guildScoutConfirmModuleScript/";
			Assert.Contains(Scouts + "scrollListController/scrollList/scrollRect/m_Content/Node0/guildName: text \"Riders\"", Run("screen"));
			Assert.Null(guild.Members.FirstOrDefault(m => m.Uid == second));
			// The scout's guild information, and its acceptance: the second user joins.
			Run("tap " + Scouts + "scrollListController/scrollList/scrollRect/m_Content/Node0/selectButton");
			Assert.Contains(Friend + "guildInformationModuleScript/guildName: text \"Riders\"", Run("screen"));
			Assert.Contains(Friend + "guildInformationModuleScript/applyButton: button, interactable", Run("screen"));
			Run("tap GuildInformationModule.OnApplyButton");
			Run("tap ConfirmPopup.OnClickOKButton");
			Assert.Equal("join", guild.Members.Single(m => m.Uid == second).Status);
			Assert.DoesNotContain(second, guild.Scouted);
			Assert.Equal(guild.Id, UserData.OwnUser.guild_id);
		}

		/// <summary>
		/// Feature: a third phone's user, in no guild, taps the GvG banner My page shows from the
		/// server's features and gets the code's not-in-a-guild error, staying on My page, then founds a guild
		/// of its own, and the same banner goes on to its GvG portal.
		/// The founder goes from the banner to the GvG's Feature scene (the server's EP, rank and guild, and
		/// the match against the other guild), opens the feature's manual and the match's info, reads the
		/// guild's board there, buys a guild ability in the guild shop and comes back
		/// to the scene, whose ability list shows it, goes to the guild on My page, opens the guild's GC
		/// area (its floor loaded on the server), and from the portal's sortie reaches the GvG stage's
		/// sortie window.
		/// </summary>
		[Fact]
		public void FeaturesShowOnMyPage_AndTheGvgRunsFromItsPortal_ButNotWithoutAGuild()
		{
			var server = HostStart.Server;

			// Mistake: no guild.
			long loner = JobRun.AtMyPage(device: "third");
			Assert.Contains(server.Requests, r => r.Path == "quest/feature");
			Assert.Equal(new[] { 1, 2, 3 }, server.FindUser(loner).Features.Keys.OrderBy(k => k));
			// Each feature came with its user_feature (My page merges them: UserFeatureData.Merge).
			Assert.DoesNotContain(UnityEngine.EngineLoop.Exceptions, e => e.ToString().Contains("UserFeatureData"));
			// The plate counts down the day's round (the server sends it to all), so the down button's
			// popup is DoClickButton's not-in-a-guild one, not the not-open one of a day without a round.
			Assert.Contains(Banner + "timer/label: text \"", Run("screen"));
			Run("tap " + Banner + "downButton");
			var screen = Run("screen");
			Assert.Contains("scene MyPage", screen);
			Assert.Contains("ConfirmPopup", screen);
			Run("tap ConfirmPopup.OnClickYesButton");
			Assert.Contains("scene MyPage", Run("screen"));
			Assert.Equal(0, UserData.OwnUser.guild_id);
			// The loner then founds a guild: the GvG's other guild.
			Run("tap MyPagePackage.OnClickFriendButton");
			Run("tap TabButtonController.SelectTab 6 in " + Friend + "tabButtonController");
			Run("type " + Friend + "guildEstablishModuleScript/guildNameInput/inputField Rivals");
			Run("type " + Friend + "guildEstablishModuleScript/guildCommentInput/inputField Race us");
			Run("tap GuildEstablishModule.OnClickEstablishButton");
			Run("tap ConfirmPopup.OnClickYesButton");
			Assert.Contains(server.Guilds, g => g.Name == "Rivals" && g.Members.Single().Uid == loner);
			// Its banner now goes on to the GvG portal, without a restart.
			Run("tap FriendPopup.OnClickClose");
			Run("tap " + Banner + "downButton");
			Run("until Feature");
			Assert.Contains(Portal + "gvgInfo/ownGuind/name/text: text \"Rivals\"", Run("screen"));

			// The founder's GvG portal.
			AtMyPageOf("main");
			Run("tap " + Banner + "downButton");
			Run("until Feature");
			screen = Run("screen");
			var guild = server.Guilds.Single(g => g.Members.Any(m => m.Uid == founder));
			Assert.Contains(Portal + "gvgInfo/ownGuind/name/text: text \"" + guild.Name + "\"", screen);
			Assert.Contains(Portal + "epText: text \"0\"", screen);
			Assert.Contains(Portal + "rankText: text \"-\"", screen);

			// The guild's board from the portal: the message the guild test left.
			Run("tap " + Portal + "guildBoardButton");
			Assert.Contains("/messageText: text \"Hello riders\"", Run("screen"));
			Run("tap GuildBoardPopup.OnClickClose");

			// The portal's info: the feature's manual in the web view (the day's announcements, open in
			// it since My page, are closed first); the GvG info: the day's match against the other guild.
			Run("tap WebViewModule.OnClickCloseButton");
			Run("tap " + Portal + "infoButton");
			screen = Run("screen");
			Assert.Contains(UnityEngine.Object.FindObjectsOfType<UI.Module.WebView.WebViewModule>(), w => w.Url.Contains("/webview/feature/manual?feature_id=2&"));
			Run("tap WebViewModule.OnClickCloseButton");
			Assert.Contains(Portal + "gvgInfo/targetGuind/name/text: text \"Rivals\"", screen);
			Assert.Contains(Portal + "gvgInfo/targetGuind/rank: text \"2\"", screen);
			Run("tap " + Portal + "gvgInfoButton");
			Assert.Contains("popups: FeatureGvgInfoPopup", Run("screen"));
			Run("tap FeatureGvgInfoPopup.OnClickClose");

			// A guild ability from the guild shop; the shop goes back to the Feature scene.
			int coins = server.FindUser(founder).FreeCoin;
			Run("tap " + Portal + "guildAbilityButton");
			Run("tap Canvas4_ForeFront/GuildAbilityPopup(Clone)/shopButton");
			Run("until Shop");
			Run("tap Canvas1_PackageMain/Shop/scrollListController/scrollList/scrollRect/m_Content/Node0/button");
			Run("tap ShopPurchaseConfirmPopup.OnClickPurchase");
			Run("tap ShopPurchaseResultPopup.OnClickOK");
			Assert.Equal(101, guild.Abilities.Single().AbilityId);
			Assert.Equal(coins - 5, server.FindUser(founder).FreeCoin);
			Run("tap Canvas3_HeaderFooter/HeaderMenu/menuButton");
			Run("until Feature");
			Run("tap " + Portal + "guildAbilityButton");
			screen = Run("screen");
			Assert.Contains("GuildAbilityPopup(Clone)/listController/scrollList/scrollRect/m_Content/Node0/nameLabel: text \"Ability 1\"", screen);
			Assert.Contains("Node0/nicknameLabel: text \"" + server.FindUser(founder).Nickname + "\"", screen);
			Run("tap GuildAbilityPopup.OnClickClose");

			// The guild button: My page with the guild's popup.
			Run("tap " + Portal + "guildButton");
			Run("until MyPage");
			Assert.Contains(Friend + "guildInformationModuleScript/guildName: text \"" + guild.Name + "\"", Run("screen"));
			AtMyPageOf("main");

			// The guild's GC: its area loads the guild's floor (gcLoad), the first one on the server, whose name the GC plate makes the title.
			int gcLoads = server.Requests.Count(r => r.Path == "feature/gcLoad");
			Run("tap Canvas3_HeaderFooter/FooterMenu/battleButtonObject/button");
			Run("until QuestSelect");
			Run("tap " + Areas + "Node0/button");
			screen = Run("screen");
			Assert.Contains("StageSelectWindow/areaTitle: text \"Floor 1\"", screen);
			Assert.Contains(Stages + "Node0/title: text \"Stage 60101\"", screen);
			Assert.Equal(gcLoads + 1, server.Requests.Count(r => r.Path == "feature/gcLoad"));
			Assert.Equal(0, server.FindGcProgress(guild.Id, 3).FloorIndex);
			AtMyPageOf("main");
			Run("tap " + Banner + "downButton");
			Run("until Feature");

			// The sortie: the GvG stage's confirmation (its battle: the test below).
			Run("tap " + Portal + "sortieButton");
			Run("until QuestSelect");
			// The stage window's GvG plate, with its buttons while no rival is out.
			screen = Run("screen");
			Assert.Contains(Stages + "Node0/title: text \"Stage 50101\"", screen);
			Assert.Contains(GvgPlate + "rescueListButton: button, interactable", screen);
			Run("tap " + Stages + "Node0/button");
			Assert.Contains("SortieConfirmationWindow/battleButton: button, interactable", Run("screen"));
		}

		/// <summary>
		/// Feature battles: a user's raid win (the server's EP) goes through the win's popups to the
		/// feature's result popup and brings out the raid's rival; a sortie where the rival is not met
		/// asks first. The founder's GvG sortie plays the GvG stage's battle to its win (the guild member's EP),
		/// which brings out the founder's rival: the founder asks for help (once); the second member
		/// finds it on the rescue list, helps in a win on its stage, reads its contributions and cancels
		/// the help; the founder's win defeats it, and its result's close pays the defeat's rewards. A
		/// rescue list no one asks on gives the code's message.
		/// </summary>
		[Fact]
		public void ARaidWinShowsTheFeatureResultAndBringsItsRival_AndAGvgRivalIsDefeatedWithAGuildMatesHelp()
		{
			var server = HostStart.Server;
			long loner = JobRun.AtMyPage(device: "fourth");
			// The raid asks no guild: its first stage won, its rival comes out (met on the second stage).
			Run("tap Canvas3_HeaderFooter/FooterMenu/battleButtonObject/button");
			Run("until QuestSelect");
			Run("tap " + Areas + "Node2/button");
			Assert.Contains(Stages + "Node0/title: text \"Stage 40101\"", Run("screen"));
			WinStage(Stages + "Node0/button");
			var raid = server.FindUser(loner).Features[1];
			Assert.Equal(100, raid.TotalEp);
			Assert.Equal(new[] { 40102 }, server.FindFeatureRival(raid.OwnRivalId).EncounterStageIds);
			// The rival check before a sortie: a stage where the rival is not met asks first; no sends nothing.
			JobRun.Restart();
			Run("tap TitlePackage.OnTapScreen");
			Run("tap ConfirmPopup.OnClickYesButton");
			Run("until MyPage");
			Run("tap Canvas3_HeaderFooter/FooterMenu/battleButtonObject/button");
			Run("until QuestSelect");
			Run("tap " + Areas + "Node2/button");
			Assert.Contains(Stages + "Node1/title: text \"Stage 40101\"", Run("screen"));
			Run("tap " + Stages + "Node1/button");
			int starts = server.Requests.Count(r => r.Path == "battle/start");
			Run("tap Canvas1_PackageMain/QuestSelect/SortieConfirmationWindow/battleButton");
			Assert.Contains("ConfirmPopup", Run("screen"));
			Run("tap ConfirmPopup.OnClickNoButton");
			Assert.Contains("scene QuestSelect", Run("screen"));
			Assert.Equal(starts, server.Requests.Count(r => r.Path == "battle/start"));


			AtMyPageOf("main");
			Run("tap " + Banner + "downButton");
			Run("until Feature");
			Run("tap " + Portal + "sortieButton");
			Run("until QuestSelect");
			int gvgEp = server.FindUser(founder).Features[2].TotalEp;
			WinStage(Stages + "Node0/button");
			Assert.Equal(1, server.FindUser(founder).StageRecordOf(50101).ClearNum);
			Assert.True(server.FindUser(founder).Features[2].TotalEp > gvgEp);

			// Nothing the project's code threw on the way (the engine keeps it: EngineLoop.Exceptions).
			Action ranClean = () => Assert.Empty(UnityEngine.EngineLoop.Exceptions);

			// The win brought out the founder's own GvG rival (shown from the next answer on): the
			// founder asks the guild for help; the button then says so, and a second tap sends nothing.
			var rival = server.FindFeatureRival(server.FindUser(founder).Features[2].OwnRivalId);
			Assert.NotNull(rival);
			AtMyPageOf("main");
			Run("tap " + Banner + "downButton");
			Run("until Feature");
			Run("tap " + Portal + "sortieButton");
			Run("until QuestSelect");
			var screen = Run("screen");
			Assert.Contains(GvgPlate + "rivalInfoPlate/hpCurrentText: text \"4000\"", screen);
			Assert.Contains(GvgPlate + "rescueRequestButton: button, interactable", screen);
			Run("tap " + GvgPlate + "rescueRequestButton");
			Assert.Contains(GvgPlate + "rescueRequestButton: button, not interactable", Run("screen"));
			Assert.True(rival.IsRescuable);
			int rescueRequests = server.Requests.Count(r => r.Path == "feature/gvgRescueRequest");
			Run("tap " + GvgPlate + "rescueRequestButton");
			Run("wait 10");
			Assert.Equal(rescueRequests, server.Requests.Count(r => r.Path == "feature/gvgRescueRequest"));
			ranClean();

			// The second member's rescue list shows the founder's rival; selected, its help starts.
			const string Rescues = "Canvas1_PackageMain/QuestSelect/StageSelectWindow/featureModule/listRescue/scrollList/scrollRect/m_Content/";
			const string RivalInfo = "Canvas4_ForeFront/FeatureRivalInfoPopup(Clone)/";
			AtMyPageOf("second");
			Run("tap " + Banner + "downButton");
			Run("until Feature");
			Run("tap " + Portal + "sortieButton");
			Run("until QuestSelect");
			Run("tap " + GvgPlate + "rescueListButton");
			screen = Run("screen");
			Assert.Contains(Rescues + "Node0/nickname: text \"" + server.FindUser(founder).Nickname + "\"", screen);
			Assert.Contains(Rescues + "Node0/rivalName: text \"Rival 1\"", screen);
			Run("tap " + Rescues + "Node0/button");
			Run("tap " + GvgPlate + "rescueSelectButton");
			screen = Run("screen");
			Assert.Equal(rival.Id, server.FindUser(second).Features[2].RescueRivalId);
			Assert.Contains(GvgPlate + "rivalInfoButton: button, interactable", screen);
			ranClean();
			// The helper's win on the rival's stage: the damage is the rival unit's health (unit 900060's 8000 at round 52's rate 2500).
			WinStage(Stages + "Node0/button");
			Assert.Equal(2000, rival.Damage[second]);
			Assert.Equal(2000, rival.DefeatedHealth);
			Run("tap " + GvgPlate + "rivalInfoButton");
			screen = Run("screen");
			Assert.Contains(RivalInfo + "contributionList/scrollList/scrollRect/m_Content/Node0/userName: text \"" + server.FindUser(second).Nickname + "\"", screen);
			Assert.Contains(RivalInfo + "healthText: text \"2000/4000\"", screen);
			Run("tap FeatureRivalInfoPopup.OnClickClose");
			// The help cancelled: in the list again, the helped rival's select button cancels.
			Run("tap " + GvgPlate + "rescueListButton");
			Run("tap " + GvgPlate + "rescueSelectButton");
			screen = Run("screen");
			Assert.Equal(0, server.FindUser(second).Features[2].RescueRivalId);
			Assert.DoesNotContain(GvgPlate + "rivalInfoButton", screen);
			ranClean();

			// The founder's win defeats the rival: its result shows both contributions; closed, the
			// rival is done with (gvgDone) and its defeat's rewards show.
			AtMyPageOf("main");
			Run("tap " + Banner + "downButton");
			Run("until Feature");
			Run("tap " + Portal + "sortieButton");
			Run("until QuestSelect");
			WinStage(Stages + "Node0/button");
			Assert.True(rival.IsDefeat);
			Run("tap " + GvgPlate + "rivalResultButton");
			screen = Run("screen");
			Assert.Contains(RivalInfo + "contributionList/scrollList/scrollRect/m_Content/Node1/userName: text \"" + server.FindUser(founder).Nickname + "\"", screen);
			Assert.Contains(RivalInfo + "healthText: text \"0/4000\"", screen);
			int coins = server.FindUser(founder).FreeCoin;
			Run("tap FeatureRivalInfoPopup.OnClickClose");
			screen = Run("screen");
			Assert.Contains("popups: FeatureContributionRewardPopup", screen);
			Assert.Contains("FeatureContributionRewardPopup(Clone)/rewardText: text \"", screen);
			Assert.Contains("×10\"", screen);
			Assert.Equal(0, server.FindUser(founder).Features[2].OwnRivalId);
			Assert.Equal(coins + 10, server.FindUser(founder).FreeCoin);
			Assert.Contains(GvgPlate + "rescueListButton: button, interactable", screen);
			// Mistake: the rescue list when no one asks for help: the code's message, no list.
			Run("tap FeatureContributionRewardPopup.OnClickClose");
			Run("tap " + GvgPlate + "rescueListButton");
			screen = Run("screen");
			Assert.Contains("popups: ConfirmPopup", screen);
			Assert.DoesNotContain(Rescues, screen);
			ranClean();
		}

		/// <summary>
		/// The GC floor: the founder opens the guild's floor and its supply list (the server's supplies)
		/// and supplies the items a new user is given; a supply that is full leaves its counter at 0 and
		/// the supply button refuses the tap (no request). With every supply full the floor's rival
		/// comes out; its stage won with the rival defeated clears the floor (the next floor, the floor's
		/// rewards); the area opened again shows the rival's contributions, and the floor info the next
		/// floor's rewards and the log of the floor cleared.
		/// </summary>
		[Fact]
		public void TheGcFloorIsSupplied_ItsRivalIsDefeated_AndTheContributionsAndFloorInfoShow()
		{
			var server = HostStart.Server;
			const string Supplies = GcPlate + "listSupply/scrollList/scrollRect/m_Content/";
			var guild = server.Guilds.Single(g => g.Members.Any(m => m.Uid == founder));
			AtMyPageOf("main");
			var user = server.FindUser(founder);
			Run("tap Canvas3_HeaderFooter/FooterMenu/battleButtonObject/button");
			Run("until QuestSelect");
			Run("tap " + Areas + "Node0/button");
			var progress = server.FindGcProgress(guild.Id, 3);
			Assert.Equal(1, progress.Status);

			// The supply list: the floor's supplies, the first one chosen, its counter at what the user holds.
			Run("tap " + GcPlate + "supplyListButton");
			var screen = Run("screen");
			Assert.Contains(Supplies + "Node0/itemName: text \"Item 11\"", screen);
			Assert.Contains(Supplies + "Node0/reqCount: text \"x2\"", screen);
			Assert.Contains(Supplies + "Node0/suplliedCount: text \"0\"", screen);
			Assert.Contains(Supplies + "Node1/itemName: text \"Item 12\"", screen);
			Assert.Contains(Supplies + "Node1/reqCount: text \"x1\"", screen);
			Assert.Contains("StageSelectWindow/areaTitle: text \"Item 11\"", screen);
			Assert.Contains(GcPlate + "supplyCounter/supplyNumText: text \"2\"", screen);
			Assert.Contains(GcPlate + "supplyCounter/currentNumText: text \"2\"", screen);
			Assert.Contains(GcPlate + "supplyCounter/addButton: button, not interactable", screen);

			// Both items 11 the new user was given go to the floor.
			Run("tap " + GcPlate + "supplyButton");
			Run("tap ConfirmPopup.OnClickOKButton");
			Assert.Equal(2, progress.Supplied[1]);
			Assert.Equal(0, user.Items.Single(i => i.ItemId == 11).Count);
			screen = Run("screen");
			Assert.Contains(Supplies + "Node0/suplliedCount: text \"2\"", screen);

			// Mistake: that supply is full (and no item 11 is left): the counter is at 0 and the supply button refuses the tap.
			Assert.Contains(GcPlate + "supplyCounter/supplyNumText: text \"0\"", screen);
			Assert.Contains(GcPlate + "supplyButton: button, not interactable", screen);
			int supplies = JobRun.Requests("feature/gcSupply");
			Assert.Contains("is not interactable: nothing happened", Run("tap " + GcPlate + "supplyButton"));
			Assert.Equal(supplies, JobRun.Requests("feature/gcSupply"));

			// Item 12, the last supply wanted: the floor's rival comes out.
			Run("tap " + Supplies + "Node1/button");
			Assert.Contains("StageSelectWindow/areaTitle: text \"Item 12\"", Run("screen"));
			Run("tap " + GcPlate + "supplyButton");
			Run("tap ConfirmPopup.OnClickOKButton");
			Assert.Equal(1, progress.Supplied[2]);
			Assert.Equal(0, user.Items.Single(i => i.ItemId == 12).Count);
			Assert.Equal(2, progress.Status);
			var rival = server.FindFeatureRival(progress.RivalId);
			Assert.Equal(guild.Id, rival.GuildId);

			// Back to the floor's stages: the rival's stage is open now.
			Run("tap Canvas3_HeaderFooter/HeaderMenu/menuButton");
			screen = Run("screen");
			Assert.Contains("StageSelectWindow/areaTitle: text \"Floor 1\"", screen);
			Assert.Contains(Stages + "Node0/title: text \"Stage 60102\"", screen);

			// The rival's stage won with the rival defeated: the floor is cleared, its rewards given, the next floor open.
			int coins = user.FreeCoin;
			WinStage(Stages + "Node0/button");
			Assert.True(rival.IsDefeat);
			Assert.Equal(rival.Health, rival.Damage[founder]);
			Assert.Equal(1, progress.FloorIndex);
			Assert.Equal(1, progress.Status);
			Assert.Empty(progress.Supplied);
			Assert.Equal("Floor 1", progress.Logs.Single()["floor_name"]);
			Assert.True(user.FreeCoin >= coins + 10);

			// The area opens again (gcLoad) with the defeated rival's contributions.
			screen = Run("screen");
			Assert.Contains("popups: FeatureRivalInfoPopup", screen);
			Assert.Contains("FeatureRivalInfoPopup(Clone)/contributionList/scrollList/scrollRect/m_Content/Node0/userName: text \"" + user.Nickname + "\"", screen);
			Assert.Contains("StageSelectWindow/areaTitle: text \"Floor 2\"", screen);
			Assert.Equal(1, JobRun.Requests("feature/gcContributions"));
			Run("tap FeatureRivalInfoPopup.OnClickClose");

			// Floor info: the next floor's rewards, and the log of the floor cleared.
			const string FloorInfo = "Canvas4_ForeFront/FeatureGcFloorInfoPopup(Clone)/";
			Run("tap " + GcPlate + "floorHistoryButton");
			Assert.Contains(FloorInfo + "rewardListController/scrollList/scrollRect/m_Content/Node0/num: text \"20\"", Run("screen"));
			Assert.Equal(1, JobRun.Requests("feature/gcFloorInfo"));
			// The tab buttons' ids are blank prefab values on the placeholder popup: the tab controller's SelectTab is the tap.
			Run("tap TabButtonController.SelectTab 2 in " + FloorInfo + "tabController");
			Assert.Contains(FloorInfo + "logListController/scrollList/scrollRect/m_Content/Node0/floorNameText: text \"Floor 1\"", Run("screen"));
			Run("tap FeatureGcFloorInfoPopup.OnClickClose");
			Assert.Empty(UnityEngine.EngineLoop.Exceptions);
		}

		/// <summary>Runs a class's tests in the order they are written.</summary>
		public class WrittenOrder : ITestCaseOrderer
		{
			public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
			{
				return testCases.OrderBy(t => ((ReflectionMethodInfo)t.TestMethod.Method).MethodInfo.MetadataToken);
			}
		}
	}
}
