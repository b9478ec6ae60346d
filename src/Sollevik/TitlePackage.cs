/*
 * Runs the title screen. On creation it runs the first initialization stage, checks the configured
 * app close date and any pending reset token, then runs the second stage. It then restores or
 * discards a saved battle and enables tapping. A tap goes through terms acceptance, then a
 * download-size confirmation for the next scene's bundle and audio lists, then the scene change.
 * Side buttons open options, contact, cache clear and data inheritance flows. The shared
 * isProcessing and isBattleResume flags, read through IsEnableTap, block input while a flow is
 * running. Popups are created lazily, cached in fields and destroyed in OnFinish.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using UI.Module.Inherit;
using UI.Module.Title;
using UI.Module.Common;
using UI.Module.Common.Popup;
using UI.Module.WebView;
using BattleScene.Logic;
using App;
using App.Core;
using static App.Data;
using App.Service;
using App.Util;
using Resource;

namespace Sollevik
{
	/// <summary>
	/// Scene package for the title; it overrides the lifecycle hooks OnCreate, PlayBGM, OnFinish
	/// and OnFinishInAnimation, and the remaining public handlers are entry points for the screen's
	/// buttons.
	/// </summary>
	public class TitlePackage : PackageBase
	{
		[SerializeField]
		protected Text uidText;

		[SerializeField]
		protected Text versionText;

		[SerializeField]
		protected TitleAnimation TitleAnimation;

		[SerializeField]
		protected GameObject buttons;

		[SerializeField]
		protected GameObject optionButtonObj;

		[SerializeField]
		protected Button touchScreenButton;

		/// <summary>
		/// Cached popup instances are created on first use by ModuleFactory and reused on later
		/// opens; OnFinish destroys the gameObject of each one that is set.
		/// </summary>
		private InheritSubmitPopup inheritSubmitPopup;

		private InheritSubmitCompletePopup inheritSubmitCompletePopup;

		private ResetTokenPopup resetTokenPopup;

		private ErrorPopup errorPopup;

		private ConfirmPopup cacheClearConfirmPopup;

		private ConfirmPopup cacheClearCompPopup;

		private ConfirmPopup battleResumeConfirmPopup;

		private OptionPopup optionPopup;

		private TermConfirmPopup termConfirmPopup;

		private ConfirmPopup downloadSizeConfirmPopup;

		private ConfirmPopup otherSiteConfirmPopup;

		/// <summary>
		/// Set true at the start of the tap, cache clear and inheritance flows and cleared on each
		/// of their exit paths; while true, IsEnableTap returns false and button handlers do
		/// nothing.
		/// </summary>
		private bool isProcessing;

		/// <summary>
		/// True only after the player accepts resuming a saved battle; it also makes IsEnableTap
		/// false, so manual taps are ignored while OnAnyTapRoutine runs on its own.
		/// </summary>
		protected bool isBattleResume;

		/// <summary>
		/// Scene entered after the tap flow; OnCreateAction switches it to Tutorial or
		/// BattlePreload, and a successful inheritance sets it back to MyPage.
		/// </summary>
		protected SceneLabel nextScene = SceneLabel.MyPage;

		public override IEnumerator OnCreate()
		{
			// The screen is locked and the side buttons are hidden until OnCreateAction or
			// SetTapEnablbe enables input again.
			touchScreenButton.interactable = false;
			SoundManager.Instance.PlayBGM(BgmId.Title, false);
			TitleAnimation.PlayLogoAnimation();
			buttons.SetActive(false);
			isBattleResume = false;
			isProcessing = false;
			SceneManager.Instance.RemoveNavigationCanvas();
			SceneManager.Instance.SetOverlayCollider(false);
			uidText.text = string.Empty;
			versionText.text = string.Empty;
			ShowAppVersion();
			// On an initialization error the coroutine stops here and leaves the screen locked,
			// because nothing below runs.
			yield return StartCoroutine(GameManager.Instance.InitializeSequenceFirst());
			if (GameManager.Instance.IsInitializeError)
			{
				yield break;
			}
			// The close date defaults to an empty string, which means no close date. Once the
			// current time is no longer before it, the reset token popup is skipped and
			// OnCreateAction returns early in its closed mode. OnCreateAction and OnTapScreen
			// repeat the same test.
			string appCloseDate = Constant.GetStringValue("app_close_dt", string.Empty);
			if (!string.IsNullOrEmpty(appCloseDate) && !AppTime.IsBefore(appCloseDate.ToDateTime()))
			{
				yield return StartCoroutine(OnCreateAction());
				yield break;
			}
			// The popup's close handler continues with either ResetToken or OnCreateAction, so
			// this coroutine ends here instead of calling OnCreateAction itself.
			if (InitializeSequence.Instance.HasResetToken)
			{
				ShowResetTokenPopup();
				yield break;
			}
			yield return StartCoroutine(OnCreateAction());
		}

		/// <summary>
		/// Second half of startup, reached from OnCreate, the reset token popup, ResetToken, its
		/// error popup and ReloadGameSession. It runs the second initialization stage, shows the
		/// UID, and handles closed mode. It then loads the asset bundle master, resolves any saved
		/// battle, and finally either enables tapping or starts the tap flow on its own.
		/// </summary>
		private IEnumerator OnCreateAction()
		{
			TimeReportManager.Instance.Record("TitleCreate", "Title", null);
			yield return StartCoroutine(GameManager.Instance.InitializeSequenceSecond());
			if (GameManager.Instance.IsInitializeError)
			{
				yield break;
			}
			// A zero owner uid is handled as having no user here and in ShowUserDataRoutine, so
			// the UID label stays empty.
			if (Cert.OwnerUid != 0L)
			{
				uidText.text = string.Format(LocaleTextManager.Instance.GetText("TITLE_UID"), UserData.OwnUser.disp_uid);
				uidText.gameObject.SetActive(true);
			}
			string appCloseDate = Constant.GetStringValue("app_close_dt", string.Empty);
			// In closed mode only the touch prompt becomes active: the side buttons stay hidden,
			// no banner is built, and a tap leads to ShowUserDataRoutine instead of a scene
			// change.
			if (!string.IsNullOrEmpty(appCloseDate) && !AppTime.IsBefore(appCloseDate.ToDateTime()))
			{
				TitleAnimation.ShowTouchScreen();
				touchScreenButton.interactable = true;
				yield break;
			}
			// The bundle master is loaded before tapping is enabled, so it is in place before any
			// tap reaches GetAssetBundleSize in OnAnyTapRoutine.
			yield return StartCoroutine(AssetBundleManager.LoadAssetBundleMaster(false));
			TimeReportManager.Instance.Record("BattleSaveCheck", "Title", null);
			BattleSaveDataController saveData = BattleSaveDataController.Instance;
			// During the tutorial a save with a valid battle token is kept and any other save is
			// cleared, with no resume prompt. The next scene is Tutorial whether or not a save
			// exists.
			if (TutorialManager.Instance.IsInTutorial)
			{
				if (saveData.ValidateSaveFile())
				{
					yield return saveData.ValidateBattleToken();
					if (!saveData.HasValidatedBattleToken)
					{
						saveData.Clear();
					}
				}
				nextScene = SceneLabel.Tutorial;
			}
			else if (saveData.ValidateSaveFile())
			{
				yield return saveData.ValidateBattleToken();
				if (saveData.HasValidatedBattleToken)
				{
					yield return StartCoroutine(ShowBattleResumeConfirmPopup());
					// The popup field is set at this point because ShowBattleResumeConfirmPopup
					// has just created or reused it.
					if (battleResumeConfirmPopup.IsYes())
					{
						isBattleResume = true;
						nextScene = SceneLabel.BattlePreload;
					}
					else
					{
						saveData.Clear();
					}
				}
				else
				{
					saveData.Clear();
				}
			}
			// Closes the two timing records opened with Record earlier in this coroutine.
			TimeReportManager.Instance.Finish("BattleSaveCheck");
			TimeReportManager.Instance.Finish("TitleCreate");
			if (isBattleResume)
			{
				// A resumed battle skips the tap prompt entirely and starts the tap flow at once.
				StartCoroutine(OnAnyTapRoutine());
			}
			else
			{
				SetTapEnablbe();
			}
		}

		/// <summary>
		/// Makes the title interactive: the touch prompt, the touch button and the side buttons are
		/// enabled. The option button stays hidden until the terms are accepted. Each call also
		/// creates a new banner module whose tap opens the other-site confirmation with isAction
		/// true, so its link is handled as a CustomAction.
		/// </summary>
		protected void SetTapEnablbe()
		{
			TitleAnimation.ShowTouchScreen();
			touchScreenButton.interactable = true;
			buttons.SetActive(true);
			if (!UserData.OwnUser.term_accepted)
			{
				optionButtonObj.SetActive(false);
			}
			TitleBannerModule titleBannerModule = ModuleFactory.CreateModule<TitleBannerModule>();
			titleBannerModule.SetOnTapCallback(delegate(string r)
			{
				StartCoroutine(ShowAndWaitOtherSiteConfirmPopup(r, true));
			});
			ObjectUtil.AddChild(base.gameObject, titleBannerModule.gameObject);
			titleBannerModule.Show();
		}

		/// <summary>
		/// Handler for the touch button. In closed mode it hides the side buttons, destroys the
		/// banner if one exists and shows the closing webview; otherwise it runs the normal tap
		/// flow.
		/// </summary>
		public void OnTapScreen()
		{
			if (!IsEnableTap())
			{
				return;
			}
			string appCloseDate = Constant.GetStringValue("app_close_dt", string.Empty);
			if (!string.IsNullOrEmpty(appCloseDate) && !AppTime.IsBefore(appCloseDate.ToDateTime()))
			{
				buttons.SetActive(false);
				TitleBannerModule titleBannerModule = UnityEngine.Object.FindObjectOfType<TitleBannerModule>();
				if (titleBannerModule != null)
				{
					titleBannerModule.Destroy();
				}
				StartCoroutine(ShowUserDataRoutine());
			}
			else
			{
				StartCoroutine(OnAnyTapRoutine());
			}
		}

		/// <summary>
		/// Overridden with an empty body; the title BGM is started directly in OnCreate instead.
		/// </summary>
		public override void PlayBGM(SceneTable.SceneData data)
		{
		}

		/// <summary>
		/// Builds the version label from DispAppVer plus a suffix for the build level. For example,
		/// a Staging build gives the version followed by " - stg". Levels not listed in the switch
		/// get no suffix.
		/// </summary>
		private void ShowAppVersion()
		{
			string text = Versions.DispAppVer;
			AppConfig appConfig = AppConfig.Load();
			switch (appConfig.buildLevel)
			{
			case ConfigLevel.Develop:
				text += " - dev";
				break;
			case ConfigLevel.Feature:
				text += " - fet";
				break;
			case ConfigLevel.Staging:
				text += " - stg";
				break;
			case ConfigLevel.StagingProRs:
				text += " - stgprors";
				break;
			}
			versionText.text = text;
		}

		/// <summary>
		/// Main tap flow: terms acceptance, the third initialization stage for a resume, a download
		/// size check for the target scene's assets, and then the scene change. isProcessing stays
		/// true for the whole run.
		/// </summary>
		private IEnumerator OnAnyTapRoutine()
		{
			isProcessing = true;
			SoundManager.Instance.PlaySE(SeId.Sortie);
			// The terms popup runs first; if acceptance failed on the server, the routine stops
			// here and isProcessing is released.
			if (!UserData.OwnUser.term_accepted)
			{
				yield return StartCoroutine(ShowAndWaitTermConfirmPopup());
				if (!UserData.OwnUser.term_accepted)
				{
					Debug.LogError("term not accepted");
					isProcessing = false;
					yield break;
				}
			}
			// The third initialization stage runs only on the resume path; a normal tap goes
			// straight to the asset size check.
			if (isBattleResume)
			{
				yield return StartCoroutine(GameManager.Instance.InitializeSequenceThird());
			}
			// size stays empty unless GetAssetBundleSize reports a non-empty value through its
			// callback. An empty size means no confirmation popup is shown.
			string size = string.Empty;
			List<string> assetBundleList = new List<string>();
			List<string> adxAssetList = new List<string>();
			// Only MyPage and Tutorial have asset lists. For BattlePreload both lists stay empty
			// and are passed to the size query as they are.
			if (nextScene == SceneLabel.MyPage)
			{
				assetBundleList.Add("public/basic/ss/main");
				assetBundleList.Add("public/basic/images/global");
				assetBundleList.Add("public/basic/images/questselect");
				assetBundleList.Add("public/basic/images/serieslogo");
				assetBundleList.Add("public/basic/effect/riderappeareffect");
				assetBundleList.Add("public/basic/images/menubackground");
				adxAssetList.Add("SE.zip");
				adxAssetList.Add("BGM_Game.zip");
				adxAssetList.Add("loginBonus_item.zip");
				adxAssetList.Add("loginBonus_re1.zip");
			}
			else if (nextScene == SceneLabel.Tutorial)
			{
				assetBundleList.Add("public/basic/images/serieslogo");
				assetBundleList.Add("public/basic/images/global");
				assetBundleList.Add("private/adv/background/adv_b001");
				assetBundleList.Add("private/adv/background/adv_b029");
				assetBundleList.Add("public/basic/ss/adventure");
				assetBundleList.Add("private/adv/object/adv_o015");
				assetBundleList.Add("private/adv/object/adv_o014");
				assetBundleList.Add("private/adv/character/adv_c010_1_r");
				assetBundleList.Add("private/adv/character/adv_c001_1_l");
				assetBundleList.Add("private/adv/character/adv_c001_5_r");
				assetBundleList.Add("private/adv/character/adv_c001_3_l");
				assetBundleList.Add("private/adv/character/adv_c001_6");
				assetBundleList.Add("public/add/effect/effectobject");
				assetBundleList.Add("private/carrier/rid_carrier");
				assetBundleList.Add("public/basic/ss/main");
				assetBundleList.Add("public/basic/ss/card");
				assetBundleList.Add("public/basic/ss/ui2");
				assetBundleList.Add("public/add/effect/effectprefab/common_x_largeexplosion_00");
				assetBundleList.Add("public/add/effect/materials");
				assetBundleList.Add("public/add/effect/mesh");
				assetBundleList.Add("public/add/effect/shaders");
				assetBundleList.Add("public/add/effect/textures");
				assetBundleList.Add("public/add/effect/effectprefab/common_x_middleexplosionmat_00");
				assetBundleList.Add("public/add/effect/effectprefab/grd_x_plane_00");
				assetBundleList.Add("public/add/effect/effectprefab/container_gray");
				assetBundleList.Add("public/add/effect/effectprefab/container_brown");
				assetBundleList.Add("public/add/effect/effectprefab/container_white");
				assetBundleList.Add("public/add/effect/effectprefab/container_gold");
				assetBundleList.Add("public/add/effect/effectprefab/container_rainbow");
				assetBundleList.Add("public/basic/effect/spcutin");
				assetBundleList.Add("public/basic/effect/spcutin_combo");
				assetBundleList.Add("public/basic/effect/secondaryskill");
				assetBundleList.Add("public/basic/effect/rivalcutin");
				assetBundleList.Add("public/basic/effect/base_destruction");
				assetBundleList.Add("public/basic/effect/base_recovery");
				assetBundleList.Add("public/basic/effect/riderappear");
				assetBundleList.Add("public/basic/effect/riderappeareffect");
				assetBundleList.Add("public/basic/effect/riderappearguest");
				assetBundleList.Add("public/basic/effect/enemyappear");
				assetBundleList.Add("public/basic/effect/background");
				assetBundleList.Add("public/basic/effect/e_supportcard");
				assetBundleList.Add("public/basic/effect/status_poison");
				assetBundleList.Add("public/basic/effect/extraaction");
				assetBundleList.Add("public/add/effect/animationclips");
				assetBundleList.Add("public/add/images/ss");
				assetBundleList.Add("private/character/101010313010");
				assetBundleList.Add("private/character/123010143010");
				assetBundleList.Add("public/basic/motion/rider/rid_dcd_0101");
				assetBundleList.Add("public/basic/motion/rider/rid_dcd_0112");
				assetBundleList.Add("private/character/116020132010");
				assetBundleList.Add("public/basic/motion/rider/rid_ryu_0201");
				assetBundleList.Add("private/character/124070132010");
				assetBundleList.Add("public/basic/motion/rider/rid_kmw_0701");
				assetBundleList.Add("private/character/127040111010");
				assetBundleList.Add("public/basic/motion/rider/rid_wiz_0401");
				assetBundleList.Add("private/character/127050131010");
				assetBundleList.Add("public/basic/motion/rider/rid_wiz_0501");
				assetBundleList.Add("private/character/127030141010");
				assetBundleList.Add("public/basic/motion/rider/rid_wiz_0301");
				assetBundleList.Add("private/character/301050110010");
				assetBundleList.Add("public/basic/motion/enemy/common");
				assetBundleList.Add("public/basic/motion/enemy/en1_km1_0501");
				assetBundleList.Add("private/character/301050130010");
				assetBundleList.Add("private/character/301050140010");
				assetBundleList.Add("public/add/effect/effectprefab/act_l_commonattack08_00");
				assetBundleList.Add("public/add/effect/effectprefab/hit_x_impact_00");
				assetBundleList.Add("public/add/effect/effectprefab/grd_x_normal_00");
				assetBundleList.Add("public/add/effect/effectprefab/act_l_commonattack06_00");
				assetBundleList.Add("public/add/effect/effectprefab/act_r_commonattack07_00");
				assetBundleList.Add("public/add/effect/effectprefab/common_smallsmoke_00");
				assetBundleList.Add("public/add/effect/effectprefab/common_upline_00");
				assetBundleList.Add("public/add/effect/effectprefab/common_concentration_11");
				assetBundleList.Add("public/add/effect/effectprefab/common_x_largeexplosionmat_00");
				assetBundleList.Add("public/add/effect/effectprefab/act_x_gunattack01_00");
				assetBundleList.Add("public/add/effect/effectprefab/hit_x_penetration_00");
				assetBundleList.Add("public/add/effect/effectprefab/act_x_dcd0101spattack01_00");
				assetBundleList.Add("public/add/effect/effectprefab/act_r_swordattack01_00");
				assetBundleList.Add("public/add/effect/effectprefab/hit_x_impactslash_00");
				assetBundleList.Add("public/add/effect/effectprefab/act_r_spearattack01_00");
				assetBundleList.Add("public/add/effect/effectprefab/act_l_commonattack04_00");
				assetBundleList.Add("public/add/effect/effectprefab/act_r_commonattack10_00");
				assetBundleList.Add("public/add/effect/effectprefab/act_r_commonattack03_00");
				assetBundleList.Add("public/add/effect/effectprefab/hit_r_crow_00");
				assetBundleList.Add("public/add/effect/effectprefab/hit_x_arrow_00");
				assetBundleList.Add("public/basic/effect/status_life_heal");
				assetBundleList.Add("public/basic/effect/status_stun");
				assetBundleList.Add("private/background/rid_bg01");
				assetBundleList.Add("private/character/409030130010");
				assetBundleList.Add("public/basic/motion/enemy/en2_br1_0301");
				assetBundleList.Add("public/add/effect/effectprefab/act_l_commonattack03_00");
				assetBundleList.Add("public/add/effect/effectprefab/hit_l_crow_00");
				assetBundleList.Add("public/add/effect/effectprefab/act_r_commonattack06_00");
				assetBundleList.Add("private/adv/background/adv_b016");
				assetBundleList.Add("private/adv/object/adv_o016");
				assetBundleList.Add("private/adv/character/adv_c001_5_l");
				assetBundleList.Add("private/adv/character/adv_c003_1_r");
				assetBundleList.Add("private/adv/character/adv_c003_4_r");
				assetBundleList.Add("private/adv/character/adv_c001_4_l");
				assetBundleList.Add("private/adv/character/adv_c003_5_r");
				assetBundleList.Add("private/adv/character/adv_c001_2_l");
				assetBundleList.Add("private/adv/character/adv_c003_2_r");
				assetBundleList.Add("public/basic/images/questselect");
				assetBundleList.Add("public/basic/images/menubackground");
				assetBundleList.Add("public/basic/ss/gasha2");
				assetBundleList.Add("public/add/gashabanner/bg002");
				assetBundleList.Add("private/character/130010945010");
				assetBundleList.Add("public/basic/motion/rider/rid_gos_0109");
				assetBundleList.Add("private/character/124011135010");
				assetBundleList.Add("public/basic/motion/rider/rid_kmw_0111");
				assetBundleList.Add("private/character/109010114010");
				assetBundleList.Add("public/basic/motion/rider/rid_br1_0101");
				assetBundleList.Add("public/basic/ss/ridertop");
				adxAssetList.Add("BGM_Game.zip");
				adxAssetList.Add("SE.zip");
				adxAssetList.Add("BGM_ADV.zip");
				adxAssetList.Add("BGM_Battle.zip");
				adxAssetList.Add("SPA.zip");
				adxAssetList.Add("WP.zip");
				adxAssetList.Add("AP.zip");
				adxAssetList.Add("BGM1017.zip");
				adxAssetList.Add("BGM9997.zip");
				adxAssetList.Add("loginBonus_re1.zip");
				adxAssetList.Add("loginBonus_item.zip");
				adxAssetList.Add("Gasya_YuryouTanpatsu_MA.zip");
				adxAssetList.Add("j_10ren_rider_level3.zip");
				adxAssetList.Add("j_10ren_rider_level4.zip");
				adxAssetList.Add("j_10ren_rider_level5.zip");
				adxAssetList.Add("j_10ren_rider_level1-2.zip");
				adxAssetList.Add("card_normal.zip");
				adxAssetList.Add("card_special.zip");
				adxAssetList.Add("Gasya_Yuryou10ren.zip");
				adxAssetList.Add("kyouka_JNG.zip");
				adxAssetList.Add("kyouka_01.zip");
				adxAssetList.Add("kyouka_02.zip");
				adxAssetList.Add("kyouka_03.zip");
				adxAssetList.Add("kyouka_04.zip");
				adxAssetList.Add("kyouka_card.zip");
				adxAssetList.Add("j_kakusei_MA.zip");
				adxAssetList.Add("j_kakusei_MA_se1.zip");
				adxAssetList.Add("j_kakusei_MA_se2.zip");
				adxAssetList.Add("j_kakusei_MA_se3.zip");
			}
			yield return StartCoroutine(AssetBundleManager.GetAssetBundleSize(assetBundleList, adxAssetList, delegate(string r)
			{
				size = r;
			}));
			// If the player declines the download on the resume path, isBattleResume is cleared
			// and the tap UI is enabled. nextScene is left unchanged, so the next tap heads for
			// the same scene.
			if (!size.Equals(string.Empty))
			{
				yield return StartCoroutine(ShowAndWaitDownloadSizeConfirmPopup(size));
				if (!downloadSizeConfirmPopup.IsYes())
				{
					if (isBattleResume)
					{
						isBattleResume = false;
						SetTapEnablbe();
					}
					isProcessing = false;
					yield break;
				}
			}
			// Only the Tutorial transition gets arguments: a ShowProgress entry of "1". The other
			// scenes get null.
			Hashtable args = null;
			if (nextScene == SceneLabel.Tutorial)
			{
				args = new Hashtable
				{
					{
						"ShowProgress",
						"1"
					}
				};
			}
			SceneManager.Instance.NextScene(nextScene, true, UI.TransitionEffect.EffectType.None, args, true);
			// isProcessing is released right after the scene change is requested.
			isProcessing = false;
		}

		/// <summary>
		/// Closed-mode webview: users with a zero owner uid get the closeNotUser page, and all
		/// others get the close page. Both relative URLs use the Common view type.
		/// </summary>
		private IEnumerator ShowUserDataRoutine()
		{
			Hashtable data = new Hashtable();
			data.Add(WebViewModule.ParamKey.ViewType, WebViewModule.ViewType.Common);
			if (Cert.OwnerUid == 0L)
			{
				yield return StartCoroutine(SceneManager.Instance.ShowWebvewRoutineRelativeUrl("/webview/maintenance/closeNotUser", data, null));
			}
			else
			{
				yield return StartCoroutine(SceneManager.Instance.ShowWebvewRoutineRelativeUrl("/webview/maintenance/close", data, null));
			}
		}

		/// <summary>
		/// Waits for the terms popup to close, then sends the accept request however the popup was
		/// closed. term_accepted is set only on a non-null, non-error response, and OnAnyTapRoutine
		/// checks that flag afterwards.
		/// </summary>
		protected IEnumerator ShowAndWaitTermConfirmPopup()
		{
			termConfirmPopup = (ModuleFactory.CreateModule<TermConfirmPopup>());
			bool isTermClose = false;
			SceneManager.Instance.AddPopup(termConfirmPopup, null, delegate(PopupBase p)
			{
				isTermClose = true;
			}, null);
			yield return new WaitUntil(() => isTermClose);
			TermService service = new TermService();
			yield return StartCoroutine(service.RequestAccept());
			ResponseAccept response = service.ResponseAccept;
			if (response == null || response.IsError)
			{
				yield break;
			}
			UserData.OwnUser.term_accepted = true;
		}

		/// <summary>
		/// Yes/No popup with its close button hidden, so it ends only through a choice. The size
		/// string is formatted into the localized note, and callers read the choice from
		/// downloadSizeConfirmPopup.IsYes after the wait.
		/// </summary>
		protected IEnumerator ShowAndWaitDownloadSizeConfirmPopup(string size)
		{
			downloadSizeConfirmPopup = (ModuleFactory.CreateModule<ConfirmPopup>());
			bool isClose = false;
			Hashtable datas = new Hashtable();
			datas.Add(ConfirmPopup.keys.Size, new Vector2(802f, 472f));
			datas.Add(ConfirmPopup.keys.Type, ConfirmPopup.ButtonType.YesNo);
			datas.Add(ConfirmPopup.keys.Yes, LocaleTextManager.Instance.GetText("YES"));
			datas.Add(ConfirmPopup.keys.No, LocaleTextManager.Instance.GetText("NO"));
			datas.Add(ConfirmPopup.keys.CloseDisp, false);
			datas.Add(ConfirmPopup.keys.Note, string.Format(LocaleTextManager.Instance.GetText("DOWNLOAD_SIZE_CONFIRM"), size));
			datas.Add(ConfirmPopup.keys.NoteFontSize, 24);
			datas.Add(ConfirmPopup.keys.NoteAnchor, ConfirmPopup.NoteAnchor.Left);
			SceneManager.Instance.AddPopup(downloadSizeConfirmPopup, LocaleTextManager.Instance.GetText("CONFIRM"), delegate(PopupBase p)
			{
				isClose = true;
			}, CanvasLabel.Overlay, datas);
			yield return new WaitUntil(() => isClose);
		}

		/// <summary>
		/// OK-only popup shown before leaving for another destination. The link is followed only
		/// after OK with a non-empty link. With isAction false it opens through
		/// Application.OpenURL; with true it becomes a CustomAction, which transitions only if
		/// Create returns one. OnContactUs passes false, and the banner passes true.
		/// </summary>
		protected IEnumerator ShowAndWaitOtherSiteConfirmPopup(string link, bool isAction = false)
		{
			otherSiteConfirmPopup = (ModuleFactory.CreateModule<ConfirmPopup>());
			bool isClose = false;
			Hashtable datas = new Hashtable();
			datas.Add(ConfirmPopup.keys.Size, new Vector2(802f, 472f));
			datas.Add(ConfirmPopup.keys.Type, ConfirmPopup.ButtonType.OK);
			datas.Add(ConfirmPopup.keys.OK, LocaleTextManager.Instance.GetText("OK"));
			datas.Add(ConfirmPopup.keys.Note, LocaleTextManager.Instance.GetText("OTHER_SITE_CONFIRM"));
			datas.Add(ConfirmPopup.keys.NoteFontSize, 32);
			SceneManager.Instance.AddPopup(otherSiteConfirmPopup, LocaleTextManager.Instance.GetText("CONFIRM"), delegate(PopupBase p)
			{
				isClose = true;
			}, CanvasLabel.Overlay, datas);
			yield return new WaitUntil(() => isClose);
			if (otherSiteConfirmPopup.IsOk() && !string.IsNullOrEmpty(link))
			{
				if (!isAction)
				{
					Application.OpenURL(link);
				}
				else
				{
					CustomAction customAction = CustomAction.Create(link);
					if (customAction != null)
					{
						customAction.Transition();
					}
				}
			}
		}

		/// <summary>
		/// Input is accepted only when no flow is running, no scene change is in progress and no
		/// battle resume is pending.
		/// </summary>
		public bool IsEnableTap()
		{
			return !isProcessing && !SceneManager.Instance.IsSceneChanging && !isBattleResume;
		}

		public void OnContactUs()
		{
			if (IsEnableTap())
			{
				SoundManager.Instance.PlaySE(SeId.OkOrSkip);
				StartCoroutine(ShowAndWaitOtherSiteConfirmPopup(Constant.GetCSUrl(), false));
			}
		}

		/// <summary>
		/// isProcessing is raised here rather than in the popup. It is released either by
		/// ClearCacheAction finishing or by a non-Yes close in ClearConfirmPopupClose.
		/// </summary>
		public void OnCacheClear()
		{
			if (IsEnableTap())
			{
				isProcessing = true;
				SoundManager.Instance.PlaySE(SeId.OkOrSkip);
				ShowClearConfirmPopup();
			}
		}

		/// <summary>
		/// The options popup is created once and re-added on each press; the title text is empty
		/// and there is no close callback.
		/// </summary>
		public void OnOpenOption()
		{
			if (IsEnableTap())
			{
				SoundManager.Instance.PlaySE(SeId.OkOrSkip);
				if (optionPopup == null)
				{
					optionPopup = (ModuleFactory.CreateModule<OptionPopup>());
				}
				SceneManager.Instance.AddPopup(optionPopup, string.Empty, null, null);
			}
		}

		public override void OnFinish()
		{
			base.OnFinish();
			if (inheritSubmitPopup != null)
			{
				UnityEngine.Object.Destroy(inheritSubmitPopup.gameObject);
			}
			if (inheritSubmitCompletePopup != null)
			{
				UnityEngine.Object.Destroy(inheritSubmitCompletePopup.gameObject);
			}
			if (resetTokenPopup != null)
			{
				UnityEngine.Object.Destroy(resetTokenPopup.gameObject);
			}
			if (errorPopup != null)
			{
				UnityEngine.Object.Destroy(errorPopup.gameObject);
			}
			if (battleResumeConfirmPopup != null)
			{
				UnityEngine.Object.Destroy(battleResumeConfirmPopup.gameObject);
			}
			if (optionPopup != null)
			{
				UnityEngine.Object.Destroy(optionPopup.gameObject);
			}
			if (termConfirmPopup != null)
			{
				UnityEngine.Object.Destroy(termConfirmPopup.gameObject);
			}
			if (downloadSizeConfirmPopup != null)
			{
				UnityEngine.Object.Destroy(downloadSizeConfirmPopup.gameObject);
			}
			if (otherSiteConfirmPopup != null)
			{
				UnityEngine.Object.Destroy(otherSiteConfirmPopup.gameObject);
			}
		}

		/// <summary>
		/// The callback is reassigned on every open. The popup calls OnDataInheritProcess with the
		/// entered code and password, which starts InheritSubmitProcess.
		/// </summary>
		public void OnClickDataInheritButton()
		{
			if (IsEnableTap())
			{
				SoundManager.Instance.PlaySE(SeId.OkOrSkip);
				if (inheritSubmitPopup == null)
				{
					inheritSubmitPopup = (ModuleFactory.CreateModule<InheritSubmitPopup>());
				}
				inheritSubmitPopup.OnDataInheritProcess = OnDataInheritProcess;
				SceneManager.Instance.AddPopup(inheritSubmitPopup, string.Empty, null, null);
			}
		}

		private void OnDataInheritProcess(string code, string password)
		{
			StartCoroutine(InheritSubmitProcess(code, password));
		}

		/// <summary>
		/// Authorizes with a transfer code and password. A callback-reported error shows an error
		/// popup. A session for the current guid only shows the completion popup. A session for a
		/// different guid requests the inheritance, wipes local state and reloads the session.
		/// </summary>
		private IEnumerator InheritSubmitProcess(string code, string password)
		{
			isProcessing = true;
			bool isFinished = false;
			Session resultSession = null;
			Error error = null;
			IAuthorizationService authService = Service.GetService<IAuthorizationService>();
			// The three callbacks are success, a second callback that only finishes, and error;
			// the second callback leaves both resultSession and error null, so the flow just
			// releases isProcessing at the end.
			authService.AuthorizeWithCode(code, password, true, "ja", delegate(Session session)
			{
				resultSession = session;
				isFinished = true;
			}, delegate
			{
				isFinished = true;
			}, delegate(Error err)
			{
				error = err;
				isFinished = true;
			});
			// Polls once per frame until any of the three callbacks sets isFinished.
			while (!isFinished)
			{
				yield return null;
			}
			if (error != null)
			{
				ShowErrorPopup(error.Code.ToString(), LocaleTextManager.Instance.GetText("DATA_INHERIT_CODE_ERROR_POPUP_LABEL"), null);
				isProcessing = false;
				yield break;
			}
			// The transfer code is logged after a call without error, including the case where no
			// session came back.
			Dictionary<string, string> logParams = new Dictionary<string, string>();
			logParams.Add("transfer_code", code);
			ActionLog.LogEvent("transfer_code::register", logParams);
			if (resultSession != null)
			{
				if (UserData.OwnUser.guid == resultSession.Guid)
				{
					ShowInheritSubmitCompletePopup();
					isProcessing = false;
					yield break;
				}
				yield return StartCoroutine(GameManager.Instance.UserService.RequestInherit(resultSession.Guid));
				// PlayerPrefs are wiped for the inherited account, with only OpeningMovieKey set
				// back to true before Flush; the battle save is cleared as well, so the reload
				// cannot offer a resume.
				PlayerPrefs.DeleteAll();
				PlayerPrefs.SetBool("OpeningMovieKey", true);
				PlayerPrefs.Flush();
				BattleSaveDataController.Instance.Clear();
				nextScene = SceneLabel.MyPage;
				yield return StartCoroutine(ReloadGameSession(resultSession));
			}
			isProcessing = false;
		}

		/// <summary>
		/// Reloads the certificate with the inherited session, then reruns the whole OnCreateAction
		/// sequence (UID, save check, tap enabling) before showing the completion popup.
		/// </summary>
		private IEnumerator ReloadGameSession(Session updatedSession)
		{
			yield return StartCoroutine(GameManager.Instance.ReloadUserCert(updatedSession));
			yield return StartCoroutine(OnCreateAction());
			ShowInheritSubmitCompletePopup();
		}

		private void ShowInheritSubmitCompletePopup()
		{
			if (inheritSubmitCompletePopup == null)
			{
				inheritSubmitCompletePopup = (ModuleFactory.CreateModule<InheritSubmitCompletePopup>());
			}
			SceneManager.Instance.AddPopup(inheritSubmitCompletePopup, string.Empty, null, null);
		}

		/// <summary>
		/// Shows the cached error popup with an AppError using ErrorActionType.Return; onClosed,
		/// when given, runs once the popup closes.
		/// </summary>
		private void ShowErrorPopup(string errorCode, string errorMessage, Action onClosed = null)
		{
			if (errorPopup == null)
			{
				errorPopup = (ModuleFactory.CreateModule<ErrorPopup>());
			}
			AppError error = new AppError(errorCode, errorMessage, ErrorActionType.Return);
			Hashtable datas = new Hashtable();
			datas.Add(ErrorPopup.Keys.Error, error);
			SceneManager.Instance.AddPopup(errorPopup, datas, delegate(PopupBase popup)
			{
				if (onClosed != null)
				{
					onClosed();
				}
			});
		}

		/// <summary>
		/// The close handler branches on ResetTokenConfirm: a confirmed reset runs ResetToken, and
		/// otherwise startup continues with OnCreateAction.
		/// </summary>
		private void ShowResetTokenPopup()
		{
			if (resetTokenPopup == null)
			{
				resetTokenPopup = (ModuleFactory.CreateModule<ResetTokenPopup>());
			}
			SceneManager.Instance.AddPopup(resetTokenPopup, string.Empty, delegate(PopupBase popup)
			{
				ResetTokenPopup closedPopup = (ResetTokenPopup)popup;
				if (closedPopup.ResetTokenConfirm)
				{
					StartCoroutine(ResetToken());
				}
				else
				{
					StartCoroutine(OnCreateAction());
				}
			}, null);
		}

		/// <summary>
		/// Resets the account with the pending reset token while the loading meter is shown,
		/// waiting for one of three callbacks. The token is cleared whatever the outcome. An error
		/// shows a popup whose close resumes OnCreateAction.
		/// </summary>
		private IEnumerator ResetToken()
		{
			SceneManager.Instance.ShowLoadingMeter();
			bool isFinished = false;
			Session resetSession = null;
			Error error = null;
			IAuthorizationService authService = Service.GetService<IAuthorizationService>();
			authService.Reset(InitializeSequence.Instance.ResetToken, delegate(Session session)
			{
				isFinished = true;
				resetSession = session;
			}, delegate
			{
				isFinished = true;
			}, delegate(Error err)
			{
				isFinished = true;
				error = err;
			});
			while (!isFinished)
			{
				yield return null;
			}
			InitializeSequence.Instance.ClearResetToken();
			if (error != null)
			{
				SceneManager.Instance.HideLoadingMeter();
				ShowErrorPopup(error.Code.ToString(), error.Message, delegate
				{
					StartCoroutine(OnCreateAction());
				});
				yield break;
			}
			SceneManager.Instance.HideLoadingMeter();
			// Only a returned session triggers the server-side reset and a certificate reload; a
			// cancelled reset goes on with the current account.
			if (resetSession != null)
			{
				UserService userService = new UserService();
				yield return StartCoroutine(userService.RequestReset());
				yield return StartCoroutine(GameManager.Instance.ReloadUserCert(resetSession));
			}
			yield return StartCoroutine(OnCreateAction());
		}

		/// <summary>
		/// Coming from the LoadAll scene, input is enabled directly by SetTapEnablbe.
		/// </summary>
		public override void OnFinishInAnimation()
		{
			if (SceneManager.Instance.OldScene == SceneLabel.LoadAll)
			{
				SetTapEnablbe();
			}
		}

		/// <summary>
		/// OK-type popup asking to clear the cache; the decision is handled in
		/// ClearConfirmPopupClose.
		/// </summary>
		private void ShowClearConfirmPopup()
		{
			if (cacheClearConfirmPopup == null)
			{
				cacheClearConfirmPopup = (ModuleFactory.CreateModule<ConfirmPopup>());
			}
			Hashtable datas = new Hashtable();
			datas.Add(ConfirmPopup.keys.Size, new Vector2(802f, 472f));
			datas.Add(ConfirmPopup.keys.Type, ConfirmPopup.ButtonType.OK);
			datas.Add(ConfirmPopup.keys.OK, LocaleTextManager.Instance.GetText("OK"));
			datas.Add(ConfirmPopup.keys.Note, LocaleTextManager.Instance.GetText("TITLE_CACHECLEAR_CONFIRM"));
			SceneManager.Instance.AddPopup(cacheClearConfirmPopup, LocaleTextManager.Instance.GetText("TITLE_CACHECLEAR_TITLE"), ClearConfirmPopupClose, CanvasLabel.Overlay, datas);
		}

		/// <summary>
		/// Deletes downloaded asset data, the battle save and the IAP save data. It then downloads
		/// the master assets again, reloads book units, downloads the required rider models and
		/// reinitializes the ADX loader, in that order. Only after all of that are isProcessing and
		/// the loading meter released and onFinished called.
		/// </summary>
		private IEnumerator ClearCacheAction(Action onFinished = null)
		{
			SceneManager.Instance.ShowLoadingMeter();
			BatchAssetDownloader.ClearAllDownloadData();
			BattleSaveDataController.Instance.Clear();
			IAPManager.Instance.ClearSaveData();
			yield return StartCoroutine(new MasterAssetDownloadService().GetAll(null));
			yield return StartCoroutine(new MasterService().RequestLoadBookUnit());
			yield return StartCoroutine(RiderBookManager.DownloadRequireModel());
			yield return StartCoroutine(ResourceManager.Instance.AdxAssetLoader.Initialize());
			isProcessing = false;
			SceneManager.Instance.HideLoadingMeter();
			if (onFinished != null)
			{
				onFinished();
			}
		}

		/// <summary>
		/// A Yes result clears the cache and then closes and destroys the confirmation before
		/// showing the completion popup; any other result just releases isProcessing.
		/// </summary>
		private void ClearConfirmPopupClose(PopupBase popupBase)
		{
			ConfirmPopup popup = popupBase as ConfirmPopup;
			if (popup == null)
			{
				return;
			}
			if (popup.Result == ConfirmPopup.ConfirmResult.Yes)
			{
				StartCoroutine(ClearCacheAction(delegate
				{
					popup.OnClickClose();
					// The field still refers to the destroyed popup, but Unity's == treats a
					// destroyed object as null, so the next ShowClearConfirmPopup builds a new
					// one; setting popup to null only resets the local copy.
					UnityEngine.Object.Destroy(popup.gameObject);
					popup = null;
					ShowClearCompletedPopup();
				}));
			}
			else
			{
				isProcessing = false;
			}
		}

		/// <summary>
		/// The completion popup destroys itself and clears its field on close, so each cache clear
		/// creates a new one.
		/// </summary>
		private void ShowClearCompletedPopup()
		{
			if (cacheClearCompPopup == null)
			{
				cacheClearCompPopup = (ModuleFactory.CreateModule<ConfirmPopup>());
			}
			Hashtable datas = new Hashtable();
			datas.Add(ConfirmPopup.keys.Size, new Vector2(802f, 472f));
			datas.Add(ConfirmPopup.keys.Type, ConfirmPopup.ButtonType.OK);
			datas.Add(ConfirmPopup.keys.OK, LocaleTextManager.Instance.GetText("OK"));
			datas.Add(ConfirmPopup.keys.Note, LocaleTextManager.Instance.GetText("TITLE_CACHECLEAR_COMPLETE"));
			datas.Add(ConfirmPopup.keys.CloseDisp, false);
			SceneManager.Instance.AddPopup(cacheClearCompPopup, LocaleTextManager.Instance.GetText("TITLE_CACHECLEAR_TITLE"), delegate
			{
				UnityEngine.Object.Destroy(cacheClearCompPopup.gameObject);
				cacheClearCompPopup = null;
			}, CanvasLabel.Overlay, datas);
		}

		/// <summary>
		/// Shows the resume prompt and waits until it closes; OnCreateAction then reads the result
		/// from battleResumeConfirmPopup.
		/// </summary>
		private IEnumerator ShowBattleResumeConfirmPopup()
		{
			if (battleResumeConfirmPopup == null)
			{
				battleResumeConfirmPopup = (ModuleFactory.CreateModule<ConfirmPopup>());
			}
			Hashtable datas = new Hashtable();
			datas.Add(ConfirmPopup.keys.Size, new Vector2(802f, 472f));
			datas.Add(ConfirmPopup.keys.Type, ConfirmPopup.ButtonType.OK);
			datas.Add(ConfirmPopup.keys.OK, LocaleTextManager.Instance.GetText("OK"));
			datas.Add(ConfirmPopup.keys.Note, LocaleTextManager.Instance.GetText("BATTLE_RESUME_CONFIRM_POPUP_TEXT"));
			bool isClosed = false;
			SceneManager.Instance.AddPopup(battleResumeConfirmPopup, LocaleTextManager.Instance.GetText("BATTLE_RESUME_CONFIRM_POPUP_TITLE"), delegate
			{
				isClosed = true;
			}, CanvasLabel.Overlay, datas);
			yield return new WaitUntil(() => isClosed);
		}
	}
}
