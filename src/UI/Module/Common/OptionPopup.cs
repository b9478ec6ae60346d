/*
 * Runs the options popup for the BGM and SE volume sliders and the four push-notification toggles.
 * Initialize builds the sliders from the current SoundManager volumes scaled to 0–100, and
 * UpdateView loads the user's saved option into the toggles. Slider moves apply volume
 * immediately. Closing runs UpdateOption, which sends, saves and stores the settings only when
 * something differs from the loaded option. The bInteractible flag gates every handler, and it is
 * cleared while a close or a download confirmation is in progress.
 */
using App;
using App.Model;
using App.Service;
using App.Util;
using System.Collections;
using UI;
using UI.Module.Common;
using UI.Module.Common.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Common
{
	public class OptionPopup : PopupBase
	{
		protected OptionService service;
		/// <summary>
		/// Holds the last loaded or sent settings, which IsChanged uses as the baseline.
		/// </summary>
		private App.Model.Option option = new App.Model.Option();

		[SerializeField]
		private SliderButtonLR sliderButtonLRBGM;
		[SerializeField]
		private SliderButtonLR sliderButtonLRSE;

		[SerializeField]
		private Button buttonPush01;
		[SerializeField]
		private Button buttonPush02;
		[SerializeField]
		private Button buttonPush03;
		[SerializeField]
		private Button buttonPush04;
		[SerializeField]
		private Sprite spritePushOn;
		[SerializeField]
		private Sprite spritePushOff;
		private PushButton pushButton01;
		private PushButton pushButton02;
		private PushButton pushButton03;
		private PushButton pushButton04;

		private bool bInteractible = false;
		private ConfirmPopup downloadPopup;

		public override void Initialize()
		{
			base.Initialize();
			service = new OptionService();
			// Volumes are stored as fractions and shown as 0–100. For example, a BGMVolume of 0.75
			// starts the slider at 75.
			sliderButtonLRBGM.Init(Singleton<App.SoundManager>.Instance.BGMVolume * 100f, 100f, OnSlideBGM);
			sliderButtonLRSE.Init(Singleton<App.SoundManager>.Instance.SEVolume * 100f, 100f, OnSlideSE);
			pushButton01 = new PushButton(buttonPush01, spritePushOff, spritePushOn);
			pushButton02 = new PushButton(buttonPush02, spritePushOff, spritePushOn);
			pushButton03 = new PushButton(buttonPush03, spritePushOff, spritePushOn);
			pushButton04 = new PushButton(buttonPush04, spritePushOff, spritePushOn);
		}

		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);
			GetOption();
		}

		protected void GetOption()
		{
			// Re-enables input each time the view is refreshed.
			SetInteractible(true);
			option = UserData.OwnUser.option ?? new App.Model.Option();
			if (option != null)
			{
				pushButton01.SetPushButton(option.push_system != 0);
				pushButton02.SetPushButton(option.push_ap != 0);
				pushButton03.SetPushButton(option.push_patrol != 0);
				pushButton04.SetPushButton(option.push_guild_rival_pop != 0);
			}
		}

		/// <summary>
		/// Builds a new Option from the toggle states and the integer slider readouts. For example,
		/// toggles on/off/on/on with readouts 40 and 100 give push flags 1,0,1,1, bgm 40 and se
		/// 100. If nothing changed, it stops before any request or save.
		/// </summary>
		protected IEnumerator UpdateOption()
		{
			App.Model.Option newOption = new App.Model.Option();

			newOption.push_system = pushButton01.bPush ? 1 : 0;
			newOption.push_ap = pushButton02.bPush ? 1 : 0;
			newOption.push_patrol = pushButton03.bPush ? 1 : 0;
			newOption.push_guild_rival_pop = pushButton04.bPush ? 1 : 0;
			newOption.bgm = sliderButtonLRBGM.GetTextNum();
			newOption.se = sliderButtonLRSE.GetTextNum();
			if (!IsChanged(option, newOption))
			{
				yield break;
			}

			option = newOption;
			// Waits for the server update before applying local side effects.
			yield return StartCoroutine(service.RequestUpdate(option));

			// GBプラットフォームへプッシュの許諾を渡す
			string tagValue = pushButton01.bPush ? "1" : "0";
			// Only the first toggle feeds the Permit tag, as "1" or "0".
			Singleton<GrowthbeatManager>.Instance.SetTag("Permit", tagValue);

			// Turning a toggle off also cancels local notifications of that kind that are already
			// scheduled.
			if (option.push_ap == 0)
			{
				Singleton<LocalNotificationManager>.Instance.CancelRecoverAp();
			}
			if (option.push_patrol == 0)
			{
				Singleton<LocalNotificationManager>.Instance.CancelFinishPatrolAll();
			}

			// Volumes are saved as fractions. For example, 40 / 100 = 0.4. PlayerPrefs is then
			// flushed to disk.
			Singleton<App.SoundManager>.Instance.SaveBGMVolume(sliderButtonLRBGM.GetSliderValue() / sliderButtonLRBGM.GetSliderMaxValue());
			Singleton<App.SoundManager>.Instance.SaveSEVolume(sliderButtonLRSE.GetSliderValue() / sliderButtonLRSE.GetSliderMaxValue());
			PlayerPrefs.Flush();

			UserData.OwnUser.option = option;
		}

		private void OnSlideBGM(float value)
		{
			if (!bInteractible)
			{
				return;
			}

			// Converts the slider value to a fraction and applies it live. For example, 25 / 100 =
			// 0.25. Calling OnSlide afterwards keeps the readout and step buttons in sync.
			float volume = value / sliderButtonLRBGM.GetSliderMaxValue();
			Singleton<App.SoundManager>.Instance.SetBGMVolume(volume);

			sliderButtonLRBGM.OnSlide(value);
		}

		private void OnSlideSE(float value)
		{
			if (!bInteractible)
			{
				return;
			}

			float volume = value / sliderButtonLRSE.GetSliderMaxValue();
			Singleton<App.SoundManager>.Instance.SetSEVolume(volume);

			sliderButtonLRSE.OnSlide(value);
		}

		public void OnClickDefaultButton()
		{
			if (!bInteractible)
			{
				return;
			}

			// Setting the slider values raises onValueChanged, so OnSlideBGM and OnSlideSE apply
			// the default volume and update the readouts.
			sliderButtonLRBGM.SetSliderValue(Singleton<App.SoundManager>.Instance.DefaultVolume * 100f);
			sliderButtonLRSE.SetSliderValue(Singleton<App.SoundManager>.Instance.DefaultVolume * 100f);
		}

		public void OnClickDownloadButton()
		{
			if (!bInteractible)
			{
				return;
			}

			// The confirm popup is created once and reused, and it is destroyed in OnDestroy.
			if (downloadPopup == null)
			{
				downloadPopup = ModuleFactory.CreateModule<ConfirmPopup>();
			}

			// Input is disabled until the user answers, so repeated taps do nothing.
			SetInteractible(false);
			StartCoroutine(ShowAndWaitDownloadSizeConfirmPopup());
		}

		protected IEnumerator ShowAndWaitDownloadSizeConfirmPopup()
		{
			string size = string.Empty;
			// Waits for the size lookup. An empty result selects the message that has no size in
			// it.
			yield return StartCoroutine(AssetBundleManager.GetAssetBundleSize(r => { size = r; }));

			if (!size.Equals(string.Empty))
			{
				var data = new Hashtable();
				data.Add(ConfirmPopup.keys.Type, ConfirmPopup.ButtonType.YesNo);
				data.Add(ConfirmPopup.keys.Yes, Singleton<LocaleTextManager>.Instance.GetText("YES"));
				data.Add(ConfirmPopup.keys.No, Singleton<LocaleTextManager>.Instance.GetText("NO"));
				data.Add(ConfirmPopup.keys.CloseDisp, false);
				data.Add(ConfirmPopup.keys.Note, string.Format(Singleton<LocaleTextManager>.Instance.GetText("DOWNLOAD_POPUP_MESSAGE_WITH_SIZE"), size));
				data.Add(ConfirmPopup.keys.NoteFontSize, 28);
				Singleton<SceneManager>.Instance.AddPopup(downloadPopup, Singleton<LocaleTextManager>.Instance.GetText("DOWNLOAD_POPUP_TITLE"), OnClickDownloadOK, data);
			}
			else
			{
				var data = new Hashtable();
				data.Add(ConfirmPopup.keys.Type, ConfirmPopup.ButtonType.YesNo);
				data.Add(ConfirmPopup.keys.Yes, Singleton<LocaleTextManager>.Instance.GetText("YES"));
				data.Add(ConfirmPopup.keys.No, Singleton<LocaleTextManager>.Instance.GetText("NO"));
				data.Add(ConfirmPopup.keys.CloseDisp, false);
				data.Add(ConfirmPopup.keys.Note, Singleton<LocaleTextManager>.Instance.GetText("DOWNLOAD_POPUP_MESSAGE"));
				data.Add(ConfirmPopup.keys.NoteFontSize, 28);
				Singleton<SceneManager>.Instance.AddPopup(downloadPopup, Singleton<LocaleTextManager>.Instance.GetText("DOWNLOAD_POPUP_TITLE"), OnClickDownloadOK, data);
			}
		}

		/// <summary>
		/// Yes calls the base close directly, which skips UpdateOption, and then switches to the
		/// LoadAll scene. No re-enables input.
		/// </summary>
		private void OnClickDownloadOK(PopupBase popup)
		{
			if (downloadPopup.IsYes())
			{
				base.OnClickClose();
				Singleton<SceneManager>.Instance.NextScene(SceneLabel.LoadAll);
			}
			else
			{
				SetInteractible(true);
			}
		}

		/// <summary>
		/// Indices 1 to 4 toggle the matching button, and any other index is ignored.
		/// </summary>
		public void OnClickPushButton(int index)
		{
			if (!bInteractible)
			{
				return;
			}

			switch (index)
			{
				case 1:
					pushButton01.SetPushButton(!pushButton01.bPush);
					break;
				case 2:
					pushButton02.SetPushButton(!pushButton02.bPush);
					break;
				case 3:
					pushButton03.SetPushButton(!pushButton03.bPush);
					break;
				case 4:
					pushButton04.SetPushButton(!pushButton04.bPush);
					break;
			}
		}

		public void OnClickPushDefaultButton()
		{
			if (!bInteractible)
			{
				return;
			}

			pushButton01.SetPushButton(true);
			pushButton02.SetPushButton(true);
			pushButton03.SetPushButton(true);
			pushButton04.SetPushButton(true);
		}

		public override void OnClickClose()
		{
			if (!bInteractible)
			{
				return;
			}

			StartCoroutine(CloseCoroutine());
		}

		/// <summary>
		/// Disables input first so that a second close tap returns early. The popup only closes
		/// after the option update, including the server request, has finished.
		/// </summary>
		private IEnumerator CloseCoroutine()
		{
			SetInteractible(false);
			yield return StartCoroutine(UpdateOption());
			base.OnClickClose();
		}

		private void SetInteractible(bool bInteractible)
		{
			this.bInteractible = bInteractible;

			sliderButtonLRBGM.SetInteractible(bInteractible);
			sliderButtonLRSE.SetInteractible(bInteractible);
		}

		protected override void OnDestroy()
		{
			if (downloadPopup != null)
			{
				GameObject.Destroy(downloadPopup.gameObject);
			}
			downloadPopup = null;

			base.OnDestroy();
		}

		/// <summary>
		/// Compares all six fields, so a change to any push flag or volume readout counts as a
		/// change.
		/// </summary>
		private bool IsChanged(App.Model.Option oldOption, App.Model.Option newOption)
		{
			return newOption.push_system != oldOption.push_system ||
				newOption.push_ap != oldOption.push_ap ||
				newOption.push_patrol != oldOption.push_patrol ||
				newOption.push_guild_rival_pop != oldOption.push_guild_rival_pop ||
				newOption.bgm != oldOption.bgm ||
				newOption.se != oldOption.se;
		}
	}

	/// <summary>
	/// Pairs a button with an on/off flag and swaps its sprite to match. The flag starts false, and
	/// the sprite is left unchanged until SetPushButton is called.
	/// </summary>
	public class PushButton
	{
		public bool bPush { get; protected set; }
		public Button button { get; protected set; }

		private Sprite spritePushOn;
		private Sprite spritePushOff;

		public PushButton(Button button, Sprite pushOff, Sprite pushOn)
		{
			bPush = false;
			this.button = button;
			this.spritePushOff = pushOff;
			this.spritePushOn = pushOn;
		}

		public void SetPushButton(bool bPush)
		{
			this.bPush = bPush;
			if (bPush)
			{
				button.image.sprite = spritePushOn;
			}
			else
			{
				button.image.sprite = spritePushOff;
			}
		}
	}
}
