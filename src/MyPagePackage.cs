/*
 * Runs the home screen: OnCreate builds the defense-quest button and rider-appear prefabs from
 * preloaded assets, starts loading the active deck leader's 3D model, refreshes server news,
 * places feature-quest banners and subscribes to UserData change events. OnStart then runs a chain
 * of coroutines: login bonuses, gasha choice recovery, announcement web views or a review popup,
 * feature news, publicity banners, and finally the friend or guild-scout popup. Update polls the
 * news endpoint on a fixed interval and tracks defense-quest availability every frame. Popups are
 * created lazily into fields and reused. OnFinish destroys them, removes the event handlers and
 * restores the background canvas camera.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UI.Module.Common;
using UI.Module.Common.Popup;
using UI.Module.Common.Header;
using UI.Module.Friend;
using UI.Module.Gasha;
using UI.Module.MyPage;
using UI.Module.MyData;
using UI.Module.WebView;
using UI.Parts;
using UI.Parts.MyPage;
using App;
using App.Model;
using App.Service;
using App.View.Direction;
using App.Util;
using BattleScene.Logic;

public class MyPagePackage : PackageBase
{
	/// <summary>
	/// Keys read from scene params. Only the presence of FriendPopup matters: its value is never
	/// read, and it opens the friend popup once the start sequence ends.
	/// </summary>
	public enum Keys
	{
		FriendPopup,
	}
	[SerializeField]
	private UI.Parts.UIRider3DModel riderModel;
	[SerializeField]
	private GameObject defenseQuestButton;
	[SerializeField]
	private GameObject featureBannerRoot;
	[SerializeField]
	private GameObject featureHuntBannerRoot;
	[SerializeField]
	private BroadcastModule broadcastScript;
	[SerializeField]
	private GameObject premiumObj;
	[SerializeField]
	private Text premiumLabel;
	[SerializeField]
	private BurningTimeModule burningTime;
	[SerializeField]
	private SideMenu sideMenu;
	[SerializeField]
	private Camera chacacterCamera;

	/// <summary>
	/// Popup fields start null, are created by ModuleFactory on first use and are reused on later
	/// clicks until OnFinish destroys them.
	/// </summary>
	private ItemPopup itemPopup;
	private PresentPopup presentPopup;
	private LoginBonusAnimation loginBonusAnimation;
	private ItemConfirmPopup loginBonusItemPopup;
	private FriendPopup friendPopup;
	private FriendHelpReportPopup friendHelpReportPopup;
	private GashaChoicePopup gashaChoicePopup;
	private CarouselPopup carouselPopup;
	private PublicityPopup publicityPopup;
	private ConfirmPopup confirmPopup;
	private DummyPopup dummyPopup;

	private App.Service.ReviewService reviewService = new App.Service.ReviewService();


	// 巡邏解放レベル（Constantで管理）
	private int patrolUnlockLevel = -1;
	/// <summary>
	/// Reads the constant once and caches it, with -1 marking "not read yet". A missing constant
	/// gives 0, so every user level passes the patrol check.
	/// </summary>
	private int PatrolUnlockLevel {
		get {
			if (patrolUnlockLevel < 0) {
				patrolUnlockLevel = App.Data.Constant.GetIntValue("patrol_unlock_level", 0);
			}
			return patrolUnlockLevel;
		}
	}
	/// <summary>
	/// False only while the rider model load is in flight. OnCreate waits on it, and it is set back
	/// to true by either load callback.
	/// </summary>
	protected bool isLoadModel = false;
	/// <summary>
	/// Static, so the review count request is sent at most once per app run, however often this
	/// page is created.
	/// </summary>
	private static bool isReviewIncrease = false;

	//アピールの間隔
	private int whatsnewLoadIntervalSeconds = 0;

	//登場演出
	private Dictionary<string, GameObject> ssLoginBonusAnimations;

	private GuildService guildService = new GuildService();

	private FeatureService featureService = new FeatureService();

	//防衛戦関連
	private bool isDisplayDefenseQuest = false;
	private Script_SpriteStudio_Root ssDefenseQuestAnimation;
	/// <summary>
	/// Values are the animation indices passed, cast to int, to the SpriteStudio AnimationPlay
	/// calls.
	/// </summary>
	private enum DefenseQuestSSAnimationState
	{
		In = 0,
		Idle,
		Push
	}
	private MyPageRiderAppear myPageRiderAppear;

	/// <summary>
	/// Keeps UpdateDefenseQuest from starting a new activation coroutine every frame. It is reset
	/// when the quest becomes unavailable so a later availability plays the entrance again.
	/// </summary>
	private bool startedDisplayDefenseQuestAnimation = false;

	bool isFriendPopupOnCreate = false;

	/// <summary>
	/// 生成
	/// </summary>
	public override IEnumerator OnCreate(Hashtable sceneParams)
	{
		//ギルドからの遷移
		isFriendPopupOnCreate = sceneParams.Contains(Keys.FriendPopup);

		// Stores the flag, then runs the shared parameterless creation routine to its end.
		yield return StartCoroutine(OnCreate());
	}

	public override IEnumerator OnCreate()
	{
		// Blocks input during creation. It is released in OnStart, or in OnFinishOutAnimation
		// outside the tutorial.
		SceneManager.Instance.SetOverlayCollider(true);

		// Points the background canvas at the character camera. OnFinish switches it back to the
		// UI camera.
		SetBackgroundCamera(true);

		MyPageBatchAssetLoader assetLoader = ResourceManager.Instance.GetAssetLoader<MyPageBatchAssetLoader>();
		MyPageLoadedAssets myPageAssets = assetLoader.GetLoadedAssets();

		whatsnewLoadIntervalSeconds = App.Data.Constant.GetIntValue("whatsnew_load_interval_seconds");
		// The button prefab is attached stopped and hidden, and its Button is disabled, so nothing
		// can be tapped before DefenseQuestActivation shows it.
		if (myPageAssets.DefenseQuestButtonPrefab != null && defenseQuestButton != null)
		{
			GameObject ob = UnityEngine.Object.Instantiate(myPageAssets.DefenseQuestButtonPrefab);
			if (ob != null)
			{
				ob.transform.SetParent(defenseQuestButton.transform, false);
				ssDefenseQuestAnimation = ob.GetComponent<Script_SpriteStudio_Root>();
				ssDefenseQuestAnimation.AnimationStop();
				ssDefenseQuestAnimation.HideSetForce(-1, true, false);

				defenseQuestButton.GetComponent<Button>().enabled = false;
			}
		}


		// The appear prefab sits under the rider model's transform. The MyPageRiderAppear found in
		// it is used later by LoadCompleteCallback and OutAnimation.
		if (myPageAssets.CharacterAnimationPrefab != null)
		{
			GameObject obj = UnityEngine.Object.Instantiate(myPageAssets.CharacterAnimationPrefab);
			if (obj != null)
			{
				obj.transform.SetParent(riderModel.transform, false);
				myPageRiderAppear = obj.GetComponentInChildren<MyPageRiderAppear>();
			}
		}
		// Copies the asset loader's map into a dictionary owned by this page, then hands it to
		// LoginBonusAnimation.Initialize.
		ssLoginBonusAnimations = new Dictionary<string, GameObject>(myPageAssets.LoginBonusAnimations);

		//お知らせ
		broadcastScript.Initialize();
		broadcastScript.UpdateBroadcast(App.Model.Broadcast.ViewPage.MyPage);

		//メンテナンス時間
		burningTime.Initialize();

		//header
		SceneManager.Instance.SetHeaderMenuButton(LocaleTextManager.Instance.GetText("NEWS"), () =>
		{
			SoundManager.Instance.PlaySE(SeId.Click);
			SceneManager.Instance.ShowWebviewRelativeUrl("webview/news/index");
		});

		sideMenu.InitPosition();

		// Set to true first, so a user with no active deck, or whose leader id matches no rider,
		// skips the model wait below. It goes false only right before Load is issued.
		isLoadModel = true;
		{
			//3Dモデル
			User user = UserData.OwnUser;
			Deck ownDeck = user.GetActiveDeck();
			if (ownDeck != null)
			{
				UserRider rider = ownDeck.GetRiderByID(ownDeck.leader_id);
				if (rider != null)
				{
					isLoadModel = false;
					riderModel.Load(rider.resource_unit_id, riderModel.transform, true, LoadCompleteCallback, LoadErrorCallback);
				}
			}
		}

		// Uses the same interval gate as Update. LoadWhatsnew stamps the load time, which also
		// stops Update from starting a duplicate load right away.
		if (CanLoadWhatsnew())
		{
			//APIで取得する情報
			yield return LoadWhatsnew();
		}

		// Checks once per frame until LoadCompleteCallback or LoadErrorCallback sets the flag.
		while (!isLoadModel)
		{
			yield return new WaitForEndOfFrame();
		}

		if (!GameManager.Instance.IsReachMypage)
		{//マイページ到達一連の処理
			GameManager.Instance.OnRearchMypage();
		}

		//レビューキャンペーン表示回数+1
		if (!isReviewIncrease)
		{
			yield return StartCoroutine(this.reviewService.RequestIncrease());
			isReviewIncrease = true;
		}

		yield return StartCoroutine(TryLoadFeatureQuest());

		SceneManager.Instance.ChangeFormHeaderMenu(HeaderMenuModule.FormType.Banner);

		broadcastScript.SlideHeight(true, true);

		// Shows the premium state once now. The OnChangeOwnUser subscription keeps it current, and
		// both handlers are removed in OnFinish.
		UpdatePremiumEffect(UserData.Item.GetActiveVipUserItems());
		UserData.OnChangeOwnUser += OnUpdatePremiumEffect;
		UserData.OnChangeWhatsNew += OnChangeWhatsNew;

		// Refreshes side-menu notice badges whenever the header's MyData popup closes. OnFinish
		// clears this callback.
		SceneManager.Instance.Header.onCloseMyDataPopup = (popup) => { sideMenu.UpdateNotices(); };
		yield return new WaitForEndOfFrame();
		// Tutorial navigation starts one frame after the rest of creation is done.
		TryPlayTutorial();
	}

	/// <summary>
	/// Shows at most one normal feature banner and at most one hunt banner, each for the first
	/// viewable quest of that kind. Feature details missing locally are fetched and merged into
	/// UserData.Feature. The scan stops once both banners exist.
	/// </summary>
	private IEnumerator TryLoadFeatureQuest()
	{
		// 表示可能なフィーチャークエストを探す
		bool isShowFeature = false;
		bool isShowFeatureHunt = false;

		foreach (Quest quest in App.Data.Quest.GetFeatureQuests())
		{
			if (!UserQuest.CanViewableQuest(quest))
			{
				continue;
			}
			Feature waveModel = null;
			UserFeature userFeature = UserData.Feature.FindById(quest.feature_id);
			if (userFeature == null)
			{
				// フィーチャークエストの詳細が発見できないため、読み込む
				QuestService service = new QuestService();
				yield return StartCoroutine(service.RequestFeature(quest.id));
				if (service.Feature == null || service.Feature.IsError)
				{
					// A failed detail request ends the whole scan, so no later quest gets a
					// banner.
					break;
				}
				UserData.Feature.Merge(service.Feature.feature);
				userFeature = service.Feature.feature;
				waveModel = userFeature.Feature;
			}
			else
			{
				waveModel = userFeature.Feature;
			}
			// A fetched or cached user feature may still lack its Feature model. Such quests are
			// logged and skipped.
			if (userFeature == null || waveModel == null)
			{
				Debug.LogErrorFormat("userFeature or feature is null. userFeature.feature_id = {0}, feature.id = {1}, quest.id = {2} quest.feature_id = {3}",
					userFeature == null ? "null" : userFeature.feature_id.ToString(),
					waveModel == null ? "null" : waveModel.id.ToString(),
					quest.id,
					quest.feature_id);
				continue;
			}
			if (!waveModel.IsHunt())
			{
				// Only the first quest of a kind builds a banner. The flag is set for every later
				// match too.
				if (isShowFeature == false)
				{
					var module = ModuleFactory.CreateModule<FeatureBannerModule>();
					// The banner reports errors through ShowErrorPopup, which reuses the shared
					// confirm popup.
					module.onErrorPopup = this.ShowErrorPopup;
					ObjectUtil.AddChild(featureBannerRoot, module.gameObject);
					module.UpdateView(quest, userFeature);
					module.Show();
				}
				isShowFeature = true;
			}
			else
			{
				if (!isShowFeatureHunt)
				{
					var module = ModuleFactory.CreateModule<FeatureHuntBannerModule>();
					ObjectUtil.AddChild(featureHuntBannerRoot, module.gameObject);
					module.UpdateView(userFeature);
					module.Show();
				}
				isShowFeatureHunt = true;
			}
			if (isShowFeature && isShowFeatureHunt)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Does nothing during the tutorial or a scene change. Otherwise it may start a news load and
	/// re-checks the defense quest each frame.
	/// </summary>
	protected override void Update()
	{
		if (UserData.OwnUser.IsInTutorial())
		{
			return;
		}
		if (SceneManager.Instance.IsSceneChanging)
		{
			return;
		}

		if (CanLoadWhatsnew())
		{
			StartCoroutine(LoadWhatsnew());
		}

		//防衛戦
		UpdateDefenseQuest();
	}

	private bool CanLoadWhatsnew()
	{
		// Example: with an interval of 60, a last load at 100 and TimeElapsed at 130, 30 < 60
		// returns false. At 160 the difference reaches 60 and it returns true.
		if (whatsnewLoadIntervalSeconds <= 0 || GameManager.Instance.TimeElapsed - GameManager.Instance.LastWhatsnewLoadTime < whatsnewLoadIntervalSeconds)
		{
			return false;
		}
		return true;
	}

	//APIで取得する情報
	private IEnumerator LoadWhatsnew()
	{
		// Stamped before the first yield, so Update's next frames see the interval as not elapsed
		// while this request is in flight. It is also stamped when the day-change check below
		// exits early.
		GameManager.Instance.LastWhatsnewLoadTime = GameManager.Instance.TimeElapsed;
		// After the day has changed since startup, no news request is sent.
		if (GameManager.Instance.IsDayChangedFromStartup())
		{
			yield break;
		}

		WhatsnewService ws = new WhatsnewService();
		yield return StartCoroutine(ws.RequestIndex());

		if (ws.ResponseIndex == null || ws.ResponseIndex.IsError)
		{
			yield break;
		}

		ResponseWhatsnewIndex response = ws.ResponseIndex;
		// Records the offset between server time and the local clock for AppTime.
		AppTime.DifferFromServer = response.server_time - DateTime.Now;

		// Null response fields leave the existing UserData values in place.
		if (response.broadcast != null)
		{
			UserData.Broadcasts = response.broadcast;
		}
		if (response.whats_new != null)
		{
			response.whats_new.SetUpUserData();
		}
	}

	#region 防衛戦
	//毎フレームチェックして、条件満足したら初動処理
	private IEnumerator DefenseQuestActivation()
	{
		//防衛戦終了時に表示しなければならないため、アニメーション終了時はDone
		yield return new WaitWhile(() => { return !isDisplayDefenseQuest; });

		//WebView閉じるタイミングがあるので少し待つ
		yield return new WaitForSeconds(1.0f);

		// Enables the button, unhides it and plays the In animation. The end callback then
		// switches it to Idle.
		defenseQuestButton.GetComponent<Button>().enabled = true;
		ssDefenseQuestAnimation.HideSetForce(-1, false, false);
		ssDefenseQuestAnimation.AnimationPlay(
			(int)DefenseQuestSSAnimationState.In, 1, -1, 0f, Script_SpriteStudio_Root.PlayStyle.NO_CHANGE);
		ssDefenseQuestAnimation.FunctionPlayEnd = DefenseQuestSSInAnimationCallback;
		SoundManager.Instance.PlaySE("SE", "SE0042");
	}

	/// <summary>
	/// Runs when the In animation ends. It clears itself so the looping Idle animation does not
	/// call it again.
	/// </summary>
	private bool DefenseQuestSSInAnimationCallback(Script_SpriteStudio_Root root, GameObject obj)
	{
		//待機モーション再生
		ssDefenseQuestAnimation.AnimationPlay(
			(int)DefenseQuestSSAnimationState.Idle, 0, -1, 0f, Script_SpriteStudio_Root.PlayStyle.NO_CHANGE);
		ssDefenseQuestAnimation.FunctionPlayEnd = null;
		return true;
	}

	public void OnClickDefenseQuest()
	{
		StartCoroutine(DefenseQuestAction());
	}

	/// <summary>
	/// The overlay blocks input for the whole action. Availability is checked again at tap time
	/// because the quest may have changed since the button was shown. On failure the overlay is
	/// released and nothing plays.
	/// </summary>
	private IEnumerator DefenseQuestAction()
	{
		SceneManager.Instance.SetOverlayCollider(true);
		if (SceneManager.Instance.IsSceneChanging || !TryStartDefenseQuest())
		{
			SceneManager.Instance.SetOverlayCollider(false);
			yield break;
		}

		SoundManager.Instance.PlaySE(SeId.StrongOk);
		ssDefenseQuestAnimation.AnimationPlay(
			(int)DefenseQuestSSAnimationState.Push, 1, -1, 0f, Script_SpriteStudio_Root.PlayStyle.NO_CHANGE);

		// The overlay is released only after the battle scene change has been requested.
		yield return StartCoroutine(DefenseQuestStartRoutine());
		SceneManager.Instance.SetOverlayCollider(false);
	}

	private IEnumerator DefenseQuestStartRoutine()
	{
		// The one-second wait lets the Push animation play before the scene transition.
		yield return new WaitForSeconds(1.0f);

		Hashtable datas = new Hashtable();
		datas["Stage"] = UserData.QuestDefense.Stage;
		datas["Battle"] = UserData.QuestDefense.battle;
		datas["DeckId"] = UserData.OwnUser.active_deck;

		SceneManager.Instance.NextScene(SceneLabel.BattlePreload, true, UI.TransitionEffect.EffectType.TelevisionStart, datas);
	}

	/// <summary>
	/// While the quest is unavailable, this hides and disables the button and clears the start flag
	/// on every frame. The next time the quest is available, the entrance sequence runs again.
	/// </summary>
	private void UpdateDefenseQuest()
	{
		if (UserData.QuestDefense != null && UserData.QuestDefense.IsAvailable())
		{
			if (!startedDisplayDefenseQuestAnimation)
			{
				startedDisplayDefenseQuestAnimation = true;
				StartCoroutine(DefenseQuestActivation());
			}
		}
		else
		{
			ssDefenseQuestAnimation.AnimationStop();
			ssDefenseQuestAnimation.HideSetForce(-1, true, false);
			defenseQuestButton.GetComponent<Button>().enabled = false;
			startedDisplayDefenseQuestAnimation = false;
		}
	}
	private bool TryStartDefenseQuest()
	{
		QuestDefense questDefense = UserData.QuestDefense;
		if (questDefense == null || !questDefense.IsAvailable())
		{
			return false;
		}
		// Starting is allowed only when BattleManager accepts the defense battle with the active
		// deck.
		return BattleManager.TryStartBattle(questDefense.battle, UserData.OwnUser.GetActiveDeck());
	}
	#endregion

	/// <summary>
	/// Hides the premium badge when there are no active VIP items. Otherwise the label shows the
	/// time left until the latest expiry. Example: items ending at 10:00 and 12:00 show the time
	/// left until 12:00.
	/// </summary>
	private void UpdatePremiumEffect(List<UserItem> items)
	{
		if (items == null || items.Count == 0)
		{
			premiumObj.SetActive(false);
		}
		else
		{
			DateTime endTime = items.Max(x => x.expiry_date);
			premiumLabel.text = string.Format(
				LocaleTextManager.Instance.GetText("PREMIUM_EFFECT_LABEL"),
				StringUtil.TimeSpanToFormatString(
					endTime.Subtract(AppTime.Now),
					LocaleTextManager.Instance.GetText("TIMER_DAY"),
					LocaleTextManager.Instance.GetText("TIMER_HOUR"),
					LocaleTextManager.Instance.GetText("TIMER_MIN"),
					LocaleTextManager.Instance.GetText("TIMER_SEC")));

			premiumObj.SetActive(true);
		}
	}
	/// <summary>
	/// Parameterless adapter for the OnChangeOwnUser event, which re-reads the active VIP items.
	/// </summary>
	private void OnUpdatePremiumEffect()
	{
		UpdatePremiumEffect(UserData.Item.GetActiveVipUserItems());
	}

	private void OnChangeWhatsNew()
	{
		sideMenu.UpdateNotices();
		broadcastScript.UpdateBroadcast(App.Model.Broadcast.ViewPage.MyPage);
	}

	/// <summary>
	/// Sets the flag first so OnCreate's wait ends, then places the model at the local origin,
	/// turned 150 degrees about Y and scaled by 200. It is handed to the appear effect only if that
	/// prefab was found.
	/// </summary>
	private void LoadCompleteCallback(GameObject obj)
	{
		isLoadModel = true;
		obj.transform.localPosition = new Vector3(0f, 0f, 0f);
		obj.transform.rotation = Quaternion.Euler(new Vector3(0f, 150f, 0f));
		obj.transform.localScale = new Vector3(200, 200, 200);
		obj.SetActive(true);

        if (myPageRiderAppear != null)
        {
            myPageRiderAppear.SetRiderModel(obj);
            myPageRiderAppear.Appear();
        }
    }

    /// <summary>
    /// A failed load also releases OnCreate's wait, so the page continues without a model.
    /// </summary>
    private void LoadErrorCallback()
	{
		isLoadModel = true;
	}

	/// <summary>
	/// Destroys each cached popup listed here and nulls its field so later use recreates it. It
	/// also removes the two UserData handlers added in OnCreate and restores the UI camera on the
	/// background canvas.
	/// </summary>
	public override void OnFinish()
	{
		base.OnFinish();

		SceneManager.Instance.Header.onCloseMyDataPopup = null;
		if (itemPopup != null)
		{
			Destroy(itemPopup.gameObject);
			itemPopup = null;
		}
		if (presentPopup != null)
		{
			Destroy(presentPopup.gameObject);
			presentPopup = null;
		}
		if (friendPopup != null)
		{
			Destroy(friendPopup.gameObject);
			friendPopup = null;
		}
		if (friendHelpReportPopup != null)
		{
			Destroy(friendHelpReportPopup.gameObject);
			friendHelpReportPopup = null;
		}
		if (gashaChoicePopup != null)
		{
			Destroy(gashaChoicePopup.gameObject);
			gashaChoicePopup = null;
		}
		if (carouselPopup != null)
		{
			Destroy(carouselPopup.gameObject);
			carouselPopup = null;
		}
		if (publicityPopup != null)
		{
			Destroy(publicityPopup.gameObject);
			publicityPopup = null;
		}
		if (confirmPopup != null)
		{
			Destroy(confirmPopup.gameObject);
			confirmPopup = null;
		}
		if (loginBonusItemPopup != null)
		{
			Destroy(loginBonusItemPopup.gameObject);
			loginBonusItemPopup = null;
		}

		if (loginBonusAnimation != null)
		{
			Destroy(loginBonusAnimation.gameObject);
			loginBonusAnimation = null;
		}

		UserData.OnChangeWhatsNew -= OnChangeWhatsNew;
		UserData.OnChangeOwnUser -= OnUpdatePremiumEffect;
		burningTime.OnFinish();

		SetBackgroundCamera(false);
	}

	/// <summary>
	/// In the tutorial this returns with the overlay still on. If an aborted special-skill
	/// evolution exists, it goes to the result scene with Revert set and skips the start sequence.
	/// Otherwise it unblocks input and runs the sequence.
	/// </summary>
	public override void OnStart()
	{
		base.OnStart();

		if (UserData.OwnUser.IsInTutorial())
		{
			//チュートリアルの場合は各処理を行わない
			return;
		}

		//スキルレベル進化のアビートチェック
		UserRider gradeRider = UserData.Unit.GetAbortSpecialSkillEvolution();
		if (gradeRider != null)
		{
			App.Model.UnitUpdate.SpecialSkill.Evolution evolution = new App.Model.UnitUpdate.SpecialSkill.Evolution();
			evolution.SetBase(gradeRider);
			evolution.SetUpdated(gradeRider);
			Hashtable data = new Hashtable() { { "Update", evolution }, };
			data.Add("Revert", true);
			SceneManager.Instance.NextScene(SceneLabel.RiderSpecialSkillEvolutionResult, true, UI.TransitionEffect.EffectType.TelevisionStart, data);
		}
		else
		{
			SceneManager.Instance.SetOverlayCollider(false);
			StartCoroutine(StartSequence());
		}
	}

	/// <summary>
	/// Login bonuses are fully shown before any announcement or popup work begins.
	/// </summary>
	private IEnumerator StartSequence()
	{
		yield return LoginBonusRoutine();
		yield return ShowAnnoucementPopup();
	}

	public override void OnFinishOutAnimation()
	{
		// During the tutorial the overlay stays on, because tutorial navigation keeps input
		// blocked.
		if (TutorialManager.Instance.IsInTutorial)
		{
			return;
		}
		SceneManager.Instance.SetOverlayCollider(false);
	}

	protected void SetBackgroundCamera(bool setPerspective)
	{
		// マイページ、クエスト選択画面、育成ガシャの場合のみ3Dキャラクターアニメ用設定に切り替える。
		Canvas canvas = SceneManager.Instance.GetCanvasRoot(CanvasLabel.BackGround).canvas;
		if (setPerspective)
		{
			canvas.worldCamera = chacacterCamera;
		}
		else
		{
			canvas.worldCamera = SceneManager.Instance.UiCamera;
		}
	}

	public override IEnumerator InAnimation()
	{
		burningTime.Show();

		yield return sideMenu.InAnimation();
	}

	/// <summary>
	/// The rider disappear effect gets 0.6 seconds before the broadcast strip slides back and the
	/// side menu animates out.
	/// </summary>
	public override IEnumerator OutAnimation()
	{
		myPageRiderAppear.Disappear();

		yield return new WaitForSeconds(0.6f);
		broadcastScript.SlideHeight(false, true);
		burningTime.Hide();

		yield return sideMenu.OutAnimation();
	}

	public void OnClickPremiumButton()
	{
		if (SceneManager.Instance.IsSceneChanging)
		{
			return;
		}

		//プレミアムアイテム
		var items = UserData.Item.GetActiveVipUserItems();
		UpdatePremiumEffect(items);
		if (itemPopup == null)
		{
			itemPopup = ModuleFactory.CreateModule<ItemPopup>();
		}
		Hashtable datas = new Hashtable();
		datas.Add(ItemPopup.Keys.Items, items);
		SceneManager.Instance.AddPopup(itemPopup, LocaleTextManager.Instance.GetText("PREMIUM_EFFECT_TITLE"), null, datas);
	}

	public void OnClickBattleButton()
	{
		if (SceneManager.Instance.IsSceneChanging)
		{
			return;
		}

		SceneManager.Instance.NextScene(SceneLabel.QuestSelect, true);
	}

	public void OnClickPatrolButton()
	{
		if (SceneManager.Instance.IsSceneChanging)
		{
			return;
		}

		// The level check comes before any tutorial navigation, so locked users get only the lock
		// popup.
		if (UserData.OwnUser.level < PatrolUnlockLevel)
		{
			ShowPatrolLockedPopup();
			return;
		}

		// When the pre-patrol navigation can still play, the patrol scene is entered after it
		// ends, in PlayFuncTutorialNavigationPatrolPre.
		if (TutorialManager.Instance.CanPlayNavigation(TutorialManager.NavigationId.FuncPatrolPre))
		{
			StartCoroutine(PlayFuncTutorialNavigationPatrolPre());
		}
		else
		{
			SceneManager.Instance.NextScene(SceneLabel.Patrol, true);
		}
	}

	/// <summary>
	/// 巡邏ロック中ポップアップを表示する
	/// </summary>
	private void ShowPatrolLockedPopup()
	{
		// Builds a new ConfirmPopup each time instead of using the shared one from
		// GetConfirmPopup.
		var popup = ModuleFactory.CreateModule<ConfirmPopup>();
		var data = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleConfirm);
		data[ConfirmPopup.keys.Note] = string.Format(LocaleTextManager.Instance.GetText("PATROL_LOCK_POPUP_NOTE"), PatrolUnlockLevel);
		data[ConfirmPopup.keys.Type] = ConfirmPopup.ButtonType.OK;
		data[ConfirmPopup.keys.OK] = LocaleTextManager.Instance.GetText("CONFIRM");

		SceneManager.Instance.AddPopup(
			popup,
			LocaleTextManager.Instance.GetText("ERROR"),
			(p) => { Destroy(popup); popup = null; },
			data);
	}

	public void OnClickRiderButton()
	{
		if (SceneManager.Instance.IsSceneChanging)
		{
			return;
		}

		SceneManager.Instance.NextScene(SceneLabel.Rider, true);
	}

	public void OnClickPresentButton()
	{
		if (SceneManager.Instance.IsSceneChanging)
		{
			return;
		}

		if (presentPopup == null)
		{
			presentPopup = ModuleFactory.CreateModule<PresentPopup>();
		}
		SceneManager.Instance.AddPopup(presentPopup, LocaleTextManager.Instance.GetText("PRESENT_POPUP_TITLE"), this.OnClosePresentPopup);
	}

	private void OnClosePresentPopup(PopupBase popup)
	{
		sideMenu.UpdateNotices();
	}


	/// <summary>
	/// Clears the guild alert immediately. With a pending friend report, the report popup comes
	/// first and the friend popup opens from its close callback. Otherwise the badges are refreshed
	/// only if the alert was set.
	/// </summary>
	public void OnClickFriendButton()
	{
		if (SceneManager.Instance.IsSceneChanging)
		{
			return;
		}

		bool isHasGuildAlert = UserData.HasGuildAlert;
		if (isHasGuildAlert)
		{
			UserData.HasGuildAlert = false;
		}

		if (UserData.HasFriendReport)
		{
			StartCoroutine(GetFriendReportData());
		}
		else
		{

			if (isHasGuildAlert)
			{
				sideMenu.UpdateNotices();
			}

			StartCoroutine(ShowFriendPopup());
		}
	}

	/// <summary>
	/// On a request error or a null report, no popup opens, the friend popup is not shown and
	/// HasFriendReport stays set.
	/// </summary>
	private IEnumerator GetFriendReportData()
	{
		//お手伝いレポート
		FriendService friendService = new FriendService();
		yield return StartCoroutine(friendService.RequestReport());

		ResponseFriendReport responseReport = friendService.FriendReportResponse;
		if (responseReport == null || responseReport.IsError)
		{
			yield break;
		}

		if (responseReport.friend_report != null)
		{
			FriendReport report = responseReport.friend_report;
			// The reported friend points are added to the local user before the popup displays
			// them.
			UserData.OwnUser.AddFriendPoint(report.GetFriendPoint);
			UserData.NotifyChangeOwnUser();

			if (friendHelpReportPopup == null)
			{
				friendHelpReportPopup = ModuleFactory.CreateModule<FriendHelpReportPopup>();
			}
			Hashtable data = new Hashtable();
			data.Add("FriendReport", report);
			SceneManager.Instance.AddPopup(friendHelpReportPopup, data, OnCloseFriendHelpReportPopup);
		}
	}

	/// <summary>
	/// The report counts as seen only once the user closes its popup. The friend popup follows.
	/// </summary>
	private void OnCloseFriendHelpReportPopup(PopupBase popup)
	{
		UserData.HasFriendReport = false;
		sideMenu.UpdateNotices();
		StartCoroutine(ShowFriendPopup());
	}

	/// <summary>
	/// Requests guild info on every open. On error no popup appears. The mode is passed on as the
	/// tab to show.
	/// </summary>
	private IEnumerator ShowFriendPopup(FriendPopup.Mode mode = FriendPopup.Mode.None)
	{
		//ギルド

		yield return StartCoroutine(this.guildService.RequestGuildInfo());
		GuildService.ResponseGuildInfo response = this.guildService.GuildInfoResponse;
		if (response == null || response.IsError)
		{
			yield break;
		}

		// Stores the returned guild on the own user before building the guild data passed to the
		// popup.
		UserData.OwnUser.SetJoinGuild(response.guild);
		var guildCommon = GuildCommon.Create(response.guild_member, response.guild, response.change_master, response.guild_abilities, null, false);
		Hashtable datas = new Hashtable();
		datas.Add("guildCommon", guildCommon);
		datas.Add("showTabMode", mode);

		if (friendPopup == null)
		{
			friendPopup = ModuleFactory.CreateModule<FriendPopup>();
		}
		SceneManager.Instance.AddPopup(friendPopup, LocaleTextManager.Instance.GetText("FRIEND_POPUP_TITLE"), null, datas);
	}

	public void OnClickChallengeButton()
	{
		//デイリーミッション
		SceneManager.Instance.Header.ShowMyDataPopup(MyDataPopup.ContentType.Daily);
	}

	/// <summary>
	/// ログインボーナス処理
	/// </summary>
	private IEnumerator LoginBonusRoutine()
	{
		var bonusList = UserData.LoginBonus;

		if (bonusList.IsNullOrEmpty())
		{
			//ログインボーナスがない
			yield break;
		}

		if (dummyPopup == null)
		{
			dummyPopup = ModuleFactory.CreateModule<DummyPopup>();
		}
		SceneManager.Instance.AddPopup(dummyPopup, "", null, null);

		bool isAnimFinish = false;

		if (loginBonusAnimation == null)
		{
			loginBonusAnimation = ModuleFactory.CreateModule<LoginBonusAnimation>();
			// The animation is created fresh on each run, so its finish callback always writes to
			// this run's isAnimFinish.
			loginBonusAnimation.Initialize(ssLoginBonusAnimations, (_) => { isAnimFinish = true; });
		}

		foreach (var bouns in bonusList.OrderBy(x => x.type))
		{
			Debug.LogFormat("bonus id:{0}.", bouns.id);
			// Reset before each bonus so the wait covers only that bonus's animation.
			isAnimFinish = false;
			loginBonusAnimation.StartAnimation(bouns);
			yield return new WaitUntil(() => isAnimFinish);

			foreach (var bonusReward in bouns.login_bonus_rewards.Where(x => x.is_received))
			{
				// マネー、ジェム、アイテムの個別ポップアップ表示
				foreach (var reward in bonusReward.rewards)
				{
					yield return ShowLoginBonusRewardRoutine(reward);
				}
			}
		}
		if (dummyPopup != null)
		{
			dummyPopup.Close();
		}

		// Clears the list held by UserData, not a copy.
		bonusList.Clear();

		if (loginBonusAnimation != null)
		{
			Destroy(loginBonusAnimation.gameObject);
			loginBonusAnimation = null;
		}
	}

	/// <summary>
	/// ログインボーナス報酬ポップアップ
	/// </summary>
	private IEnumerator ShowLoginBonusRewardRoutine(Reward reward)
	{
		if (loginBonusItemPopup == null)
		{
			loginBonusItemPopup = ModuleFactory.CreateModule<ItemConfirmPopup>();
		}
		Hashtable datas = new Hashtable();
		datas.Add("Reward", reward);

		bool isClose = false;
		SceneManager.Instance.AddPopup(loginBonusItemPopup, datas, (_) => isClose = true);

		// タップしてね
		WaitUntil wait = new WaitUntil(() => isClose);
		yield return wait;
	}

	/// <summary>
	/// Runs only when recovery data exists. It waits for the choice popup to close, then shows a
	/// result popup: the chosen unit's name, with '#n' replaced by spaces, or an empty note if
	/// nothing was chosen. Recovery data is cleared before waiting for that result popup.
	/// </summary>
	private IEnumerator TryShowGashaChoicePopup()
	{
		if (!UserData.OwnUser.HasChoiceGashaRecoverData())
		{
			yield break;
		}

		GashaChoice choice = UserData.OwnUser.choiceGashaRecoverData;
		Hashtable datas = new Hashtable();
		datas.Add("Choice", choice);

		if (gashaChoicePopup == null)
		{
			gashaChoicePopup = ModuleFactory.CreateModule<GashaChoicePopup>();
		}
		SceneManager.Instance.AddPopup(gashaChoicePopup, "", null, datas);
		yield return new WaitWhile(() => gashaChoicePopup.IsShow);

		string resultText = string.Empty;
		if (choice.IsChose())
		{
			resultText = string.Format(LocaleTextManager.Instance.GetText("ITEM_CONFIRM_POPUP_LABEL"), choice.choseData.Unit.name.Replace("#n", " "));
		}
		Hashtable resultDatas = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
		resultDatas[ConfirmPopup.keys.Note] = resultText;
		resultDatas[ConfirmPopup.keys.CloseDisp] = true;
		SceneManager.Instance.AddPopup(
			GetConfirmPopup(),
			LocaleTextManager.Instance.GetText("GASHA_CHOICE_RESULT_POPUP_TITLE"),
			null,
			resultDatas);

		UserData.OwnUser.ClearChoiceGashaRecoverData();

		yield return new WaitWhile(() => confirmPopup.IsShow);
	}

	/// <summary>
	/// Shown only when the last scout is unconfirmed and the user has no guild. Choosing OK opens
	/// the friend popup on the GuildScoutConfirm tab.
	/// </summary>
	private void ShowNewGuildScoutPopup()
	{
		if (!UserData.LastGuildScout.IsConfirmed() &&
			!UserData.OwnUser.IsJoinGuild())
		{
			var data = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleWideMessage);
			data[ConfirmPopup.keys.OK] = LocaleTextManager.Instance.GetText("CHECK");
			data.Add(
				ConfirmPopup.keys.Note,
				string.Format(LocaleTextManager.Instance.GetText("GUILD_SCOUT_CONFIRM_POPUP_TEXT"), UserData.LastGuildScout.GetGuildName()));

			SceneManager.Instance.AddPopup(
				GetConfirmPopup(),
				LocaleTextManager.Instance.GetText("GUILD_SCOUT_CONFIRM_POPUP_TITLE"),
				(p) =>
				{
					if (confirmPopup.IsOk())
					{
						StartCoroutine(ShowFriendPopup(FriendPopup.Mode.GuildScoutConfirm));
					}
				},
				data);
		}
	}

	/// <summary>
	/// Sequence after login bonuses: gasha choice recovery, important news and the news index or
	/// the review popup, feature news, publicity banners, then the defense-quest display and the
	/// friend or guild-scout popup. Announcements appear only when the previous scene was None,
	/// Title or Battle.
	/// </summary>
	private IEnumerator ShowAnnoucementPopup()
	{
		yield return TryShowGashaChoicePopup();

		SceneLabel lastScene = SceneManager.Instance.OldScene;
		bool showAnnouncementPopup = lastScene == SceneLabel.None || lastScene == SceneLabel.Title || lastScene == SceneLabel.Battle;
		if (showAnnouncementPopup)
		{
			// 重要なお知らせ
			var importantNewsList = ImportantNewsChecker.importantNewsList;
			// Each important news item the checker allows opens its own web view, and each is
			// awaited before the next.
			foreach (var importantNews in importantNewsList)
			{
				bool canShowImportantNews = ImportantNewsChecker.CanShowNews(importantNews.news_id.ToString());
				if (canShowImportantNews)
				{
					string newsId = importantNews.news_id.ToString();
					Hashtable datas = new Hashtable();
					datas.Add(WebViewModule.ParamKey.ViewType, WebViewModule.ViewType.ImportantNews);
					datas.Add(WebViewModule.ParamKey.ImportantNewsId, newsId);
					yield return StartCoroutine(SceneManager.Instance.ShowWebvewRoutineRelativeUrl(string.Format("webview/news/detail?id={0}&is_direct=1", newsId), datas));
				}
			}
		}

		bool canShow = NewsChecker.CanShowNews();
		if (canShow && showAnnouncementPopup)
		{
			Hashtable datas = new Hashtable();
			datas.Add(WebViewModule.ParamKey.ViewType, WebViewModule.ViewType.InitNews);
			yield return StartCoroutine(SceneManager.Instance.ShowWebvewRoutineRelativeUrl("webview/news/index", datas));
		}
		else if (UserData.HasReview)
		{
			UserData.HasReview = false;
			yield return this.ShowReviewPopup();
        }

        yield return TryShowFeatureNewsListRoutine();

        // A scene change started by an earlier popup ends the sequence here, before the defense
        // quest is enabled.
        if (SceneManager.Instance.IsSceneChanging) { yield break; }

		// Publicity banners appear only on entry from None or Title, not after a battle.
		if (lastScene == SceneLabel.None || lastScene == SceneLabel.Title)
		{
			//バナーによる配布表示
			yield return ShowPublicityPopup();
			if (SceneManager.Instance.IsSceneChanging) { yield break; }
		}

		//防衛戦の表示開始
		isDisplayDefenseQuest = true;
		if (isFriendPopupOnCreate)
		{
			isFriendPopupOnCreate = false;
			OnClickFriendButton();
		}
		else
		{
			ShowNewGuildScoutPopup();
		}
	}

	/// <summary>
	/// レビューポップアップ
	/// </summary>
	private IEnumerator ShowReviewPopup()
	{
		var isOpen = true;

		var popup = ModuleFactory.CreateModule<ReviewPopup>();

		SceneManager.Instance.AddPopup(
			popup,
			LocaleTextManager.Instance.GetText("REVIEW_POPUP_TITLE"),
			(p) => isOpen = false,
			null);

		var wait = new WaitWhile(() => isOpen);

		yield return wait;
	}

	private IEnumerator TryShowFeatureNewsListRoutine()
	{
		// Shows news for each unread feature whose quest is in session, one at a time. It stops
		// once a popup's confirm button has started a scene change.
		foreach (UserFeature row in UserData.Feature.List)
		{
			if (row == null || row.is_read_news) { continue; }

			Quest quest = App.Data.Quest.GetQuestByFeatureId(row.feature_id);
			if (quest == null || !quest.IsInSession()) { continue; }

			yield return ShowFeatureNewsPopupRoutine(row);
			if (SceneManager.Instance.IsSceneChanging) { break; }
		}
	}

	private IEnumerator ShowFeatureNewsPopupRoutine(UserFeature userFeature)
	{
		yield return this.featureService.RequestNews(userFeature.feature_id);

		// Marked read before the result is checked, so a failed or empty news request is not
		// retried.
		userFeature.is_read_news = true;
		var result = this.featureService.News;
		if (result == null || result.IsError)
		{
			Debug.LogError("api error."); // apiがエラーを返しているけどクライアントは処理を終了しない.
			yield break;
		}
		if (result.list == null || result.list.Count == 0)
		{
			Debug.LogWarning("feature news does not exists.");
			yield break;
		}

		if (this.carouselPopup == null)
		{
			this.carouselPopup = ModuleFactory.CreateModule<CarouselPopup>();
		}

		// Each news entry becomes one carousel slide of image path and description.
		var slides = result.list.Select(x => new ImgTxtCarouselData(x.img_path, x.description)).ToList();
		var datas = new Hashtable()
			{
				{ CarouselPopup.Keys.BtnTxt, LocaleTextManager.Instance.GetText("FEATURE_NEWS_BUTTON") },
				{ CarouselPopup.Keys.Data, slides }
			};
		bool isWait = true;
		SceneManager.Instance.AddPopup(
			this.carouselPopup,
			LocaleTextManager.Instance.GetText("FEATURE_NEWS_TITLE"),
			(_) => { isWait = false; },
			datas
		);

		var wait = new WaitWhile(() => isWait);
		yield return wait;

		// Confirming jumps to quest select, filtered by this feature's id passed as a string key.
		if (carouselPopup.IsConfirmed)
		{
			var questData = new Hashtable();
			questData.Add(QuestSelectPackage.Keys.FeatureId.ToString(), userFeature.feature_id.ToString());
			SceneManager.Instance.NextScene(SceneLabel.QuestSelect, true, UI.TransitionEffect.EffectType.None, questData);
		}
	}

	//ポップアップ
	private IEnumerator ShowPublicityPopup()
	{
		//確認済みリストを取得
		var checkIds = PublicityChecker.Load();

		// Active publicity banners that have a hide-days setting. The hide-days checker turns
		// these into the ids currently suppressed.
		List<Banner> effectiveBannerList = App.Data.Banner.GetList().FindAll(data => data.IsPublicityBanner() && data.IsInSession() && data.IsHideDaysSetPopup());
		List<int> nonDispBannerList = PublicityHideDaysChecker.GetNonDispBannerIdList(effectiveBannerList);

		List<Banner> bannerList = App.Data.Banner.GetList().FindAll(x =>
		{
			// A start-dash banner passes only while the user is in start dash. Other banners
			// always pass this rule.
			bool startdashRule = (!x.IsStartdash() || (x.IsStartdash() && UserData.OwnUser.IsInStartdash()));
			return startdashRule && x.IsInSession() && x.IsLevelInRange(UserData.OwnUser.level) && x.IsPublicityBanner() &&
				!checkIds.Contains(x.id) && !nonDispBannerList.Contains(x.id);
		});

		//優先度で昇順
		bannerList.Sort((a, b) => { return a.priority - b.priority; });
		//演出日数が設定されているバナー
		var updateHideDaysPopBannerIdList = new List<int>();

		if (bannerList.Count > 0)
		{
			if (publicityPopup == null)
			{
				publicityPopup = ModuleFactory.CreateModule<PublicityPopup>();
			}

			foreach (Banner publicity in bannerList)
			{
				Hashtable datas = new Hashtable();
				datas.Add("banner", publicity);
				SceneManager.Instance.AddPopup(
					publicityPopup,
					datas,
					(p) =>
					{
						if (publicityPopup.IsCheck())
						{
							// Ticked banners join the confirmed set, which is saved after the loop
							// so they are not shown again.
							checkIds.Add(publicity.id);
						}
						//演出日数の設定されているバナーであるか
						if (publicity.IsHideDaysSetPopup())
						{
							updateHideDaysPopBannerIdList.Add(publicity.id);
						}
					});

				// Each banner is awaited before the next one. PublicityExit stops the rest of the
				// banners from appearing.
				yield return new WaitWhile(() => publicityPopup.Processing);

				if (publicityPopup.PublicityExit) { break; }
			}

			//変更があれば記録する
			PublicityChecker.Save(checkIds);

			//非表示演出の管理情報更新
			if (updateHideDaysPopBannerIdList.Any())
			{
				// Hide-days records are updated only for banners actually closed in this run.
				PublicityHideDaysChecker.Save(updateHideDaysPopBannerIdList, effectiveBannerList);
			}
		}
	}

	#region Tutorial
	/// <summary>
	/// Does nothing once the user is open. Otherwise the current step picks the navigation: before
	/// MyToGasha it leads to gasha, before RiderEdit_01 it leads to the rider edit, and any later
	/// step plays nothing.
	/// </summary>
	protected void TryPlayTutorial()
	{
		if (UserData.OwnUser.IsOpen())
		{
			//オープン済みならチュートリアル無し
			return;
		}

		//ガシャ後にガシャ演出の中断などからチュートリアルを再始動する。
		if (TutorialManager.Instance.IsCurrentStepLessThan(TutorialManager.Step.MyToGasha))
		{
			//ガシャチュートリアル開始
			StartCoroutine(PlayInitTutorial(TutorialManager.NavigationId.InitMyPageToGasha));
		}
		else if (TutorialManager.Instance.IsCurrentStepLessThan(TutorialManager.Step.RiderEdit_01))
		{
			//ライダー編成へ
			StartCoroutine(PlayInitTutorial(TutorialManager.NavigationId.InitMypageToRider));
		}
	}

	protected IEnumerator PlayInitTutorial(TutorialManager.NavigationId naviId)
	{
		//初回のシーン遷移中にOnFinishで外されるので、この間に入れておく
		SceneManager.Instance.SetOverlayCollider(true);
		yield return StartCoroutine(TutorialManager.Instance.PlayNavigation(naviId, false));
		TutorialManager.Instance.NextScene(false);
	}

	protected IEnumerator PlayFuncTutorialNavigationPatrolPre()
	{
		//防衛戦など遷移の少しあとからnavigation開始
		yield return StartCoroutine(SceneManager.Instance.InitOverlayColliderRoutine());
		if (SceneManager.Instance.IsSceneChanging ||
			SceneManager.Instance.IsShowPopup() ||
			SceneManager.Instance.IsShowWebview)
		{
			yield break;
		}
		SceneManager.Instance.SetOverlayCollider(true);
		yield return StartCoroutine(TutorialManager.Instance.PlayNavigation(TutorialManager.NavigationId.FuncPatrolPre, false));
		SceneManager.Instance.NextScene(SceneLabel.Patrol, true);
	}
	#endregion

	/// <summary>
	/// Given to feature banners as their error handler. titleKey is a locale key, not display text.
	/// </summary>
	private void ShowErrorPopup(string titleKey, Hashtable datas)
	{
		SceneManager.Instance.AddPopup(this.GetConfirmPopup(), LocaleTextManager.Instance.GetText(titleKey), null, datas);
	}

	/// <summary>
	/// One shared confirm popup, created on first use, serves the gasha result, guild scout and
	/// error popups. OnFinish destroys it.
	/// </summary>
	private ConfirmPopup GetConfirmPopup()
	{
		if (confirmPopup == null)
		{
			confirmPopup = ModuleFactory.CreateModule<ConfirmPopup>();
		}

		return confirmPopup;
	}
}
