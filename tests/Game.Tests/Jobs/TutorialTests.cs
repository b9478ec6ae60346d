using System.Linq;
using HostStandIn;
using Xunit;

namespace Game.Tests.Jobs
{
	/// <summary>
	/// A new user from the host's start through the tutorial as the code sends one (JobRun's
	/// TutorialScript, device commands only): the terms popup, story episode 1, the tutorial
	/// battle, episode 2 with the nickname popup left empty (the user gets the default name), My
	/// page, the gasha, the riders, the deck, quest select and user/open; at each step the screen
	/// and the server's user are checked.
	/// </summary>
	public class TutorialTests
	{
		[Fact]
		public void ANewUserGoesThroughTheTutorialToMyPageAndAnEmptyNicknameGivesTheDefaultName()
		{
			GameServerStandIn.UserState user = null;
			string defaultName = null;
			JobRun.AtMyPage(stage =>
			{
				user = user ?? HostStart.Server.FindUser(JobRun.Uid);
				var screen = JobRun.Screen();
				switch (stage)
				{
				case "title":
					Assert.False(user.TermAccepted);
					Assert.Equal("tmp", user.Status);
					Assert.Equal(0, user.TutorialStep);
					break;
				case "terms":
					Assert.Contains("TermConfirmPopup", screen);
					break;
				case "download":
					Assert.True(user.TermAccepted);
					Assert.True(UserData.OwnUser.term_accepted);
					break;
				case "episode 1":
					Assert.Contains("scene Adv, package Adv", screen);
					Assert.Equal("1", LastForm("adv/get", "adv_id"));
					Assert.Equal(3, user.TutorialStep);
					break;
				case "battle":
					Assert.Contains("scene Battle", screen);
					Assert.Equal(4, user.TutorialStep);
					break;
				case "episode 2":
					Assert.Equal("2", LastForm("adv/get", "adv_id"));
					Assert.Equal(11, user.TutorialStep);
					break;
				case "nickname":
					// The popup shows the server's default name; the field is left empty.
					defaultName = "Player" + user.Uid;
					Assert.Contains("TutorialNickNamePopup", screen);
					Assert.Contains("defaultName: text \"" + defaultName + "\"", screen);
					Assert.Contains("nicknameField: input \"\"", screen);
					Assert.Equal("", user.Nickname);
					break;
				case "my page":
					Assert.Equal(defaultName, user.Nickname);
					Assert.Equal(defaultName, UserData.OwnUser.nickname);
					Assert.Equal(13, user.TutorialStep);
					Assert.Contains("scene MyPage, package MyPage", screen);
					break;
				case "end":
					Assert.Equal(21, user.TutorialStep);
					Assert.Contains(107000, user.DoneNavigationIds);
					Assert.Equal("open", user.Status);
					Assert.True(UserData.OwnUser.IsOpen());
					Assert.Contains("scene MyPage, package MyPage", screen);
					break;
				}
			});
			Assert.Contains("[server] tutorial: user " + user.Uid + " is open", JobRun.Log.ToString());
		}

		static string LastForm(string path, string key)
		{
			return HostStart.Server.Requests.Last(r => r.Path == path).Form[key];
		}
	}
}
