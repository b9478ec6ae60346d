/*
 * Shows a native web view inside a sliding panel. The show and hide animations bracket opening and
 * closing the page, and the page is revealed only after it finishes loading. URLs on the app's own
 * domain get platform and session query parameters. While a page is loading or being revealed, the
 * close button and the Android back key are ignored. Messages from the page can open a browser at
 * once, or close the panel and then move elsewhere in the app. On news views, closing also saves
 * or clears the checkbox state.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using UI.Parts;


namespace UI.Module.WebView
{
	public class WebViewModule : ModuleBase
	{
		/// <summary>
		/// Event that fires when User Close Button pressed.
		/// </summary>
		public Action onClickCloseCallback;

		const int AndroidKeycodeBack = 4;

        // エラーコードが取得できていた場合弾く。
        const int NSURLErrorCancelled = -999 ;
		/// <summary>
		/// Module の引数に利用する
		/// </summary>
		public enum ParamKey
		{
			ViewType,
			ImportantNewsId,
		}

		public enum ViewType
		{
			Common,
			InitNews,
			ImportantNews,
		}


		#region Attributes
		[SerializeField]
		private GameObject content;
		[SerializeField]
		private UniWebView webview;
		[SerializeField]
		private GameObject topLeft;
		[SerializeField]
		private GameObject bottomRight;
		[SerializeField]
		private UnityEngine.UI.Toggle initNewsCheckBox;
		[SerializeField]
		private UnityEngine.Color backgroundColor;
        /// <summary>
        /// Set by UpdateView and read on close to decide which checkbox state to save.
        /// </summary>
        protected ViewType viewType;
		public float AnimateDulation = 0.45f;
		public float AnimateMoveLength = 50;
        // ロード中は閉じられないように
        private bool isLoading;

        /// <summary>
        /// Kept across UpdateView calls that pass no id.
        /// </summary>
        protected string importantNewsId = string.Empty;

		/// <summary>
		/// The setter only stores the URL, adding auth parameters for the app's own domain; loading
		/// happens in OpenWebView.
		/// </summary>
		public string Url 
		{
			get
			{
				return webview.currentUrl;
			}
			set
			{
				string url = value;
				if(IsAppUrl(url)) { url = GetUrlWithAuth(url); }
				webview.url = url;
			}
		}

		#endregion
		
		#region Initializations
		public override
		void Initialize()
		{
			// Returns early once initialized, so the web view event handlers are not attached a
			// second time.
			if(IsInitialize) { return; }

			base.Initialize();

			// The page is opened only after the show animation finishes, and stopped as soon as
			// hiding starts.
			ShowFinishCallBack = new CallbackEvent(OnShowFinishCallBack);
			HideStartCallBack = new CallbackEvent(OnHideStartCallBack);

			InitializeWebView();
		}

		private void InitializeWebView()
		{
			webview.AddUrlScheme(Sollevik.ConfigUtility.GetSdk().UrlScheme.Replace("://", string.Empty));
			webview.backButtonEnable = false;
			webview.SetShowSpinnerWhenLoading(true);
			webview.bouncesEnable = true;
			// With auto-show off, OnLoadComplete decides when the view appears.
			webview.autoShowWhenLoadComplete = false;

			webview.OnLoadBegin += (UniWebView view, string url) => {
                isLoading = true;
			};
			webview.OnLoadComplete += OnLoadComplete;
			webview.OnReceivedMessage += OnReceivedMessage;
			webview.OnReceivedKeyCode += OnReceivedKeyCode;
			
			webview.SetBackgroundColor(backgroundColor);
		}
		#endregion

		#region Finalize
		#endregion

		#region Functions
		/// <summary>
		/// Resets to Common on each call and parses the view type from its string form. The
		/// checkbox is shown only for the two news types, preset from the saved state.
		/// </summary>
		public void UpdateView(Hashtable datas = null)
		{
			viewType = ViewType.Common;
			
			if(datas != null)
			{
				if(datas.ContainsKey(ParamKey.ViewType))
				{
					viewType = (ViewType)Enum.Parse(typeof(ViewType), datas[ParamKey.ViewType].ToString());
				}
				if(datas.ContainsKey(ParamKey.ImportantNewsId))
				{
					importantNewsId = datas[ParamKey.ImportantNewsId].ToString();
				}
			}
			
			if(viewType == ViewType.InitNews)
			{
				initNewsCheckBox.isOn = App.Util.NewsChecker.IsChecked();
				initNewsCheckBox.gameObject.SetActive(true);
			}
			else if(viewType == ViewType.ImportantNews)
			{
				initNewsCheckBox.isOn = App.Util.ImportantNewsChecker.IsChecked(importantNewsId);
				initNewsCheckBox.gameObject.SetActive(true);
			}
			else
			{
				initNewsCheckBox.isOn = false;
				initNewsCheckBox.gameObject.SetActive(false);
			}
		}

		protected override IEnumerator ShowAnimation()
		{
			// Puts content at x 0 first, so the slide always comes in from −AnimateMoveLength,
			// wherever the last hide left it.
			content.transform.localPosition = new Vector3(0, content.transform.localPosition.y, 0);
			iTween.MoveFrom(content, iTween.Hash(
				"x", -AnimateMoveLength,
				"easeType", iTween.EaseType.easeOutExpo,
				"time", AnimateDulation));

			yield return new WaitForSeconds(AnimateDulation);
		}

		protected override IEnumerator HideAnimation()
		{
			// Slides out to +AnimateMoveLength; ShowAnimation resets the position next time.
			iTween.MoveTo(content, iTween.Hash(
				"x", AnimateMoveLength,
				"easeType", iTween.EaseType.easeInQuad,
				"time", AnimateDulation));

			yield return new WaitForSeconds(AnimateDulation);
		}

		private void OnShowFinishCallBack()
		{
			Singleton<App.SoundManager>.Instance.PlaySE(App.SeId.WindowOpen);
			OpenWebView();
		}

		private void OnHideStartCallBack()
		{
			Singleton<App.SoundManager>.Instance.PlaySE(App.SeId.WindowClose);
			CloseWebView();
		}

		/// <summary>
		/// onClickCloseCallback runs after every finished hide, not only after the close button, so
		/// transitions queued by OnReceivedMessage run here.
		/// </summary>
		protected override void OnFinishHide()
		{
			base.OnFinishHide();

			if(onClickCloseCallback != null)
			{
				onClickCloseCallback();
			}
		}

		public void Reload()
		{
			webview.Reload();
		}

		#region WebView Control
		/// <summary>
		/// Opens the WebView.
		/// </summary>
		private void OpenWebView()
		{
			SetWebViewSize();

            // The cache is cleared before each load; alpha 0 keeps the page invisible until
            // ShowFinishAction raises it.
            webview.CleanCache();

			webview.Load();
            webview.alpha = 0;
		}
		
		/// <summary>
		/// Closes the WebView.
		/// </summary>
		private void CloseWebView()
		{
			webview.Stop();
            webview.Hide (false, UniWebViewTransitionEdge.None, 0.4f, null);
		}
		
		/// <summary>
		/// WebViewのサイズを画面の描写にあわせて調整する
		/// </summary>
		private void SetWebViewSize()
		{
			// Insets are pixel distances from each screen edge. Screen y grows upward, so top is
			// the height minus the top-left y (height 1920 and y 1800 give 120), while bottom is
			// the bottom-right y itself.
			var uiCamera = Singleton<SceneManager>.Instance.UiCamera;
			
			Vector3 tlPos = uiCamera.WorldToScreenPoint(topLeft.transform.position);
			Vector3 brPos = uiCamera.WorldToScreenPoint(bottomRight.transform.position);

			int top;
			int left;
			int bottom;
			int right;

			// 取得できそうな解像度と所得した画面解像度の差分を拾う
			// Android端末と、一部のデバイス用
			float realScreenWidth = DisplayMetricsAndroid.WidthPixels;
			float realScreenHeight = DisplayMetricsAndroid.HeightPixels;

			top = Mathf.FloorToInt(realScreenHeight - tlPos.y);
			left = Mathf.FloorToInt(tlPos.x);
			bottom = Mathf.FloorToInt(brPos.y);
			right = Mathf.FloorToInt(realScreenWidth - brPos.x);
			
			webview.insets = new UniWebViewEdgeInsets(top, left, bottom, right);
		}
		#endregion
		#region WebView Callbacks
		/// <summary>
		/// The native view is hidden on pause and shown again on resume.
		/// </summary>
		private void OnApplicationPause(bool pauseStatus)
		{
			if(webview != null)
			{
				if(pauseStatus)
				{
					webview.Hide(false, UniWebViewTransitionEdge.None, 0.4f, null);
				}
				else
				{
					webview.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);
				}
			}
		}

		private float GetRealResolutionWidth()
		{
			return Screen.width;
		}

		private float GetRealResolutionHeight()
		{
			return Screen.height;
		}

		/// <summary>
		/// サービスから使用可能な認証情報キーとその値をURLの後に付加する
		/// </summary>
		/// <returns>認証情報付きのURL</returns>
		/// <param name="url">認証情報を付加したいURL</param>
		protected String GetUrlWithAuth(String url)
		{
			// Builds _pf=…&_ss=…& with a trailing ampersand. The URL comes back unchanged when it
			// already contains that exact string, as on a second call. Otherwise ? or & is chosen
			// by whether a query already exists.
			Dictionary<string, string> query = new Dictionary<string, string> {
				{"_pf",  App.Util.Platform.GetPlatform()},
				{"_ss", App.Core.Cert.ApiSessionId}
			};
			
			StringBuilder b = new StringBuilder();
			foreach(KeyValuePair<string, string> kvp in query){
				b.Append(kvp.Key).Append("=").Append(kvp.Value).Append("&");
			}
			string appendParams = b.ToString();
			
			if(url.Contains(appendParams)) {
				return url;
			}
			
			var symbol = url.Contains("?") ? "&" : "?";
			url += symbol + appendParams;
			return url;
		}

		/// <summary>
		/// アプリ自体のドメインが使われているかどうか
		/// </summary>
		/// <returns><c>true</c>, if app URL was ised, <c>false</c> otherwise.</returns>
		/// <param name="url">URL.</param>

		protected bool IsAppUrl(string url)
		{
			int schemeEnd = url.IndexOf("://");
			int hostStart = schemeEnd < 0 ? 0 : schemeEnd + 3;
			int pathStart = url.IndexOfAny(new char[]{'/', '?', '#'}, hostStart);
			string head = pathStart < 0 ? url : url.Substring(0, pathStart);
			return head.Contains(App.Core.Core.LevelConfig.Domain.Trim(new char[]{'/'}));
		}

		/// <summary>
		/// Raises the complete event.
		/// </summary>
		/// <param name="webView">Web view.</param>
		/// <param name="success">If set to <c>true</c> success.</param>
		/// <param name="errorMessage">Error message.</param>
		private void OnLoadComplete(UniWebView webView, bool success, string errorMessage)
		{
            // Loads that finish while the module is hidden are ignored.
            if (!IsShow) {
                return;
            }
			// Cleared before the error path, so the call to OnClickCloseButton in OnError is not
			// blocked.
			isLoading = false;
			if (success)
			{
				// nop
			}
			else
			{
				// The query is cut from the logged URL; for app pages it holds the session id.
				string logUrl = webView.url;
				if(!string.IsNullOrEmpty(logUrl) && logUrl.Contains("?"))
				{
					logUrl = logUrl.Substring(0, logUrl.IndexOf('?'));
				}
				Debug.LogErrorFormat("Webview Error: {0} \nurl:{1}" , errorMessage,logUrl);
				StartCoroutine(OnError());
				return;
			}
			
			// Loading counts as ongoing again until ShowFinishAction ends, so closing stays
			// blocked during the reveal.
			isLoading = true;
			webview.Show (false, UniWebViewTransitionEdge.None, 0.4f, () => {
                StartCoroutine(ShowFinishAction());
			});
		}

        IEnumerator ShowFinishAction()
		{
            // Waits half a second after the transition before making the page opaque.
            if(webview.alpha < 1) {
                yield return new WaitForSeconds(0.5f);
                webview.alpha = 1;
            }
            isLoading = false;
        }

        IEnumerator OnError()
        {
            // Closes the panel, then runs the connection error handling with the Return action.
            webview.Hide(false, UniWebViewTransitionEdge.None, 0.4f, null);
            OnClickCloseButton();
            var handler = new App.Core.ErrorHandler();
            yield return StartCoroutine(handler.OnErrorRoutine(
                App.Core.ErrorCode.ConnectionFailed,
                Singleton<LocaleTextManager>.Instance.GetText("ERROR_CONNECTION"),
                App.Core.ErrorActionType.Return));
        }
		/// <summary>
		/// カスタムメッセージ（アプリケーションクローズ処理の要求）を受け取る為のハンドラー
		/// </summary>
		/// <param name="webView">EventDelegateの一致のため、実際には使っていない</param>
		/// <param name="message">ヘッダーのスキームにより、リダイレクトか外部WebViewを開く</param>
		private void OnReceivedMessage(UniWebView webView, UniWebViewMessage message)
		{
			// カスタムスキームを検出次第、アプリケーションクローズ処理を走らせる
			var action = App.CustomAction.Create(ref message);
			// Messages that CustomAction does not recognize are ignored.
			if(action == null) { return; }

            if (action.IsOpenURL ()) {// ブラウザで開く場合はこのまま遷移
                action.Transition ();
            } else {// アプリ内遷移する場合はクローズ後に遷移 
                // In-app transitions wait for the hide to finish, when OnFinishHide invokes the
                // queued handler.
                Hide ();
                // The handler removes itself when it runs, so each action runs only once.
                Action transition = null;
                transition = () => {
                    onClickCloseCallback -= transition;
                    action.Transition ();
                };
                onClickCloseCallback += transition;
            }
		}
		
		/// <summary>
		/// ボタンイベント
		/// </summary>
		public void OnClickCloseButton()
		{
			// ロード中は閉じられない
			if(isLoading) { return; }
			
			// チェックマーク をオンにしていた場合に保存し、それ以外は消去
			if(viewType == ViewType.InitNews && initNewsCheckBox.gameObject.activeSelf)
			{
				// Acts only while the checkbox is visible, which UpdateView allows just for the
				// matching view type.
				if(initNewsCheckBox.isOn)
				{
					App.Util.NewsChecker.Save();
				}
				else
				{
					App.Util.NewsChecker.Clear();
				}
			}
			if(viewType == ViewType.ImportantNews && initNewsCheckBox.gameObject.activeSelf)
			{
				if(initNewsCheckBox.isOn)
				{
					// Important news state is stored per news id.
					App.Util.ImportantNewsChecker.Save(importantNewsId);
				}
				else
				{
					App.Util.ImportantNewsChecker.Clear(importantNewsId);
				}
			}
			
			Hide();
		}

		private void OnReceivedKeyCode(UniWebView view, int keycode) 
    	{
			// ロード中は閉じられない
			if(isLoading) { return; }

			// Other key codes are ignored.
			if (keycode == AndroidKeycodeBack) {
        		Hide ();
    		}
		}
		#endregion
		#endregion
	}
}
