using System;
using System.IO;
using System.Linq;
using HostStandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
	/// <summary>
	/// The title's own jobs and the Other menu's (issues 14 and 16), driven through the host's
	/// device from the start: the options popup, the inherit code issued in Other and entered on a
	/// fresh start, the reset token, and loading all assets.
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

		/// <summary>Starts the program on the device's folder (a folder used before: the same device started again) and runs the boot to the title.</summary>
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
		/// server keeps them for the user, and user/load hands them back at the next start.
		/// </summary>
		[Fact]
		public void TitleOptionsAreKeptForTheUser()
		{
			Sollevik.SollevikNative.Reset();
			string device = NewDevice();
			Start(device);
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

			Start(device);
			Assert.Equal(uid, UserData.OwnUser.uid);
			Assert.Equal(49, UserData.OwnUser.option.bgm);
			Assert.Equal(0, UserData.OwnUser.option.push_ap);
		}

		/// <summary>
		/// A reset token the platform holds for the device's account: the title asks, Yes resets it
		/// through the SDK and user/reset, and the account starts over with a new user.
		/// </summary>
		[Fact]
		public void ResetTokenStartsTheAccountOverWithANewUser()
		{
			Sollevik.SollevikNative.Reset();
			string device = NewDevice();
			Start(device);
			long before = UserData.OwnUser.uid;
			string guid = Sollevik.SollevikNative.CurrentSession.Guid;
			Sollevik.SollevikNative.IssueResetToken(guid);

			Start(device);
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
}
