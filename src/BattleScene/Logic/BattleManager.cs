/*
 * Runs one battle as a state machine. The constructor builds a table of handlers indexed by
 * BattleState, SetState runs the matching handler once per change of state, and Update, called
 * each frame, passes elapsed game time to the start, round or interlude updater and returns false
 * once End is reached. Initialize must run before Start: it restores any aborted-battle save data,
 * registers callbacks on shared singletons and the battle UI, and builds the character and round
 * managers. Round progress, wins, losses and continues go through server requests run as
 * coroutines, whose success callbacks call SetState. Release tears the singletons down and
 * destroys their game objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App;
using App.Model;
using App.Util;
using BattleScene.UI;
using UnityEngine;
using UI.Module.Battle;

namespace BattleScene.Logic
{
	public class BattleManager : IBattleSaveDataReadWriter
	{
		/// <summary>
		/// Compared against BattleObject.GetTag() as ints, so the declaration order fixes each
		/// value; OnDefeatObject treats the defeat of a Carrier-tagged object as a lost battle.
		/// </summary>
		public enum BattleObjectTags : int
		{
			UserRider = 0,
			Enemy,
			Carrier,
			EnemyBase
		}


		/// <summary>
		/// Indexed by (int)BattleState in SetState, so entry order must match the enum: None,
		/// Start, Round, RoundInterlude, Pause, Clear, Lose, Continue, End. Adding a state without
		/// adding an entry at the same position would run the wrong handler or throw
		/// IndexOutOfRangeException.
		/// </summary>
		private readonly Action[] stateActionTable;

		private RoundManager roundManager; // ラウンド管理

		/// <summary>
		/// Starts as GiveUp and is overwritten with TimeUp by the time-limit callback or with Lose
		/// by OnDefeatObject; ShowContinuePopup sends it with both the lose and the continue
		/// request.
		/// </summary>
		private App.Service.BattleService.BattleLoseReason loseReason = App.Service.BattleService.BattleLoseReason.GiveUp;
		private UserCharacterManager characterManager;

		private BattleState state;
		/// <summary>
		/// Grows only while in the Round state, so time does not advance during the start,
		/// interlude or pause; restored from the save file by Read and written back by Write.
		/// </summary>
		private float totalElapsedTime; // 総経過時間

		private readonly App.Model.User userData;
		private readonly App.Model.Deck userDeck;
		private UI.BattleEffectBattleState stateEffect;

		private App.Service.ResponseBattleStart startResponse;
		private App.Service.ResponseBattleWin winResponse;
		private int battleID;
		/// <summary>
		/// Non-null means the next round's data has been received and its resources loaded.
		/// OnStateRoundInterlude skips the server request while it is set, and
		/// UpdateRoundOnInterlude consumes it and resets it to null when the current round reports
		/// Cleared.
		/// </summary>
		private Round nextRound = null;
		private BattleBG battleBG;

		/// <summary>
		/// Set to empty before the round-next request and to the raw server result after it
		/// succeeds; Write copies it into the save data and then empties it, so each response
		/// reaches the save file once.
		/// </summary>
		private string nextRoundResponse = null;// スキップ防止用に保存しておくレスポンス データが入っていれば送信中に中断しているので、データを使う

		// 敗北判定に使用するバトル開始からの経過時間のオフセット（時刻にして日付またぎなどが起こるとストンと飛んでしまうので、時刻の過ぎさをとっても同じ挙動にするために）
		private float loseConditionTimeOffset = 0.0f;

		/// <summary>
		/// Static, so it outlives a single BattleManager; Release resets it to null.
		/// </summary>
		private static Camera battleMain3DCamera = null;
		public static Camera GetMain3DCamera()
		{
			return battleMain3DCamera;
		}
		public static void SetMain3DCamera(Camera camera)
		{
			battleMain3DCamera = camera;
		}

		/// <summary>
		/// Layer name assigned to the background object in UpdateBackground.
		/// </summary>
		public static string LayerMask3D = "3DCharacter";

		UI.BattleEffectBattleStart battleStartEffect;

		/// <summary>
		/// Only stores the user and deck and builds the state table; no shared singletons are
		/// touched until Initialize.
		/// </summary>
		public BattleManager(App.Model.User userData, App.Model.Deck deck)
		{
			this.userData = userData;
			this.userDeck = deck;

			// 処理用テーブル
			stateActionTable = new Action[]
			{
				() => { Debug.LogError("Illigal state has required."); },
				OnStateStart,
				OnStateRound,
				OnStateRoundInterlude,
				OnStatePause,
				OnStateClear,
				OnStateLose,
				OnStateContinue,
				OnStateEnd,
			};
		}

		/// <summary>
		/// Step order matters here: the save file is read before SetupBattleCondition so a restored
		/// loseConditionTimeOffset shifts the time limit, and before the round-1 check so a resumed
		/// battle skips the opening effect. The HeaderModule, footer and time controller must
		/// already exist when this runs.
		/// </summary>
		public void Initialize(App.Model.Stage stage, App.Model.Battle battle, App.Service.ResponseBattleStart startResponse)
		{
			// 以下を消す際はバトルリリース時処理を見直してください.Clear()でいけない場合もあり得ます
			BattleConditionNotifier.Instance.Release();

			BattleTutorialManager.Instance.Initialize ();

			totalElapsedTime = 0f;
			this.startResponse = startResponse;
			battleID = battle.id;

			// Default for a fresh battle; the save read just below can overwrite it with a later
			// round.
			BattleUserState.Instance.CurrentRoundNum = 1;

			userDeck.CalcDeckInfo();

			// Read(this) sets CurrentRoundNum to the saved round plus one, e.g. saved round 1
			// gives 2, so the round-1 start effect below is not created on resume.
			if( BattleSaveDataController.Instance.IsAbortedFile() ){
				BattleSaveDataController.Instance.Read( this);
			}

			if (SetupResources() == false) {
				return;
			}

			// loseConditionTimeOffset is still 0 here unless the save read above restored it.
			if (SetupBattleCondition(battle, loseConditionTimeOffset) == false) {
				return;
			}

			var constant = new BattleUserStateConstant (userData,
				stage,
				battle,
				startResponse.round_count,
				startResponse.missions,
				startResponse.feature,
				startResponse.guild_series_id,
				startResponse.favorite_series_ids,
				startResponse.guild_buf_ability_ids);

			BattleUserState.Instance.Constant = constant;

			var userState = BattleUserState.Instance;
			// Runs after Constant is assigned so the user state has its constant data when it
			// reads from the save.
			if( BattleSaveDataController.Instance.IsAbortedFile() ){
				BattleSaveDataController.Instance.Read(userState); // コンティニュー回数にしか読み込んでいないので、継続時の再生性に影響なく、リード処理しちゃっても問題ないかと
			}
			// The continue count stored separately by SaveContinueCount replaces whatever the read
			// above produced.
			userState.ContinueCount = BattleSaveDataController.Instance.ReadContinueCount ();

			stateEffect = BattleUIManager.Instance.EffectBattleState;

			// エリア情報の設定
			BattleAreaManager.Instance.Initialize();

			// アビリティ管理
			BattleAbilityList.Instance.Initialize();

			// StartBattle relies on battleStartEffect being non-null whenever CurrentRoundNum is
			// 1, which this check guarantees.
			if (BattleUserState.Instance.CurrentRoundNum == 1) {
				battleStartEffect = BattleUIManager.Instance.BattleEffect.CreateEffectBattleStart ();
				battleStartEffect.OnBattleStartEffectEvent += OnBattleStartEffectEvent;
			}

			// Built after Constant is set, because it is given the same constant object.
			characterManager = new UserCharacterManager(userDeck, startResponse.supports, constant);

			roundManager = new RoundManager (startResponse.round_count, stateEffect);

			// Seeding the first round here means the first OnStateRoundInterlude sends no request,
			// and the first Cleared update in the interlude moves this round into the round
			// manager.
			nextRound = startResponse.round;

			BattleUIManager.Instance.HeaderModule.UpdateRoundText ();
			BattleUIManager.Instance.HeaderModule.UpdateBonusText ();

			characterManager.Initialize ();

			BattleUIManager.Instance.HeaderModule.OnClickSpeedButtonCallback += OnClickSpeedButton;
			BattleAutoModeManager.Instance.Initalize ();

			BattleGameTimeController.Instance.Initalize ();
			// The button is set from GetLastSpeedType before SpeedType is switched to UIStop two
			// lines below, so it shows the stored speed rather than the stop.
			BattleUIManager.Instance.HeaderModule.SetupSpeedButton(ConvertSpeed(BattleGameTimeController.Instance.GetLastSpeedType()));

			BattleUIManager.Instance.HeaderModule.OnPauseButtonClickCallback += OnClickPauseButton;
			BattleUIManager.Instance.FooterModule.OnChangeHolderStateCallback += OnHolderStateChanged;
			BattleGameTimeController.Instance.SpeedType = BattleGameTimeController.GameSpeedType.UIStop;

			if (battleStartEffect != null) {
				// Reads BattleCamera.MainCamera, so the battle camera must exist by the time
				// Initialize runs.
				battleStartEffect.SetCameraBasePositionX (BattleCamera.MainCamera.transform.position.x);
			}

			BattleFeverController.Instance.Initilize ();
		}

		/// <summary>
		/// state starts as None, so this first SetState always differs from the current state and
		/// runs OnStateStart.
		/// </summary>
		public void Start()
		{
			SetState(BattleState.Start);
		}

		/// <summary>
		/// characterManager is used without a null check, so Initialize must have reached the point
		/// where it is created. The singletons are released first and their game objects destroyed
		/// afterwards, with the condition notifier released last.
		/// </summary>
		public void Release()
		{
			BattleFeverController.Instance.Release ();

			BattleTutorialManager.Instance.Release ();
			UserCarrier.DestroyBattleCarrier();

			BattleUIManager.Instance.Release();

			characterManager.Release ();
			characterManager = null;

			BattleAbilityList.Instance.Release ();

			BattleAreaManager.Instance.Release ();

			if (roundManager != null) {
				roundManager.Release ();
				roundManager = null;
			}

			BattleAutoModeManager.Instance.Release ();

			BattleEnemyStrategyManager.Instance.Release ();

			stateEffect = null;

			startResponse = null;
			winResponse = null;

			battleBG = null;

			battleStartEffect = null;

			// エフェクトを消すとき対策
			battleMain3DCamera = null;

			// 最後に破棄する
			BattleConditionNotifier.Instance.Release();

			// The singletons' game objects are destroyed only after every Release call above has
			// run, since those calls still go through the Instance properties.
			UnityEngine.Object.Destroy (BattleAreaManager.Instance.gameObject);
			UnityEngine.Object.Destroy (BattleUserState.Instance.gameObject);

			UnityEngine.Object.Destroy(BattleConditionNotifier.Instance.gameObject);
			UnityEngine.Object.Destroy (BattleResourceManager.Instance.gameObject);
			UnityEngine.Object.Destroy (BattleObjectList.Instance.gameObject);

			UnityEngine.Object.Destroy (BattleGameTimeController.Instance.gameObject);

			UnityEngine.Object.Destroy (BattleTutorialManager.Instance.gameObject);
			UnityEngine.Object.Destroy (BattleAutoModeManager.Instance.gameObject);
			UnityEngine.Object.Destroy (BattleEnemyStrategyManager.Instance.gameObject);
			UnityEngine.Object.Destroy (BattleFeverController.Instance.gameObject);
			UnityEngine.Object.Destroy (BattleSpecialSkillLauncher.Instance.gameObject);

			// Effectキャッシュのクリア
			EffectSpawnManager.Instance.ClearCache (0);
		}

		/// <summary>
		/// Asserts that the loaded assets include a BattleBG prefab, instantiates it and keeps its
		/// BattleBG component for background and card-holder updates; the only return reached is
		/// true.
		/// </summary>
		private bool SetupResources()
		{
			// ロード済みのアセットデータを取得
			BattleLoadedAssets loadedAssets = BattleResourceManager.Instance.GetLoadedAssets();
			BattleAssert.UnexpectedCheck<GameObject>(loadedAssets.BattleBG, null);

			// 背景設定
			GameObject resouceObject = (GameObject) GameObject.Instantiate(loadedAssets.BattleBG);
			battleBG = resouceObject.GetComponent<BattleBG>();

			UpdateBackground ();
			UpdateBgm ();

			return true;
		}

		/// <summary>
		/// Regenerates only when both the BattleBG component and a loaded Background asset exist;
		/// UpdateRoundOnInterlude calls it again for each new round after LoadRound has supplied
		/// that round's assets.
		/// </summary>
		private void UpdateBackground()
		{
			// ロード済みのアセットデータを取得
			BattleLoadedAssets loadedAssets = BattleResourceManager.Instance.GetLoadedAssets();

			if (battleBG != null && loadedAssets.Background != null) {
				battleBG.BgLayer = LayerMask3D;
				battleBG.Generate();
			}
		}

		/// <summary>
		/// The same fever/normal choice is repeated in OnStateContinue to restore the music after
		/// the lose BGM.
		/// </summary>
		private void UpdateBgm()
		{
			// ロード済みのアセットデータを取得
			BattleLoadedAssets loadedAssets = BattleResourceManager.Instance.GetLoadedAssets();

			// フィーバー中はフィーバークエストBGMフィーバーBGMに
			if(BattleFeverController.Instance.IsFeverMode())
			{
				BattleResourceManager.Instance.PlayFeverBGM();
			}
			else
			{
				BattleResourceManager.Instance.PlayBGM(loadedAssets.BgmCueName);
			}
		}

		/// <summary>
		/// Clears this object's earlier defeat and time callbacks before adding new ones, so the
		/// second call made after a continue does not register them twice. The limit is time_limit
		/// + timeOffset compared with totalElapsedTime; e.g. time_limit 180 and a continue at
		/// RealTotalTime 150 gives a limit of 330, a fresh 180 seconds.
		/// </summary>
		private bool SetupBattleCondition(App.Model.Battle battle, float timeOffset = 0.0f)
		{
			App.Model.Battle.LoseCondition loseCondition = (App.Model.Battle.LoseCondition) battle.lose_condition;

			BattleConditionNotifier instance = BattleConditionNotifier.Instance;
			instance.RemoveStateCallbacks( BattleConditionNotifier.BattleObjectStateType.ObjectDefeated, this);
			instance.RemoveTimeCallback (this);

			instance.AddStateCallback(this, BattleConditionNotifier.BattleObjectStateType.ObjectDefeated, OnDefeatObject);

			// Only the TimeLimit and Special lose conditions get a timer; any other condition
			// loses only when the carrier is defeated.
			if ((loseCondition == App.Model.Battle.LoseCondition.TimeLimit) ||
				(loseCondition == App.Model.Battle.LoseCondition.Special)) {
				float timeLimit = battle.time_limit + timeOffset;

				// Kept so Write can save it and a resumed battle rebuilds the same limit.
				loseConditionTimeOffset = timeOffset;

				instance.AddTimeCallback(this, timeLimit, (type,time) => {
					loseReason = App.Service.BattleService.BattleLoseReason.TimeUp;
					SetState(BattleState.Lose);
				}, BattleConditionNotifier.BattleConditionCompare.More);
			}

			return true;
		}

		/// <summary>
		/// Setting the current state again is a no-op, so no handler runs twice in a row. The sleep
		/// timeout is changed only while auto mode is on: NeverSleep in Round or RoundInterlude,
		/// the system setting otherwise.
		/// </summary>
		private void SetState(BattleState state)
		{
			if(this.state != state) {
				this.state = state;

				if( BattleAutoModeManager.Instance.IsEnabled() == true )// オートに変更された
				{
					// Roundが始まるときに、インスタンス化して、Enabled状態で開始する。Screen.sleepTimeoutの制御のため
					if( state == BattleState.Round || state == BattleState.RoundInterlude)
					{
						// オートモードのときだけスリープ抑制
						Screen.sleepTimeout = SleepTimeout.NeverSleep;
					}
					else
					{
						// バトル以外に遷移するときは、スリープ抑制しない
						// もともとあるやつは、別のところで制御しているので、考慮しない
						Screen.sleepTimeout = SleepTimeout.SystemSetting;
					}
				}

				// Runs the entry handler synchronously, so any SetState that handler makes happens
				// inside this call.
				stateActionTable[(int)state]();
			}
		}

// Start 始まるまで.............
		private void OnStateStart()
		{
			// The tutorial manager calls StartBattle when its setup for this round is done.
			BattleTutorialManager.Instance.SetupTutorial(BattleUserState.Instance.CurrentRoundNum, StartBattle);
		}

		/// <summary>
		/// On round 1 the large start effect plays, and OnBattleStartEffectEvent moves on when it
		/// ends; a battle resumed at a later round plays only the short state effect and goes
		/// straight to RoundInterlude.
		/// </summary>
		private void StartBattle()
		{
			if (BattleUserState.Instance.CurrentRoundNum == 1) {
				battleStartEffect.PlayEffectBattleStart ();
			} else {
				stateEffect.Play (BattleEffectBattleState.EffectState.BattleStart, 
					(BattleEffectBattleState.EffectState state) => {
						SetState(BattleState.RoundInterlude);
					}
				);
			}
		}

		private void OnBattleStartEffectEvent(UI.BattleEffectBattleStart.BattleStartEffectEvent effectState)
		{
			// Other events from the start effect are ignored; only PlayEnd advances the battle.
			if (effectState == UI.BattleEffectBattleStart.BattleStartEffectEvent.PlayEnd) {
				// Unsubscribes before the effect is destroyed so the handler is not left on a
				// destroyed effect.
				battleStartEffect.OnBattleStartEffectEvent -= OnBattleStartEffectEvent;

				BattleUIManager.Instance.BattleEffect.DestroyEffectBattleStart ();

				stateEffect.Play (BattleEffectBattleState.EffectState.BattleStart, 
					(BattleEffectBattleState.EffectState state) => {
						SetState(BattleState.RoundInterlude);
					}
				);

				// Waits WaitTimeChangeNoLineShader seconds using the Scaled wait type before the
				// leader shader changes.
				BattleManager.NonStopTimeWaitCoroutine( () => {
					characterManager.SetLeaderNoLineShader();
				},
					WaitTimeChangeNoLineShader);
			}
		}

		/// <summary>
		/// Seconds waited after the start effect ends before SetLeaderNoLineShader runs.
		/// </summary>
		static float WaitTimeChangeNoLineShader = 3f;

// Round ラウンド中.............
		private void OnStateRound()
		{

		}

		/// <summary>
		/// The action is handed to LoadRound, which is given the deck along with the round.
		/// </summary>
		private void SetupRoundResource(App.Model.Round round, Action action)
		{
			BattleResourceManager resourceManager = BattleResourceManager.Instance;
			resourceManager.LoadRound(round, userDeck, action);
		}

// RoundInterlude ラウンドとラウンドの間.............
		private void OnStateRoundInterlude()
		{
			// The first round, or a next round that has already loaded, needs no request.
			if(nextRound != null){
				return;
			}
			// リザルトに行く前（ラウンドがまだ存在する）
			if (roundManager.HasNextRound()) {
				// 次のラウンドを取得
				UserCarrier userCarrier = characterManager.GetUserCarrier();
				// The defeated and reward-dropped lists are sent in the request and cleared only
				// when the response arrives. nextRound is set only inside the resource-load
				// callback, so UpdateRoundOnInterlude keeps waiting until loading finishes. If the
				// request fails the callback never runs and the interlude keeps waiting.
				App.Core.Coroutine.BeginCoroutine(BattleRoundNextCoroutine(startResponse.battle_token, battleID, userCarrier, BattleUserState.Instance, (battleRoundNext) => {
					SetupRoundResource(battleRoundNext.round, () => {
						nextRound = battleRoundNext.round;
					});
					BattleUserState.Instance.ClearDefeatedEnemies();
					BattleUserState.Instance.ClearRewardDropedEnemies();
				}), BattleGameTimeController.Instance);
			} else {
			}
		}

// End 終わったとき.............
		private void OnStateEnd()
		{
			// Compared against IsClear() below, so the area must report cleared for the win path
			// to count it as cleared.
			bool isWin = true;
			// Clearing the save here stops a finished battle from being offered for resume.
			BattleSaveDataController.Instance.Clear();
			UserData.EnemyBookList = null;

			SceneLabel sceneLabel = SceneLabel.QuestSelect;
			Hashtable questSelectHonne = new Hashtable ();
			BattleUserStateConstant constant = BattleUserState.Instance.Constant;

			Stage stage = constant.Stage;

			// Tutorial battles leave through the tutorial flow and skip every scene choice below.
			if (BattleTutorialManager.IsInTutorial ()) {
				TutorialManager.Instance.NextScene ();
				return;
			}

			// Defense quests return to MyPage instead of quest selection, on both the win and the
			// lose path.
			if (stage.Area.Quest.IsDefense ()) {
				sceneLabel = SceneLabel.MyPage;
			}

			// クエスト選択シーンに戻るのはいくつか条件によって分岐する
			if (winResponse == null) {
				// 敗戦
				questSelectHonne.Add(QuestSelectPackage.Keys.AreaId.ToString(), stage.area_id.ToString());
				// winResponse is null unless OnResultClear stored a win, so every lose or give-up
				// path ends here.
				Singleton<SceneManager>.Instance.NextScene (sceneLabel, true, global::UI.TransitionEffect.EffectType.Fade, questSelectHonne); // QuestSelectに戻る
				return;
			} else {
				// クリア
				int areaId = winResponse.user_area.area_id;
				UserArea userAreaAfterWin = UserData.Area.FindByAreaId(areaId);
				// クリア済みでしかも「初戦」でも「進化」でもなければクエスト選択シーンへ
				bool isUserAreaClear = (userAreaAfterWin != null) ? (userAreaAfterWin.IsClear() == isWin) : false;
				bool isUserAreaFinalEvolve = (userAreaAfterWin != null) && (userAreaAfterWin.Area != null) && (userAreaAfterWin.Area.Quest != null) && (userAreaAfterWin.Area.Quest.IsFinalEvolve());

				// Passing the area id makes quest selection open on this area when it is not yet
				// cleared, when the battle has a feature, or when the quest is a final evolve.
				if (!isUserAreaClear || constant.Feature != null || isUserAreaFinalEvolve) {
					questSelectHonne.Add(QuestSelectPackage.Keys.AreaId.ToString(), stage.area_id.ToString());
				}
				
				// FindByStageId is assumed to return a stage here; its Stage is filled in from the
				// constant stage when missing so IsDoneAfterAdv has data to check.
				UserStage us = UserData.Stage.FindByStageId(stage.id);
				if (us.Stage == null) {
					us.Stage = stage;
				}
				// When the after-stage story has not been seen, the Adv scene is shown first and
				// told through NextSceneLabel where to go after it.
				if (!us.IsDoneAfterAdv()) {
					questSelectHonne["Stage"] = stage;
					questSelectHonne[AdvPackage.Keys.AdvId.ToString()] = stage.after_adv_id.ToString();
					questSelectHonne[AdvPackage.Keys.NextSceneLabel] = sceneLabel.ToString();
					Singleton<SceneManager>.Instance.NextScene (SceneLabel.Adv, true, global::UI.TransitionEffect.EffectType.Fade, questSelectHonne);
				} else {
					Singleton<SceneManager>.Instance.NextScene (sceneLabel, true, global::UI.TransitionEffect.EffectType.Fade, questSelectHonne); // QuestSelectに戻る
				}
			}
		}

// Lose 負けたとき（コンティニューする前）................
		private void OnStateLose()
		{
			// Saving stays disabled while lost, so the lost state is not written;
			// BattleContinueCoroutine enables it again once a continue is accepted.
			BattleSaveDataController.Instance.Disable();

			// 負けたBGMを再生する
			BattleResourceManager.Instance.PlayBGM("JNG1002");
			BattleResourceManager.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.BattleFaile);
			// The continue/give-up choice appears only after the lose effect finishes.
			stateEffect.Play(BattleEffectBattleState.EffectState.BattleLose,
				(BattleEffectBattleState.EffectState state) => {
					ShowContinuePopup();
				}
			);
		}

		/// <summary>
		/// Give up clears the save and sends the lose request, then moves to End; continue sends
		/// the continue request, then moves to Continue. If a request fails, its coroutine stops
		/// before the callback and the state stays Lose.
		/// </summary>
		private void ShowContinuePopup() {
			BattleManager battleManager = this;
			BattleUIManager.Instance.BattlePopups.ShowDefeatPopup(delegate(bool bGiveUp) {
				if (bGiveUp) {
					BattleSaveDataController.Instance.Clear ();
					App.Core.Coroutine.BeginCoroutine(BattleLoseCoroutine(battleManager.startResponse.battle_token, battleManager.battleID, BattleUserState.Instance, battleManager.loseReason, delegate {
						battleManager.SetState(BattleState.End);
					}), BattleGameTimeController.Instance);
				} else {
					App.Core.Coroutine.BeginCoroutine(BattleContinueCoroutine(battleManager.startResponse.battle_token, battleManager.battleID, BattleUserState.Instance, battleManager.loseReason, delegate {
						battleManager.SetState(BattleState.Continue);
					}), BattleGameTimeController.Instance);
				}
			});
		}

// Continue コンティニュー後.............
		private void OnStateContinue()
		{
			// ラウンド開始前に戻す

			// ロード済みのアセットデータを取得
			BattleLoadedAssets loadedAssets = BattleResourceManager.Instance.GetLoadedAssets();

			// フィーバー中はフィーバーBGMに
			if (BattleFeverController.Instance.IsFeverMode()) {
				BattleResourceManager.Instance.PlayFeverBGM();
			} else {
				BattleResourceManager.Instance.PlayBGM(loadedAssets.BgmCueName);
			}

			BattleUserState userState = BattleUserState.Instance;
			// Game time stays stopped until OnContinueEffectCompleted calls RevertSwitchedSpeed.
			BattleGameTimeController.Instance.SpeedType = BattleGameTimeController.GameSpeedType.UIStop;

			// コンティニュー回数を増やす
			userState.ContinueCount++;
			// Stored through its own save call, and Initialize reads it back with
			// ReadContinueCount.
			BattleSaveDataController.Instance.SaveContinueCount (userState.ContinueCount);

			// 表示上のタイムを進めない
			userState.ResetDisplayBaseTime();

			characterManager.ResetOnContinue();

			roundManager.ResetOnContinue();

			// Passing RealTotalTime as the offset restarts the time limit from now; e.g. a 120 s
			// limit with 95 s already played fires when total elapsed time passes 215.
			SetupBattleCondition(userState.Constant.Battle, userState.RealTotalTime);

			// カーリアを飛び降りさせる
			UserCarrier userCarrier = characterManager.GetUserCarrier();

			// ラウンド開始前に進み直す
			// 味方キャラの召喚
			userCarrier.PlayContinueEffect( () => {
				// The state becomes Round right after this call while the effect is still playing;
				// UIStop keeps game time frozen until the callback runs.
				OnContinueEffectCompleted();
			});

			// ステートを変更
			SetState(BattleState.Round);
		}

		/// <summary>
		/// Restores speed, re-summons all characters and refills special skill points once the
		/// carrier's landing animation is over.
		/// </summary>
		private void OnContinueEffectCompleted()
		{
			// 以下の処理は飛び降りるアニメーションが再生されている間に飛ばすと気持ち悪いので
			// アニメーションが終わった後で飛ばす
			//	キャラの情報を戻す.
			BattleGameTimeController.Instance.RevertSwitchedSpeed();

			characterManager.SummonAll();

			// スペシャルスキルポイントをもとに戻す
			characterManager.ChargeMaxSpecialSkillPointAll ();
		}

// Pause つまりポーズ................
		private void OnStatePause()
		{
			// ポーズボタン押したら、次の処理に行くまで待たせる。
		}

// Clear 勝利（まだリザルトを渡す前）................
		private void OnStateClear()
		{
			// BattleClearByDefeatCheck or OnBattleClearFixed may already have created and started
			// the clear effect, so it is only started here when none exists or it has stopped.
			var effect = BattleUIManager.Instance.BattleEffect.GetEffectBattleClear ();
			if( effect == null || (effect != null && !effect.IsPlaying)) {
				PlayBattleClearEffect ((Round.WinCondition)BattleUserState.Instance.CurrentRound.condition_type);
			}

			BattleConditionNotifier.Instance.NotifyBattleClearCallback (BattleUserState.Instance.CurrentRound.condition_type);	
		}

		/// <summary>
		/// Reuses an existing clear effect or creates one, sets up the clear pose on user
		/// characters and the carrier, and hides the gauge. When the effect ends it requests the
		/// win result, clears the save data and hands the response to OnResultClear.
		/// </summary>
		private void PlayBattleClearEffect(Round.WinCondition winCondition)
		{
			UI.BattleEffectBattleClear effect = BattleUIManager.Instance.BattleEffect.GetEffectBattleClear ();
			if (effect == null) {
				effect = BattleUIManager.Instance.BattleEffect.CreateEffectBattleClear ();
			}
			var userCharacters = BattleObjectList.Instance.Find<UserCharacter> ();
			foreach (var userCharacter in userCharacters) {
				userCharacter.SetupBattleClearEffect ();
			}
			var carrier = characterManager.GetUserCarrier ();
			carrier.SetupBattleClearEffect ();
			BattleUIManager.Instance.BattleEffect.SetGaugeVisible (false);

			effect.PlayEffectBattleClear(winCondition, () => {
				// The level-up panel is not created in the tutorial, so OnResultClear then goes
				// straight to the win popup.
				if (!BattleTutorialManager.IsInTutorial ()) {
					BattleUIManager.Instance.BattleEffect.CreateLevelUpParam ();
				}
				// 結果リザルトを取得する
				App.Core.Coroutine.BeginCoroutine(BattleWinCoroutine(startResponse.battle_token, battleID, carrier, BattleUserState.Instance, (battleWin) => {
					BattleSaveDataController.Instance.Clear();
					OnResultClear(battleWin);
				}), BattleGameTimeController.Instance);
			});
		}

		/// <summary>
		/// Static check run with a batch of just-defeated objects; it returns true only on the
		/// final round, when no clear effect exists yet, and, for OrTimeLimit conditions, while
		/// round time remains. On true it also prepares every enemy's clear effect.
		/// </summary>
		public static bool BattleClearByDefeatCheck(List<BattleObject> defeats) {
			bool result = false;

			if (BattleUserState.Instance.CurrentRoundNum != BattleUserState.Instance.Constant.RoundNum) {
				return result;
			}

			if (BattleUIManager.Instance.BattleEffect.GetEffectBattleClear () != null) {
				return false;
			}

			if (BattleUserState.Instance.CurrentRound.condition_type == (int)Round.WinCondition.BossDefeatOrTimeLimit
				|| BattleUserState.Instance.CurrentRound.condition_type == (int)Round.WinCondition.EnemiesDefeatOrTimeLimit){

				if (Mathf.Approximately (BattleUserState.Instance.GetRoundRemainTime (), 0f)) {
					return false;
				}
			}

			bool isBossDefeat = false;
			// Every object in the area's enemy list is cast to EnemyCharacter.
			List<EnemyCharacter> enemies = BattleAreaManager.Instance.GetEnemyList().ConvertAll<EnemyCharacter>(obj => (EnemyCharacter)obj);
			// isBossDefeat becomes true only when a boss is among the objects in this batch, not
			// when one was defeated earlier.
			List<EnemyCharacter> defeatEnemies = enemies.FindAll (enemy => {
				foreach(var defeat in defeats) {
					if (object.ReferenceEquals (enemy, defeat)) {
						if (enemy.IsBoss()) {
							isBossDefeat = true;
						}
						return true;
					}
				}
				return false;
			});

			if (BattleUserState.Instance.CurrentRound.condition_type == (int)Round.WinCondition.BossDefeat
				|| BattleUserState.Instance.CurrentRound.condition_type == (int)Round.WinCondition.BossDefeatOrTimeLimit){

				if (isBossDefeat) {
					// A boss-type clear needs every defeated boss or rival counted; e.g. 1 boss
					// and 1 rival on field plus 0 not appearing gives 2, and the check passes once
					// both are defeated.
					int searchCount = BattleUserState.Instance.BossAndRivalEnemy
						+ BattleUserState.Instance.NotAppearanceRivalEnemy
						+ BattleUserState.Instance.NotAppearanceSecretBossEnemy;
					var bosses = enemies.FindAll (enemy => {
						return  enemy.IsDefeat() && (enemy.IsBoss() || enemy.IsRival() == true);
					});
					if (bosses.Count == searchCount) {
						BattleClearByDefeatSetupEnemies (enemies, defeatEnemies);
						result = true;
					}
					// A boss-type condition with a boss in this batch returns here whatever the
					// count; otherwise the method falls through to the enemies check below.
					return result;
				}
			}

			if (BattleUserState.Instance.CurrentRound.condition_type == (int)Round.WinCondition.EnemiesDefeat
				|| BattleUserState.Instance.CurrentRound.condition_type == (int)Round.WinCondition.EnemiesDefeatOrTimeLimit){

				// An all-enemies clear needs the defeated count to equal lesser plus boss/rival
				// plus the not-appearing ones; e.g. 5 lesser and 1 boss gives 6.
				var searchCount = BattleUserState.Instance.LesserEnemy 
					+ BattleUserState.Instance.BossAndRivalEnemy
					+ BattleUserState.Instance.NotAppearanceRivalEnemy
					+ BattleUserState.Instance.NotAppearanceSecretBossEnemy;
				var defeatedEnemies = enemies.FindAll (enemy => {
					return enemy.IsDefeat() == true;
				});
				if (defeatedEnemies.Count == searchCount) {
					BattleClearByDefeatSetupEnemies (enemies, defeatEnemies);
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Enemies in this defeat batch show Escaped when retreated or a rival and Defeated
		/// otherwise. Enemies defeated earlier are removed unless they are rivals or retreated, and
		/// enemies still alive are shown as Escaped.
		/// </summary>
		private static void BattleClearByDefeatSetupEnemies(List<EnemyCharacter> enemies, 
			List<EnemyCharacter>  defeatEnemies) {
			var effect = BattleUIManager.Instance.BattleEffect.CreateEffectBattleClear ();
			foreach (var enemy in enemies) {
				if (defeatEnemies.Contains (enemy)) {
					if (enemy.IsRetreated ()) {
						enemy.SetupBattleClearEffect (UI.BattleEffectBattleClear.EnemyLoseType.Escaped);
					} else if (enemy.IsBoss ()) {
						enemy.SetupBattleClearEffect (UI.BattleEffectBattleClear.EnemyLoseType.Defeated);
					} else if (enemy.IsRival ()) {
						enemy.SetupBattleClearEffect (UI.BattleEffectBattleClear.EnemyLoseType.Escaped);
					} else {
						enemy.SetupBattleClearEffect (UI.BattleEffectBattleClear.EnemyLoseType.Defeated);
					}
				} else {
					if (enemy.IsDefeat ()) {
						if( !enemy.IsRival() && !enemy.IsRetreated() ){
							enemy.SetRemoveForce();
						}
					} else {
						enemy.SetupBattleClearEffect (UI.BattleEffectBattleClear.EnemyLoseType.Escaped);
					}
				}
			}
			// The camera focus on the last defeated enemy is set after every enemy has its lose
			// type.
			effect.SetLastDefeatEnemyFocused ();
		}

		private void OnResultClear(App.Service.ResponseBattleWin battleWin)
		{
			// Stored for OnStateEnd, which treats a non-null winResponse as a win.
			this.winResponse = battleWin;

			// Null when PlayBattleClearEffect skipped creating it in the tutorial, in which case
			// the win popup is shown directly.
			BattleEffectLevelUpParam levelUpParam = BattleUIManager.Instance.BattleEffect.GetLevelUpParam ();
			// 結果ポップアップ表示
			BattleTutorialManager.Instance.OnBattleClear (() => {
				if ( levelUpParam != null) {
					levelUpParam.SetData (BattleUserState.Instance, () => {
						BattleUIManager.Instance.BattleEffect.DestroyEffectLevelUpParam ();
						BattleUIManager.Instance.BattlePopups.ShowWinPopup ( battleWin, (bool bOk) => {
							OnResultClearConfirm ( battleWin);
						});
					});
				} else {
					BattleUIManager.Instance.BattlePopups.ShowWinPopup ( battleWin, (bool bOk) => {
						OnResultClearConfirm ( battleWin);
					});
				}
			});
		}

		// 入手物品表示ポップアップ
		private void OnResultClearConfirm(App.Service.ResponseBattleWin battleWin)
		{
			// Shown after the win popup is closed; closing it leads to the optional event result
			// and then End.
			BattleUIManager.Instance.BattlePopups.ShowBonusPopup (battleWin, (bool bOk) => {
				OnBounusPopupConfirm (battleWin);
			} );
		}

		private void OnBounusPopupConfirm(App.Service.ResponseBattleWin battleWin)
		{
			// フィーチャー専用の勝利リザルト
			if ((battleWin.feature != null) && IsShowEventResultPopup(battleWin.feature, battleWin.user_stage.stage_id)) {
				// フィーチャークエストでバトル勝利だった場合の追加表示
				BattleUIManager.Instance.BattlePopups.ShowEventResultPopup (battleWin,  (bool bOK) => {
					SetState(BattleState.End);
				});
			} else {
				SetState(BattleState.End);
			}
		}

		/// <summary>
		/// リザルトでのポップアップを表示するかどうか
		/// </summary>
		/// <returns><c>true</c>, if show event result popup was ised, <c>false</c> otherwise.</returns>
		private bool IsShowEventResultPopup(UserFeature userFeature, int stageId)
		{
			// With no feature definition it returns false. GvG, raid and evolution features always
			// show the popup; other features show it on a floor rival stage of a GC feature or
			// when a rival has been defeated.
			var feature = userFeature.Feature;

			if (feature == null) {
				return false;
			}

			if (feature.IsGvg ()) {
				return true;
			}

			if (feature.IsRaid ()) {
				return true;
			}

			if (feature.IsEvolution ()) {
				return true;
			}

			// ライバルを倒した時
			if ((feature.IsGc() && userFeature.HasFloor () && userFeature.floor.IsRivalStage(stageId))
				|| userFeature.HasDefeatedRival ()) {
				return true;
			}


			return false;
		}

		// 敵を倒した時に、対象が主人だった場合は負け
		private void OnDefeatObject(BattleConditionNotifier.BattleObjectStateType type, BattleObject obj)
		{
			// Only the carrier's defeat loses the battle; the defeat of any other object is
			// ignored here.
			if (obj.GetTag() == (int)BattleManager.BattleObjectTags.Carrier) {
				loseReason = App.Service.BattleService.BattleLoseReason.Lose;
				SetState(BattleState.Lose);
			}
		}

		/// <summary>
		/// Auto mode overrides the speed type; Normal, Faster and Fastest map to Normal, Middle and
		/// High, and any other type, such as UIStop, shows as Normal.
		/// </summary>
		private SpeedButton.GameSpeed ConvertSpeed(BattleGameTimeController.GameSpeedType speedType)
		{
			// オートモードなら
			if (BattleAutoModeManager.Instance.IsEnabled ()) {
				return SpeedButton.GameSpeed.AutoMode;
			}

			switch (speedType) {
			case BattleGameTimeController.GameSpeedType.Normal:
				return SpeedButton.GameSpeed.Normal;
			case BattleGameTimeController.GameSpeedType.Faster:
				return SpeedButton.GameSpeed.Middle;
			case BattleGameTimeController.GameSpeedType.Fastest:
				return SpeedButton.GameSpeed.High;
			}

			return SpeedButton.GameSpeed.Normal;
		}

		/// <summary>
		/// Each press walks Normal, Faster, Fastest, then auto mode on, then auto off with the next
		/// speed from SwitchSpeed. When speed changes are disabled, nothing changes and the current
		/// display is returned.
		/// </summary>
		private SpeedButton.GameSpeed OnClickSpeedButton()
		{
			BattleGameTimeController gameTime = BattleGameTimeController.Instance;
			BattleAutoModeManager autoMode = BattleAutoModeManager.Instance;

			// 現状のスピード
			BattleGameTimeController.GameSpeedType speedType = gameTime.GetLastSpeedType ();


			// オートモードに入れる
			if(BattleUIManager.Instance.IsUIDisabled(BattleUIManager.UISystemType.SPEED_CHANGE) == false)
			{
				if( speedType == BattleGameTimeController.GameSpeedType.Fastest && autoMode.IsEnabled() == false) {
					autoMode.Enable();
				} else {
					autoMode.Disable();
					speedType = gameTime.SwitchSpeed();
				}
			}

			return ConvertSpeed( speedType );
		}

		/// <summary>
		/// Pause opens only during Round and when the pause UI is enabled; Resume also calls this
		/// after the app returns.
		/// </summary>
		public void OnClickPauseButton()
		{
			if (
				BattleUIManager.Instance.IsUIDisabled (BattleUIManager.UISystemType.PAUSE) == false
				&& state == BattleState.Round
			) {
				SetState (BattleState.Pause);
				// ポーズを起動
				BattleUIManager.Instance.BattlePopups.ShowPausePopup (OnClosePausePopup);
			}
		}

		/// <summary>
		/// Give up always sends GiveUp as the lose reason and then moves to End; closing otherwise
		/// returns to Round.
		/// </summary>
		private void OnClosePausePopup(bool bGiveUp)
		{
			if (bGiveUp) {
				App.Core.Coroutine.BeginCoroutine(BattleLoseCoroutine(startResponse.battle_token, battleID, BattleUserState.Instance, App.Service.BattleService.BattleLoseReason.GiveUp, () => {
					SetState(BattleState.End);
				}), BattleGameTimeController.Instance);
			} else {
				SetState(BattleState.Round);
			}
		}

		/// <summary>
		/// The background is disabled while a card is being chosen and enabled again on launch or
		/// cancel.
		/// </summary>
		private void OnHolderStateChanged(BattleFooterModule.CardHolderEvent holderEvent)
		{
			switch (holderEvent.state) {
			case BattleFooterModule.CardHolderEventState.Launch:
			case BattleFooterModule.CardHolderEventState.Cancel:
				battleBG.SetEnable (true);
				break;
			case BattleFooterModule.CardHolderEventState.Choise:
				battleBG.SetEnable (false);
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Registered from UpdateRoundOnInterlude for the final round; only defeat-based conditions
		/// start the clear effect.
		/// </summary>
		private void OnBattleClearFixed(BattleConditionNotifier.BattleConditionType type, int winCondition) {
			var winConditionType = (Round.WinCondition)winCondition;
			switch (winConditionType) {
			case Round.WinCondition.EnemiesDefeat:
			case Round.WinCondition.BossDefeat:
			case Round.WinCondition.EnemiesDefeatOrTimeLimit:
			case Round.WinCondition.BossDefeatOrTimeLimit:
				this.PlayBattleClearEffect (winConditionType);
				break;
			default:
				break;
			}
		}

		// ラウンド中の更新
		private void UpdateRound(float elapsedTime)
		{
			// Each step first advances totalElapsedTime and fires any time callback, so the
			// time-limit loss is checked before characters and the area update.
			BattleConditionNotifier conditionNotifier = BattleConditionNotifier.Instance;
			BattleUserState userState = BattleUserState.Instance;

			totalElapsedTime += elapsedTime;
			conditionNotifier.NotifyTimeCallback (totalElapsedTime);
			// Mirrored into the user state for requests, saves and the continue offset.
			userState.RealTotalTime = totalElapsedTime;

			BattleAbilityList.Instance.CheckAbilities ();

			characterManager.Update (elapsedTime);
			BattleAreaManager.Instance.AreaUpdate (elapsedTime, false);

			if (roundManager != null) {
				// WaitForNext and Cleared both hand control to the interlude, which decides
				// whether to load another round or clear the battle.
				switch (roundManager.Update (elapsedTime)) {
				case RoundManager.RoundUpdateState.WaitForStart:
					Debug.LogError ("Illigal battle state.");
					break;
				case RoundManager.RoundUpdateState.Running:
					break;
				case RoundManager.RoundUpdateState.WaitForNext:
				case RoundManager.RoundUpdateState.Cleared:
					SetState (BattleState.RoundInterlude);
					break;
				}
			}
		}

		// ラウンド間の更新
		private void UpdateRoundOnInterlude(float elapsedTime)
		{
			// The area keeps updating between rounds with the flag set to true, as in UpdateStart.
			BattleAreaManager.Instance.AreaUpdate (elapsedTime, true);

			if (roundManager != null) {
				switch (roundManager.Update (elapsedTime)) {
				case RoundManager.RoundUpdateState.WaitForStart:
				case RoundManager.RoundUpdateState.WaitForNext:
					break;
				// A round that starts running switches back to Round and tells the characters
				// which round began.
				case RoundManager.RoundUpdateState.Running:
					SetState (BattleState.Round);
					characterManager.OnRoundStart (BattleUserState.Instance.CurrentRoundNum);
					break;
				case RoundManager.RoundUpdateState.Cleared:
					if (roundManager.HasNextRound ()) {
						// 次のラウンドの準備ができていれば進める
						if (nextRound != null) {
							// Background and BGM are refreshed before SetNextRound so they use the
							// resources LoadRound prepared for this round.
							UpdateBackground ();
							UpdateBgm ();

							Round round = nextRound;
							// Reset before SetNextRound so the next interlude sends a new request.
							nextRound = null;
							roundManager.SetNextRound (round, totalElapsedTime);
							characterManager.OnSetNextRound (BattleUserState.Instance.CurrentRoundNum);

							// 最終ラウンドなら勝利確定時のコールバックを登録
							if (BattleUserState.Instance.CurrentRoundNum == BattleUserState.Instance.Constant.RoundNum) {
								int conditionType = BattleUserState.Instance.CurrentRound.condition_type;
								if (conditionType == (int)Round.WinCondition.EnemiesDefeat
									|| conditionType == (int)Round.WinCondition.BossDefeat
									|| conditionType == (int)Round.WinCondition.EnemiesDefeatOrTimeLimit
									|| conditionType == (int)Round.WinCondition.BossDefeatOrTimeLimit) {
									BattleConditionNotifier.Instance.AddBattleClearFixedCallback (this, conditionType, OnBattleClearFixed);
								}
							}
						}
					} else {
						// With no rounds left the round manager is released and the battle moves
						// to Clear.
						roundManager.Release ();
						SetState (BattleState.Clear);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Lets the area animate during the opening effects without advancing battle time.
		/// </summary>
		private void UpdateStart(float elapsedTime)
		{
			BattleAreaManager.Instance.AreaUpdate (elapsedTime, true);
		}

		/// <summary>
		/// Game time is read once per frame and passed to one updater. Pause, Clear, Lose, Continue
		/// and End get no per-frame work; their progress is driven by callbacks.
		/// </summary>
		public bool Update()
		{
			BattleGameTimeController gameTime = BattleGameTimeController.Instance;
			float elapsedTime = gameTime.ElapsedTime ();

			switch (state) {
			case BattleState.Round:
				UpdateRound(elapsedTime);
				break;
			case BattleState.RoundInterlude:
				UpdateRoundOnInterlude(elapsedTime);
				break;
			case BattleState.Start:
				UpdateStart(elapsedTime);
				break;
			case BattleState.Pause:
				break;
			}

			// ゲーム終了が来たらreturn false
			return (state != BattleState.End);
		}

		/// <summary>
		/// Gives the device back its normal sleep timeout while the app is suspended in auto mode.
		/// </summary>
		public void Suspend()
		{
			if (BattleAutoModeManager.Instance.IsEnabled ()) {
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
			}
		}

		/// <summary>
		/// Reapplies the auto-mode sleep block for Round and RoundInterlude, then opens the pause
		/// popup if the battle is in Round.
		/// </summary>
		public void Resume()
		{
			if(BattleAutoModeManager.Instance.IsEnabled() == true)// オートに変更された
			{
				// Roundが始まるときに、インスタンス化して、Enabled状態で開始する。Screen.sleepTimeoutの制御のため
				if( state == BattleState.Round || state == BattleState.RoundInterlude)
				{
					// オートモードのときだけスリープ抑制
					Screen.sleepTimeout = SleepTimeout.NeverSleep;
				}
			}

			OnClickPauseButton();
		}

		//バトルシーンでコルーチンを使用する場合には
		//ドアイン処理と同じタイミングで限界しやすい（コルーチンを抜けてから発動させる）ため、危険。
		//X秒後に実行したい、次ラウンドへ行った時に次行動（＋効果/演出）に入りたい、
		//等の「なるべくだったらこのタイミングで削除してもされなくてもどっちでも良い」処理用の関数

		/// <summary>
		/// ポーズ中であってもUnscaledTime単位で処理
		/// </summary>
		public static void UnscaledTimeWaitCorutie( Action action, float time)
		{
			// A time of zero or below runs the action at once, with no coroutine.
			if (time <= Mathf.Epsilon) {
				action ();
				return;
			}
			// Waits in unscaled time, so pause and speed changes do not affect the delay.
			App.Core.Coroutine.BeginCoroutine(BattleTimeCoroutine( action, time, BattleGameTimeController.BattleWaitForSecond.Type.UnScaled), BattleGameTimeController.Instance);
		}

		/// <summary>
		/// ゲームスピードによって時間の加減速がある（例：3倍速なら3倍に）通常の待機
		/// </summary>
		public static void GameTimeWaitCoroutine( Action action, float time)
		{
			if (time <= Mathf.Epsilon) {
				action ();
				return;
			}
			// Waits in game-speed time, so the delay shortens as the game speed rises.
			App.Core.Coroutine.BeginCoroutine(BattleTimeCoroutine( action, time, BattleGameTimeController.BattleWaitForSecond.Type.GameSpeed), BattleGameTimeController.Instance);
		}

		/// <summary>
		/// 停止しない時間待機のためのコルーチン。
		/// 例：クリティカル演出中など、ずっと表示したいときはバトルエフェクトを使わず
		/// Enumerator（コルーチン）で表示して、この関数で削除する
		/// </summary>
		public static void NonStopTimeWaitCoroutine( Action action, float time)
		{
			if (time <= Mathf.Epsilon) {
				action ();
				return;
			}
			// Waits with the Scaled type used for delays that must not stop during pauses.
			App.Core.Coroutine.BeginCoroutine(BattleTimeCoroutine( action, time, BattleGameTimeController.BattleWaitForSecond.Type.Scaled), BattleGameTimeController.Instance);
		}

		/// <summary>
		/// bIgnoreStop picks the Scaled wait; otherwise the game-speed wait is used.
		/// </summary>
		public static void TimeWaitCoroutine( Action action, float time, bool bIgnoreStop = false)
		{
			if (bIgnoreStop) {
				NonStopTimeWaitCoroutine (action, time);
			} else {
				GameTimeWaitCoroutine (action, time);
			}
		}

		/// <summary>
		/// Yields a single BattleWaitForSecond, whose type decides which clock counts the time,
		/// then runs the action.
		/// </summary>
		private static IEnumerator BattleTimeCoroutine( Action action, float time, BattleGameTimeController.BattleWaitForSecond.Type type)
		{
			yield return new BattleGameTimeController.BattleWaitForSecond (time, type);
			action ();
			yield break;
		}

		/// <summary>
		/// Waits the given number of frames; e.g. 2 yields twice before the action, and 0 or less
		/// skips the loop.
		/// </summary>
		public static void FrameWaitCoroutine( Action action, int frame)
		{
			App.Core.Coroutine.BeginCoroutine(BattleFrameCoroutine( action, frame), BattleGameTimeController.Instance);
		}

		private static IEnumerator BattleFrameCoroutine( Action action, int frame)
		{
			int waitFrame = 0;
			while (waitFrame < frame) {
				yield return null;
				++waitFrame;
			}
			action ();
			yield break;
		}

		// 以下API

		// リザルト情報取得
		private IEnumerator BattleRoundNextCoroutine(string battleToken, int battleID, UserCarrier carrier, BattleUserState userState, Action<App.Service.ResponseBattleRoundNext> action)
		{
			// Writing with an empty response first records that a round-next request has begun
			// before it is sent.
			nextRoundResponse = string.Empty;
			BattleSaveDataController.Instance.Write ( this);

			App.Service.BattleService battleService = new App.Service.BattleService();
			yield return battleService.RequestRoundNext(battleToken, battleID, userState.CurrentRoundNum, userState.GetDefeatedEnemies(), userState.GetRewardDropedEnemies(),
				userState.RealTotalTime, userState.RiderDefeatCount, userState.TotalCarrierDamage, carrier.GetHp(), userState.SupportUsedCount, userState.MaxAttackDamage, userState.RivalRoundDamage);

			// On error the coroutine stops, the callback never runs, and nextRound stays null.
			if (battleService.ResponseRoundNext == null || battleService.ResponseRoundNext.IsError == true) {
				// エラー
				yield break;
			}

			// The raw response is saved together with the battle state, then the end-transaction
			// request follows.
			nextRoundResponse = battleService.LastRawResult; // スキップ防止用の送信後、はじめて保存する既存レスポンスデータを付加する
			yield return BattleTutorialManager.Instance.TutorialStep (TutorialManager.Step.BattleRoundClear);

			yield return BattleTutorialManager.Instance.SetupTutorialCoroutine( userState.CurrentRoundNum + 1);

			BattleSaveDataController.Instance.Write ( this);
			BattleSaveDataController.Instance.Save ();
			SaveBattleOption();

			// The callback runs only if the end transaction also succeeds.
			yield return BattleSaveDataController.Instance.RequestEndTransaction (battleService);

			if ((battleService.ResponseEndTransaction == null) || (battleService.ResponseEndTransaction.IsError == true)) {
				yield break;
			}
			
			action(battleService.ResponseRoundNext);
		}

		// リザルト情報取得
		private IEnumerator BattleWinCoroutine(string battleToken, int battleID, UserCarrier carrier, BattleUserState userState, Action<App.Service.ResponseBattleWin> action)
		{
			App.Service.BattleService battleService = new App.Service.BattleService();
			// The result also reports the combo ids and counts used.
			yield return battleService.RequestWin(battleToken, battleID, 
				userState.GetDefeatedEnemies(), 
				userState.GetRewardDropedEnemies(), 
				userState.RealTotalTime,
				userState.RiderDefeatCount,
				userState.TotalCarrierDamage,
				carrier.GetHp(),
				userState.SupportUsedCount,
				userState.MaxAttackDamage,
				userState.GetUseComboIds(),
				userState.GetUseComboCounts(),
				userState.RivalRoundDamage);

			if (battleService.ResponseBattleWin == null || battleService.ResponseBattleWin.IsError == true) {
				// エラー
				yield break;
			}

			// All reward groups in the response are received before the area and stage data are
			// merged.
			App.Receivable.Receive(battleService.ResponseBattleWin.area_clear_rewards);
			App.Receivable.Receive(battleService.ResponseBattleWin.first_clear_rewards);
			App.Receivable.Receive(battleService.ResponseBattleWin.regular_clear_rewards);
			App.Receivable.Receive(battleService.ResponseBattleWin.defeat_rewards);
			App.Receivable.Receive(battleService.ResponseBattleWin.mission_rewards);
			App.Receivable.Receive(battleService.ResponseBattleWin.feature_rewards);

			App.Receivable.ReceiveCash(battleService.ResponseBattleWin.gain_cash);
			App.Receivable.ReceiveExp(battleService.ResponseBattleWin.gain_exp);

			// クエスト情報更新
			UserData.Area.Merge(battleService.ResponseBattleWin.user_area);
			UserData.Stage.Merge(battleService.ResponseBattleWin.user_stage, battleService.ResponseBattleWin.battle, battleService.ResponseBattleWin.missions);

			// フィーチャー情報更新
			UserFeature userFeature = battleService.ResponseBattleWin.feature;
			if (userFeature != null) {
				UserData.Feature.Merge(userFeature);
			}
			// フィーチャーハンティング情報更新
			var featureHunt = battleService.ResponseBattleWin.feature_hunt;
			if (featureHunt != null) {
				UserData.Feature.Merge (featureHunt);
			}
			if (battleService.ResponseBattleWin.is_defense) {
				UserData.QuestDefense = null;
			}
			SaveBattleOption ();


			// ギルドボード新規メッセージ
			UserData.HasNewGuildBoardMessage = battleService.ResponseBattleWin.has_new_guild_board_message;

			// The tutorial clear step runs before the callback that clears the save data and shows
			// the results.
			yield return BattleTutorialManager.Instance.TutorialStep (TutorialManager.Step.BattleClear);

			action(battleService.ResponseBattleWin);
		}

		// ゲームオーバー
		private IEnumerator BattleLoseCoroutine(string battleToken, int battleID, BattleUserState userState, App.Service.BattleService.BattleLoseReason reason, Action action)
		{
			App.Service.BattleService battleService = new App.Service.BattleService();
			// Sends the lose reason and timing; on error nothing is merged and the callback does
			// not run.
			yield return battleService.RequestLose(battleToken, battleID, userState.RealTotalTime, userState.MaxAttackDamage, reason);

			if (battleService.ResponseEnd == null || battleService.ResponseEnd.IsError == true) {
				// エラー
				yield break;
			}

			UserFeature userFeature = battleService.ResponseEnd.feature;
			if (userFeature != null) {
				UserData.Feature.Merge(userFeature);
			}
			if (battleService.ResponseEnd.is_defense) {
				UserData.QuestDefense = null;
			}
			SaveBattleOption ();

			// ギルドボード新規メッセージ
			UserData.HasNewGuildBoardMessage = battleService.ResponseEnd.has_new_guild_board_message;

			action();
		}

		// コンティニュー
		private IEnumerator BattleContinueCoroutine(string battleToken, int battleID, BattleUserState userState, App.Service.BattleService.BattleLoseReason reason, Action action)
		{
			App.Service.BattleService battleService = new App.Service.BattleService();
			// Only the current round number and total time are sent with the continue request.
			yield return battleService.RequestContinue(battleToken, battleID, userState.CurrentRoundNum, userState.RealTotalTime);

			if (battleService.ResponseBattleContinue == null || battleService.ResponseBattleContinue.IsError == true) {
				// エラー
				yield break;
			}

			// Saving is enabled again before the end-transaction request, now that the server has
			// accepted the continue.
			BattleSaveDataController.Instance.Enable();
			// バトル開始時と同じようにコンティニュー直後もセーブしときます
			yield return BattleSaveDataController.Instance.RequestEndTransaction (battleService);
			if ((battleService.ResponseEndTransaction == null) || (battleService.ResponseEndTransaction.IsError)) {
				yield break;
			}
			// 所持ゴールド更新
			UserData.OwnUser.UpdateCoins (
				battleService.ResponseBattleContinue.coin,
				battleService.ResponseBattleContinue.free_coin,
				battleService.ResponseBattleContinue.pay_coin);
			UserData.NotifyChangeOwnUser ();

			action ();
		}

		/// <summary>
		/// バトル開始ボタンを押した時に、各種処理が通るかどうか（データごとに）
		/// </summary>
		public static bool TryStartBattle( App.Model.Battle battle, App.Model.Deck selectedDeck)
		{
			// Checks run in order and the first failure returns false; the day change and AP
			// checks come before any deck check, and the AP and patrol failures also show a popup.
			if (GameManager.Instance.NextDayChanged ()) {
				// 日付の変更があったので中止する
				return false;
			}

			if (battle == null) {
				Debug.LogError ("No battle data");
				return false;
			}
			//行動力が足りなかったら
			if(UserData.OwnUser.HasEnoughAp (battle.ap_cost) == false)
			{
				//回復ポップアップ
				Singleton<SceneManager>.Instance.ShowApRecoverConfirmPopup ();
				return false;
			}

			if (selectedDeck == null) {
				return false;
			}

			if (selectedDeck.RidersLen <= 0) {
				return false;
			}

			//探索中なら
			if(selectedDeck.searching != 0)
			{
				Singleton<SceneManager>.Instance.ShowTeamInPatrolConfirmPopup();
				return false;
			}

			// リーダーが配置されていない場合
			if (selectedDeck.leader_id <= 0 || selectedDeck.rider_ids [0] == 0) {
				return false;
			}
			return true;
		}

		// スキップ禁止対応で追加
		public bool Read(BattleSaveData data) {
			// Restores the elapsed time and lose-time offset, then sets CurrentRoundNum to the
			// saved round plus one, so a save from round 2 resumes at round 3.
			this.totalElapsedTime = data.userInfo.realTotalTime;
			this.loseConditionTimeOffset = data.userInfo.loseTimeConditionOffset;

			// 途中で死ぬ可能性を含めて早めに挿入(読み込み後の状態だと、ラウンドが進んだか判断できなくなるため)
			BattleUserState.Instance.CurrentRoundNum = data.battleInfo.currentRoundNum + 1;

			return true;
		}
		// スキップ禁止対応で追加
		public bool Write(BattleSaveData data) {
			// Needs roundManager and characterManager to be non-null, since both write their own
			// part of the save data.
			data.userInfo.realTotalTime = totalElapsedTime;
			data.userInfo.loseTimeConditionOffset = this.loseConditionTimeOffset;

			// Abilities are checked before the states are written.
			BattleAbilityList.Instance.CheckAbilities ();

			data.battleInfo.RoundNextResponse = nextRoundResponse;
			// Emptied after copying so the next Write does not save the same response again.
			nextRoundResponse = string.Empty;

			// バトル情報
			BattleUserState.Instance.Write (data);
			// ラウンド情報
			this.roundManager.Write (data);
			// キャラクター
			this.characterManager.Write(data);
			return true;
		}

		// オプション設定をセーブ
		void SaveBattleOption()
		{
			// Saves whether auto mode is on and the last speed type as an int.
			BattleSaveDataController.Instance.SetBattleConfigAutoMode ( BattleAutoModeManager.Instance.IsEnabled ());
			BattleSaveDataController.Instance.SetBattleConfigSpeed ( (int)BattleGameTimeController.Instance.GetLastSpeedType());
			BattleSaveDataController.Instance.SaveBattleConfig ();
		}

		// デバッグ用

		private static string[] difficaultNames = new string[]{ "普通", "難しい", "地獄"};

		// デバッグインフォメーション表示用
		public string GetDebugInfo()
		{
			// Builds a text line with the area, stage, difficulty, round and continue count,
			// followed by debug text from the round manager, effects and characters.
			string message = string.Empty;

			// ステージ名とかStage
			BattleUserStateConstant userStateConstant = BattleUserState.Instance.Constant;
			App.Model.Area area = App.Data.Area.GetByAreaId(userStateConstant.Stage.area_id);

			if (area != null) {
				message += string.Format ("{0}   {1}", area.Chapter, area.title) + " ";
			}

			// テキスト表示短縮
			message += userStateConstant.Stage.Chapter + " ";
			// The difficulty index is (difficult_level - 1) wrapped by the three names, so level 1
			// uses index 0 and level 4 wraps back to 0.
			message += userStateConstant.Stage.title + " ";

			// 挑戦難易度
			message += "[" + userStateConstant.Battle.difficult_level + ":" + difficaultNames[(userStateConstant.Battle.difficult_level - 1) % difficaultNames.Length] + "]";

			// ラウンド数
			message += "ラウンド " + BattleUserState.Instance.CurrentRoundNum + "/"+ userStateConstant.RoundNum;
			// CR and LF are stripped from the header so it stays on one line before the newline is
			// added.
			message = message.Replace ("\r", string.Empty).Replace ("\n", string.Empty) + "\n";
			// コンティニュー回数など
			message += "Continue : " + BattleUserState.Instance.ContinueCount +" 敗北数 " + BattleUserState.Instance.RiderDefeatCount;
			message += " State [" + state + "] ";

			// ステート
			if (roundManager != null) {
				message += roundManager.GetDebugInfo ();
			}
			// エフェクトなどの
			if (BattleUIManager.Instance.BattleEffect != null) {
				message += BattleUIManager.Instance.BattleEffect.GetDebugInfo ();
			}

			message += "\n";

			if (characterManager != null) {
				message += characterManager.GetDebugInfo ();
			}

			return message;
		}

		// 状態
		private enum BattleState
		{
			/// <summary>
			/// The default value of the state field, so the first SetState(Start) always runs;
			/// index 0 of the table only logs an error.
			/// </summary>
			None,
			Start,      // スタート

			Round,
			RoundInterlude,
			Pause,
			Clear,

			Lose,
			Continue,
			End,
		}
	}
}
