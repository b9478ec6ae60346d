using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using App;
using App.Core;
using App.Service;
using App.Util;
using Util;
using Sollevik;
using UI.Module.Common;
using UI.Module.Common.Popup;

/// <summary>
/// ゲーム管理クラス
/// </summary>
public class GameManager : Singleton<GameManager> {
	[SerializeField]
	protected NetManager netManagerPrefab;		//!< NetManagerのプレハブ
	[SerializeField]
	protected SceneManager sceneManagerPrefab;		//!< SceneManagerのプレハブ
	[SerializeField]
	protected SoundManager soundManagerPrefab;		//!< SoundManagerのプレハブ
	[SerializeField]
	protected ResourceManager resourceManagerPrefab;	//!< ResourceManagerのプレハブ
	[SerializeField]
	protected ErrorLogHandler errorLogHandlerPrefab;
	[SerializeField]
	protected ErrorManager errorManagerPrefab;	//< ErrorManagerのプレハブ
	[SerializeField]
	protected AndroidBackKeyHandler androidBackKeyHandlerPrefab;
	[SerializeField]
	protected LocaleTextManager localeTextManagerPrefab;
	[SerializeField]
	protected IAPManager IAPManagerPrefab;
	[SerializeField]
	protected LocalNotificationManager localNotificationManagerPrefab;
	[SerializeField]
	protected GrowthbeatManager growthbeatManagerPrefab;
	[SerializeField]
	protected AnalyticsManager analyticsManagerPrefab;
	[SerializeField]
	protected TimeReportManager timeReportManagerPrefab;

	public SceneLabel startScene;

	[HideInInspector]
	public bool IsReachMypage = false;

	public bool IsInitializeError { get { return InitializeSequence.Instance.IsError; } }

	private bool loggedBootAction = false;
	protected bool isHandleAPIError = true;
	protected bool isInitialized = false;
	private bool isPermissionLibraryInitialized = false;

	public System.DateTime startupTime;

	/// <summary>
	/// 初期化完了フラグ
	/// </summary>
	public bool IsInitilaized {
		get { return this.isInitialized; }
		private set {
			var prev = this.isInitialized;
			this.isInitialized = value;
			if (!prev && value && OnInitializedCallback != null) {
				OnInitializedCallback();
			}
		}
	}

	/// <summary>
	/// NetManager管理クラスのプロパティです.
	/// </summary>
	public NetManager NetManager { get; private set; }
	/// <summary>
	/// SceneManager管理クラスのプロパティです.
	/// </summary>
	public SceneManager SceneManager { get; private set; }
	/// <summary>
	/// SoundManager管理クラスのプロパティです.
	/// </summary>
	public SoundManager SoundManager { get; private set; }
	/// <summary>
	/// ResourceManager管理クラスのプロパティです.
	/// </summary>
	public ResourceManager ResourceManager { get; private set; }
	/// <summary>
	/// LocaleTextManager管理クラスのプロパティです.
	/// </summary>
	public LocaleTextManager LocaleTextManager { get; private set; }
	
	/// <summary>
	/// IAPManager管理クラスのプロパティです.
	/// 権限使用ライブラリ初期化後のみ有効
	/// </summary>
	public IAPManager IAPManager { get; private set; }
	/// <summary>
	/// LocalNotificationManager管理クラスのプロパティです.
	/// 権限使用ライブラリ初期化後のみ有効
	/// </summary>
	public LocalNotificationManager LocalNotificationManager { get; private set; }
	/// <summary>
	/// GrowthbeatManager管理クラスのプロパティです.
	/// 権限使用ライブラリ初期化後のみ有効
	/// </summary>
	public GrowthbeatManager GrowthbeatManager { get; private set; }
	/// <summary>
	/// 解析管理クラスのプロパティです.
	/// 権限使用ライブラリ初期化後のみ有効
	/// </summary>
	public AnalyticsManager AnalyticsManager { get; private set; }
	/// <summary>
	/// エラー管理クラスのプロパティです.
	/// </summary>
	public ErrorManager ErrorManager { get; private set; }

	public float TimeElapsed { get; protected set; }

	public UserService UserService { get; private set; }
	public PresentService PresentService { get; private set; }
	public TermService TermService { get; private set; }
	public ServertimeService ServertimeService { get; private set; }
	public UniqueIDChecker IsNewChecker { get; private set; }

	/// <summary>
	/// 初期化完了通知. コールバック時点で初期化が終了しています
	/// </summary>
	public event System.Action OnInitializedCallback;
	/// <summary> 最後にwhatsnewを取得したゲーム内時間 </summary>
	public float LastWhatsnewLoadTime { get; set; }

	/// <summary>
	/// 各種初期化処理を行っています.
	/// </summary>
	private void Awake() {
		if (Singleton<GameManager>.Instance != null && Singleton<GameManager>.Instance != this) {
			Destroy(this.gameObject);
			return;
		}
		StartCoroutine(Singleton<GameManager>.Instance.Initialize());
	}

	void Update() {
		if (!IsInitilaized) {
			return;
		}
		TimeElapsed += Time.deltaTime;
	}

	/// <summary>
	/// 各種初期化処理を行います
	/// </summary>
	public IEnumerator Initialize() {

		// 最高FPSを30に制限しています
		Application.targetFrameRate = 30;

		DontDestroyOnLoad(this);
		Debug.logger.logEnabled = false;

		// ビルド設定が正しいか
		if (!App.Core.Core.Config.IsValidLevel()) {
			Debug.LogError("Invalid Build Level!! Check For Config");
			yield break;
		}

		IPlatform platform = Service.GetService<IPlatform>();
		platform.Init();

		HttpClient.CoroutineCommonResponseSequence = CommonResponseRoutine;
		Resource.AssetDownloadService.CommonAssetBundleDownloadRoutine = CommonAssetBundleDownloadRoutine;
		AdxAssetLoader.CommonDownloadRoutine = CommonDownloadRoutine;

		// 各種メンバ初期化
		InitializeMembers();

		// 各種マネージャ初期化
		InitializeManagers();

		yield return Singleton<RootCheck>.Instance.CheckRoot();

		yield return LoadVersionText();

		//Default
		var obj = GameObject.Instantiate(androidBackKeyHandlerPrefab.gameObject) as GameObject;
		obj.transform.SetParent(transform);

		TimeReportManager.Instance.Record("Initialize");

		if (!this.IsInitilaized) {
			this.IsInitilaized = true;
		}
	}

	/// <summary>
	/// Http共通応答シーケンス
	/// </summary>
	private static IEnumerator CommonResponseRoutine(HttpClient hc) {
		if (GameManager.Instance.isHandleAPIError && hc.response.isError) {
			var errHandle = new ErrorHandler();
			yield return App.Core.Coroutine.BeginCoroutine(errHandle.OnErrorRoutine(hc));
		}
	}
	/// <summary>
	/// 共通アセットのダウンロードシーケンス
	/// </summary>
	private static IEnumerator CommonAssetBundleDownloadRoutine(IDownloadOperation op) {
		if (op.IsError()) {
			var errHandle = new ErrorHandler();
			yield return App.Core.Coroutine.BeginCoroutine(errHandle.OnErrorRoutine(op));
		}
	}
	/// <summary>
	/// 共通ダウンロード処理
	/// </summary>
	private static IEnumerator CommonDownloadRoutine(WWW www) {
		if (!string.IsNullOrEmpty(www.error)) {
			var errHandle = new ErrorHandler();
			yield return App.Core.Coroutine.BeginCoroutine(errHandle.OnErrorRoutine(www));
		}
	}

	/// <summary>
	/// APIエラー表示の有効無効切り替え
	/// </summary>
	public void SetHandleAPIError( bool isHandle ) {
		this.isHandleAPIError = isHandle;
	}

	/// <summary>
	/// 権限のチェック
	/// </summary>
	public IEnumerator CheckPermission() {
		bool isCheckingPermission = false;
		IPlatform platform = Service.GetService<IPlatform>();
		platform.Init();

		var permission = new Permission[] {
			Permission.READ_PHONE_STATE,
			Permission.READ_EXTERNAL_STORAGE,
			Permission.WRITE_EXTERNAL_STORAGE
		};
		isCheckingPermission = true;
		platform.hasPermission( permission, (results) => {
			//reqestを使用して許可を改めて要求
			var requests = new List<Permission>();
			foreach (var r in results) {
				if (!r.result) {
					requests.Add(r.permission);
				}
			}
			if (requests.Count <= 0) {
				isCheckingPermission = false;
				return;
			}
			int checkPermissionCount = 0;
			var module = ModuleFactory.CreateModule<ConfirmPopup>();
			Hashtable preset = ConfirmPopup.GetPreset( ConfirmPopup.PresetKey.SimpleMessage );
			preset[ ConfirmPopup.keys.Note ] = Singleton<LocaleTextManager>.Instance.GetText( "ERROR_PERMISSION" );
			Singleton<SceneManager>.Instance.AddPopup( module, Singleton<LocaleTextManager>.Instance.GetText( "ERROR_POPUP_TITLE" ), ( p ) => {
				platform.requestPermission( requests.ToArray(), ( r ) => {
					checkPermissionCount++;
					if (checkPermissionCount >= requests.Count) {
						isCheckingPermission = false;
					}
				} );
			}, preset );
		} );
		// 権限の項目を全部チェックし終わるまで待つ
		yield return new WaitWhile( () => { return isCheckingPermission; } );
		yield break;
	}

	/// <summary>
	/// 権限を使用するライブラリの初期化処理
	/// </summary>
	public void UsePermissionLibraryInit() {
		if( isPermissionLibraryInitialized ) {
			return;
		}
		isPermissionLibraryInitialized = true;
		// 課金管理の生成
		IAPManager = GameObject.Instantiate( IAPManagerPrefab ) as IAPManager;
		LocalNotificationManager = GameObject.Instantiate(localNotificationManagerPrefab) as LocalNotificationManager;
		GrowthbeatManager = GameObject.Instantiate(growthbeatManagerPrefab) as GrowthbeatManager;
		AnalyticsManager = GameObject.Instantiate( analyticsManagerPrefab ) as AnalyticsManager;

		LocalNotificationManager.transform.SetParent(transform);
		GrowthbeatManager.transform.SetParent(transform);
		AnalyticsManager.transform.SetParent(transform);
	}

	/// <summary>
	/// データ読込直後のサーバ系通信シーケンス
	/// </summary>
	public IEnumerator InitializeSequenceFirst() {

		TimeReportManager.Instance.Record("InitSequenceFirst");

		InitializeSequence.Instance.Init();
		yield return StartCoroutine(
				InitializeSequence.Instance.ExecuteSequences(
					InitializeSequence.Sequence.MaintenanceCheck,
					InitializeSequence.Sequence.ResetTokenCheck
				)
				);

		TimeReportManager.Instance.Finish("InitSequenceFirst");
	}

	/// <summary>
	/// 権限を確認して所得した後のシーケンス
	/// </summary>
	public IEnumerator InitializeSequenceSecond() {
		TimeReportManager.Instance.Record("InitSequenceSecond");

		yield return StartCoroutine(
			InitializeSequence.Instance.ExecuteSequences(
			InitializeSequence.Sequence.MasterVersionCheck,
			InitializeSequence.Sequence.ShopMark
		)
		);
		if (this.IsInitializeError) {
			yield break;
		}

		//すでにログアウトしている場合は処理しない
		if (Cert.OwnerUid == 0) {
			string closeDt = App.Data.Constant.GetStringValue("app_close_dt", string.Empty);
			if (string.IsNullOrEmpty(closeDt) == false && AppTime.IsBefore(closeDt.ToDateTime()) == false) {
				yield break;
			}
		}

		startupTime = AppTime.Now;
		LastWhatsnewLoadTime = TimeElapsed;
		IsNewChecker.Load(UniqueIDChecker.SaveKey.RiderNewClicked);

		AchievementNoticeIconCheck.Initialize();

		// タグの設定
		GrowthbeatManager.Instance.SetDeviceToken();
		GrowthbeatManager.Instance.SetTag("uid", Cert.OwnerUid.ToString());
		GrowthbeatManager.Instance.SetTag("Level", UserData.OwnUser.level.ToString());
		var value = (UserData.OwnUser.purchased_coin) ? "1" : "0";
		GrowthbeatManager.Instance.SetTag("Charge", value);
		value = (UserData.OwnUser.option != null && UserData.OwnUser.option.push_system == 1) ? "1" : "0";
		GrowthbeatManager.Instance.SetTag("Permit", value);
		GrowthbeatManager.Instance.SetEventLaunch();
		LogBootAction();

		// ライダー図鑑に登録した時のダウンロード処理
		yield return StartCoroutine( RiderBookManager.DownloadRequireModel() );

		TimeReportManager.Instance.Finish("InitSequenceSecond");
		yield break;
	}

	/// <summary>
	/// ユーザデータ読込後、マスタ読込のシーケンス
	/// </summary>
	public IEnumerator InitializeSequenceThird() {

		foreach (var routine in GetInitializeSequenceThird()) {
			yield return StartCoroutine(routine);
		}
		yield break;
	}

	// ログインに失敗した場合で再度ログインできるようコルーチンを返す
	public List<IEnumerator> GetInitializeSequenceThird() {
		List<IEnumerator> routines = new List<IEnumerator>();
		routines.Add( TimeReportManager.Instance.RecordRoutine( "InitSequenceThird" ) );
		routines.AddRange( InitializeSequence.Instance.GetSequences(
				InitializeSequence.Sequence.LoadMaster,
				InitializeSequence.Instance.LastSequence )
		);

		routines.Add( TimeReportManager.Instance.FinishRoutine( "InitSequenceThird" ) );

		return routines;
	}


	/// <summary>
	/// メンバ変数の初期化
	/// </summary>
	public void InitializeMembers() {
		this.UserService = new UserService();
		this.PresentService = new PresentService();
		this.ServertimeService = new ServertimeService();
		this.IsNewChecker = new UniqueIDChecker();
	}

	/// <summary>
	/// マネージャ初期化
	/// </summary>
	protected void InitializeManagers() {

		// NETMANAGER
		NetManager = GameObject.Instantiate(netManagerPrefab) as NetManager;
		NetManager.Initialize();

		// SCENEMANAGER
		SceneManager = GameObject.Instantiate(sceneManagerPrefab) as SceneManager;
		SceneManager.startScene = this.startScene;

		// SOUNDMANAGER
		SoundManager = GameObject.Instantiate<SoundManager>(soundManagerPrefab);

		// RESOURCEMANAGER
		ResourceManager = GameObject.Instantiate(resourceManagerPrefab) as ResourceManager;

		// LocaleTextManager
		LocaleTextManager = GameObject.Instantiate(localeTextManagerPrefab) as LocaleTextManager;

		//===通信系の共通処理ここから==============

		// ErrorManager
		ErrorManager = GameObject.Instantiate(errorManagerPrefab) as ErrorManager;

		//===通信系の共通処理ここまで==============
		GameObject.Instantiate( timeReportManagerPrefab );
	}

	public IEnumerator ReloadUserCert(Session updatedSession) {
		SceneManager.Instance.ShowLoadingMeter();
		InitializeSequence.Instance.SetSession(updatedSession);
		yield return StartCoroutine(InitializeSequence.Instance.AuthApp());
		yield return StartCoroutine(InitializeSequence.Instance.ResetTokenCheck(false));
		SceneManager.Instance.HideLoadingMeter();
		yield break;
	}

	/// <summary>
	/// 日付が変わっているかチェックし、変わっていたら日付変更の通知
	/// </summary>
	public bool NextDayChanged() {
		var package = Singleton<SceneManager>.Instance.GetCurrentPackageScript();
		if (IsDayChangedFromStartup()) {
			if (package == null || package.OnShowNextDayPopup()) {
				SceneManager.Instance.ShowDateChangeConfirmPopup();
				//ログイン時からの日数を計算
				var diff = AppTime.Now - startupTime;
				GrowthbeatManager.Instance.SetTag("Login", diff.Days.ToString());
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// 起動時から日付が変わっているか
	/// </summary>
	public bool IsDayChangedFromStartup() {
		if (startupTime == System.DateTime.MinValue) {
			return false;
		}
#if UNITY_EDITOR
		//エディタの場合はコンソールにて実行される
#else
		//日付変更の時間を設定していない場合
		if( App.Data.Constant == null || App.Data.Constant.IsExist( "next_day_hour_threshold" ) == false ) {
			return false;
		}
#endif
		return AppTime.IsDayChanged( startupTime );
	}

	private void OnApplicationPause(bool paused) {
		// 初期化できていない場合は処理しない
		if (!this.IsInitilaized) {
			return;
		}
		if (paused) {
			PostPerformanceLogToSlack();
		} else {
			// アプリを復帰した時.
			NextDayChanged();
		}
	}

	void OnApplicationQuit() {
		PostPerformanceLogToSlack();
	}

	private void PostPerformanceLogToSlack() {

	}

	/// <summary>
	/// 起動時のアクションログ
	/// </summary>
	private void LogBootAction() {
		if (loggedBootAction) {
			return;
		}
		loggedBootAction = true;

		ActionLog.LogBoot();
	}

	public void OnRearchMypage() {
		IsReachMypage = true;
		TimeReportManager.Instance.Finish( "Initialize" );
		TimeReportManager.Instance.OnRearchMyPage();
	}

	IEnumerator LoadVersionText() {
		string verFilePath = PathManager.Combine(Application.streamingAssetsPath, "AppVer/AppVer.txt");
		WWW www = new WWW(verFilePath);
		yield return www;
		Versions.DispAppVer = www.text;
		yield break;
	}
}
