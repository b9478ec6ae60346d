using System.Collections.Generic;
using System.Linq;
using GameServerStandIn;
using HostStandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
	/// <summary>
	/// My page, the profile and the friends, each from a user's arrival at My page after the tutorial
	/// (one program shared by the class), driven by device commands and checked on the screen and in the
	/// server's state. Each test starts from My page with nothing open.
	/// </summary>
	public class MyPageProfileFriendTests : IClassFixture<MyPageProfileFriendTests.Fixture>
	{
		/// <summary>JobRun's program at My page, with the screen the login bonus showed on the arrival.</summary>
		public class Fixture
		{
			public string LoginBonusScreen { get; private set; }

			public Fixture()
			{
				JobRun.AtMyPage(stage => { if (stage == "login bonus") LoginBonusScreen = JobRun.Screen(); });
			}
		}

		readonly Fixture fixture;

		public MyPageProfileFriendTests(Fixture fixture)
		{
			this.fixture = fixture;
			PassArrival();
		}

		/// <summary>The server's state of the user the program plays.</summary>
		static UserState User { get { return HostStart.Server.FindUser(UserData.OwnUser.uid); } }

		static string Run(string command) { return JobRun.Run(command); }

		/// <summary>The screen once the frames after the last command have settled.</summary>
		static string Screen() { return Run("screen"); }

		/// <summary>Fails with the whole screen and the log's end when the screen lacks the part.</summary>
		static void OnScreen(string part)
		{
			string screen = Screen();
			if (!screen.Contains(part)) throw new Xunit.Sdk.XunitException("not on the screen: " + part + "\n" + screen + "\n" + JobRun.LogTail());
		}

		static List<string> PathsSince(int count)
		{
			return HostStart.Server.Requests.Skip(count).Select(r => r.Path).ToList();
		}

		/// <summary>Fails with the log's end unless the path was (or, sent false, was not) requested since that count.</summary>
		static void Sent(int since, string path, bool sent = true)
		{
			Screen();
			if (PathsSince(since).Contains(path) != sent)
				throw new Xunit.Sdk.XunitException(path + (sent ? " not sent" : " sent") + "\n" + JobRun.LogTail());
		}

		/// <summary>
		/// What an arrival at My page from the title shows, passed as the user passes it: the news web
		/// view and the publicity banners.
		/// </summary>
		static void PassArrival()
		{
			for (int i = 0; i < 10; i++)
			{
				string screen = Screen();
				if (screen.Contains("/WebView(Clone)/"))
				{
					Run("wait 60");
					Run("tap WebViewModule.OnClickCloseButton");
				}
				else if (screen.Contains("popups: PublicityPopup")) Run("tap PublicityPopup.OnClickExit");
				else return;
			}
		}

		/// <summary>The path of the list row (up to its NodeN) whose part shows the text on the screen.</summary>
		static string RowShowing(string text)
		{
			string screen = Screen();
			var line = screen.Split('\n').FirstOrDefault(l => l.Contains(": text \"" + text + "\""));
			if (line == null) throw new Xunit.Sdk.XunitException("no row shows " + text + "\n" + screen);
			string path = line.Trim();
			int node = path.LastIndexOf("/Node");
			return path.Substring(0, path.IndexOf('/', node + 1));
		}

		/// <summary>The program started anew on the device, from the title to My page.</summary>
		static void StartAgainAtMyPage()
		{
			JobRun.Restart();
			Run("tap TitlePackage.OnTapScreen");
			if (Screen().Contains("popups: ConfirmPopup")) Run("tap ConfirmPopup.OnClickYesButton");
			Run("until MyPage");
		}

		[Fact]
		public void MyPageGivesTheLoginBonusPresentsBroadcastsBannersAndAnnouncementsAndLocksPatrolBelowItsLevel()
		{
			// The calendar's first login day: the bonus animation and its reward popup showed on the
			// arrival; the reward (5 coins) waits in the present box.
			var user = User;
			Assert.Equal(1, user.LoginBonusDays[1]);
			Assert.Contains("LoginBonusAnimation(Clone)/bonusTypeText: text \"Login Bonus 1\"", fixture.LoginBonusScreen);
			Assert.Contains(user.Presents, p => p.Message == "Login Bonus 1 Day 1" && p.RewardType == 7 && p.Count == 5);

			// Mistake: Patrol below its unlock level (3) opens the lock popup and goes nowhere.
			int before = HostStart.Server.Requests.Count;
			Run("tap MyPagePackage.OnClickPatrolButton");
			OnScreen("popups: ConfirmPopup");
			Run("tap ConfirmPopup.OnClickOKButton");
			OnScreen("popups: none");
			Assert.Equal(SceneLabel.MyPage, SceneManager.Instance.NowScene);
			Assert.DoesNotContain(PathsSince(before), p => p.StartsWith("patrol/"));

			// The header's banner (My page's banner rows, shown in turn) opens the shown row's link in
			// the web view.
			Run("tap HeaderMenu/bannerScript/bannerButton");
			OnScreen("WebViewModule 'Canvas4_ForeFront/WebView(Clone)'");
			string url = Object.FindObjectOfType<UI.Module.WebView.WebViewModule>().Url;
			Assert.Contains(HostStart.Server.Masters["banner"], b => System.Convert.ToInt32(b["scene"]) == 0 && url.Contains("/" + b["link"] + "?"));
			Run("tap WebViewModule.OnClickCloseButton");

			// The present box: the achievement's item waits in the Items tab, the bonus's coins in the
			// Other tab; receiving one present, or a tab's presents, delivers them to the user's state.
			Assert.Contains(user.Presents, p => p.Message == "Achievement 3 (bronze)" && p.RewardType == 1 && p.TargetId == 25);
			Run("tap MyPagePackage.OnClickPresentButton");
			Run("tap TabButtonController.SelectTab 3");
			OnScreen("m_Content/Node0/messageText: text \"Achievement 3 (bronze)\"");
			before = HostStart.Server.Requests.Count;
			Run("tap m_Content/Node0/receiveButton");
			Sent(before, "present/receiveOne");
			Run("tap PresentReceivePopup.OnClickConfirm");
			Assert.Equal(1, user.Items.Single(i => i.ItemId == 25).Count);
			Assert.Equal(1, UserData.Item.List.Single(i => i.item_id == 25).count);
			OnScreen("PresentPopup(Clone)/receiveAllButton: button, not interactable");

			int coins = user.FreeCoin + user.Presents.Where(p => p.RewardType == 7).Sum(p => p.Count);
			Run("tap TabButtonController.SelectTab 5");
			OnScreen("PresentPopup(Clone)/receiveAllButton: button, interactable");
			before = HostStart.Server.Requests.Count;
			Run("tap receiveAllButton");
			Sent(before, "present/receiveAll");
			OnScreen("popups: PresentPopup 'Canvas4_ForeFront/PresentPopup(Clone)', PresentReceiveAllPopup");
			Run("tap PresentReceiveAllPopup.OnClickClose");
			Assert.Equal(coins, user.FreeCoin);
			Assert.Empty(user.Presents);
			OnScreen("HeaderMenu/coinText: text \"" + user.FreeCoin + "\"");
			OnScreen("PresentPopup(Clone)/receiveAllButton: button, not interactable");
			Run("tap PresentPopup.OnClickClose");

			// What's new, loaded every whatsnew_load_interval_seconds (60): the user's broadcasts (the
			// presents' among them) turn in the ticker.
			before = HostStart.Server.Requests.Count;
			Run("wait 3700");
			Sent(before, "whatsnew/index");
			var texts = user.Broadcasts.Select(b => (string)b["text"]).ToList();
			Assert.Contains("Present: Login Bonus 1 Day 1", texts);
			string screen = Screen();
			Assert.Contains(texts, t => screen.Contains("broadcastScript/broadcastText: text \"" + t + "\""));

			// The announcements come with an arrival from the title: the program started anew, the same
			// app day (no second login bonus).
			StartAgainAtMyPage();
			OnScreen("/WebView(Clone)/");
			Run("wait 60");
			Run("tap WebViewModule.OnClickCloseButton");
			OnScreen("popups: PublicityPopup");
			Run("tap PublicityPopup.OnClickExit");
			OnScreen("popups: none");
			Assert.Equal(1, User.LoginBonusDays[1]);
		}

		[Fact]
		public void TheProfileChangesNameCommentIconFavouriteAndBgmListsAchievementsAndEmblemsDeletesAnItemAndABlankNicknameGetsTheCodesError()
		{
			var user = User;
			Run("tap userIconImage");
			string screen = Screen();
			Assert.Contains("popups: MyDataPopup", screen);
			Assert.Contains("profileModule/levelText: text \"" + user.Level + "\"", screen);
			Assert.Contains("profileModule/changeNameField: input \"" + user.Nickname + "\"", screen);
			Assert.Contains("profileModule/bgmInfo/bgmText/text: text \"Bgm 1\"", screen);

			Run("type changeNameField Kamen");
			OnScreen("popups: MyDataPopup 'Canvas4_ForeFront/MyDataPopup(Clone)', ConfirmPopup");
			Run("tap ConfirmPopup.OnClickOKButton");
			Assert.Equal("Kamen", user.Nickname);
			OnScreen("HeaderMenu/nicknameText: text \"Kamen\"");

			// Mistake: a blank nickname gets the code's error popup; nothing is sent.
			int before = HostStart.Server.Requests.Count;
			Run("tap changeNameButton");
			Run("type changeNameField");
			OnScreen("popups: MyDataPopup 'Canvas4_ForeFront/MyDataPopup(Clone)', ConfirmPopup");
			Run("tap ConfirmPopup.OnClickOKButton");
			Sent(before, "user/changeNickname", false);
			Assert.Equal("Kamen", user.Nickname);
			Run("type changeNameField Kamen");

			Run("type changeCommentField Riding today");
			Run("tap ConfirmPopup.OnClickOKButton");
			Assert.Equal("Riding today", user.Comment);

			// The icon: the second of the icon rows, which the new user owns.
			Run("tap changeUserIconButton");
			Run("tap IconSelectPopup(Clone)/scrollListController/scrollList/scrollRect/m_Content/Node1/button");
			OnScreen("IconSelectPopup(Clone)/confirmButton: button, interactable");
			Run("tap IconSelectPopup(Clone)/confirmButton");
			OnScreen("popups: MyDataPopup 'Canvas4_ForeFront/MyDataPopup(Clone)'\n");
			Assert.Equal(2, user.IconId);
			Assert.Equal(2, UserData.OwnUser.icon_id);

			// The favourite rider: the second of the user's riders, protected from then on.
			var rider = UserData.Unit.List[1];
			Run("tap changeFavoriteButton");
			Run("tap UnitSelectPopup(Clone)/scrollListController/scrollList/scrollRect/m_Content/Node1/button");
			Run("tap UnitSelectPopup(Clone)/confirmButton");
			Sent(before, "user/changefavorite");
			Assert.Equal(rider.id, user.FavoriteId);
			Assert.Equal(1, System.Convert.ToInt32(user.Units.First(r => System.Convert.ToInt32(r["id"]) == rider.id)["is_protected"]));
			Assert.Equal(rider.id, UserData.OwnUser.favorite_id);

			// The BGM popup lists the user's BGMs by series, each series under its own row (Bgm 1 of
			// series 1, Bgm 2 of series 2, a default BGM any deck may use): Bgm 2 becomes the deck's.
			Run("tap BgmInfo.OnClickBgmButton");
			OnScreen("popups: MyDataPopup 'Canvas4_ForeFront/MyDataPopup(Clone)', BgmPopup");
			before = HostStart.Server.Requests.Count;
			Run("tap BgmPopup(Clone)/scrollListController/scrollList/scrollRect/m_Content/Node3/button");
			Run("tap BgmPopup.OnClickOk");
			Sent(before, "deck/bgm");
			var deck = user.Decks.First(d => System.Convert.ToInt32(d["deck_id"]) == user.ActiveDeck);
			Assert.Equal(2, System.Convert.ToInt32(deck["bgm_id"]));
			OnScreen("popups: MyDataPopup 'Canvas4_ForeFront/MyDataPopup(Clone)'\n");
			OnScreen("profileModule/bgmInfo/bgmText/text: text \"Bgm 2\"");

			// The achievements tab lists the server's rows with the user's progress, the emblems tab the
			// user's emblems.
			Run("tap tabButtons2");
			OnScreen("achievementModule/scrollListController/scrollList/scrollRect/m_Content/Node0/title: text \"Achievement 1\"");
			OnScreen("/description/text: text \"Own 5 riders\"");
			Run("tap tabButtons3");
			OnScreen("emblemModule/scrollListController/scrollList/scrollRect/m_Content/Node" + (user.Emblems.Count - 1) + "/numText: text \"1\"");

			// The items tab: an enhance item cannot be deleted; a plain one is, on the server too.
			Run("tap tabButtons4");
			OnScreen(RowShowing("Item 2") + "/deleteButton: button, not interactable");
			before = HostStart.Server.Requests.Count;
			Run("tap " + RowShowing("Item 24") + "/deleteButton");
			Run("tap ConfirmPopup.OnClickOKButton");
			Sent(before, "item/delete");
			OnScreen("popups: MyDataPopup 'Canvas4_ForeFront/MyDataPopup(Clone)', CommonPopup");
			Run("tap CommonPopup.OnClickOK");
			Assert.DoesNotContain(user.Items, i => i.ItemId == 24);
			Assert.DoesNotContain("\"Item 24\"", Screen());

			Run("tap MyDataPopup.OnClickClose");
			OnScreen("popups: none");
		}

		[Fact]
		public void FriendsRecommendAnotherUserToFollowAndUnfollowFindHimByIdAnEmptySearchIdAsksForOneAndAnOverlongIdFindsNoOne()
		{
			// The user to find: the one this program made (the main phone); a second phone makes the one who looks.
			var other = User;
			JobRun.AtMyPage(device: "second");
			var user = User;
			Assert.NotEqual(other.Uid, user.Uid);

			Run("tap MyPagePackage.OnClickFriendButton");
			OnScreen("popups: FriendPopup");

			// Recommended: the other user, followed and then unfollowed from the follows tab.
			Run("tap TabButtonController.SelectTab 3");
			OnScreen("Node0/nameLabel: text \"" + other.Nickname + "\"");
			int before = HostStart.Server.Requests.Count;
			Run("tap FriendFollowListNode.OnClickFollow in Node0");
			Sent(before, "friend/follow");
			Assert.Equal(new[] { other.Uid }, user.Follows);
			Run("tap TabButtonController.SelectTab 1");
			OnScreen("friendListModuleScript/scrollListController/scrollList/scrollRect/m_Content/Node0/nameLabel: text \"" + other.Nickname + "\"");
			OnScreen("friendListModuleScript/textFollowNum: text \"1/21\"");
			Run("tap FriendFollowListNode.OnClickFollow in friendListModuleScript/scrollListController/scrollList/scrollRect/m_Content/Node0");
			Sent(before, "friend/unfollow");
			Assert.Empty(user.Follows);
			Assert.Equal(0, UserData.OwnUser.follow_num);

			// Mistake: a search with no id asks for one (FRIEND_SEARCH_INPUT), sending nothing.
			Run("tap TabButtonController.SelectTab 4");
			OnScreen("friendSearchModuleScript/textMyId: text \"" + user.Uid + "\"");
			before = HostStart.Server.Requests.Count;
			Run("tap FriendSearchModule.OnClickSearchUserButton");
			Sent(before, "friend/search", false);
			Assert.True(GameObject.Find("textNoUser").activeInHierarchy);

			// Mistake: an id too long for any user finds no one, sending nothing.
			Run("type textSearchID 99999999999999999999");
			Run("tap FriendSearchModule.OnClickSearchUserButton");
			Sent(before, "friend/search", false);
			Assert.True(GameObject.Find("textNoUser").activeInHierarchy);

			// The search by the other user's id finds him; followed from the result.
			Run("type textSearchID " + other.Uid);
			Run("tap FriendSearchModule.OnClickSearchUserButton");
			Sent(before, "friend/search");
			OnScreen("friendSearchModuleScript/friendFollowListNode/nameLabel: text \"" + other.Nickname + "\"");
			before = HostStart.Server.Requests.Count;
			Run("tap FriendFollowListNode.OnClickFollow in friendSearchModuleScript/friendFollowListNode");
			Sent(before, "friend/follow");
			Assert.Equal(new[] { other.Uid }, user.Follows);
			Assert.Equal(1, UserData.OwnUser.follow_num);
			Run("tap FriendPopup.OnClickClose");

			// The other user's phone: his followers tab shows the user.
			Run("device main");
			Run("tap TitlePackage.OnTapScreen");
			if (Screen().Contains("popups: ConfirmPopup")) Run("tap ConfirmPopup.OnClickYesButton");
			Run("until MyPage");
			PassArrival();
			Assert.Equal(other.Uid, UserData.OwnUser.uid);
			Run("tap MyPagePackage.OnClickFriendButton");
			Run("tap TabButtonController.SelectTab 2");
			OnScreen("friendListModuleScript/scrollListController/scrollList/scrollRect/m_Content/Node0/nameLabel: text \"" + user.Nickname + "\"");
			Run("tap FriendPopup.OnClickClose");
			OnScreen("popups: none");
		}
	}
}
