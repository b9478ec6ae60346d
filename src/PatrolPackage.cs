/*
 * Drives the patrol screen. OnCreate places the window, takes three SpriteStudio animation
 * templates from the batch loader, fetches the patrol list and builds one list node per patrol.
 * Tapping a node opens either a status popup or a start popup, depending on whether that patrol is
 * under way. Start, shortcut and cancel each send a server request and then mirror the result in
 * the local patrol and deck data. Finished patrols raise existClearPatrol, which Update turns into
 * a run of ShowResults, then ResultAnimation, then one ShowResultPopup per result. A dummy popup
 * covers the screen during each animation, and tutorial navigation callbacks steer the first
 * patrol through the same steps.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App;
using App.Model;
using App.Service;
using App.Util;
using Resource;
using UI.Module.Common;
using UI.Module.Common.Popup;
using UI.Module.Patrol;
using UI.Module.Tutorial;

public class PatrolPackage : PackageBase
{
	[SerializeField] private ModelListController	areaList;
	[SerializeField] private PatrolAnimation startAnime;
	[SerializeField] private PatrolAnimation finishAnime;
	[SerializeField] private UI.Module.Common.Window.TweenPosition mainWindowTweenPosition;
	private const int SsAnimationBackgroundIndex = 0;
	/// <summary>
	/// Used as both the range bound and the divisor when each node's random swing value is drawn,
	/// so that value falls between 0 and 1.
	/// </summary>
	private const float SwingRandomEx = 1000f;

	/// <summary>
	/// Seconds to wait after each result popup closes, before the next popup opens or the dummy
	/// popup is closed.
	/// </summary>
	public float resultWait = 0.5f;

	private List<Patrol>					patrolList = new List<Patrol>();
	/// <summary>
	/// Shared by the list, complete and tutorial-complete requests. Start, shortcut and cancel each
	/// create their own PatrolService and read the response from that instance.
	/// </summary>
	private PatrolService service = new PatrolService();
	private PatrolStartConfirmPopup			startConfirmWindow;
	private PatrolStatusPopup				statusWindow;
	private PatrolResultPopup				resultWindow;
	private ConfirmPopup					confirmPopup;
	private DummyPopup						dummyPopup;
	private Script_SpriteStudio_Root		patrolAnime;
	private Script_SpriteStudio_Root		noizeAnime;
	private Script_SpriteStudio_Root		isPatrolingAnime;
	/// <summary>
	/// Set by TryClear and OnFinishPatrol. Update clears it and starts ShowResults once for each
	/// time it is set.
	/// </summary>
	private bool existClearPatrol = false;
	private ConfirmPopup noDataPopup;

	/// <summary>
	/// シーン生成
	/// </summary>
	public override IEnumerator OnCreate()
	{
		// Puts the window at the same x of 1250 that InAnimation tweens from, so the first frame
		// matches the start of the slide.
		this.mainWindowTweenPosition.SetPosition(new Vector3(1250.0f, 0.0f));
		SceneManager.Instance.ChangeFormHeaderMenu(UI.Module.Common.Header.HeaderMenuModule.FormType.Minimum);
		yield return this.StartCoroutine(base.OnCreate());

		// 必要なアセットをロードする
		var patrolBatchLoader = ResourceManager.Instance.GetAssetLoader<PatrolBatchAssetLoader>();
		// The three loaded animations act as templates. They are parented here, stopped and
		// hidden, and only clones of them are played.
		var loadedAssets = patrolBatchLoader.GetLoadedAssets();
		this.patrolAnime = loadedAssets.patrolAnimation;
		this.noizeAnime = loadedAssets.noizeAnimation;
		this.isPatrolingAnime = loadedAssets.isPatrolingAnimation;

		this.patrolAnime.transform.SetParent(this.transform, false);
		this.noizeAnime.transform.SetParent(this.transform, false);
		this.isPatrolingAnime.transform.SetParent(this.transform, false);
		this.patrolAnime.AnimationStop();
		this.patrolAnime.gameObject.SetActive(false);
		this.noizeAnime.AnimationStop();
		this.noizeAnime.gameObject.SetActive(false);
		this.isPatrolingAnime.AnimationStop();
		this.isPatrolingAnime.gameObject.SetActive(false);

		// Each of the start and finish animations gets its own clone of the patrol template, so
		// each can have its own texture set by ChangeTexture.
		this.startAnime.SetSSAnimation(UnityEngine.Object.Instantiate(this.patrolAnime).GetComponent<Script_SpriteStudio_Root>());
		this.finishAnime.SetSSAnimation(UnityEngine.Object.Instantiate(this.patrolAnime).GetComponent<Script_SpriteStudio_Root>());

		// The click handler is attached before the list is built, so the nodes from the first
		// CreateList already route to OnClickArea.
		this.areaList.onClickNode += OnClickArea;
		yield return StartCoroutine(this.UpdatePatrolList());

		// With no patrols, ValidAvailablePatrol shows the no-data popup, which leads to MyPage,
		// and the tutorial is not attempted.
		if (!this.ValidAvailablePatrol()) yield break;
		StartCoroutine(TryPlayFuncTutorialNavigation());
	}
	
	private IEnumerator UpdatePatrolList()
	{
		// On a null or error response the coroutine stops, and patrolList and the nodes keep their
		// earlier contents.
		yield return StartCoroutine(service.RequestList());
		if (service.ResponseList == null || service.ResponseList.IsError) yield break;

		this.patrolList = service.ResponseList.list;
		// Copying to an array and wrapping it in a new list turns the List<Patrol> into the
		// List<ModelBase> that CreateList takes. The loops below cast every child to
		// PatrolListNode.
		this.areaList.CreateList(new List<ModelBase>(this.patrolList.ToArray()));

		if (this.noizeAnime != null)
		{
			foreach (PatrolListNode node in this.areaList.GetChildren())
			{
				node.AttachNoizeAnimation(Instantiate(this.noizeAnime));
				// Each node gets its own random value. For example, a draw of 250 gives 250 / 1000
				// = 0.25.
				node.StartSwingAnimation (UnityEngine.Random.Range (0.0f, SwingRandomEx) / SwingRandomEx);
			}
		}

		if (this.isPatrolingAnime != null)
		{
			foreach (PatrolListNode node in this.areaList.GetChildren())
			{
				node.AttachIsPatrolingAnimation(Instantiate(this.isPatrolingAnime));
			}
		}

		// Only raises existClearPatrol. The results themselves are shown later from Update.
		this.TryClear();
	}

	private void RemoveAreaAndUpdateList(params int[] ids)
	{
		foreach (int id in ids)
		{
			var target = this.patrolList.Find(p => p.id == id);
			if (target == null) return;
			this.patrolList.Remove(target);
		}

		if (this.patrolList.Count > 0)
		{
			this.areaList.CreateList(new List<ModelBase>(this.patrolList.ToArray()));
		}
		else
		{
			this.areaList.RemoveAll();
		}
	}

	/// <summary>
	/// シーン終了
	/// </summary>
	public override void OnFinish()
	{
		// Of the templates, only the patrol animation is destroyed here. Every popup this package
		// created is destroyed, and unset entries in the array are skipped.
		base.OnFinish();
		if (this.patrolAnime != null)
		{
			Destroy(this.patrolAnime.gameObject);
		}
		var popups = new PopupBase[] { this.startConfirmWindow, this.statusWindow, this.resultWindow, this.confirmPopup, this.dummyPopup, this.noDataPopup };
		foreach (var popup in popups)
		{
			if (popup != null)
			{
				Destroy(popup.gameObject);
			}
		}
	}
	
	/// <summary>
	/// 画面イン演出
	/// </summary>
	public override IEnumerator InAnimation()
	{
		if (this.mainWindowTweenPosition == null) yield break;
		// Uses the same tween as OutAnimation with the two positions swapped, so entering and
		// leaving slide between x 1250 and 0 in 0.5.
		yield return StartCoroutine( this.mainWindowTweenPosition.Play(new Vector3(1250.0f, 0.0f), 0.0f, new Vector2(0.0f, 0.0f), 0.5f));
	}
	
	/// <summary>
	/// 画面アウト演出
	/// </summary>
	public override IEnumerator OutAnimation()
	{
		if (this.mainWindowTweenPosition == null) yield break;
		yield return StartCoroutine(this.mainWindowTweenPosition.Play(new Vector3(0.0f, 0.0f, 0.0f), 0.0f, new Vector2(1250.0f, 0.0f), 0.5f));
	}

	public void OnClickArea(int areaId)
	{
		// areaId must belong to a patrol in patrolList, because First throws
		// InvalidOperationException when nothing matches.
		var target = this.patrolList.First(p => p.id == areaId);
		this.BranchPatrolPopup(target);
	}

	public void BranchPatrolPopup(Patrol patrol)
	{
		var hash = new Hashtable()
		{
			{"Patrol", patrol},
		};
		// An ongoing patrol opens the status popup, whose callbacks are wired only once, when it
		// is created. Any other patrol opens the start popup, whose OnStart is reassigned on every
		// open.
		if (patrol.user_patrol.IsPatroling())
		{
			if (this.statusWindow == null)
			{
				this.statusWindow = ModuleFactory.CreateModule<UI.Module.Patrol.PatrolStatusPopup>();
				this.statusWindow.OnShortcutPatrol = PatrolShortcut;
				this.statusWindow.OnCancelPatrol = PatrolCancelRoutine;
			}
			SceneManager.Instance.AddPopup(this.statusWindow, hash);
		}
		else
		{
			if (this.startConfirmWindow == null)
			{
				this.startConfirmWindow = ModuleFactory.CreateModule<UI.Module.Patrol.PatrolStartConfirmPopup>();
			}
			this.startConfirmWindow.OnStart = PatrolStart;
			SceneManager.Instance.AddPopup(this.startConfirmWindow, hash);
		}
	}

	private void PatrolStart(PatrolStartConfirmPopup confirmPopup, Action OnClose)
	{
		// The session is checked on the client before any request is sent. An expired patrol
		// closes the popup, shows the expired error and reloads the list.
		if (confirmPopup.Patrol.IsInSession())
		{
			this.StartCoroutine(this.PatrolStartRoutine(confirmPopup, OnClose));
		}
		else
		{
			OnClose();
			ShowErrorExpired();
		}
	}

	private IEnumerator PatrolStartRoutine(PatrolStartConfirmPopup confirmPopup, Action OnClose)
	{
		var service = new PatrolService();
		var col = service.RequestStart(confirmPopup.Patrol, confirmPopup.DeckId, confirmPopup.Duration);
		yield return StartCoroutine(col);
		// An error flagged IsErrorReturn closes the popup and reloads the list. Any other failure
		// leaves the popup open and changes nothing.
		if (service.ResponseStart == null || service.ResponseStart.IsError)
		{
			if (service.ResponseStart != null && service.ResponseStart.IsErrorReturn)
			{
				OnClose ();
				yield return StartCoroutine(UpdatePatrolList());
			}

			yield break;
		}
		
		// The chosen thumbnail goes onto the start animation before the popup closes and the
		// animation plays.
		this.startAnime.ChangeTexture(0, confirmPopup.ThumbnailTexture);
		OnClose();
		SoundManager.Instance.PlaySE("j_tansa_start");
		this.startAnime.Play(PatrolAnimation.Animations.Start);

		if (this.dummyPopup == null)
		{
			this.dummyPopup = ModuleFactory.CreateModule<DummyPopup>();
		}
		// The dummy popup stays up until the start animation ends and local state is updated, and
		// it is closed at the end of this coroutine.
		SceneManager.Instance.AddPopup(this.dummyPopup);
		while (this.startAnime.IsPlay)
		{
			yield return new WaitForEndOfFrame();
		}

		// 通知登録
		LocalNotificationManager.Instance.CancelFinishPatrol(confirmPopup.Patrol.id);
		// The old notification is cancelled first, so each patrol id has at most one pending
		// finish notification. For example, a Duration of 30 registers 1800.
		LocalNotificationManager.Instance.RegistFinishPatrol(confirmPopup.Patrol.id, confirmPopup.Duration * 60);

		// ステータスを見回り中に変更
		var target = patrolList.First(p => p.id == confirmPopup.Patrol.id);
		// The local patrol now mirrors the server, using server_time from the response as its
		// start.
		target.user_patrol.StartPatrol(confirmPopup.DeckId, confirmPopup.Duration, service.ResponseStart.server_time);

		var deck = UserData.Deck.FindById(confirmPopup.DeckId);
		// Marks the deck as searching. UpdatePatrolToFinish sets it back to 0.
		deck.searching = 1;

		this.dummyPopup.Close();
	}

	private void PatrolShortcut(PatrolStatusPopup statusPopup, Action OnClose, int useCoin)
	{
		this.StartCoroutine(PatrolShortcutRoutine(statusPopup, OnClose, useCoin));
	}

	public IEnumerator PatrolShortcutRoutine(PatrolStatusPopup statusPopup, Action OnClose, int useCoin)
	{
		var service = new PatrolService();

		yield return StartCoroutine(service.RequestShortcut(statusPopup.Patrol.id, useCoin));
		// A failed shortcut leaves the patrol out, as the server still has it.
		if (service.ResponseComplete == null || service.ResponseComplete.IsError)
		{
			yield break;
		}
		this.UpdatePatrolToFinish(statusPopup.Patrol);
		// Rewards are applied and coins are overwritten from the response before listeners are
		// notified.
		App.Receivable.Receive(service.ResponseComplete.patrol_rewards);
		UserData.OwnUser.UpdateCoins(service.ResponseComplete.coin, service.ResponseComplete.free_coin, service.ResponseComplete.pay_coin);
		UserData.NotifyChangeOwnUser();

		// 通知せす
		LocalNotificationManager.Instance.CancelFinishPatrol(statusPopup.Patrol.id);

		this.finishAnime.ChangeTexture(0, statusPopup.ThumbnailTexture);

		// リザルトポップアップ出した後にアニメーションがないとおかしいので、ダミーを表示しておく
		if (this.dummyPopup == null)
		{
			this.dummyPopup = ModuleFactory.CreateModule<DummyPopup>();
		}
		SceneManager.Instance.AddPopup(this.dummyPopup);

		// The popup closes only after the dummy popup is added, so the screen stays covered while
		// the return animation plays.
		OnClose();
		this.finishAnime.Play(PatrolAnimation.Animations.Return);
		SoundManager.Instance.PlaySE("j_tansa_return");
		while (this.finishAnime.IsPlay)
		{
			yield return new WaitForEndOfFrame();
		}

		// Returns only after the result popup closes and resultWait has passed. Only then is the
		// dummy popup removed.
		yield return this.ShowResultPopup(service.ResponseComplete);
		this.dummyPopup.Close();
	}

	/// <summary>
	/// Returned to the status popup as OnCancelPatrol. On failure nothing local changes.
	/// </summary>
	public IEnumerator PatrolCancelRoutine(Patrol targetPatrol)
	{
		var service = new PatrolService();
		yield return this.StartCoroutine(service.RequestCancel(targetPatrol.id));
		if (service.ResponseCancel == null || service.ResponseCancel.IsError)
		{
			yield break;
		}

		// 通知を消す
		LocalNotificationManager.Instance.CancelFinishPatrol(targetPatrol.id);

		this.UpdatePatrolToFinish(targetPatrol);
		// If cancelling removed the last area, this shows the no-data popup.
		this.ValidAvailablePatrol();
	}

	private void UpdatePatrolToFinish(Patrol finishPatrol)
	{
		// Resets local state without a server call. The patrol must be in patrolList, and its deck
		// must be found, because both results are dereferenced. start_date is set to the current
		// app time.
		var target = patrolList.First(p => p.id == finishPatrol.id);
		var userPatrol = target.user_patrol;
		var deck = UserData.Deck.FindById (userPatrol.deck_id);
		deck.searching = 0;
		userPatrol.status = "";
		userPatrol.start_date = AppTime.Now;
		userPatrol.duration = 0;
		userPatrol.deck_id = 0;

		// リストから除外する
		if (!finishPatrol.IsInSession())
		{
			// Patrols still in session stay in the list as idle areas. Only those whose session
			// has ended are removed.
			this.RemoveAreaAndUpdateList(finishPatrol.id);
		}
	}

	/// <summary>
	/// Only ever sets the flag to true, never back to false. Update does the clearing.
	/// </summary>
	private void TryClear()
	{
		foreach (Patrol patrol in this.patrolList)
		{
			var userPatrol = patrol.user_patrol;
			if (userPatrol.IsPatroling() && userPatrol.IsEnded())
			{
				this.existClearPatrol = true;
			}
		}
	}

	protected override void Update ()
	{
		// While a tutorial navigation is showing, the flag is left as it is, so the results wait
		// until the navigation is gone.
		if (TutorialManager.Instance.HasNavi())
			return;
		
		if (this.existClearPatrol)
		{
			// The flag is cleared before the coroutine starts, so one setting leads to exactly one
			// ShowResults.
			this.existClearPatrol = false;
			this.StartCoroutine(this.ShowResults());
		}
	}

	/// <summary>
	/// 見回りが完了した時に呼ばれるコールバック
	/// </summary>
	public void OnFinishPatrol()
	{
		// Any open start or status popup is closed first, so the result flow does not open over
		// it.
		if (this.statusWindow != null && this.statusWindow.IsShow)
		{
			this.statusWindow.OnClickClose();
		}
		if (this.startConfirmWindow != null && this.startConfirmWindow.IsShow)
		{
			this.startConfirmWindow.OnClickClose();
		}
		// Update picks up this flag and starts ShowResults when no tutorial navigation is showing.
		this.existClearPatrol = true;
	}

	private IEnumerator ShowResults()
	{
		// The list is recomputed from the current patrol data. An empty list means another pass
		// already handled these patrols.
		var clearList = this.GetClearPatrols();
		if (clearList.Count == 0) yield break;

		// Waits one frame at a time while a start or shortcut animation still holds the dummy
		// popup.
		while (this.dummyPopup != null && this.dummyPopup.gameObject.activeSelf)
		{
			yield return 0;
		}

		var results = new List<ResponseComplete>();
		foreach (var clearPatrol in clearList)
		{
			// Requests run one after another on the shared service. The first null or error
			// response ends the coroutine.
			yield return this.StartCoroutine(this.service.RequestComplete(clearPatrol.id));
			if (this.service.ResponseComplete == null || this.service.ResponseComplete.IsError) yield break;

			this.UpdatePatrolToFinish(clearPatrol);
			results.Add(this.service.ResponseComplete);
		}

		UserData.HasCompletePatrol = false;
		UserData.Broadcasts.RemoveAll(br => br.type == 8);

		// The return animation uses only the first cleared patrol's thumbnail. Every result still
		// gets its own popup afterwards.
		this.StartCoroutine(this.ResultAnimation(clearList.First().resource_id, results));
	}
	
	private IEnumerator ResultAnimation(int resourceId, List<ResponseComplete> results)
	{
		// Rewards from all results are received before any animation or popup is shown.
		foreach (var result in results) App.Receivable.Receive(result.patrol_rewards);
		UserData.NotifyChangeOwnUser();
		if (this.dummyPopup == null)
		{
			this.dummyPopup = ModuleFactory.CreateModule<DummyPopup>();
		}

		var res = new CoroutineResponse<Texture2D>();
		// GetThumb writes the texture into res through its callback. The dummy popup is added only
		// after the download attempt finishes.
		yield return this.GetThumb(resourceId, res);
		SceneManager.Instance.AddPopup(this.dummyPopup);
		
		this.finishAnime.ChangeTexture(0, res.Value);
		this.finishAnime.Play(PatrolAnimation.Animations.Return);
		SoundManager.Instance.PlaySE("j_tansa_return");
		while (this.finishAnime.IsPlay)
		{
			yield return new WaitForEndOfFrame();
		}
		
		foreach (var result in results)
		{
			yield return this.ShowResultPopup(result);
		}

		this.dummyPopup.Close();
	}

	/// <summary>
	/// A coroutine cannot return a value, so the texture is handed back through the
	/// CoroutineResponse passed in.
	/// </summary>
	private IEnumerator GetThumb(int id, CoroutineResponse<Texture2D> result)
	{
		var service = new PatrolDownloadService();
		yield return StartCoroutine(service.GetThumb<Texture2D>(id, (tex) =>
		{
			result.Value = tex;
		}, null));
	}

	private List<Patrol> GetClearPatrols()
	{
		var ret = new List<Patrol>();
		foreach (var patrol in this.patrolList)
		{
			var userPatrol = patrol.user_patrol;
			if (userPatrol.IsPatroling() && userPatrol.IsEnded())
			{
				ret.Add(patrol);
			}
		}
		return ret;
	}

	private IEnumerator ShowResultPopup(ResponseComplete result)
	{
		if (this.resultWindow == null)
		{
			this.resultWindow = ModuleFactory.CreateModule<PatrolResultPopup>();
		}

		var hash = new Hashtable()
		{
			{PatrolResultPopup.Keys.Result, result},
		};
		// Closing each result popup runs ValidAvailablePatrol, so removing the last area leads to
		// the no-data popup.
		SceneManager.Instance.AddPopup(this.resultWindow, hash, p => { ValidAvailablePatrol(); });

		while (this.resultWindow.IsShow)
		{
			yield return new WaitForEndOfFrame();
		}

		yield return new WaitForSeconds(this.resultWait);
	}

	private void ShowErrorExpired()
	{
		if (this.confirmPopup == null)
		{
			this.confirmPopup = ModuleFactory.CreateModule<ConfirmPopup>();
		}
		var hash = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.ErrorExpired);
		// The error popup and the list reload are started together, and the popup does not wait
		// for the reload.
		SceneManager.Instance.AddPopup(this.confirmPopup, LocaleTextManager.Instance.GetText("ERROR"), null, hash);
		StartCoroutine(UpdatePatrolList());
	}

	/// <summary>
	/// 閉じるボタンを押した時の処理
	/// </summary>
	public void OnClickClose()
	{
		// Ignores taps while a scene change is already under way.
		if (SceneManager.Instance.IsSceneChanging) return;
		SceneManager.Instance.NextScene(SceneLabel.MyPage, true);
	}

	/// <summary>
	/// 見回り先がある場合はtrue, ない場合はfalse
	/// </summary>
	private bool ValidAvailablePatrol()
	{
		if (this.patrolList != null && this.patrolList.Count > 0)
		{
			return true;
		}
		else
		{
			this.ShowNoDataPopup();
			return false;
		}
	}

	/// <summary>
	/// 見回り先が無いことを知らせるエラーポップアップを表示する
	/// </summary>
	private void ShowNoDataPopup()
	{
		if (this.noDataPopup == null)
		{
			this.noDataPopup = ModuleFactory.CreateModule<ConfirmPopup>();
		}

		var hash = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
		hash[UI.Module.Common.ConfirmPopup.keys.Note] = LocaleTextManager.Instance.GetText("PATROL_ERROR_NOTHING");
		var title = LocaleTextManager.Instance.GetText("ERROR_POPUP_TITLE");
		// Closing this popup always leaves for MyPage.
		SceneManager.Instance.AddPopup(this.noDataPopup, title, p => { SceneManager.Instance.NextScene(SceneLabel.MyPage, true); }, hash);
	}

	private IEnumerator TryPlayFuncTutorialNavigation()
	{
		// The tutorial runs only if navigation is allowed, at least one patrol is in session and
		// the first patrol is idle. Every later phase acts on patrolList.First().
		if (!TutorialManager.Instance.CanPlayNavigation(TutorialManager.NavigationId.FuncPatrol))
			yield break;

		if (this.patrolList == null ||
			this.patrolList.Count <= 0 ||
			this.patrolList.All(p => !p.IsInSession()))
		{
			Debug.LogWarning("effective patrol not exist");
			yield break;
		}

		// 見回り中があると、チュートリアルが再生できないので、外す。
		if (this.patrolList.First().user_patrol.IsPatroling())
			yield break;

		// The overlay collider stays on for the whole navigation. The callback is removed again
		// once it ends.
		SceneManager.Instance.SetOverlayCollider(true);

		TutorialManager.Instance.onNavigationCallback = OnNavigationSystemCallback;
		yield return StartCoroutine( TutorialManager.Instance.PlayNavigation(TutorialManager.NavigationId.FuncPatrol, false) );
		TutorialManager.Instance.onNavigationCallback = null;

		SceneManager.Instance.SetOverlayCollider(false);
	}

	private IEnumerator OnNavigationSystemCallback(string key)
	{
		// Keys come from the navigation. An unmatched key ends the coroutine at once.
		switch (key)
		{
			case "select":
				yield return StartCoroutine(this.FuncTutorialSelectPatrol());
				yield break;

			case "waitStart":
				yield return StartCoroutine(this.FuncTutorialWaitStartPatrol());
				yield break;

			case "complete":
				yield return StartCoroutine(this.FuncTutorialPatrolComplete());
				yield break;

			case "cloceResultPopup":
				this.resultWindow.OnClickClose();
				yield break;
		}
	}

	/// <summary>
	/// 見回り 選択フェーズ
	/// </summary>
	protected IEnumerator FuncTutorialSelectPatrol()
	{
		// Acts as a tap on the first area. The navigation moves on only once the start popup is
		// showing.
		OnClickArea(patrolList.First().id);

		yield return new WaitUntil( () => startConfirmWindow != null && startConfirmWindow.IsShow );
	}

	/// <summary>
	/// 見回り ポップアップから開始まで待つ演出
	/// </summary>
	protected IEnumerator FuncTutorialWaitStartPatrol()
	{
		TutorialNavigation navi = TutorialManager.Instance.GetNavi();

		navi.AddCollider( new Vector2(1300.0f, 600.0f), new Vector2(0.0f, 216.0f));

		// Turns off the navigation colliders and the overlay so the player can use the start
		// popup. Both are turned back on once it closes.
		navi.SwitchColliders(false, false, false);

		SceneManager.Instance.SetOverlayCollider(false);

		// 閉じるまで待つ
		yield return new WaitUntil( () => startConfirmWindow == null || !startConfirmWindow.IsShow );

		navi.SwitchColliders(true, true, true);
		SceneManager.Instance.SetOverlayCollider(true);

		navi.HideFocus();

		// 見回り待ちが半透明になるようにする
		yield return StartCoroutine( navi.BgFadeOut(0.0f) );

		// 見回り中にするまで待つ
		yield return new WaitUntil( () => patrolList.First().user_patrol.IsPatroling() );

		// 元の状態に戻す
		yield return StartCoroutine( navi.BgFadeIn(0.5f * 1000.0f) );
		// Removes the collider added for this phase, after the patrol has started and the
		// background has faded back in.
		navi.ClearAddedColliders();
	}

	/// <summary>
	/// 見回り 完了フェーズ
	/// </summary>
	protected IEnumerator FuncTutorialPatrolComplete()
	{
		var patrol = patrolList.First();

		// Uses the tutorial completion request, then takes the same path as ShowResults: local
		// reset, then ResultAnimation.
		yield return StartCoroutine(service.RequestCompleteTutorial(patrol.id));
		if (this.service.ResponseCompleteTutorial == null || this.service.ResponseCompleteTutorial.IsError) yield break;

		// 通知を消す
		LocalNotificationManager.Instance.CancelFinishPatrol(patrol.id);

		this.UpdatePatrolToFinish(patrol);

		var results = new List<ResponseComplete>();
		results.Add( service.ResponseCompleteTutorial );
		
		// ResultAnimation is started but not awaited. This phase returns once the result popup is
		// showing, leaving the navigation to close it with the "cloceResultPopup" key.
		this.StartCoroutine(this.ResultAnimation(patrol.resource_id, results));

		// ポップアップが開くまで待機
		yield return new WaitUntil( () => resultWindow != null && resultWindow.IsShow );
	}
}
