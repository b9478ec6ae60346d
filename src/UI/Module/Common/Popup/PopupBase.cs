/*
 * Base popup window that animates its top panel in and out and reports to the SceneManager
 * singleton. Initialize records the top panel's RectTransform, position and size, which
 * OnStartShow and the slide animations read, so it must run before a show. Showing sets State to
 * Show, applies Title and shrinks the panel to animationSlideHeight; ShowAnimation then slides it
 * in and grows it back, or scales the whole object when contentTop is null. Closing flips State to
 * Hide, removes the popup when hiding starts, then deactivates it and reports it closed.
 */
namespace UI.Module.Common.Popup {
	using UnityEngine;
	using Object = UnityEngine.Object;
	using System;
	using System.Collections;
	using UnityEngine.UI;
	using App;
	
	public class PopupBase : ModuleBase {
		/// <summary>ウィンドウの最上部に表示するオブジェクト</summary>
		[SerializeField]
		protected GameObject contentTop = null;
		
		/// <summary>ウィンドウの内部表示用オブジェクト</summary>
		[SerializeField]
		private GameObject contentInner = null;
		
		/// <summary>ウィンドウの最上部に表示するタイトルオブジェクト</summary>
		[SerializeField]
		protected Text titleObj = null;
		
		/// <summary>close 有無</summary>
		[SerializeField ]
		protected bool hasCloseButton = false;
		
		/// <summary> animationだと contentInnnerを 非表示にする</summary>
		[SerializeField ]
		private bool hideInnerObjectAnimation = true;
		
		/// <summary> slideingの アニメーション領域</summary>
		protected readonly float animationSlideHeight =  240f;
		
		/// <summary> animationの startPosition</summary>
		protected readonly Vector2 animationStartPos = new Vector3(-1280f,0f);
		
		/// <summary> animationの endPosition</summary>
		protected readonly Vector2 animationEndPos= new Vector3(1280f,0f);
		
		/// <summary> slideing animationの継続時間</summary>
		protected readonly float animationDuration = 0.4f;
		
		/// <summary>  Top contentRect</summary>
		protected RectTransform contentTopRect = null;
		
		/// <summary> origin Position</summary>
		protected Vector3 originWindowPos;
		
		/// <summary> origin Size</summary>
		protected Vector2 originWindowSize;
		
		/// <summary>
		/// Shown by SetTitle when a show starts; an empty value leaves the existing title text as
		/// it is.
		/// </summary>
		[HideInInspector]
		public string Title;
		
		/// <summary> 閉じた時のコールバック</summary>
		public Action<PopupBase> OnClose;
		
		/// <summary>window popup 状態</summary>
		public enum PopupState{
			/// <summary> 表示</summary>
			Show,
			/// <summary> 非表示</summary>
			Hide
		}
		/// <summary> window popup 状態</summary>
		public PopupState State{ get; protected set; }

		/// <summary>
		/// 表示情報の更新.
		/// </summary>
		/// <param name="datas">Datas.</param>
		public virtual void UpdateView(Hashtable datas) {
		}

		/// <summary>
		/// 初期化します.
		/// </summary>
		public override void Initialize () {
			// The origin is read only while IsInitialize is false, so a repeat call cannot record
			// a shrunk height or a mid-slide position as the origin.
			if ( IsInitialize == false) {
				// Rectの 設定
				if ( contentTopRect == null) {
					contentTopRect = contentTop.GetComponent<RectTransform>();
				}
				// 元の Positionの 保存
				originWindowPos = contentTopRect.localPosition;
				originWindowSize = contentTopRect.sizeDelta;
			}
			base.Initialize();
		}

		/// <summary>
		/// 表示時の開始アニメーションの初期設定を行う.
		/// </summary>
		protected override void OnStartShow() {
			// State is set first so OnClickClose accepts a close. The panel height then drops to
			// animationSlideHeight (240), which SlideInAnimation grows back to originWindowSize.y.
			State = PopupState.Show;
			// タイトルの変更.
			SetTitle(this.Title);
			// windowの 高さを設定
			contentTopRect.sizeDelta = new Vector2(contentTopRect.sizeDelta.x, animationSlideHeight);
			
			base.OnStartShow();
		}

		/// <summary>
		/// 表示終了時の処理
		/// </summary>
		protected override void OnFinishShow() {
			// ポップアップを開く音
			Singleton<SoundManager>.Instance.PlaySE(SeId.WindowOpen);
			
			base.OnFinishShow();
		}

		/// <summary>
		/// タイトル設定.
		/// </summary>
		/// <param name="text">Text.</param>
		protected void SetTitle(string text) {
			// タイトルオブジェクトかテキストが無いときは実行しない
			if (titleObj == null || String.IsNullOrEmpty(text)) {
				return;
			}
			
			titleObj.text = text;
		}

		/// <summary>
		/// Closeボタンが押された.
		/// </summary>
		public virtual void OnClickClose() {
			// Ignores a close while hidden, so repeated clicks trigger Hide only once.
			if (State != PopupState.Show) {
				return;
			}
			State = PopupState.Hide;
			Hide();
		}

		/// <summary>
		/// 表示アニメーションを行う.
		/// </summary>
		/// <returns>終了発行メソッド</returns>
		protected override IEnumerator ShowAnimation() {
			// 内容オブジェクトを 非表示にすする
			if (contentInner != null && hideInnerObjectAnimation) {
				// The inner content stays hidden until the panel has finished moving and resizing.
				contentInner.SetActive(false);
			}
			// 上部オブジェクトが無ければ scaleアニメーション
			if (contentTop == null) {
				// Scales from (1,0) to one, so the popup unfolds vertically over animationDuration
				// with easeOutBack.
				ScaleAnimation (animationDuration, new Vector3(1f, 0f), Vector3.one, gameObject);
			} else {
				SlideInAnimation ();
			}
			
			// アニメーションが終了する まで 待つ.
			yield return new WaitForSeconds (animationDuration);
			
			// 内容オブジェクトを 表示する.
			if (contentInner != null && hideInnerObjectAnimation) {
				contentInner.SetActive(true);
			}
		}
		
		/// <summary>
		/// 非表示アニメーションを行う.
		/// </summary>
		/// <returns>終了発行メソッド</returns>
		protected override IEnumerator HideAnimation() {
			// The inner content is hidden while animating and turned back on afterwards, so it is
			// only inactive during an animation.
			if (contentInner != null && hideInnerObjectAnimation) {
				contentInner.SetActive(false);
			}
			// Without a top panel, the popup collapses to scale (0,0,1).
			if (contentTop == null) {
				// 上部オブジェクトが無ければ scaleアニメーション
				ScaleAnimation (animationDuration, new Vector3(0f, 1f), new Vector3(0f, 0f, 1f), gameObject);
			} else {
				SlideOutAnimation ();
			}
			// アニメーションが終了するまで
			yield return new WaitForSeconds (animationDuration);
			
			// 内容オブジェクトを 表示する.
			if (contentInner != null && hideInnerObjectAnimation) {
				contentInner.SetActive(true);
			}
		}

		/// <summary>
		/// 非表示のアニメーションが始まったときに行うこと
		/// </summary>
		protected override void OnStartHide() {
			// SceneManager から ポップアップを 削除する
			Singleton<SceneManager>.Instance.RemovePopup(this, true);

			base.OnStartHide();
		}

		/// <summary>
		/// 非表示が終了したときに行うこと
		/// </summary>
		protected override void OnFinishHide() {
			// The object is deactivated before ClosePopup, so the SceneManager is told only after
			// the popup has gone inactive.
			base.OnFinishHide();

			base.gameObject.SetActive(false);

			// SceneMangerににポップアップが閉じたこと通知
			Singleton<SceneManager>.Instance.ClosePopup(this);
		}

		/// <summary>
		/// 終了処理
		/// </summary>
		protected virtual void OnDestroy() {
			// Removes a popup destroyed while still showing from the SceneManager; a popup that
			// was hidden normally was already removed in OnStartHide.
			if (IsShow) {
				SceneManager instance = Singleton<SceneManager>.CachedInstance;
				if (instance != null) {
					instance.RemovePopup(this, false);
				}
				else {
					Debug.LogWarning("SceneManager instance is null null.");
				}
				
			}

		}

		/// <summary> アニメーション</summary>
		protected void ScaleAnimation(float dulation, Vector3 fromScale, Vector3 toScale, GameObject target) {
			ScaleAnimation(dulation, fromScale, toScale,target, null, null);
		}
		
		/// <summary> アニメーション</summary>
		protected void ScaleAnimation(float dulation, Vector3 fromScale, Vector3 toScale, GameObject target, Action onComplete, GameObject onCompleteTarget) {
			// 開始スケールの設定
			target.transform.localScale = fromScale;
			// Only x and y come from toScale; z is always tweened to 1.
			iTween.ScaleTo(target, iTween.Hash("x", toScale.x, 
											   "y", toScale.y, 
									           "z", 1f, 
									           "time", dulation, 
									           "easetype", iTween.EaseType.easeOutBack, 
											   "oncomplete", "onStartCallBack",
											   "oncompletetarget", target));
		}
		
		/// <summary>
		/// The panel starts 1280 to the left at its origin height and moves home in 0.2 seconds.
		/// Its height then grows at 3600 units per second after a 0.15 second delay. Example: a 600
		/// tall panel takes (600 - 240) / 3600 = 0.1 seconds and ends at 0.25 seconds, so heights
		/// up to 1140 finish within the 0.4 second wait in ShowAnimation.
		/// </summary>
		protected void SlideInAnimation() {
			// オブジェクトの開始位置
			contentTop.transform.localPosition = new Vector3(animationStartPos.x, originWindowPos.y, 0);
			// オブジェクトの移動Animation
			iTween.MoveTo(contentTop, iTween.Hash("x", originWindowPos.x, "y", originWindowPos.y, 
			                                      "time", 0.2f, 
			                                      "isAnchors", true));
			// windowの高さのアニメーション
			float time = (originWindowSize.y - animationSlideHeight) / 3600.0f;
			iTween.ValueTo(contentTop, iTween.Hash("from", animationSlideHeight, 
			                                       "to", originWindowSize.y, 
			                                       "time", time,  
			                                       "delay", 0.15f,
			                                       "onupdate", "UpdateRect",
			                                       "onupdatetarget", gameObject));
		}

		/// <summary>update Rect</summary>
		private void UpdateRect(float value) {
			// Called each step by the height tween; only the height changes and the width is kept.
			contentTopRect.sizeDelta = new Vector2(contentTopRect.sizeDelta.x, value);
		}

		/// <summary>
		/// ポップアップが消える際のアニメーション.
		/// </summary>
		protected void SlideOutAnimation() {
			// オブジェクトの開始位置
			contentTop.transform.localPosition = originWindowPos;
			// オブジェクトの移動Animation
			iTween.MoveTo(contentTop, iTween.Hash("x", animationEndPos.x, "y", contentTop.transform.localPosition.y, 
			                                      "time", animationDuration * 0.5f, 
			                                      "isAnchors", true));
		}
		
		/// <summary>
		/// Windowのサイズを変更
		/// animationが setupされて いる状態で windowの sizeを 変更するなら これを 用いて下さい
		/// </summary>
		/// <param name="size">Size.</param>
		protected void SetWindowSize(Vector2 size) {
			// Updating originWindowSize too makes later slide-ins grow to the new height instead
			// of the old one.
			contentTopRect.sizeDelta = size;
			this.originWindowSize = contentTopRect.sizeDelta;
		}
		
		/// <summary>
		/// close Buttonを持って いるのか
		/// </summary>
		public virtual bool HasCloseButton() {
			return hasCloseButton;
		}
	}
}
