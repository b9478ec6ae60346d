/*
 * Runs a loading screen as a three-step sequence: a batch asset download, then a batch asset load,
 * then the caller's callback. Each step is skipped when ResourceManager reports it has nothing to
 * do. Show(...) stores the scripts, the callback and whether the screen is drawn, and OnStartShow
 * then starts the chain through ChangeStatus. When drawn, the screen also lets the player swipe
 * through downloaded book units with their model, logo and stats. Progress percentages can be
 * recorded and sent in batches by a background routine that the last step waits on before hiding.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

using UI.Parts;
using UI.Module.Common.Header;


namespace UI.Module.LoadingData
{
	public class LoadingDataModule : ModuleBase 
	{
		const int UnitIdMatchingDigitCount = 7;

		#region Internal Classes
		#endregion

		#region Attributes
		[SerializeField]
		private SwipeController swipeController;
		[SerializeField]
		private GameObject riderBookView;
		[SerializeField]
		private Text riderNameText;
		[SerializeField]
		private Image riderSeriesImage;
		[SerializeField]
		private Scrollbar riderDescriptionScrollbar;
		[SerializeField]
		private Text riderDescriptionText;
		[SerializeField]
		private Text riderCostText;
		[SerializeField]
		private Transform propertyIconsRoot;
		[SerializeField]
		private UnitPropertyIcons propertyIconsPrefab;
		[SerializeField]
		private UIRider3DModel riderModelRoot;
		[SerializeField]
		private UnitRarities unitRaritiesPrefab;
		[SerializeField]
		private Transform unitRaritiesRoot;
		[SerializeField]
		private UI.Module.Common.Header.BroadcastModule broadcastScript;
		[SerializeField]
		private Text progressText;
		[SerializeField]
		private GameObject renderingRoot;
		[SerializeField]
		private Image progressBarImage;
		[SerializeField]
		private RenderTextureUtil renderTextureUtil;
		Vector2 progressImgMaxSize;

		SceneLabel nextScene;
		int allDataNum;
		LoadingDataStatus loadingDataStatus;
		Action loadCompleteCallback;
		bool enableRendering;
		/// <summary>
		/// Handle to the running logo download, kept so it can be stopped later; both load
		/// callbacks set it back to null.
		/// </summary>
		IEnumerator seriesImageLoadCoroutine;
        protected UnitPropertyIcons propertyIcons;
        protected UnitRarities unitRarities;
        /// <summary>
        /// Index into viewableBookUnits of the unit on screen; it survives between shows and is
        /// wrapped by UpdateRiderBookView.
        /// </summary>
        private int bookIdx;
        /// <summary>
        /// Units whose character assets are already downloaded, paired with their unit ids; null
        /// when there are none, which leaves the book view empty.
        /// </summary>
        protected List<KeyValuePair<App.Model.BookUnit, long>> viewableBookUnits;
        private Resource.ImageDownloadService imgService = new Resource.ImageDownloadService();
        private Resource.CharacterDownloadService charaService = new Resource.CharacterDownloadService();

		#region Download_Log
		/// <summary>
		/// One progress record: DlAddLog fills it and DlSendLogRoutine sends lists of them as the
		/// download::progress action log.
		/// </summary>
		class LogDownloadProgress
		{
			public string dl_type;
			public string scene;
			public int progress;
			public float time;
			public int version;
		}
		string predownloadName;
		string preloadName;
		/// <summary>
		/// Buffer filled by DlAddLog and drained by DlSendLogRoutine.
		/// </summary>
		List<LogDownloadProgress> dlLogs = new List<LogDownloadProgress>();
		App.Service.ActlogService actlogService = new App.Service.ActlogService();
		bool dlEnabled;         // ログ送信有無
		bool dlBreak;           // ログ送信中断命令
		int dlVersion;          // ログバージョン
		int dlInterval;         // ログ送信間隔
		int dlProgress;         // ログ送信済みパーセンテージ
		int dlCount;            // ログ番号
		float dlStartTime;      // ダウンロード開始時刻
		#endregion

		#endregion

		#region Initializations
		public LoadingDataModule() {}

		public override
		void Initialize()
		{
			base.Initialize();

			// Created only while the field is still null, so a repeated Initialize reuses the same
			// rarity and property icon objects instead of instantiating new ones.
			unitRarities = unitRarities ?? createObject(unitRaritiesPrefab.gameObject, unitRaritiesPrefab.name, unitRaritiesRoot).GetComponent<UnitRarities>();
			propertyIcons = propertyIcons ?? createObject(propertyIconsPrefab.gameObject, propertyIconsPrefab.name, propertyIconsRoot).GetComponent<UnitPropertyIcons>();
		}

		#endregion

		#region Finalize
		#endregion

        #region Functions

        protected override void OnStartShow ()
		{
			base.OnStartShow ();

			// ローディング画面で使用する背景と表示内容を更新する
			if(enableRendering){
				// The render texture, broadcast header and book view are set up only when the
				// caller asked for a visible screen; otherwise only the load sequence runs.
				renderTextureUtil.Create();
				broadcastScript.Initialize();
				broadcastScript.UpdateBroadcast(App.Model.Broadcast.ViewPage.Load);

                // Read once per show, so units downloaded during this load appear only on a later
                // show.
                viewableBookUnits = GetViewableBookUnits();

				// A right swipe steps back and a left swipe steps forward through the units.
				swipeController.OnSwipe = (Vector2 dir) => {
                    if (dir == Vector2.right) {
                        UpdateRiderBookView(UpdateBookType.Prev);
                    } else if (dir == Vector2.left) {
                        UpdateRiderBookView(UpdateBookType.Next);
                    }
				};
                // None redraws the current index even when only one unit exists.
                UpdateRiderBookView(UpdateBookType.None);
			}

			// ストレス回避
			Application.targetFrameRate = 60;

			// Starts the chain; each phase moves the status on by itself when it finishes or has
			// nothing to do.
			ChangeStatus(LoadingDataStatus.Predownload);
		}

		/// <summary>
		/// Sets everything OnStartShow reads: it hands both scripts with the scene parameters to
		/// ResourceManager, stores the callback, sets enableRendering and starts logging before
		/// Show() is called.
		/// </summary>
		public void Show(Type predownloadScript, Type preloadScript, Hashtable sceneParams, bool showProgress, Action loadCompleteCallback)
		{
			ResourceManager.Instance.SetBatchAssetDownloader(predownloadScript, sceneParams);
			ResourceManager.Instance.SetBatchAssetLoader(preloadScript, sceneParams);
			this.loadCompleteCallback = loadCompleteCallback;
			enableRendering = showProgress;
			renderingRoot.SetActive(enableRendering);

			// log
			DlLogInit(predownloadScript, preloadScript);

			Show();
		}

		// ローディング画面にて、各処理に移動する
		void ChangeStatus(LoadingDataStatus status)
		{
			// Stored before dispatch because UpdateProgressText and LoadProgressCallback read it
			// to choose their text and behavior.
			loadingDataStatus = status;
			switch(loadingDataStatus)
			{
			case LoadingDataStatus.Predownload:
				StartPredownloadAsset();

				break;
			case LoadingDataStatus.Preload:
				StartPreloadAsset();

				break;
			case LoadingDataStatus.Complete:
				ChangeNextScene();

				break;
			}
		}

		/// <summary>
		/// Shows the localized download or load message with an integer percentage; for example,
		/// progress 0.456 becomes 45. In any other status the text is left unchanged.
		/// </summary>
		void UpdateProgressText(float progress)
		{
			if(progressText == null)
			{
				return;
			}

			string textKey = string.Empty;

			if(loadingDataStatus == LoadingDataStatus.Predownload)
			{
				textKey = "DOWNLOAD_DATA_DURING";
			}
			else if(loadingDataStatus == LoadingDataStatus.Preload)
			{
				textKey = "LOADING_DATA_DURING";
			}
			else
			{
				return;
			}

			progressText.text = string.Format(Singleton<LocaleTextManager>.Instance.GetText(textKey), (int)(progress * 100));
		}

		void Clear()
		{
			AssetBundleManager.Clear();
			AssetBundleManager.Resume();
		}
		#endregion

		#region ビューとやりとり
		/// <summary>
		/// Drives the progress bar, the text and the progress log from the download routine's
		/// progress callback.
		/// </summary>
		void StartPredownloadAsset()
		{
			// 必要がなければすぐPreloadに飛ぶ
			if(! ResourceManager.Instance.EnableBatchAssetDownloader())
			{
				ChangeStatus(LoadingDataStatus.Preload);
				return;
			}

			DlBegin(LoadingDataStatus.Predownload);

			UpdateProgressText(0);

			StartCoroutine(Singleton<ResourceManager>.Instance.GetBatchAssetDownloadRoutine(
			(progress) => {
				if(progressBarImage != null)
				{
					progressBarImage.fillAmount = progress;
				}

				DlAddLog(LoadingDataStatus.Predownload, progress);
				UpdateProgressText(progress);
			}, null, dlErrNum => {
				// Only an error count of zero moves on to Preload; any other count leaves the
				// sequence in Predownload.
				if(dlErrNum == 0)
				{
					// Logs 100% explicitly; DlAddLog drops it if 100 was already recorded.
					DlAddLog(LoadingDataStatus.Predownload, 1f);

					ChangeStatus(LoadingDataStatus.Preload);
				}
			}));
		}

		/// <summary>
		/// Same shape as the download phase, with named callbacks; LoadCompleteCallback moves the
		/// status to Complete.
		/// </summary>
		void StartPreloadAsset()
		{
			// 必要がなければすぐCompleteに飛ぶ
			if(! ResourceManager.Instance.EnableBatchAssetLoader()){
				ChangeStatus(LoadingDataStatus.Complete);
				return;
			}

			DlBegin(LoadingDataStatus.Preload);

			UpdateProgressText(0);

			StartCoroutine(Singleton<ResourceManager>.Instance.GetAssetLoaderRoutine(LoadProgressCallback, null, LoadCompleteCallback));
		}

		/// <summary>
		/// Once the status is Complete, the bar and the log are no longer touched.
		/// </summary>
		void LoadProgressCallback(float progress)
		{
			if(loadingDataStatus == LoadingDataStatus.Complete)
			{
				UpdateProgressText(1);

				return;
			}

			progressBarImage.fillAmount = progress;

			DlAddLog(LoadingDataStatus.Preload, progress);
			UpdateProgressText(progress);
		}

		void LoadCompleteCallback()
		{
			// Records and shows 100% while the status is still Preload, because UpdateProgressText
			// writes nothing once it is Complete.
			DlAddLog(LoadingDataStatus.Preload, 1f);

			UpdateProgressText(1);

			ChangeStatus(LoadingDataStatus.Complete);
		}

		/// <summary>
		/// Restores the 30 fps target, tells the log sender to stop, and hides the screen in a
		/// coroutine.
		/// </summary>
		void ChangeNextScene()
		{
			// ストレス回避解除
			Application.targetFrameRate = 30;

			// ログ送信を中断する
			dlBreak = true;

			StartCoroutine(ChangeNextSceneRoutine());
		}

		IEnumerator ChangeNextSceneRoutine()
		{
			// DlSendLogRoutine clears dlEnabled when it sees dlBreak, and this waits for that;
			// when logging was never enabled it passes at once.
			yield return new WaitWhile(() => dlEnabled);

			if(enableRendering)
			{
				broadcastScript.Hide();
			}

			Hide();

			// Runs after Hide() has been called, so the caller's next step begins with the loading
			// screen being dismissed.
			if(loadCompleteCallback != null)
			{
				loadCompleteCallback();
			}
		}
		#endregion

		#region ビューの制御

        /// <summary>
        /// The values double as the index step used by UpdateRiderBookView.
        /// </summary>
        enum UpdateBookType
        {
            Prev = -1,
            None = 0,
            Next = +1
        }
		/// <summary>
		/// Moves bookIdx by the step and wraps it with Mathf.Repeat. With 3 units, Prev from 0
		/// gives 2 and Next from 2 gives 0. With a single unit, swipes are ignored and only None
		/// redraws.
		/// </summary>
		void UpdateRiderBookView(UpdateBookType viewType)
		{
			if (viewableBookUnits == null || viewableBookUnits.Count <= 0) {
				Debug.LogError ("Viewable Book Unit data is empty!");
				return;
			}

            // 遷移型がNoneの場合は！
            // 強制的に表示し直す
            if (viewType == UpdateBookType.None || viewableBookUnits.Count > 1) {

                // インクリメントとデクリメント
                bookIdx = (int)Mathf.Repeat ( bookIdx + (int)viewType , viewableBookUnits.Count);

                var bookunit = viewableBookUnits [bookIdx].Key;
                var unitid = viewableBookUnits [bookIdx].Value;

                ShowRiderBookStatus(bookunit, unitid);
			}
		}

        /// <summary>
        /// Keeps only active book units whose character asset CheckDownloadedAsset reports as
        /// downloaded, then drops null entries and those with a unit_id of 0 or less.
        /// </summary>
        List<KeyValuePair<App.Model.BookUnit, long>> GetViewableBookUnits()
		{
            // 条件特定
			var book_match = App.Data.BookUnit.GetActiveList ().FindAll( x => charaService.CheckDownloadedAsset(x.unit_id) );
            // Returns null rather than an empty list; UpdateRiderBookView handles both the same
            // way.
            if( book_match.Count == 0) {
                Debug.LogWarning("downloaded book unit data is empty.");
                return null;
            }

            var list = new List<KeyValuePair<App.Model.BookUnit, long>>();
            foreach (var b in book_match) {
                if (b != null && b.unit_id > 0) {
                    list.Add(new KeyValuePair<App.Model.BookUnit, long>(b, b.unit_id));
                }
            }
            return list;
		}

        /// <summary>
        /// RiderBookでの演出を行います。
        /// </summary>
        /// <param name="bookUnitData">Book unit data.</param>
        /// <param name="unitId">Unit identifier.</param>
        void ShowRiderBookStatus(App.Model.BookUnit bookUnitData,long unitId)
        {
            // Invalid input hides both the model and the panel.
            if(bookUnitData == null || unitId <= 0) {
                riderModelRoot.gameObject.SetActive(false);
                riderBookView.SetActive(false);
                return;
            } else {
                riderModelRoot.gameObject.SetActive(true);
                riderBookView.SetActive(true);
            }

            // view初期化
            riderNameText.text = bookUnitData.name.Replace("#n", "\n");
            // Stops any earlier logo download first, so a slow load for the previous unit cannot
            // overwrite this unit's logo; the image stays hidden until the new sprite arrives.
            StopSeriesImageLoad();
            riderSeriesImage.enabled = false;
            // The series id, zero-padded to two digits, is the sprite name; for example, 7 becomes
            // 07.
            seriesImageLoadCoroutine = imgService.GetSprite(Resource.ImageBundleType.SeriesLogo, string.Format("{0:D2}", bookUnitData.series_id), s => {
                seriesImageLoadCoroutine = null;
                // Unity's null check also catches an image destroyed while the download ran.
                if (riderSeriesImage != null) {
                    riderSeriesImage.enabled = true;
                    riderSeriesImage.sprite = s;
                }
            }, err => {
                seriesImageLoadCoroutine = null;
                Debug.LogError ("SeriesLogo LoadError in Rider Book Detail\n Id:" + bookUnitData.series_id);
            },true);
            StartCoroutine (seriesImageLoadCoroutine);
            riderDescriptionText.text = bookUnitData.GetDescriptionReplaceHarfSpace("333333");
            riderDescriptionScrollbar.value = 1;
            riderCostText.text = bookUnitData.deck_cost.ToString ();
            unitRarities.SetRarity (bookUnitData.rarity);
            this.propertyIcons.SetProperties (bookUnitData.attribute, bookUnitData.battle_style, bookUnitData.battle_style_ex);

            // model初期化
            this.riderModelRoot.Reset ();
            // The success callback places, turns and scales the spawned model; a failure only
            // logs.
            this.riderModelRoot.Load (unitId, this.riderModelRoot.transform, false, (GameObject obj) => {
                obj.transform.localPosition = new Vector3(0, -185, -200);
                obj.transform.rotation = Quaternion.Euler(new Vector3(0, 150, 0));
                obj.transform.localScale = new Vector3(200, 200, 200);
            }, () => {
                Debug.LogError ("Model load fail in Rider Book Detail");
            });
            return;
        }

        /// <summary>
        /// 読み込んだリソースを解放する
        /// </summary>
        public void ReleaseLoadedResource()
        {
            // Also run from OnDestroy. The components are destroyed only when still alive, and the
            // render texture is released.
            StopSeriesImageLoad();

            // 不要なオブジェクト階層を削除
            SafeDestory(broadcastScript);
            SafeDestory(riderModelRoot);

            // レンダリング用テクスチャ削除
            renderTextureUtil.Release();
        }

        /// <summary>
        /// 画像読み込みCoroutineを停止させる
        /// </summary>
        void StopSeriesImageLoad ()
        {
            // StopCoroutine needs the same IEnumerator instance that was started, which is why the
            // handle is kept.
            if (seriesImageLoadCoroutine != null) {
                StopCoroutine (seriesImageLoadCoroutine);
            }
        }

        /// <summary>
        /// オブジェクトが有効な場合のみ削除
        /// </summary>
        /// <param name="obj">削除対象</param>
        void SafeDestory (UnityEngine.Object obj) {
            if (obj != null) {
                UnityEngine.Object.Destroy (obj);
                obj = null;
            }
        }

        void OnDestroy ()
        {
            ReleaseLoadedResource ();
        }
		#endregion
		
		#region Download logger

		/// <summary>
		/// ダウンロードログを初期化
		/// </summary>
		/// <param name="predownloadScript">DL系スクリプト（nullなら省略）</param>
		/// <param name="preloadScript">Load系スクリプト（nullなら省略）</param>
		void DlLogInit(Type predownloadScript, Type preloadScript)
		{
			// ローディング表示を描写しない場合は動作しない
			if(! enableRendering)
			{
				return;
			}

			// サーバー側の設定による有効性
			dlEnabled = App.Data.Constant.GetBoolValue("log_download_progress_enabled");
			if(! dlEnabled)
			{
				return;
			}

			// Server constants set the payload version and the percentage step between records,
			// defaulting to 1 and 25.
			dlVersion = App.Data.Constant.GetIntValue("log_download_progress_version", 1);
			dlInterval = App.Data.Constant.GetIntValue("log_download_progress_interval", 25);

			// A null script leaves its name unset, so records for that phase carry no scene.
			if(predownloadScript != null)
			{
				predownloadName = predownloadScript.Name;
			}
			if(preloadScript != null)
			{
				preloadName = preloadScript.Name;
			}

			// The sender runs for the whole load and stops only through dlBreak, set by
			// ChangeNextScene.
			StartCoroutine(DlSendLogRoutine());
		}

		/// <summary>
		/// Each pass sends everything buffered since the last one. The list is copied and cleared
		/// before the request, so records added while it is in flight go into the next batch. After
		/// dlBreak, the current pass still completes once.
		/// </summary>
		IEnumerator DlSendLogRoutine()
		{
			while(dlEnabled)
			{
				// 中断命令が来たら終了
				if(dlBreak)
				{
					dlEnabled = false;
				}

				// ログがなければ送信を待つ
				if(dlLogs.Count == 0)
				{
					// Waits a frame when idle so the loop does not spin.
					yield return new WaitForEndOfFrame();
				}
				// いくつか未送信ならまとめて送る
				else
				{
					List<LogDownloadProgress> logs = new List<LogDownloadProgress>(dlLogs);
					dlLogs.Clear();
					yield return StartCoroutine(actlogService.RequestMulti<LogDownloadProgress>("download::progress", logs));
				}
			}
		}

		/// <summary>
		/// ダウンロード／ロードログの開始時間・DL番号
		/// </summary>
		/// <param name="type">Type.</param>
		void DlBegin(LoadingDataStatus type)
		{
			// Resets the counters per phase, so download and load each start from 0, with times
			// measured from the phase start.
			dlCount = 0;
			dlProgress = -1;
			dlStartTime = Time.time;
			DlAddLog(type, 0f);
		}

		/// <summary>
		/// ログを記録
		/// </summary>
		/// <param name="type">ダウンロードDLか、Loadか</param>
		/// <param name="progress">0～1の進捗</param>
		void DlAddLog(LoadingDataStatus type, float progress)
		{
			// 送信しない場合は無視
			if(! dlEnabled)
			{
				return;
			}
			
			// 指定された間隔のパーセントを下回っていたら無視（戻ることはないはず）
			int percentage = Mathf.FloorToInt(progress * 100);
			if(percentage < dlInterval * dlCount || percentage == dlProgress)
			{
				return;
			}

			// With an interval of 25, DlBegin records 0 and the threshold becomes 25. A report of
			// 10% is dropped. A report of 60% is recorded as 50, the multiple of 25 at or below
			// it, and the threshold becomes 50.
			LogDownloadProgress log = new LogDownloadProgress();
			log.dl_type = type.ToString();
			// 指定された間隔のパーセントをオーバーしていたら、ピッタリのパーセントを記録
			log.progress = Mathf.Max(percentage - (percentage % dlInterval),  dlInterval * dlCount);
			// タイムスタンプ
			log.time = Time.time - dlStartTime;
			
			// バージョン
			log.version = dlVersion;

			switch(type)
			{
			case LoadingDataStatus.Predownload:
				log.scene = predownloadName;
				dlLogs.Add(log);

				break;
			case LoadingDataStatus.Preload:
				log.scene = preloadName;
				dlLogs.Add(log);

				break;
			}

			// Keeps the raw percentage, so the repeat check compares reports as received.
			dlProgress = percentage;
			dlCount++;
		}

		#endregion
	}
}
