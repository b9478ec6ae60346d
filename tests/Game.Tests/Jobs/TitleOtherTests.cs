using System;
using System.IO;
using System.Linq;
using HostStandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
	/// <summary>
	/// The title's own jobs, driven through the host's device from the start on a new device each
	/// (the boot ends at the title): the options popup, the reset token, and loading all assets. The inherit code entered on the title is OtherMenuTests', where it is issued.
	/// </summary>
	public class TitleOtherTests : IDisposable
	{
		readonly RuntimePlatform platform = Application.platform;

		public void Dispose()
		{
			Application.platform = platform;
			HostStart.Log = Console.WriteLine;
		}

		/// <summary>A new device folder.</summary>
		static string NewDevice()
		{
			return Path.Combine(Path.GetTempPath(), "game-title-test-" + Guid.NewGuid().ToString("N"));
		}

		/// <summary>Starts the program on the device's folder and runs the boot to the title.</summary>
		static void Start(string device)
		{
			HostStart.Log = s => { };
			Sollevik.Service.Initialize();
			HostStart.Begin(device);
			HostStart.StallFrames = 60;
			Assert.True(HostStart.Run(3000), HostStart.StopReason);
			Assert.Equal(SceneLabel.Title, SceneManager.Instance.NowScene);
		}

		/// <summary>Runs frames until the screen shows the text (the title's own steps run on without a request in flight).</summary>
		static string ScreenShows(string text, int frames = 3000)
		{
			for (int run = 0; run < frames && !HostDevice.Screen().Contains(text); run += 20) HostDevice.Run("wait 20");
			string screen = HostDevice.Screen();
			Assert.Contains(text, screen);
			return screen;
		}

		/// <summary>
		/// Options on the title: a BGM step down and the AP push switch off are sent on close, the
		/// server keeps them for the user, and user/load hands them back at the next start, whose
		/// options show the volume the device kept.
		/// </summary>
		[Fact]
		public void TitleOptionsAreKeptForTheUser()
		{
			Sollevik.SollevikNative.Reset();
			Start(NewDevice());
			long uid = UserData.OwnUser.uid;

			HostDevice.Run("tap TitlePackage.OnOpenOption");
			HostDevice.Run("tap OptionPopup(Clone)/sliderButtonLRBGM/buttonL");
			HostDevice.Run("tap OptionPopup.OnClickPushButton 2");
			Assert.Contains("sliderButtonLRBGM/textNum: text \"49\"", HostDevice.Run("screen"));
			HostDevice.Run("tap OptionPopup.OnClickClose");

			Assert.Contains("popups: none", HostDevice.Run("screen"));
			var option = HostStart.Server.FindUser(uid).Option;
			Assert.Equal(49, option["bgm"]);
			Assert.Equal(0, option["push_ap"]);
			Assert.Equal(1, option["push_system"]);

			HostDevice.Run("restart");
			Assert.Equal(uid, UserData.OwnUser.uid);
			Assert.Equal(49, UserData.OwnUser.option.bgm);
			Assert.Equal(0, UserData.OwnUser.option.push_ap);
			HostDevice.Run("tap TitlePackage.OnOpenOption");
			Assert.Contains("sliderButtonLRBGM/textNum: text \"49\"", HostDevice.Run("screen"));
		}

		/// <summary>
		/// A reset token the platform's support issues for the device's account: at the next start
		/// the title asks; No goes on with the user (the token still pending, the start after asks
		/// again), Yes resets it through the SDK and user/reset, and the account starts over with a
		/// new user.
		/// </summary>
		[Fact]
		public void ResetTokenStartsTheAccountOverWithANewUser()
		{
			Sollevik.SollevikNative.Reset();
			Start(NewDevice());
			long before = UserData.OwnUser.uid;
			string guid = Sollevik.SollevikNative.CurrentSession.Guid;
			HostDevice.Run("support reset-token");

			HostDevice.Run("restart");
			Assert.Contains("popups: ResetTokenPopup", HostDevice.Run("screen"));
			HostDevice.Run("tap ResetTokenPopup.OnClickNo");
			ScreenShows("touchScreenButton: button, interactable");
			Assert.Equal(before, UserData.OwnUser.uid);
			Assert.Equal(before, HostStart.Server.FindAccount(guid).Uid);

			HostDevice.Run("restart");
			Assert.Contains("popups: ResetTokenPopup", HostDevice.Run("screen"));
			HostDevice.Run("tap ResetTokenPopup.OnClickYes");
			ScreenShows("touchScreenButton: button, interactable");

			long after = UserData.OwnUser.uid;
			Assert.NotEqual(before, after);
			Assert.Equal(after, HostStart.Server.FindAccount(guid).Uid);
			Assert.NotNull(HostStart.Server.FindUser(after));
			Assert.False(Sollevik.SollevikNative.ResetTokens.ContainsKey(guid));
		}

		/// <summary>
		/// The options popup's download on the title: LoadAll fetches every asset bundle and sound
		/// archive from the server, its popup closes back to the title.
		/// </summary>
		[Fact]
		public void LoadAllFromTheTitleDownloadsEverythingAndReturnsToTheTitle()
		{
			Sollevik.SollevikNative.Reset();
			Start(NewDevice());

			HostDevice.Run("tap TitlePackage.OnOpenOption");
			HostDevice.Run("tap OptionPopup.OnClickDownloadButton");
			HostDevice.Run("tap UI.Module.Common.ConfirmPopup.OnClickYesButton");
			HostDevice.Run("until LoadAll");
			Assert.Contains("popups: CommonPopup", HostDevice.Run("screen"));
			Assert.Equal(SceneLabel.Title, SceneManager.Instance.GetSceneLabel(1));
			HostDevice.Run("tap CommonPopup.OnClickOK");
			HostDevice.Run("until Title");

			var fetched = HostStart.Server.Requests.Where(r => r.Status == 200).Select(r => r.Path).ToList();
			string bundles = "asset/" + HostStart.Server.AbVersion.ToString("x8") + "/Android/";
			string sounds = "asset/" + HostStart.Server.AbVersion.ToString("x8") + "/Common/Sounds/";
			Assert.All(AssetBundleManager.GetAllAssetBundleNames(), name => Assert.Contains(bundles + name, fetched));
			Assert.All(ResourceManager.Instance.AdxAssetLoader.GetCrcCheckList().Keys, zip => Assert.Contains(sounds + zip, fetched));
			Assert.Contains("popups: none", HostDevice.Run("screen"));
		}
	}

	/// <summary>
	/// The Other menu's jobs (its web views, options and opening movie, loading all assets, and the
	/// inherit code) on one program that a new user's tutorial run brought to My page: each test
	/// goes to Other from the screen the one before left.
	/// </summary>
	public class OtherMenuTests : IClassFixture<JobRun.AtMyPageFixture>
	{
		static void AtOther()
		{
			if (SceneManager.Instance.NowScene == SceneLabel.Other) return;
			JobRun.Run("tap otherButtonObject/button");
			JobRun.Run("until Other");
		}

		/// <summary>
		/// News, help and terms open in the web view (it loads their pages, raises its events and is
		/// shown) and close; the options popup opens and closes; the opening movie returns to Other
		/// when it ends, and on Skip.
		/// </summary>
		[Fact]
		public void OtherMenuShowsItsWebViewsTheOptionsAndTheOpeningMovie()
		{
			AtOther();
			foreach (var page in new[] { "notificationButton webview/news/index", "helpButton webview/help/index", "contractButton https://legal.publisher.example/terms/game" })
			{
				var parts = page.Split(' ');
				JobRun.Run("tap " + parts[0]);
				// The page is read a second before its close button is touched.
				JobRun.Run("wait 60");
				Assert.Contains("WebViewModule", JobRun.Run("screen"));
				var view = UnityEngine.Object.FindObjectOfType<UniWebView>();
				Assert.Contains(parts[1], view.currentUrl);
				Assert.True(view.IsShowing);
				Assert.Equal(!parts[1].StartsWith("https"), view.currentUrl.Contains("_ss=" + App.Core.Cert.ApiSessionId));
				JobRun.Run("tap WebViewModule.OnClickCloseButton");
				Assert.DoesNotContain("WebViewModule", JobRun.Run("screen"));
			}

			int before = HostStart.Server.Requests.Count;
			JobRun.Run("tap optionButton");
			Assert.Contains("popups: OptionPopup", JobRun.Run("screen"));
			JobRun.Run("tap OptionPopup.OnClickClose");
			Assert.Contains("popups: none", JobRun.Run("screen"));
			Assert.DoesNotContain(HostStart.Server.Requests.Skip(before), r => r.Path == "option/update");

			JobRun.Run("tap movieButton");
			JobRun.Run("until Opening");
			JobRun.Run("until Other");
			JobRun.Run("tap movieButton");
			JobRun.Run("until Opening");
			JobRun.Run("tap OpeningPackage.OnClickSkipButton");
			JobRun.Run("until Other");
		}

		/// <summary>
		/// Loading all assets from Other: every asset bundle and sound archive comes from the server,
		/// and the popup's close goes back to Other, the screen before LoadAll in the scene history.
		/// </summary>
		[Fact]
		public void LoadAllFromOtherDownloadsEverythingAndReturnsToOther()
		{
			AtOther();
			JobRun.Run("tap optionButton");
			JobRun.Run("tap OptionPopup.OnClickDownloadButton");
			JobRun.Run("tap UI.Module.Common.ConfirmPopup.OnClickYesButton");
			JobRun.Run("until LoadAll");
			Assert.Contains("popups: CommonPopup", JobRun.Run("screen"));
			Assert.Equal(SceneLabel.Other, SceneManager.Instance.GetSceneLabel(1));
			JobRun.Run("tap CommonPopup.OnClickOK");
			JobRun.Run("until Other");

			var fetched = HostStart.Server.Requests.Where(r => r.Status == 200).Select(r => r.Path).ToList();
			string version = HostStart.Server.AbVersion.ToString("x8");
			Assert.All(AssetBundleManager.GetAllAssetBundleNames(), name => Assert.Contains("asset/" + version + "/Android/" + name, fetched));
			Assert.All(ResourceManager.Instance.AdxAssetLoader.GetCrcCheckList().Keys, zip => Assert.Contains("asset/" + version + "/Common/Sounds/" + zip, fetched));
		}

		/// <summary>
		/// The inherit code: issued in Other with a password (one of 3 letters refused), entered on
		/// the title of a new device (a code of 9 characters refused): the platform hands back the
		/// issuing account, cert/index finds its user and the title loads that user, not the new
		/// device's guest; it goes on to My page.
		/// </summary>
		[Fact]
		public void AnInheritCodeIssuedInOtherLoadsItsUserOnANewDevice()
		{
			long issuer = UserData.OwnUser.uid;
			string issuerGuid = Sollevik.SollevikNative.CurrentSession.Guid;
			AtOther();
			JobRun.Run("tap dataButton");
			JobRun.Run("type passwordInput abc");
			JobRun.Run("tap InheritCodePopup.OnClickOKButton");
			Assert.Contains("popups: InheritCodePopup 'Canvas4_ForeFront/InheritCodePopup(Clone)', ErrorPopup", JobRun.Run("screen"));
			Assert.Empty(Sollevik.SollevikNative.InheritCodes);
			JobRun.Run("tap ErrorPopup.OnClickClose");
			JobRun.Run("type passwordInput abc123");
			JobRun.Run("tap InheritCodePopup.OnClickOKButton");
			var shown = JobRun.Run("screen");
			Assert.Contains("popups: InheritCodeCompletePopup", shown);
			var issued = Sollevik.SollevikNative.InheritCodes.Single();
			Assert.Equal(issuerGuid, issued.Value.Key);
			Assert.Contains("idLabel: text \"" + issued.Key + "\"", shown);
			Assert.Contains("passwordLabel: text \"abc123\"", shown);

			// A new device: its boot makes a guest user of its own.
			JobRun.Run("device second");
			long guest = UserData.OwnUser.uid;
			Assert.NotEqual(issuer, guest);

			JobRun.Run("tap TitlePackage.OnClickDataInheritButton");
			JobRun.Run("type idInput " + issued.Key.Substring(1));
			JobRun.Run("type passwordInput abc123");
			JobRun.Run("tap InheritSubmitPopup.OnClick");
			Assert.Contains("popups: InheritSubmitPopup 'Canvas4_ForeFront/InheritSubmitPopup(Clone)', InheritCodeErrorPopup", JobRun.Run("screen"));
			JobRun.Run("tap InheritCodeErrorPopup.OnClickClose");
			JobRun.Run("type idInput " + issued.Key);
			JobRun.Run("tap InheritSubmitPopup.OnClick");
			JobRun.Run("tap InheritConfirmPopup.OnClick");
			JobRun.UntilShown("popups: InheritSubmitCompletePopup");

			Assert.Equal(issuer, UserData.OwnUser.uid);
			Assert.Equal(issuerGuid, Sollevik.SollevikNative.CurrentSession.Guid);
			Assert.Equal(issuer, HostStart.Server.FindAccount(issuerGuid).Uid);
			Assert.Contains(HostStart.Server.Requests, r => r.Path == "user/inherit" && r.Form["guid"] == issuerGuid);

			JobRun.Run("tap InheritSubmitCompletePopup.OnClickClose");
			JobRun.Run("tap TitlePackage.OnTapScreen");
			JobRun.Run("tap ConfirmPopup.OnClickYesButton");
			JobRun.Run("until MyPage");
			// The login bonus the new device's guest was granted on its boot shows; it is touched away.
			JobRun.Run("tap LoginBonusAnimation.OnClickEvent");
			JobRun.Run("tap ItemConfirmPopup.OnClickScreen");
			Assert.Contains("nicknameText: text \"" + HostStart.Server.FindUser(issuer).Nickname + "\"", JobRun.Run("screen"));
		}
	}
}
