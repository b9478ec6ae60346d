/*
 * Runs quest selection as three sliding windows: area, stage and sortie confirmation.
 * CreateModules builds them once per creation, and the Open methods switch between them.
 * IsEnableTransitionWindow gates input: each Open method closes it, the select and return handlers
 * ignore calls while it is false, and SetTransitionEnable opens it again. OpenWindow picks the
 * starting window from the scene parameters. The first window opened is only recorded and is shown
 * later by InAnimation; later windows are shown at once. Popups are created on first use, reused,
 * and destroyed in OnFinish. Choosing a stage fetches its battle list once before the confirmation
 * window opens.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using App;
using App.Model;
using UI.Module.Common;
using UI.Module.Common.Popup;
using UI.Module.Common.Header;
using UI.Module.QuestSelect;

public partial class QuestSelectPackage : PackageBase
{
	/// <summary>
	/// Parameter names; OpenWindow looks each one up by its ToString name and expects a string that
	/// parses as an int.
	/// </summary>
	public enum Keys
	{
		AreaId,
		StageId,
		FeatureId,
	}

	private const string StartWindowTypeKey = "StartWindow";
	private AreaSelectWindowModule areaSelectWindow;
	private StageSelectWindowModule stageSelectWindow;
	private SortieConfirmationWindowModule confirmWindow;
	private UI.Module.UserRiderPopup.UserRiderPopup userRiderPopup;
	private StageRewardPopup stageRewardPopup;
	private ConsumeResourcePopup consumeResourcePopup;
	private CheckReleaseConditionPopup checkReleaseConditionPopup;
	private ConfirmPopup errorPopup;

	/// <summary>
	/// Null means no window has been opened since creation, so the Open methods record the window
	/// here for InAnimation instead of showing it. It is reset in OnCreate and OnFinish.
	/// </summary>
	private ModuleBase firstOpenWindow;
	private App.Service.BattleService battleService = new App.Service.BattleService();

	protected bool isBattleStartOnTutorialFinish;

	/// <summary>
	/// Seconds InAnimation waits before the menu sound, and OutAnimation waits in total.
	/// </summary>
	float waitForSlideSE = 0.15f;

	/// <summary>
	/// Passed to each window's SlideWidth in CreateModules.
	/// </summary>
	[SerializeField] private float SlideWindowWidth = 1280.0f;

	public bool IsEnableTransitionWindow { get; protected set; }

	/// <summary>
	/// An empty table means OpenWindow finds no keys and falls back to the area window.
	/// </summary>
	public override IEnumerator OnCreate()
	{
		Hashtable sceneParams = new Hashtable();
		yield return StartCoroutine(OnCreate(sceneParams));
	}

	public override IEnumerator OnCreate (Hashtable sceneParams)
	{
		yield return StartCoroutine(base.OnCreate(sceneParams));

		// Kept closed until OpenWindow opens it for a valid stage or area.
		IsEnableTransitionWindow = false;

		//HeaderMenuSeetings.
		Singleton<SceneManager>.Instance.ChangeFormHeaderMenu(HeaderMenuModule.FormType.Minimum);

		firstOpenWindow = null;

		// The windows must exist before OpenWindow, which calls into them.
		CreateModules ();
		OpenWindow(sceneParams);

		// チュートリアル関連
		TryPlayTutorial();
	}


	protected void CreateModules()
	{
		areaSelectWindow = ModuleFactory.CreateModule<AreaSelectWindowModule>();
		addObject(areaSelectWindow.gameObject, "AreaSelectWindow");
		areaSelectWindow.onSelectArea = OnSelectArea;
		areaSelectWindow.SlideWidth = SlideWindowWidth;

		stageSelectWindow = ModuleFactory.CreateModule<StageSelectWindowModule>();
		addObject(stageSelectWindow.gameObject, "StageSelectWindow");
		stageSelectWindow.onSelectStage = OnSelectStage;
		stageSelectWindow.returnButtonCallBack = OnClickStageSelectReturn;
		stageSelectWindow.SlideWidth = SlideWindowWidth;

		confirmWindow = ModuleFactory.CreateModule<SortieConfirmationWindowModule>();
		addObject(confirmWindow.gameObject, "SortieConfirmationWindow");
		// A default only; RequestBattleList replaces it for each chosen stage.
		confirmWindow.returnButtonCallBack = OnClickSortieConfirmReturn;
		confirmWindow.onErrorExpired = OnShowErrorExpired;
		confirmWindow.onStageRewardPopup = OnShowStageRewardPopup;
		confirmWindow.onShowConsumeResourcePopup = OnShowConsumeResourcePopup;
		confirmWindow.onShowCheckReleaseConditionPopup = OnShowCheckReleaseConditionPopup;
		confirmWindow.SlideWidth = SlideWindowWidth;
	}

	/// <summary>
	/// The popups are made by ModuleFactory without addObject, so they are destroyed here, and the
	/// next creation builds fresh ones.
	/// </summary>
	public override void OnFinish()
	{
		base.OnFinish();

		confirmWindow.ResetOnCloseMyDataPopup();

		if(userRiderPopup != null)
		{
			Destroy(userRiderPopup.gameObject);
			userRiderPopup = null;
		}

		if(stageRewardPopup != null)
		{
			Destroy(stageRewardPopup.gameObject);
			stageRewardPopup = null;
		}

		if(consumeResourcePopup != null)
		{
			Destroy(consumeResourcePopup.gameObject);
			consumeResourcePopup = null;
		}

		if(checkReleaseConditionPopup != null)
		{
			Destroy(checkReleaseConditionPopup.gameObject);
			checkReleaseConditionPopup = null;
		}

		if(errorPopup != null)
		{
			Destroy(errorPopup.gameObject);
			errorPopup = null;
		}

		if(stageSelectWindow != null)
		{
			stageSelectWindow.Release();
		}

		firstOpenWindow = null;

		Singleton<SceneManager>.Instance.SetActiveHeaderFooterButtons(true);
	}

	private void OnClickStageSelectReturn()
	{
		// Ignored while the gate is closed, for example while another window is opening.
		if(!IsEnableTransitionWindow)
		{
			return;
		}

		Singleton<SoundManager>.Instance.PlaySE(SeId.CancelOrBack);

		// False marks a backward slide; OnSelectArea and OnSelectStage set true for forward moves.
		SetAnimationAdvances(false);
		OpenQuestWindow();
	}

	private void OnClickSortieConfirmReturn()
	{
		if(!IsEnableTransitionWindow)
		{
			return;
		}

		Singleton<SoundManager>.Instance.PlaySE(SeId.CancelOrBack);

		SetAnimationAdvances(false);
		OpenStageWindow();
		confirmWindow.ResetOnCloseMyDataPopup();
	}

	private void SetAnimationAdvances(bool isAdvance)
	{
		areaSelectWindow.IsAnimationAdvance = isAdvance;
		stageSelectWindow.IsAnimationAdvance = isAdvance;
		confirmWindow.IsAnimationAdvance = isAdvance;
	}

	/// <summary>
	/// FeatureId sets areaId to the quest's first area. A valid StageId then opens the confirmation
	/// window and replaces areaId with the stage's area. Finally the area either only configures
	/// the stage window, when a stage was opened, or is opened itself. For example, a StageId of
	/// 101 whose stage lies in area 5 opens the confirmation window with area 5 loaded behind it.
	/// </summary>
	private void OpenWindow(Hashtable datas)
	{
		bool isOpen = false;

		int stageId = 0;
		int areaId = 0;
		int featureId = 0;
		if (int.TryParse (datas [Keys.FeatureId.ToString ()] as string, out featureId)) 
		{
			Quest quest = Data.Quest.GetQuestByFeatureId (featureId);
			if (quest != null) 
			{
				// 初めのエリア情報をセットしておく。
				List<Area> areas = quest.Areas;
				if(areas != null && areas.Count > 0)
				{
					areaId = areas [0].id;
				}
				else
				{
					Debug.LogError ("no area.");
				}
			}
			else
			{
				Debug.LogError ("no quest.");
			}
		}

		// 特定ステージから開く場合
		if (int.TryParse (datas [Keys.StageId.ToString ()] as string, out stageId)) 
		{
			Stage stage = Data.Stage.GetByStageId (stageId);
			if (stage != null && UserStage.CanPlayableStage (stage)) 
			{
				// OnSelectStage returns at once while the gate is closed, so it is opened just
				// before.
				SetTransitionEnable (true);
				UserStage userStage = UserData.Stage.FindOrNewByStageId (stage.id);
				userStage.Stage = stage;
				OnSelectStage (userStage);
				isOpen = true;
				areaId = stage.area_id;
			} 
			else 
			{
				Debug.LogWarning ("invalid stage id.");
			}
		}

		// 特定エリアから開く場合
		if (areaId != 0 || int.TryParse (datas [Keys.AreaId.ToString ()] as string, out areaId)) 
		{
			Area area = Data.Area.GetByAreaId (areaId);
			if (area != null && UserArea.CanPlayableArea (area, null)) 
			{
				SetTransitionEnable (true);
				UserArea userArea = UserData.Area.FindOrNewByAreaId(area.id);
				userArea.Area = area;

				if(isOpen)
				{
					stageSelectWindow.SetArea (area);
				}
				else
				{
					OnSelectArea (userArea);
					isOpen = true;
				}
			} 
			else 
			{
				Debug.LogWarning ("invalid area id.");
			}
		}

		// No valid feature, stage or area was given, so the area window opens.
		if(!isOpen)
		{
			OpenQuestWindow();
		}
	}

	public void SetTransitionEnable(bool enable)
	{
		IsEnableTransitionWindow = enable;
	}

	//--------------------------------------------------------------------------------------

	private void OpenQuestWindow()
	{
		SetTransitionEnable(false);

		Singleton<SceneManager>.Instance.ChangeFormHeaderMenu(HeaderMenuModule.FormType.Minimum);
		// On the area window, the header's return button leaves the scene.
		Singleton<SceneManager>.Instance.SetHeaderMenuButton(Singleton<LocaleTextManager>.Instance.GetText("RETURN"), () => { OnClickReturnButton(); });
		Singleton<SceneManager>.Instance.SetHeaderDefaultMenuButton();

		// During creation the window is only recorded, and InAnimation shows it; after that it is
		// shown here.
		if(firstOpenWindow == null)
		{
			firstOpenWindow = areaSelectWindow;
		}
		else
		{
			areaSelectWindow.gameObject.SetActive(true);
			areaSelectWindow.Show();
		}
	}

	private void OpenStageWindow()
	{
		SetTransitionEnable(false);

		Singleton<SceneManager>.Instance.ChangeFormHeaderMenu(HeaderMenuModule.FormType.Minimum);
		// On the stage window, the header's return button goes through the stage window's own
		// return handling.
		Singleton<SceneManager>.Instance.SetHeaderMenuButton(Singleton<LocaleTextManager>.Instance.GetText("RETURN"), () => { stageSelectWindow.OnReturnButton(); });

		if(firstOpenWindow == null)
		{
			firstOpenWindow = stageSelectWindow;
		}
		else
		{
			stageSelectWindow.gameObject.SetActive(true);
			stageSelectWindow.InitAndShow();
		}
	}

	private void OpenSortieConfirmationWindow()
	{
		SetTransitionEnable(false);

		Singleton<SceneManager>.Instance.SetHeaderMenuButton(Singleton<LocaleTextManager>.Instance.GetText("RETURN"), () => { confirmWindow.OnClickReturnButton(); });

		if(firstOpenWindow == null)
		{
			firstOpenWindow = confirmWindow;
		}
		else
		{
			confirmWindow.gameObject.SetActive(true);
			confirmWindow.Show();
		}
	}

	//--------------------------------------------------------------------------------------

	private void OnSelectArea(UserArea userArea)
	{
		if(!IsEnableTransitionWindow)
		{
			return;
		}

		if (userArea == null) 
		{
			Debug.LogError ("userArea is null.");
			return;
		}

		SetAnimationAdvances(true);

		stageSelectWindow.SetArea(userArea.Area);

		Quest quest = userArea.Area.Quest;
		// A feature quest whose feature is for guilds only is blocked for users outside a guild,
		// with an error popup that leads to MyPage.
		if (quest.IsFeature() && !UserData.OwnUser.IsJoinGuild())
		{
			var feature = App.Data.Feature.GetByKey(quest.feature_id);
			if (feature.IsGuildFeature())
			{
				ShowGuildErrorPopup();
				return;
			}
		}

		// Weekday quests skip the stage window: the first playable stage in list order goes
		// straight to confirmation. With none playable, the area window reopens and an error is
		// logged.
		if (userArea.Area.Quest.IsWeekDay()) 
		{
			foreach (var stage in userArea.Area.Stages) 
			{
				if (UserStage.CanPlayableStage (stage)) 
				{
					UserStage userStage = UserData.Stage.FindOrNewByStageId (stage.id);
					userStage.Stage = stage;
					OnSelectStage (userStage);
					return;
				}
			}

			OpenQuestWindow();
			Debug.LogError ("invalid weekly quest.");
		} 
		else 
		{
			OpenStageWindow();
		}
	}

	private void OnSelectStage(UserStage userStage)
	{
		if(!IsEnableTransitionWindow)
		{
			return;
		}

		// Closing the gate before the request makes a second tap return early instead of starting
		// another request.
		SetTransitionEnable(false);

		if (userStage == null) 
		{
			Debug.LogError ("userStage is null.");
			return;
		}

		SetAnimationAdvances(true);
		StartCoroutine (RequestBattleList (userStage));
	}

	// バトルリスト取得
	private IEnumerator RequestBattleList(UserStage userStage)
	{
		// The battle list is cached on the user stage, so only the first selection asks the
		// server. A missing or error response ends here without opening the confirmation window.
		if (userStage.Battles == null) 
		{
			yield return StartCoroutine(battleService.RequestList(userStage.stage_id));

			var response = battleService.ResponseList;
			if (response == null || response.IsError) yield break;

			userStage.Battles = response.battles;
			userStage.Missions = response.missions;
		}

		confirmWindow.SetUserStage (userStage);

		// The stage window was skipped for weekday quests, so their return goes straight back to
		// the area window.
		if (userStage.Stage.Area.Quest.IsWeekDay()) 
		{
			confirmWindow.returnButtonCallBack = OnClickStageSelectReturn;
		} 
		else 
		{
			confirmWindow.returnButtonCallBack = OnClickSortieConfirmReturn;
		}

		OpenSortieConfirmationWindow();
	}

	//戻る
	private void OnClickReturnButton()
	{
		if(!IsEnableTransitionWindow)
		{
			return;
		}

		// Closed so repeated taps do not queue extra scene changes.
		SetTransitionEnable(false);

		Singleton<SoundManager>.Instance.PlaySE(SeId.CancelOrBack);

		Singleton<SceneManager>.Instance.SetHeaderDefaultMenuButton();
		Singleton<SceneManager>.Instance.PrevScene(true);
	}

	//エラー
	public void ShowErrorPopup(string titleKey, Hashtable datas, System.Action<PopupBase> onClose)
	{
		// One popup is shared by the guild error and the expiry error.
		if(errorPopup == null)
		{
			errorPopup = ModuleFactory.CreateModule<ConfirmPopup>();
		}

		Singleton<SceneManager>.Instance.AddPopup(errorPopup, Singleton<LocaleTextManager>.Instance.GetText(titleKey), onClose, datas);
	}

	/// <summary>
	/// ギルド未加入で開始不可ミッションダイアログ
	/// </summary>
	private void ShowGuildErrorPopup()
	{
		var datas = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
		datas[ConfirmPopup.keys.Note] = Singleton<LocaleTextManager>.Instance.GetText("QUEST_STAGE_GVG_NOT_JOIN_GUILD");
		// Closing the guild error moves to MyPage with the FriendPopup flag set.
		ShowErrorPopup("ERROR", datas, _ => {
			var param = new Hashtable();
			param.Add(MyPagePackage.Keys.FriendPopup, true);
			Singleton<SceneManager>.Instance.NextScene(SceneLabel.MyPage, true, UI.TransitionEffect.EffectType.Wipe, param, false);
		});
	}

	private void OnShowErrorExpired(ModuleBase module)
	{
		var datas = ConfirmPopup.GetPreset (ConfirmPopup.PresetKey.ErrorExpired);
		// Closing the expiry error slides back to the area window and hides the module that
		// reported the expiry.
		ShowErrorPopup ("ERROR", datas, (PopupBase popup) => {
			SetAnimationAdvances(false);
			OpenQuestWindow();
			module.Hide();
		});
	}

	/// <summary>
	/// コイン・ジェム消費ポップアップの表示
	/// </summary>
	/// <param name="receivable">コスト情報</param>
	private void OnShowConsumeResourcePopup(IReceivable receivable)
	{
		if(consumeResourcePopup == null)
		{
			consumeResourcePopup = ModuleFactory.CreateModule<ConsumeResourcePopup>();
		}
		Hashtable datas = new Hashtable();
		datas.Add(ConsumeResourcePopup.Keys.Receivable, receivable);
		Singleton<SceneManager>.Instance.AddPopup(consumeResourcePopup, datas);
	}

	/// <summary>
	/// 解放条件チェックポップアップの表示
	/// </summary>
	/// <param name="releaseConditionInformationList">解放条件リスト</param>
	/// <param name="selectedDeck">編成デッキ</param>
	private void OnShowCheckReleaseConditionPopup(List<StageReleaseConditionInformation> releaseConditionInformationList, Deck selectedDeck)
	{
		// An empty list is logged, but the popup is still shown.
		if(!releaseConditionInformationList.Any())
		{
			Debug.LogError("releaseConditionInformationList is None");
		}

		if(checkReleaseConditionPopup == null)
		{
			checkReleaseConditionPopup = ModuleFactory.CreateModule<CheckReleaseConditionPopup>();
		}
		Hashtable datas = new Hashtable();
		datas.Add(CheckReleaseConditionPopup.Keys.ReleaseConditions, releaseConditionInformationList);
		datas.Add(CheckReleaseConditionPopup.Keys.SelectedDeck, selectedDeck);
		Singleton<SceneManager>.Instance.AddPopup(checkReleaseConditionPopup, datas);
	}

	public void ShowUserRiderPopup(App.Model.UserRider rider)
	{
		// Nothing is shown without a rider and its unit; the unit's name becomes the popup title.
		if(rider == null || rider.unit == null)
		{
			return;
		}

		if(userRiderPopup == null)
		{
			userRiderPopup = ModuleFactory.CreateModule<UI.Module.UserRiderPopup.UserRiderPopup>();
		}

		Hashtable datas = new Hashtable();
		datas.Add(UI.Module.UserRiderPopup.UserRiderPopup.Keys.Rider, rider);
		datas.Add(UI.Module.UserRiderPopup.UserRiderPopup.Keys.Unit, rider.unit);
		datas.Add(UI.Module.UserRiderPopup.UserRiderPopup.Keys.User, UserData.OwnUser);
		Singleton<SceneManager>.Instance.AddPopup(userRiderPopup, rider.unit.name, null, datas);
	}

	public void OnShowStageRewardPopup(int stageId, int difficault, bool isClear)
	{
		if(stageRewardPopup == null)
		{
			stageRewardPopup = ModuleFactory.CreateModule<StageRewardPopup>();
		}

		var datas = new Hashtable();
		datas.Add(StageRewardPopup.Keys.Difficault, difficault);
		datas.Add(StageRewardPopup.Keys.StageId, stageId);
		datas.Add(StageRewardPopup.Keys.IsClear, isClear);
		Singleton<SceneManager>.Instance.AddPopup(stageRewardPopup, datas);
	}

	public override IEnumerator InAnimation()
	{
		// 最初に開くウィンドウのみアクティブに設定
		if(firstOpenWindow != null)
		{
			firstOpenWindow.gameObject.SetActive(true);
			// The stage window uses InitAndShow to match OpenStageWindow; the other windows use
			// Show.
			if(firstOpenWindow is StageSelectWindowModule)
			{
				(firstOpenWindow as StageSelectWindowModule).InitAndShow();
			}
			else
			{
				firstOpenWindow.Show();
			}
		}

		// The menu sound plays only after this delay.
		yield return new WaitForSeconds(waitForSlideSE);
		Singleton<SoundManager>.Instance.PlaySE(SeId.MenuSelect);
	}

	public override IEnumerator OutAnimation()
	{
		yield return new WaitForSeconds(waitForSlideSE);
	}
}
