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
	/// (JobRun's program, shared by the class), driven by device commands and checked on the screen and
	/// in the server's state. Each test starts from My page with nothing open.
	/// </summary>
	public class MyPageProfileFriendTests : IClassFixture<JobRun.AtMyPageFixture>
	{
		/// <summary>
		/// These pass once JobRun's tutorial reaches My page and the placeholders and device answer what
		/// these screens need (issue 16's report: LoginBonusPositionPattern's list, DeckIconModule's icons,
		/// ScrollRect's content and ScrollList's nodes, the LoginBonusAnimation the device sees, the
		/// SollevikConfig the web view reads).
		/// </summary>
		const string Waits = "waits for the tutorial's run to My page and the placeholder and device gaps named in issue 16's report";

		/// <summary>What the login bonus showed on the program's arrival at My page, by user.</summary>
		static readonly Dictionary<long, string> loginBonusShown = new Dictionary<long, string>();

		public MyPageProfileFriendTests(JobRun.AtMyPageFixture fixture)
		{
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
		/// What My page shows on arrival, passed as the user passes it: the login bonus (its animation,
		/// then the reward popup), the news web view and the publicity banners.
		/// </summary>
		static void PassArrival()
		{
			for (int i = 0; i < 10; i++)
			{
				string screen = Screen();
				if (screen.Contains("popups: DummyPopup"))
				{
					Run("tap LoginBonusAnimation.OnClickEvent");
					loginBonusShown[UserData.OwnUser.uid] = Screen();
					Run("tap ItemConfirmPopup.OnClickScreen");
				}
				else if (screen.Contains("/WebView(Clone)/"))
				{
					Run("wait 60");
					Run("tap WebViewModule.OnClickCloseButton");
				}
				else if (screen.Contains("popups: PublicityPopup")) Run("tap PublicityPopup.OnClickExit");
				else return;
			}
		}

		/// <summary>The program started anew on the device, from the title to My page (passing what the arrival shows).</summary>
		static void StartAgainAtMyPage(bool passArrival = true)
		{
			JobRun.Restart();
			Run("tap TitlePackage.OnTapScreen");
			if (Screen().Contains("popups: ConfirmPopup")) Run("tap ConfirmPopup.OnClickYesButton");
			Run("until MyPage");
			if (passArrival) PassArrival();
		}

		[Fact(Skip = Waits)]
		public void MyPageGivesTheLoginBonusPresentsBroadcastsAndAnnouncementsAndLocksPatrolBelowItsLevel()
		{
			// The calendar's first login day: the bonus animation, then its reward (5 coins), which the
			// server put in the present box.
			var user = User;
			Assert.Equal(1, user.LoginBonusDays[1]);
			Assert.Contains("ItemConfirmPopup(Clone)/countText: text \"×5\"", loginBonusShown[UserData.OwnUser.uid]);

			// Mistake: Patrol below its unlock level (3) opens the lock popup and goes nowhere.
			int before = HostStart.Server.Requests.Count;
			Run("tap MyPagePackage.OnClickPatrolButton");
			OnScreen("popups: ConfirmPopup");
			Run("tap ConfirmPopup.OnClickOKButton");
			OnScreen("popups: none");
			Assert.Equal(SceneLabel.MyPage, SceneManager.Instance.NowScene);
			Assert.DoesNotContain(PathsSince(before), p => p.StartsWith("patrol/"));

			// The header's banners (the banner rows for My page).
			OnScreen("HeaderMenu/bannerScript/bannerButton: button, interactable");

			// The present box: the bonus (and any other coins) waits in the Other tab; receiving them all
			// delivers the coins.
			Assert.Contains(user.Presents, p => p.Message == "Login Bonus 1 Day 1" && p.RewardType == 7 && p.Count == 5);
			int coins = user.FreeCoin + user.Presents.Where(p => p.RewardType == 7).Sum(p => p.Count);
			Run("tap MyPagePackage.OnClickPresentButton");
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
			// present's among them) turn in the ticker.
			before = HostStart.Server.Requests.Count;
			Run("wait 3700");
			Sent(before, "whatsnew/index");
			var texts = user.Broadcasts.Select(b => (string)b["text"]).ToList();
			Assert.Contains("Present: Login Bonus 1 Day 1", texts);
			string screen = Screen();
			Assert.Contains(texts, t => screen.Contains("broadcastScript/broadcastText: text \"" + t + "\""));

			// The announcements come with an arrival from the title: the program started anew.
			StartAgainAtMyPage(false);
			if (Screen().Contains("popups: DummyPopup"))
			{
				Run("tap LoginBonusAnimation.OnClickEvent");
				Run("tap ItemConfirmPopup.OnClickScreen");
			}
			OnScreen("/WebView(Clone)/");
			Run("wait 60");
			Run("tap WebViewModule.OnClickCloseButton");
			OnScreen("popups: PublicityPopup");
			Run("tap PublicityPopup.OnClickExit");
			OnScreen("popups: none");
			Assert.Equal(1, User.LoginBonusDays[1]);
		}

		[Fact(Skip = Waits)]
		public void TheProfileChangesTheNicknameAndCommentAndABlankNicknameGetsTheCodesError()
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
			Run("tap changeNameButton");
			Run("type changeNameField Kamen");

			Run("type changeCommentField Riding today");
			Run("tap ConfirmPopup.OnClickOKButton");
			Assert.Equal("Riding today", user.Comment);

			// The achievements tab's list comes from the server.
			before = HostStart.Server.Requests.Count;
			Run("tap tabButtons2");
			Sent(before, "achievement/list");
			Run("tap MyDataPopup.OnClickClose");
			OnScreen("popups: none");
		}

		[Fact(Skip = Waits)]
		public void FriendsRecommendAnotherUserToFollowAndUnfollowAndAnEmptySearchIdAsksForOne()
		{
			// The user to find: the one this program made; a second phone makes the one who looks.
			var other = User;
			JobRun.AtMyPage();
			PassArrival();
			var user = User;
			Assert.NotEqual(other.Uid, user.Uid);

			Run("tap MyPagePackage.OnClickFriendButton");
			OnScreen("popups: FriendPopup");

			// Mistake: a search with no id asks for one (FRIEND_SEARCH_INPUT), sending nothing.
			Run("tap TabButtonController.SelectTab 4");
			int before = HostStart.Server.Requests.Count;
			Run("tap FriendSearchModule.OnClickSearchUserButton");
			Sent(before, "friend/search", false);
			Assert.True(GameObject.Find("textNoUser").activeInHierarchy);

			// Recommended: the other user, followed and then unfollowed.
			Run("tap TabButtonController.SelectTab 3");
			OnScreen("Node0/nameLabel: text \"" + other.Nickname + "\"");
			before = HostStart.Server.Requests.Count;
			Run("tap FriendFollowListNode.OnClickFollow in Node0");
			Sent(before, "friend/follow");
			Assert.Equal(new[] { other.Uid }, user.Follows);
			Run("tap TabButtonController.SelectTab 1");
			OnScreen("Node0/nameLabel: text \"" + other.Nickname + "\"");
			OnScreen("friendListModuleScript/textFollowNum: text \"1/21\"");
			Run("tap FriendFollowListNode.OnClickFollow in Node0");
			Sent(before, "friend/unfollow");
			Assert.Empty(user.Follows);
			Assert.Equal(0, UserData.OwnUser.follow_num);
			// The popup's close button is not reachable here (FriendPopup's OnClickClose is also set as a
			// delegate in code), so the program is started anew, back at My page.
			StartAgainAtMyPage();
			OnScreen("popups: none");
		}
	}
}
