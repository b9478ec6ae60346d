/*
 * Drives the app's UI: it builds one Canvas per CanvasLabel, swaps "packages" (prefabs loaded from
 * Resources whose PackageBase component receives stop, pause, resume and animation hooks), and
 * stacks popups, a web view, header and footer menus and a delayed loading meter on those
 * canvases. A scene change runs NextScene → ChangeUnityScene (only when the Unity scene differs) →
 * TransitionScene, which calls StopScene on the outgoing package, waits for an optional
 * LoadingDataModule, activates the new Unity scene behind the transition effect, then creates or
 * resumes the incoming package. IsSceneChanging is shared state: NextScene sets it,
 * TransitionScene or the Break methods clear it, and it gates re-entry, the loading meter and
 * PrevScene. Nothing works until Init has run from GameManager's initialized callback, because
 * that is where the dictionaries and canvases are created.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using App.Util;
using UI;
using UI.Parts;
using UI.TransitionEffect;
using UI.Module;
using UI.Module.Shop;
using UI.Module.WebView;
using UI.Module.Background;
using UI.Module.Common;
using UI.Module.Common.Popup;
using UI.Module.Common.Header;
using UI.Module.LoadingData;
using UI.Scene;

/// <summary>
/// Only the instance that equals Singleton Instance survives; any other copy destroys itself in
/// OnInitialized.
/// </summary>
public class SceneManager : Singleton<SceneManager> {
	/// <summary>
	/// Delay in seconds before ShowLoadingMeterRoutine shows the meter; a transition that finishes
	/// within 1 second never shows it.
	/// </summary>
	private static readonly float showLoadingWaitTime = 1.0f;

	/// <summary>
	/// SceneBase component that StartNewScene adds to this GameObject; TransitionScene calls
	/// OnFinish and destroys it once the next Unity scene has activated.
	/// </summary>
	SceneBase scene;

	/// <summary>
	/// Label passed to NextScene during Init; SceneLabel.None means no scene is opened
	/// automatically.
	/// </summary>
	[SerializeField]
	public SceneLabel startScene;
	SceneLabel nowSceneLabel;
	SceneLabel oldSceneLabel;
	/// <summary>
	/// History of scene labels. NextScene appends to it, PrevScene truncates it and GetSceneLabel
	/// reads it.
	/// </summary>
	List<SceneLabel> executionOrder;
	TransitionEffectManager transitionEffect;

	[SerializeField]
	CanvasLabel mainCanvas = CanvasLabel.PackageMain;
	[SerializeField]
	CanvasRoot canvasPrefab = null;

	/// <summary>
	/// Canvas used by the AddPopup overloads that take no CanvasLabel.
	/// </summary>
	private CanvasLabel defaultCanvasLabel = CanvasLabel.ForeFront;

	/// <summary>
	/// The popup collider, popup background and overlay collider are created lazily on first use
	/// and then reused.
	/// </summary>
	protected RectTransform popupCollider;
	protected Image popupBackground;
	protected Image overlayCollider;

	[SerializeField]
	
	EventSystem eventSystemPrefab;
	[SerializeField]
	Camera uiCamera;

	[SerializeField]
	GameObject loadingMeter;
	/// <summary>
	/// Stops ShowLoadingMeterRoutine from showing the meter a second time; HideLoadingMeterRoutine
	/// clears it.
	/// </summary>
	bool isViewingLoadMeter;

	/// <summary>
	/// One CanvasRoot per label. The Navigation entry exists only between AddNavigationCanvas and
	/// RemoveNavigationCanvas.
	/// </summary>
	Dictionary<CanvasLabel, CanvasRoot> canvasList;
	/// <summary>
	/// Loaded packages keyed by prefab name; a package that was paused rather than destroyed stays
	/// here and is resumed later.
	/// </summary>
	Dictionary<string, PackageData> packageList;
	/// <summary>
	/// Snapshots of per-canvas UI event state, keyed by the id GatherUIEventAllCanvas returns;
	/// ApplyUIEventAllCanvas uses each id once and removes it.
	/// </summary>
	Dictionary<int, Dictionary<int, bool>> uiEventList;
	int uiEventCount;
	List<PopupBase> popupList;
	LoadingImageAnimation loadingImageAnimation;

	EventSystem eventSystem;

	/// <summary>
	/// For label value n, AddCanvas sets planeDistance = 100 + (-10 × n) and sortingOrder = 100 ×
	/// n; for n = 3 that gives 70 and 300, so higher labels sit nearer the camera and draw on top.
	/// </summary>
	private const float CanvasZAxisInterval = -10f;
	private const float CanvasZAxisOffset = 100f;
	private const int CanvasOrderInLayerInterval = 100;

	public SceneLabel NowScene { get { return nowSceneLabel; } }
	public SceneLabel OldScene { get { return oldSceneLabel; } }
	public Camera UiCamera { get { return uiCamera; } }

	MainMenuBackgroundModule background;
	public HeaderMenuModule Header { get { return header; } }
	HeaderMenuModule header;
	FooterMenuModule footer;

	// popup
	GameEndPopup gameEndPopup;
	DateChangeConfirmPopup dateChangeConfirmPopup;
	APRecoverConfirmPopup apRecoverConfirmPopup;
	ConfirmPopup confirmPopup;

	protected Action closeWebviewAction;
	/// <summary>
	/// True from the point ShowWebView shows the module until the close callback runs
	/// OnCloseWebview; it keeps a second web view from opening.
	/// </summary>
	public bool IsShowWebview { get; protected set; }

	protected WebViewModule webviewModule;

	protected LoadingDataModule loadingModule;

	/// <summary>
	/// Set by NextScene and cleared by TransitionScene just before the in-animation, or by either
	/// Break method.
	/// </summary>
	public bool IsSceneChanging { get; protected set; }

	/// <summary>
	/// Awake only prepares the popup list and registers for GameManager's callback; canvases and
	/// the rest are built later in Init.
	/// </summary>
	void Awake() {
		popupList = new List<PopupBase>();
		GameManager.Instance.OnInitializedCallback += OnInitialized;
	}

	public void OnInitialized() {
		if (this != Instance) {
			UnityEngine.Object.Destroy(this);
			UnityEngine.Object.Destroy(gameObject);
			return;
		}
		// シーン遷移で破棄されないようにする
		DontDestroyOnLoad(gameObject);
		Init();
	}

	/// <summary>
	/// Order matters: the canvases must exist before CameraSetting, before CreateBackground uses
	/// the BackGround canvas and before the loading meter is parented to the Overlay canvas.
	/// </summary>
	void Init() {
		eventSystem = Instantiate(eventSystemPrefab);
		eventSystem.transform.SetParent(transform);

		packageList = new Dictionary<string, PackageData>();

		uiEventList = new Dictionary<int, Dictionary<int, bool>>();
		uiEventCount = 0;
		canvasList = new Dictionary<CanvasLabel, CanvasRoot>();
		// Creates every label except Navigation, which IsDefaultCanvas excludes.
		foreach (CanvasLabel label in Enum.GetValues(typeof(CanvasLabel))) {
			if (IsDefaultCanvas(label)) {
				AddCanvas(label);
			}
		}
		CameraSetting();

		executionOrder = new List<SceneLabel>();

		transitionEffect = GetComponent<TransitionEffectManager>();
		CreateBackground(GetCanvas(CanvasLabel.BackGround));

		if (startScene != SceneLabel.None) {
			NextScene(startScene);
		}

		GameObject loadingMeterObj = Instantiate(loadingMeter);
		loadingMeterObj.transform.SetParent(GetCanvas(CanvasLabel.Overlay).transform, false);
		loadingMeterObj.transform.SetAsLastSibling();
		loadingImageAnimation = loadingMeterObj.GetComponent<LoadingImageAnimation>();
	}

	// ネストしてシーン遷移されたか確認する
	bool IsChangeUnityScene(SceneLabel scene) {
		// True when the target label maps to a Unity scene other than the active one, so NextScene
		// must load a Unity scene instead of only swapping packages.
		if (SceneTable.GetUnitySceneName(scene).Equals(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name)) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Called from the loading module's completion callback and from both Break methods; clearing
	/// loadingModule is what ends the wait loop in TransitionScene.
	/// </summary>
	void ReleaseLoadingData() {
		Destroy(loadingModule.gameObject);
		loadingModule = null;
	}

	/// <summary>
	/// Builds a LoadingDataModule on the ForeFront canvas and passes it the scene's predownload and
	/// preload types. The module runs by itself, and TransitionScene polls loadingModule until the
	/// completion callback releases it.
	/// </summary>
	void LodingData(Type predownloadScript, Type preloadScript, bool showProgress, Hashtable sceneParams) {
		var foreFront = Singleton<SceneManager>.Instance.GetCanvas(CanvasLabel.ForeFront);
		var obj = ModuleFactory.Create(typeof(LoadingDataModule));
		obj.transform.SetParent(foreFront.transform, false);
		loadingModule = ModuleFactory.GetModuleComponent(obj) as LoadingDataModule;
		loadingModule.Show(predownloadScript, preloadScript, sceneParams, showProgress, () =>{
			ReleaseLoadingData();
		});
	}

	/// <summary>
	/// The load starts with activation held back. Unity reports progress 0.9 once loading is done
	/// but activation is pending, so the loop waits until the scene is ready. TransitionScene then
	/// activates it only after the old package has stopped and the transition effect covers the
	/// screen.
	/// </summary>
	IEnumerator ChangeUnityScene(SceneLabel nextSceneLabel, bool isPrevSceneDestroy,
	                             EffectType transitionEffectType, Hashtable sceneParams, bool showProgress) {
		var unitySceneName = SceneTable.GetUnitySceneName(nextSceneLabel);
		var async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(unitySceneName);
		async.allowSceneActivation = false;

		while (async.progress < 0.9f) {
			yield return null;
		}

		yield return StartCoroutine(TransitionScene(nextSceneLabel, isPrevSceneDestroy, transitionEffectType,
		                                            sceneParams, showProgress, async));
	}

	IEnumerator TransitionScene(SceneLabel nextSceneLabel, bool isPrevPackageDestroy,
	                             EffectType transitionEffectType, Hashtable sceneParams,
	                            bool showProgress, AsyncOperation asyncOperation = null) {
		// The labels rotate first, so from here on oldSceneLabel is the scene being left and
		// nowSceneLabel is the target.
		var sd = SceneTable.GetSceneData(nextSceneLabel);
		oldSceneLabel = nowSceneLabel;
		nowSceneLabel = nextSceneLabel;

		var oldSceneData = SceneTable.GetSceneData(oldSceneLabel);
		var nowSceneData = SceneTable.GetSceneData(nowSceneLabel);
		// A Unity scene swap needs both a different Unity scene name and a pending load; a call
		// reached without ChangeUnityScene has a null operation and always counts as a
		// package-only change.
		bool isChangeUnityScene = oldSceneData.unitySceneName != nowSceneData.unitySceneName && asyncOperation != null;

		// An empty package name on the old scene means there is no package to stop.
		if (oldSceneData.packageName.Length > 0) {
			var oldPackage = GetPackageScript(oldSceneData.packageName);
			if (oldPackage != null) {
				yield return StopScene(oldPackage, oldSceneData, nowSceneData, isPrevPackageDestroy, isChangeUnityScene);
			}
		}

		// A loading module is created only when the scene data names at least one loader type;
		// otherwise loadingModule stays null.
		if (sd.predownloadScript != null || sd.preloadScript != null) {
			LodingData(sd.predownloadScript, sd.preloadScript, showProgress, sceneParams);
		}
		yield return StartCoroutine(transitionEffect.Show(transitionEffectType));

		// Moves an active loading module to the end of its siblings so it draws above anything
		// added to ForeFront in the meantime.
		if (loadingModule != null && loadingModule.gameObject.activeSelf) {
			loadingModule.transform.SetAsLastSibling();
		}

		Coroutine loadingMeterCoroutine = null;
		// Same as loadingModule == null || !showProgress: the delayed meter starts now unless the
		// loading module is showing its own progress, in which case it starts after the module is
		// released.
		if (loadingModule == null || (loadingModule != null && !showProgress)) {
			loadingMeterCoroutine = StartCoroutine(ShowLoadingMeterRoutine());
		}

		// allowSceneActivation lets Unity finish, and yielding the operation waits until the new
		// scene is active; only then is the old SceneBase finished and removed.
		if (isChangeUnityScene) {
			asyncOperation.allowSceneActivation = true;
			yield return asyncOperation;
			if (scene != null) {
				scene.OnFinish();
				Destroy(scene);
				scene = null;
			}
		}
		// Waits until ReleaseLoadingData has run, either from the module's callback or from a
		// Break method.
		while (loadingModule != null) {
			yield return null;
		}

		// 初期化中のメーター表示
		if (loadingMeterCoroutine == null) {
			loadingMeterCoroutine = StartCoroutine(ShowLoadingMeterRoutine());
		}
		// The new SceneBase starts only after its Unity scene is active and any loading data has
		// finished.
		if (isChangeUnityScene) {
			StartNewScene(nowSceneData);
		}

		// The background image is replaced before the new package is created or resumed.
		yield return StartCoroutine(background.SetImage(SceneTable.GetBackGroundFileName(nowSceneLabel)));

		// A package not in packageList is instantiated and gets OnCreate, with sceneParams when
		// given. A paused package only gets OnResume, and sceneParams is not passed to it. Both
		// branches then run the same ending sequence.
		if (!HasPackage(nowSceneData.packageName)) {
			AddPackage(nowSceneData.packageName);
			var newPackage = GetPackageScript(nowSceneData.packageName);
			if (sceneParams != null) {
				yield return StartCoroutine(newPackage.OnCreate(sceneParams));
			} else {
				yield return StartCoroutine(newPackage.OnCreate());
			}
			// The meter routine may still be in its 1-second wait, so it is stopped before the
			// hide; HideLoadingMeterRoutine also resets isViewingLoadMeter.
			if (loadingMeterCoroutine != null) {
				StopCoroutine(loadingMeterCoroutine);
			}
			HideLoadingMeterRoutine();
			yield return StartCoroutine(transitionEffect.Hide());
			ShowHeaderFooterMenu(nowSceneData.isHeaderMenu, nowSceneData.isFooterMenu);
			SetCurrentPackage(nowSceneData.packageName);
			SmartBeat.SmartBeat.addExtraData("Package", nowSceneData.packageName);
			// The flag clears before the in-animation, so NextScene and the meter calls work again
			// while InAnimation is still running.
			IsSceneChanging = false;
			newPackage.OnStartInAnimation();
			newPackage.PlayBGM(nowSceneData);
			yield return StartCoroutine(newPackage.InAnimation());
			newPackage.OnFinishInAnimation();

			newPackage.OnStart();
		} else {
			var newPackage = GetPackageScript(nowSceneData.packageName);
			newPackage.OnResume();
			if (loadingMeterCoroutine != null) {
				StopCoroutine(loadingMeterCoroutine);
			}
			HideLoadingMeterRoutine();
			yield return StartCoroutine(transitionEffect.Hide());
			ShowHeaderFooterMenu(nowSceneData.isHeaderMenu, nowSceneData.isFooterMenu);
			SetCurrentPackage(nowSceneData.packageName);
			SmartBeat.SmartBeat.addExtraData("Package", nowSceneData.packageName);
			IsSceneChanging = false;
			newPackage.OnStartInAnimation();
			newPackage.PlayBGM(nowSceneData);
			yield return StartCoroutine(newPackage.InAnimation());
			newPackage.OnFinishInAnimation();
			newPackage.OnStart();
		}
	}

	/// <summary>
	/// Hooks run in this order on the outgoing package: OnStop, OnStartOutAnimation, OutAnimation,
	/// OnFinishOutAnimation. Then it gets OnFinish and is removed, or OnPause and is kept so a
	/// later TransitionScene resumes it. The header or footer is hidden only when the old scene
	/// showed it and the new one does not.
	/// </summary>
	IEnumerator StopScene(PackageBase stopScene, SceneTable.SceneData oldSceneData, SceneTable.SceneData newSceneData, bool sceneDestroy, bool isChangeUnityScene = false) {
		SmartBeat.SmartBeat.addExtraData("Prev Package", oldSceneData.packageName);
		
		stopScene.OnStop();

		bool isHideHeader = false;
		if (oldSceneData.isHeaderMenu && !newSceneData.isHeaderMenu) {
			isHideHeader = true;
		}
		bool isHideFooter = false;
		if (oldSceneData.isFooterMenu && !newSceneData.isFooterMenu) {
			isHideFooter = true;
		}
		HideHeaderFooterMenu(isHideHeader, isHideFooter);

		stopScene.OnStartOutAnimation();
		yield return StartCoroutine(stopScene.OutAnimation());
		stopScene.OnFinishOutAnimation();

		if (sceneDestroy) {
			stopScene.OnFinish();
			RemovePackage(oldSceneData.packageName);
			if (popupList.Count > 0) {
				// Iterates a copy so entries can be removed from popupList inside the loop; popups
				// that are not showing are only logged.
				foreach (var popup in new List<PopupBase>(popupList)) {
					if (popup.IsShow) {
						popupList.Remove(popup);
					} else {
						Debug.LogError("hide popup exist.");
					}
				}
			}
			// DeactivePopupBG turns the popup collider and background off only when popupList is
			// empty.
			DeactivePopupBG();
		} else {
			stopScene.OnPause();
		}

		// シーン遷移だった場合にはリソースの解放が行われるため、CleanupResources() の中の処理は呼ばない
		if (!isChangeUnityScene) {
			// Destroy takes effect at the end of the frame, so waiting one frame lets the removed
			// package be released before collection runs.
			yield return null;
			yield return CleanupResources();
		}
	}

	/// <summary>
	/// Runs a garbage collection, then waits for the asynchronous Resources.UnloadUnusedAssets
	/// operation to finish.
	/// </summary>
	IEnumerator CleanupResources() {
		GC.Collect();
		yield return Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Aborts a transition: it clears IsSceneChanging, stops and releases any loading module,
	/// finishes and removes the current package (the topmost active one), then StopAllCoroutines
	/// stops every coroutine on this component, including transition, meter and web view routines.
	/// </summary>
	public void BreakSceneChange() {
		SmartBeat.SmartBeat.leaveBreadcrumb("call BreakSceneChange.");
		IsSceneChanging = false;

		if (loadingModule != null) {
			loadingModule.StopAllCoroutines();
			ReleaseLoadingData();
		}

		string packageName = GetCurrentPackageName();
		SmartBeat.SmartBeat.addExtraData("Prev Package", packageName);
		var package = GetPackageScript(packageName);
		if (package != null) {
			package.OnFinish();
		}
		RemovePackage(packageName);
		StopAllCoroutines();
	}

	public void BreakSceneChangeRemoveAllPackage() {
		SmartBeat.SmartBeat.leaveBreadcrumb("call BreakSceneChangeRemoveAllPackage.");
		IsSceneChanging = false;

		if (loadingModule != null) {
			loadingModule.StopAllCoroutines();
			ReleaseLoadingData();
		}

		// Keys are copied first because RemovePackage changes packageList during the loop; the
		// first key in enumeration order is recorded as the previous package.
		var removePackages = new List<string>();
		foreach (var packageName in packageList.Keys) {
			removePackages.Add(packageName);
		}
		SmartBeat.SmartBeat.addExtraData("Prev Package", removePackages.IsNullOrEmpty() ? string.Empty : removePackages[0]);

		foreach (var removePackageName in removePackages) {
			var removePackage = GetPackageScript(removePackageName);
			if (removePackage != null) {
				removePackage.OnFinish();
			}
			RemovePackage(removePackageName);
		}

		StopAllCoroutines();
	}

	/// <summary>
	/// A Unity scene with no type registered in SceneTable.Scenes gets no SceneBase, and scene
	/// stays null.
	/// </summary>
	void StartNewScene(SceneTable.SceneData data) {
		Type type;
		if (!SceneTable.Scenes.TryGetValue(data.unitySceneName, out type)) {
			return;
		}
		scene = gameObject.AddComponent(type) as SceneBase;
		scene.OnStart();
	}

	void CreateBackground(GameObject root) {
		background = ModuleFactory.CreateModule<MainMenuBackgroundModule>();
		background.name = "Background";
		background.transform.SetParent(root.transform, false);
	}

	/// <summary>
	/// Calls made while a change is running are ignored. With 0 or 1 history entries the label is
	/// always appended; with more, it is skipped when it equals the last entry. For example [Title]
	/// + Title gives [Title, Title], while [Title, Home] + Home stays unchanged.
	/// </summary>
	public void NextScene(SceneLabel nextSceneLabel, bool isPrevSceneDestroy,
	                      EffectType transitionEffectType, Hashtable sceneParams, bool showProgress = false) {
		if (IsSceneChanging) {
			return;
		}
		IsSceneChanging = true;
		// あまりにもひどい処理だが、現状直接の原因箇所を特定できないため、とりあえず応急でこのように対応
		if (executionOrder.Count > 1) {
			if (executionOrder[executionOrder.Count - 1] != nextSceneLabel) {
				executionOrder.Add(nextSceneLabel);
			}
		} else {
			executionOrder.Add(nextSceneLabel);
		}

		if (IsChangeUnityScene(nextSceneLabel)) {
			StartCoroutine(ChangeUnityScene(nextSceneLabel, isPrevSceneDestroy, transitionEffectType, sceneParams, showProgress));
		} else {
			StartCoroutine(TransitionScene(nextSceneLabel, isPrevSceneDestroy, transitionEffectType, sceneParams, showProgress));
		}
	}

	/// <summary>
	/// These overloads keep the previous package paused and use no effect, no parameters and no
	/// progress display.
	/// </summary>
	public void NextScene(SceneLabel nextSceneLabel) {
		NextScene(nextSceneLabel, false, EffectType.None);
	}
	public void NextScene(SceneLabel nextSceneLabel, bool isPrevSceneDestroy) {
		NextScene(nextSceneLabel, isPrevSceneDestroy, EffectType.None);
	}
	public void NextScene(SceneLabel nextSceneLabel, bool isPrevSceneDestroy, EffectType transitionEffectType) {
		NextScene(nextSceneLabel, isPrevSceneDestroy, transitionEffectType, null);
	}

	/// <summary>
	/// Ignored during a change, with one entry or fewer, or with no current scene. The last
	/// occurrence of the current label and everything after it are removed, then the entry before
	/// it is opened. For example [Title, Home, Shop] on Shop: index 2 is cut, giving [Title, Home],
	/// then NextScene(Home) sees Home already last and adds nothing.
	/// </summary>
	public void PrevScene(bool isPrevSceneDestroy) {
		if (IsSceneChanging || executionOrder.Count <= 1 || nowSceneLabel == SceneLabel.None) {
			return;
		}
		if (executionOrder.Contains(nowSceneLabel)) {
			var executionOrderIndex = executionOrder.LastIndexOf(nowSceneLabel);
			executionOrder.RemoveRange(executionOrderIndex, executionOrder.Count - executionOrderIndex);
			NextScene(executionOrder[executionOrderIndex - 1], isPrevSceneDestroy);
		}
	}

	public void PrevScene() {
		PrevScene(false);
	}

	/// <summary>
	/// 0 means the latest entry. i = Count - prevHistoryNum - 1, and None is returned when i ≤ 0;
	/// with 3 entries, 1 gives index 1 and 2 gives None, so index 0 is never returned.
	/// </summary>
	public SceneLabel GetSceneLabel(int prevHistoryNum = 0) {
		int i = executionOrder.Count - prevHistoryNum - 1;
		if (i > 0) {
			return executionOrder[i];
		}
		return SceneLabel.None;
	}

	public void RemoveTransitionEffectAll() {
		if (transitionEffect == null) {
			return;
		}
		transitionEffect.Clear();
	}

	/// <summary>
	/// During a scene change the public show and hide calls do nothing; TransitionScene controls
	/// the meter through the Inner methods and the routines.
	/// </summary>
	public void ShowLoadingMeter() {
		if (!IsSceneChanging) {
			ShowLoadingMeterInner();
		}
	}

	void ShowLoadingMeterInner() {
		if (loadingImageAnimation != null) {
			loadingImageAnimation.Show();
		}
	}

	public void HideLoadingMeter() {
		if (!IsSceneChanging) {
			HideLoadingMeterInner();
		}
	}

	void HideLoadingMeterInner() {
		if (loadingImageAnimation != null) {
			loadingImageAnimation.Hide();
		}
	}

	void SetActiveLodingCollider(bool active) {
		if (loadingImageAnimation != null) {
			loadingImageAnimation.SetActiveCollider(active);
		}
	}

	/// <summary>
	/// After the 1-second wait the meter is shown only if the change is still running.
	/// isViewingLoadMeter is set only when the meter is shown, so a routine started during
	/// another's wait is not blocked by it.
	/// </summary>
	IEnumerator ShowLoadingMeterRoutine() {
		if (isViewingLoadMeter) {
			yield break;
		}
		yield return new WaitForSeconds(showLoadingWaitTime);
		if (IsSceneChanging) {
			isViewingLoadMeter = true;
			ShowLoadingMeterInner();
			SetActiveLodingCollider(false);
		}
	}

	void HideLoadingMeterRoutine()
	{
		HideLoadingMeterInner();
		isViewingLoadMeter = false;
	}

	/// <summary>
	/// An existing live canvas is reused. A destroyed one still compares equal to null under
	/// Unity's rules, so its entry is dropped and a new one is created, named Canvas{n}_{label} and
	/// placed using the spacing constants.
	/// </summary>
	CanvasRoot AddCanvas(CanvasLabel type) {
		CanvasRoot canvas;
		if (canvasList.TryGetValue(type, out canvas)) {
			if (canvas != null) {
				return canvas;
			}
			canvasList.Remove(type);
		}
		canvas = Instantiate(canvasPrefab);
		canvas.gameObject.name = string.Concat("Canvas", (int)type, "_", type.ToString());
		canvas.transform.SetParent(transform);
		canvas.canvas.planeDistance = SceneManager.CanvasZAxisOffset + (SceneManager.CanvasZAxisInterval * (int)type);
		canvas.canvas.sortingOrder = SceneManager.CanvasOrderInLayerInterval * (int)type;
		canvasList.Add(type, canvas);
		return canvas;
	}

	/// <summary>
	/// Indexes the dictionary directly, so it throws KeyNotFoundException for a label not created,
	/// such as Navigation before AddNavigationCanvas.
	/// </summary>
	public GameObject GetCanvas(CanvasLabel type) {
		return canvasList[type].gameObject;
	}

	public CanvasRoot GetCanvasRoot(CanvasLabel type) {
		return canvasList[type];
	}

	public CanvasRoot AddNavigationCanvas() {
		var root = AddCanvas(CanvasLabel.Navigation);
		// The returned canvas is moved to the "Navigation" layer; the Navigation canvas is not in
		// the loop CameraSetting ran during Init.
		root.gameObject.layer = LayerMask.NameToLayer("Navigation");
		return root;
	}

	public void RemoveNavigationCanvas() {
		CanvasRoot root;
		if (canvasList.TryGetValue(CanvasLabel.Navigation, out root)) {
			canvasList.Remove(CanvasLabel.Navigation);
			UnityEngine.Object.Destroy(root.gameObject);
		}
	}

	public bool IsDefaultCanvas(CanvasLabel label) {
		if (label == CanvasLabel.Navigation) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Walks up the parents until a name contains "Canvas", which relies on the names AddCanvas
	/// gives, and throws if no ancestor matches. It then compares that transform's instance ID with
	/// each canvas GameObject's instance ID and returns the next canvas in canvasList's enumeration
	/// order after a match, or null.
	/// </summary>
	public GameObject GetCurrentFrontCanvas(Transform targetTransform) {
		Transform parentTransform = targetTransform;
		while (parentTransform.name.IndexOf("Canvas") == -1) {
			parentTransform = parentTransform.parent;
		}
		bool findCurrentFrontCanvasFlag = false;
		foreach (var itr in canvasList.Values) {
			if (findCurrentFrontCanvasFlag) {
				return itr.gameObject;
			}
			if (parentTransform.GetInstanceID() == itr.gameObject.GetInstanceID()) {
				findCurrentFrontCanvasFlag = true;
			}
		}
		return null;
	}

	public void SetEventEnableAllCanvas(bool enable) {
		foreach (var itr in canvasList.Values) {
			itr.controller.setEventEnableAll(enable);
		}
	}

	/// <summary>
	/// Merges the event state of every canvas into one dictionary; Add throws if two canvases
	/// report the same key. Ids count up from 1, and the returned id is the one to pass to
	/// ApplyUIEventAllCanvas.
	/// </summary>
	public int GatherUIEventAllCanvas() {
		var gatherData = new Dictionary<int, bool>();

		foreach (var itr in canvasList.Values) {
			var data = itr.controller.getEventInformation();
			foreach (var key in data.Keys) {
				gatherData.Add(key, data[key]);
			}
		}

		uiEventCount = uiEventCount + 1;
		uiEventList.Add(uiEventCount, gatherData);

		return uiEventCount;
	}

	/// <summary>
	/// An unknown or already used id is logged and ignored. Otherwise each canvas gets the whole
	/// merged dictionary, and the snapshot is removed.
	/// </summary>
	public void ApplyUIEventAllCanvas(int id) {
		if (!uiEventList.ContainsKey(id)) {
			Debug.LogError("Not applyUIEventAllCanvas Key : " + id);
			return;
		}
		foreach (var itr in canvasList.Values) {
			itr.controller.setEventInformation(uiEventList[id]);
		}
		uiEventList.Remove(id);
	}

	void CameraSetting() {
		foreach (var itr in canvasList.Values) {
			itr.canvas.renderMode = RenderMode.ScreenSpaceCamera;
			itr.canvas.worldCamera = uiCamera;
		}
	}

	/// <summary>
	/// Loads from Resources/Prefab/UI/Package/&lt;name&gt; and returns null when no prefab is
	/// found; the clone is renamed to the prefab's name, dropping Unity's "(Clone)" suffix.
	/// </summary>
	GameObject CreatePrefab(string name) {
		var obj = (GameObject)Resources.Load("Prefab/UI/Package/" + name);
		if (obj == null) {
			return null;
		}
		var newObj = Instantiate(obj);
		newObj.name = obj.name;
		return newObj;
	}

	/// <summary>
	/// A duplicate name is logged and yields null. The prefab is stretched over the main canvas.
	/// The controller is looked up by the component name name + "Package" (for "Home" that is
	/// "HomePackage") and added through Type.GetType when it is not already on the prefab.
	/// </summary>
	GameObject AddPackage(string name) {
		if (HasPackage(name)) {
			Debug.LogError("Error addPackage Name : " + name);
			return null;
		}
		var package = new PackageData();
		package.packageObject = CreatePrefab(name);

		StretchPackage(package.packageObject);
		package.packageObject.transform.SetParent(canvasList[mainCanvas].transform, false);

		var packageScriptName = name + "Package";
		package.packageController = (PackageBase)package.packageObject.GetComponent(packageScriptName);
		if (package.packageController == null) {
			package.packageController = (PackageBase)package.packageObject.AddComponent(Type.GetType(packageScriptName));
		}
		package.rectTransform = package.packageObject.GetComponent<RectTransform>();
		packageList.Add(name, package);
		return package.packageObject;
	}

	/// <summary>
	/// The dictionary entry goes at once, while Destroy takes effect at the end of the frame.
	/// </summary>
	void RemovePackage(string name) {
		GameObject package = GetPackage(name);
		Destroy(package);
		package = null;
		packageList.Remove(name);
	}

	/// <summary>
	/// False for a name with a null entry as well as for an unknown name.
	/// </summary>
	public bool HasPackage(string name) {
		return packageList.ContainsKey(name) && packageList[name] != null;
	}

	public GameObject GetPackage(string name) {
		if (HasPackage(name)) {
			return packageList[name].packageObject;
		}
		return null;
	}

	public PackageBase GetPackageScript(string name) {
		GameObject packageObj = GetPackage(name);
		if (packageObj) {
			return packageObj.GetComponent<PackageBase>();
		}
		return null;
	}

	public GameObject GetCurrentPackage() {
		var packageName = GetCurrentPackageName();
		return GetPackage(packageName);
	}

	public PackageBase GetCurrentPackageScript() {
		var packageName = GetCurrentPackageName();
		return GetPackageScript(packageName);
	}

	/// <summary>
	/// The current package is the active one with the highest sibling index; all packages share the
	/// main canvas as parent, so SetCurrentPackage makes one current by moving it last. Returns an
	/// empty string when none is active.
	/// </summary>
	public string GetCurrentPackageName() {
		int siblingIndex = -1;
		string packageName = string.Empty;
		foreach (string key in packageList.Keys) {
			if (packageList[key].packageObject.activeSelf &&
				packageList[key].packageObject.transform.GetSiblingIndex() > siblingIndex) {
				siblingIndex = packageList[key].packageObject.transform.GetSiblingIndex();
				packageName = key;
			}
		}
		return packageName;
	}

	public void SetCurrentPackage(string name) {
		GameObject package = GetPackage(name);
		if (package != null) {
			package.transform.SetAsLastSibling();
		}
	}

	/// <summary>
	/// Anchors span the whole parent with zero offsets, so the package fills its canvas.
	/// </summary>
	void StretchPackage(GameObject package) {
		var rt = package.GetComponent<RectTransform>();
		if (rt != null) {
			rt.anchorMin = new Vector2(0, 0);
			rt.anchorMax = new Vector2(1, 1);
			rt.offsetMin = new Vector2(0, 0);
			rt.offsetMax = new Vector2(0, 0);
		}
	}

	/// <summary>
	/// The module is created once on ForeFront and stretched full screen; later calls only
	/// reactivate it. The close action and URL are reset on every call, so callbacks from an
	/// earlier show do not fire again.
	/// </summary>
	protected void InitWebview() {
		if (webviewModule == null) {
			webviewModule = ModuleFactory.CreateModule<WebViewModule>();
			webviewModule.transform.SetParent(Singleton<SceneManager>.Instance.GetCanvas(CanvasLabel.ForeFront).transform);

			var rt = webviewModule.RectTransform ?? webviewModule.GetComponent<RectTransform>();
			rt.anchorMin = new Vector2(0, 0);
			rt.anchorMax = new Vector2(1, 1);
			rt.offsetMin = new Vector2(0, 0);
			rt.offsetMax = new Vector2(0, 0);
			rt.localScale = Vector3.one;
		} else {
			if (!webviewModule.gameObject.activeSelf) {
				webviewModule.gameObject.SetActive(true);
			}
		}

		closeWebviewAction = null;

		webviewModule.Url = string.Empty;
	}

	/// <summary>
	/// Added to the close action after the caller's onClose; clearing the flag ends the wait loop
	/// in ShowWebView.
	/// </summary>
	protected void OnCloseWebview() {
		IsShowWebview = false;
	}

	public void ShowWebviewRelativeUrl(string relativeUrl, Action onClose = null) {
		this.ShowWebviewAbsoluteUrl(new App.Service.HttpUri(relativeUrl).urlPath, onClose);
	}

	public void ShowWebviewAbsoluteUrl(string absoluteUrl, Action onClose = null) {
		StartCoroutine(this.ShowWebView(absoluteUrl, onClose));
	}

	public IEnumerator ShowWebvewRoutineRelativeUrl(string relativeUrl, Hashtable datas = null, Action onClose = null) {
		yield return StartCoroutine(this.ShowWebView(new App.Service.HttpUri(relativeUrl).urlPath, datas, onClose));
	}

	public IEnumerator ShowWebView(string url, Action onClose = null) {
		yield return ShowWebView(url, null, onClose);
	}

	/// <summary>
	/// Only one web view at a time. The caller's onClose runs before OnCloseWebview because
	/// delegates run in the order they were added. The coroutine ends once the flag clears, and the
	/// module is then deactivated, not destroyed.
	/// </summary>
	public IEnumerator ShowWebView(string url, Hashtable datas = null, Action onClose = null) {
		if (IsShowWebview) {
			Debug.LogWarning("already show webview.");
			yield break;
		}

		InitWebview();
		webviewModule.Url = url;
		webviewModule.UpdateView(datas);

		IsShowWebview = true;

		closeWebviewAction += onClose;
		closeWebviewAction += OnCloseWebview;

		webviewModule.Show();
		webviewModule.onClickCloseCallback = closeWebviewAction;
		webviewModule.RectTransform.SetAsLastSibling();

		while (IsShowWebview) {
			yield return new WaitForEndOfFrame();
		}

		webviewModule.gameObject.SetActive(false);
	}

	public void ReleaseWebview() {
		if (webviewModule != null) {
			Destroy(webviewModule.gameObject);
		}
	}

	/// <summary>
	/// datas must not be null. Its "title" and "onClose" entries override the arguments, and an
	/// "onClose" value that is not an Action&lt;PopupBase&gt; becomes null through the as cast.
	/// </summary>
	public PopupBase AddPopup(PopupBase popup, Hashtable datas, Action<PopupBase> onClose = null) {
		string title = datas.ContainsKey("title") ? datas["title"] as string : string.Empty;
		onClose = datas.ContainsKey("onClose") ? datas["onClose"] as Action<PopupBase> : onClose;
		return AddPopup(popup, title, onClose, defaultCanvasLabel, datas);
	}

	public PopupBase AddPopup(PopupBase popup, string title = "", Action<PopupBase> onClose = null, Hashtable datas = null) {
		return AddPopup(popup, title, onClose, defaultCanvasLabel, datas);
	}

	/// <summary>
	/// Returns null when the canvas object is null or the popup is already listed. The collider and
	/// background are moved last on ForeFront first, so a popup on that canvas lands above them. A
	/// null title keeps the popup's own title, earlier OnClose handlers are dropped, and an open
	/// web view is moved back in front.
	/// </summary>
	public PopupBase AddPopup(PopupBase popup, string title, Action<PopupBase> onClose, CanvasLabel canvasLabel, Hashtable datas = null) {
		GameObject cavasObject = GetCanvas(canvasLabel);
		if (cavasObject == null || popupList.Contains(popup)) {
			return null;
		}

		InitPopupCollider();
		InitPopupBG();
		// Runs before popupList.Add, so TryChangeActivePopupBG sees a count of 0 only for the
		// first popup and starts the fade-in only then.
		TryChangeActivePopupBG(true);

		ObjectUtil.AddChild(cavasObject, popup.gameObject);

		popupList.Add(popup);

		if (title != null) {
			popup.Title = title;
		}
		popup.OnClose = null;
		popup.OnClose += onClose;

		if (!popup.gameObject.activeSelf) {
			popup.gameObject.SetActive(true);
		}

		popup.RectTransform.SetAsLastSibling();

		popup.UpdateView(datas);
		popup.Show();

		if (IsShowWebview && webviewModule != null) {
			webviewModule.RectTransform.SetAsLastSibling();
		}

		return popup;
	}

	/// <summary>
	/// A transparent full-screen Image reaching 10 pixels past every edge of ForeFront; as a
	/// raycast target it takes clicks meant for anything behind the popups. Later calls only move
	/// it last.
	/// </summary>
	protected void InitPopupCollider() {
		if (popupCollider != null) {
			popupCollider.SetAsLastSibling();
		} else {
			GameObject obj = new GameObject();
			obj.name = "PopupCollider";

			GameObject foreFront = GetCanvas(CanvasLabel.ForeFront);
			ObjectUtil.AddChild(foreFront, obj);

			Image ci = obj.AddComponent<Image>();
			ci.color = Color.clear;

			RectTransform rt = ci.rectTransform;
			rt.SetAsLastSibling();

			ObjectUtil.StretchRectTransform(rt);
			ci.rectTransform.offsetMin = new Vector2(-10, -10);
			ci.rectTransform.offsetMax = new Vector2(10, 10);
			popupCollider = rt;
		}
	}

	/// <summary>
	/// Same shape as the popup collider; TryChangeActivePopupBG fades its colour between clear and
	/// half-transparent black.
	/// </summary>
	protected void InitPopupBG() {
		if (popupBackground != null) {
			popupBackground.rectTransform.SetAsLastSibling();
		} else {
			GameObject obj = new GameObject();
			obj.name = "PopupBG";

			var img = obj.AddComponent<Image>();
			img.color = Color.clear;

			GameObject foreFront = GetCanvas(CanvasLabel.ForeFront);

			ObjectUtil.AddChild(foreFront, obj);

			// 最前面に挿入 MEMO:よくRectTransformでエラーを吐かれていたのでここに変更してみました
			img.rectTransform.SetAsLastSibling();

			ObjectUtil.StretchRectTransform(img.rectTransform);
			img.rectTransform.offsetMin = new Vector2(-10, -10);
			img.rectTransform.offsetMax = new Vector2(10, 10);
			popupBackground = img;
		}
	}

	/// <summary>
	/// The popup leaves the list first, so ClosePopup raises the next popup and DeactivePopupBG
	/// sees the reduced count; then OnClose fires, and the object is destroyed last.
	/// </summary>
	public void DestroyPopup(PopupBase popup) {
		RemovePopup(popup);
		ClosePopup(popup);
		Destroy(popup.gameObject);
	}

	/// <summary>
	/// Does not remove the popup from popupList: it raises the last listed popup, invokes OnClose,
	/// and hides the background only when the list is empty.
	/// </summary>
	public void ClosePopup(PopupBase popup) {
		if (popupList.Count > 0) {
			PopupBase currentPopup = popupList.Last();
			currentPopup.GetComponent<RectTransform>().SetAsLastSibling();
		}

		if (popup.OnClose != null) {
			popup.OnClose(popup);
		}

		DeactivePopupBG();
	}

	/// <summary>
	/// Acts only on the most recently added popup, and only when it is active and has a close
	/// button, by running its own close handler.
	/// </summary>
	public void ClosePopupForeFrontWithCloseButton() {
		if (popupList.Count == 0) {
			return;
		}

		PopupBase currentPopup = popupList.Last();
		if (currentPopup.isActiveAndEnabled && currentPopup.HasCloseButton()) {
			currentPopup.OnClickClose();
		}
	}

	/// <summary>
	/// tween picks a 0.2-second fade or an instant alpha of 0 when this was the last popup; with
	/// popups left, the collider is raised above them instead.
	/// </summary>
	public void RemovePopup(PopupBase popup, bool tween = true) {
		popupList.Remove(popup);

		if (popupList.Count > 0 && popupCollider != null) {
			popupCollider.SetAsLastSibling();
		}

		TryChangeActivePopupBG(false, tween);
	}

	/// <summary>
	/// Destroys every listed popup, shown or not, starts the fade-out, then DeactivePopupBG
	/// switches the collider and background off at once.
	/// </summary>
	public void RemovePopupAll() {
		foreach (PopupBase popup in popupList) {
			Destroy(popup.gameObject);
		}
		popupList.Clear();
		TryChangeActivePopupBG(false);
		DeactivePopupBG();
	}

	/// <summary>
	/// Acts only when popupList is empty. Activating enables the collider and fades the background
	/// from clear to (0, 0, 0, 128) over 0.2 seconds; deactivating fades alpha to 0 or sets it at
	/// once. Activation assumes InitPopupCollider has already run, as AddPopup ensures.
	/// </summary>
	public void TryChangeActivePopupBG(bool active, bool tween = true) {
		if (popupBackground == null || popupBackground.gameObject == null) {
			return;
		}

		GameObject obj = popupBackground.gameObject;
		int popupCount = popupList.Count;

		if (active && popupCount == 0) {
			popupCollider.gameObject.SetActive(active);
			popupBackground.color = Color.clear;
			iTween.ColorTo(obj, new Color32(0, 0, 0, 128), 0.2f);
			obj.SetActive(active);
		} else if (!active && popupCount == 0) {
			if (tween) {
				iTween.ColorTo(obj, iTween.Hash("a", 0f, "time", 0.2f));
			} else {
				Color c = popupBackground.color;
				c.a = 0;
				popupBackground.color = c;
			}
		}
	}

	/// <summary>
	/// Needs both objects created and an empty popup list; otherwise it does nothing.
	/// </summary>
	public void DeactivePopupBG() {
		if (popupBackground == null || popupCollider == null) {
			return;
		}
		if (popupList.Count > 0) {
			return;
		}

		popupCollider.gameObject.SetActive(false);
		popupBackground.color = Color.clear;
		popupBackground.gameObject.SetActive(false);
	}

	public bool IsShowPopup() {
		if (popupList == null) {
			return false;
		}
		return popupList.Any(p => p != null && p.IsShow);
	}

	// Loading中や、シーン間の連携中にユーザ操作を制御するもの
	protected void InitOverlayCollider() {
		// Created on the Overlay canvas with raycastTarget off, so it blocks nothing until
		// SetOverlayCollider(true).
		if (overlayCollider == null) {
			GameObject obj = new GameObject();
			obj.name = "OverLayCollider";

			var img = obj.AddComponent<Image>();
			img.raycastTarget = false;
			img.color = Color.clear;

			GameObject foreFront = GetCanvas(CanvasLabel.Overlay);
			ObjectUtil.AddChild(foreFront, obj);

			ObjectUtil.StretchRectTransform(img.rectTransform);
			img.rectTransform.offsetMin = new Vector2(-10, -10);
			img.rectTransform.offsetMax = new Vector2(10, 10);
			overlayCollider = img;
		}
	}

	/// <summary>
	/// Creation is synchronous, so the WaitUntil condition already holds the first time it is
	/// checked.
	/// </summary>
	public IEnumerator InitOverlayColliderRoutine() {
		InitOverlayCollider();
		yield return new WaitUntil(() => overlayCollider != null);
	}

	/// <summary>
	/// Turning it off before it exists does nothing; turning it on creates it when needed and moves
	/// it last on the Overlay canvas so it takes input ahead of its siblings.
	/// </summary>
	public void SetOverlayCollider(bool isActive) {
		if (overlayCollider == null && !isActive) {
			return;
		}
		if (overlayCollider == null) {
			InitOverlayCollider();
		}

		overlayCollider.raycastTarget = isActive;
		if (isActive) {
			overlayCollider.transform.SetAsLastSibling();
		}
	}

	/// <summary>
	/// Must run before ShowHeaderFooterMenu or a transition to a scene with a header or footer,
	/// since those use header and footer without null checks.
	/// </summary>
	public void CreateHeaderFooterMenu() {
		GameObject parent = GetCanvas(CanvasLabel.HeaderFooter);
		header = ModuleFactory.CreateModule<HeaderMenuModule>();
		header.name = "HeaderMenu";
		header.transform.SetParent(parent.transform, false);

		footer = ModuleFactory.CreateModule<FooterMenuModule>();
		footer.name = "FooterMenu";
		footer.transform.SetParent(parent.transform, false);
	}

	public void DestoryHeaderFooterMenu() {
		Destroy(header.gameObject);
		header = null;
		Destroy(footer.gameObject);
		footer = null;
	}

	/// <summary>
	/// footer.UpdateButton runs every time the footer is requested, even when it is already shown.
	/// </summary>
	public void ShowHeaderFooterMenu(bool isHeader, bool isFooter) {
		if (isHeader) {
			if (!header.IsShow) {
				header.Show();
			}
		}
		if (isFooter) {
			footer.UpdateButton();
			if (!footer.IsShow) {
				footer.Show();
			}
		}
	}

	public void HideHeaderFooterMenu(bool isHeader, bool isFooter) {
		if (header != null && header.IsShow && isHeader) {
			header.Hide();
		}
		if (footer != null && footer.IsShow && isFooter) {
			footer.Hide();
		}
	}

	public void SetActiveHeaderFooterButtons(bool active) {
		if (header != null) {
			header.SetActiveButtons(active);
		}
		if (footer != null) {
			footer.SetActiveButtons(active);
		}
	}

	public void InitializeHeaderMenu() {
		header.UpdateParameter();
	}

	public void SetHeaderMenuButton(string buttonText, UnityEngine.Events.UnityAction callback) {
		header.SetMenuButtonText(buttonText);
		header.MenuButtonClickCallback = callback;
	}

	public void SetHeaderDefaultMenuButton() {
		header.SetDefaultMenuButton();
	}

	public void ExecuteMenuButton() {
		if (header != null) {
			header.OnMenuButton();
		}
	}

	/// <summary>
	/// While the header is hidden the form is stored in initFormType instead of being applied.
	/// </summary>
	public void ChangeFormHeaderMenu(HeaderMenuModule.FormType formtype) {
		if (header.IsShow) {
			header.ChangeForm(formtype);
		} else {
			header.initFormType = formtype;
		}
	}

	public void SetFooterCheckNextScene(Func<Button, bool> func) {
		if (footer != null) {
			footer.onCheckNextScene = func;
		}
	}

	/// <summary>
	/// Returns early when the current package has the back key disabled, no scene is current, a
	/// change is running or the popup is already showing. The popup is created once and reused, and
	/// goes on NaviPopup while a tutorial navigation is present.
	/// </summary>
	public void ShowGameEndPopup(Action onGameEndAction) {
		// イベント終了後に戻るボタンが機能しており、挙動がおかしくなっていたため対応
		PackageBase package = Singleton<SceneManager>.Instance.GetCurrentPackageScript();
		if (package == null || !package.AndroidBackKeyEnabled()) {
			return;
		}

		if (Singleton<SceneManager>.Instance.NowScene == SceneLabel.None) {
			return;
		}

		if (IsSceneChanging) {
			return;
		}

		if (gameEndPopup == null) {
			gameEndPopup = ModuleFactory.CreateModule<GameEndPopup>();
		} else {
			if (gameEndPopup.IsShow) {
				return;
			}
		}
		gameEndPopup.SetGameEndAction(onGameEndAction);

		CanvasLabel canvas = TutorialManager.Instance.HasNavi() ? CanvasLabel.NaviPopup : CanvasLabel.SystemPopup;
		AddPopup(gameEndPopup, null, null, canvas, null);
	}

	public void CloseGameEndPopup()
	{
		if (gameEndPopup != null && gameEndPopup.gameObject.activeSelf) {
			gameEndPopup.Hide();
		}
	}

	/// <summary>
	/// A destroyed Unity object compares equal to null, so the popup destroyed on close is
	/// recreated on the next call. Closing it stops the BGM, opens Title with the previous package
	/// destroyed and resets startupTime.
	/// </summary>
	public void ShowDateChangeConfirmPopup() {
		if (dateChangeConfirmPopup == null) {
			dateChangeConfirmPopup = ModuleFactory.CreateModule<DateChangeConfirmPopup>();
		}
		Singleton<SceneManager>.Instance.AddPopup(dateChangeConfirmPopup, string.Empty, (popup) => {
			Destroy(dateChangeConfirmPopup.gameObject);
			Singleton<GameManager>.Instance.SoundManager.StopBGM();
			Singleton<SceneManager>.Instance.NextScene(SceneLabel.Title, true);
			Singleton<GameManager>.Instance.startupTime = AppTime.Now;
		}, null);
	}

	public void ShowApRecoverConfirmPopup() {
		if (apRecoverConfirmPopup == null) {
			apRecoverConfirmPopup = ModuleFactory.CreateModule<APRecoverConfirmPopup>();
		}
		var closeAction = new Hashtable();

		// The AP recovery popup is shown with the Battle message type under its Message key.
		closeAction.Add(APRecoverConfirmPopup.keys.Message , APRecoverConfirmPopup.MessageType.Battle);
		Singleton<SceneManager>.Instance.AddPopup(apRecoverConfirmPopup, Singleton<LocaleTextManager>.Instance.GetText("SHOP_AP_RECOVER_CONFIRM"), (popup) => {
			Destroy(apRecoverConfirmPopup.gameObject);
		}, closeAction);
	}

	/// <summary>
	/// OK-only confirmation at 714 × 350 with a localized note; the field is cleared on close, so
	/// each call builds a new popup.
	/// </summary>
	public void ShowTeamInPatrolConfirmPopup() {
		if (confirmPopup == null) {
			confirmPopup = ModuleFactory.CreateModule<ConfirmPopup>();
		}
		var popupAction = new Hashtable();
		popupAction.Add(ConfirmPopup.keys.Type, ConfirmPopup.ButtonType.OK);
		popupAction.Add(ConfirmPopup.keys.Note, Singleton<LocaleTextManager>.Instance.GetText("DEFENSE_QUEST_PATROL_CONFIRM"));
		popupAction.Add(ConfirmPopup.keys.OK, Singleton<LocaleTextManager>.Instance.GetText("OK"));
		popupAction.Add(ConfirmPopup.keys.Size, new Vector2(714, 350));

		Singleton<SceneManager>.Instance.AddPopup(confirmPopup, Singleton<LocaleTextManager>.Instance.GetText("INFORMATION"), (popup) => {
			Destroy(confirmPopup.gameObject);
			confirmPopup = null;
		}, popupAction);
	}

	/// <summary>
	/// Entry stored in packageList: the instantiated package root with its PackageBase and
	/// RectTransform.
	/// </summary>
	private class PackageData {
		public PackageData() { }
		public GameObject packageObject { get; set; }
		public PackageBase packageController { get; set; }
		public RectTransform rectTransform { get; set; }
	}
}
