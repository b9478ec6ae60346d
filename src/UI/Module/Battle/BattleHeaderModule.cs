/*
 * Controls the battle header: round, time, bonus and enemy texts, plus the pause, support, speed
 * and fever parts. Initialize places each part at its slide start point and subscribes to button
 * clicks; Destroy unsubscribes. PlaySlideAnimation brings the parts in with staggered delays and
 * then marks the header shown. Update refreshes the time each frame and turns the buttons on or
 * off from the UI manager's disabled flags. Hide and show calls are counted per requester, so the
 * header comes back only after every requester that hid it has asked to show it again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using BattleScene.Logic;
using BattleScene.UI;

namespace UI.Module.Battle
{
	/// <summary>
	/// バトルヘッダー関連
	/// </summary>
	public class BattleHeaderModule : ModuleBase
	{
		#region Editor Property

		[SerializeField]RoundText roundText;
		[SerializeField]TimeText timeText;
		[SerializeField]BonusText bonusText;
		[SerializeField]EnemyText enemyText;

		//Header
		[SerializeField]PauseButton pauseButton;
		[SerializeField]DeckSupportButton supportButton;
		[SerializeField]BattleScene.UI.BattleSSFeverHeaderController feverSS;
		[SerializeField]SpeedButton speedButton;

		[SerializeField] RectTransform rtBackground;
		[SerializeField] RectTransform rtTimeText;
		[SerializeField] RectTransform rtTimeLabel;
		[SerializeField] List<RectTransform>	rtBonusList;
		[SerializeField] RectTransform rtRoundText;
		[SerializeField] RectTransform rtPauseButton;
		[SerializeField] RectTransform rtSpeedButton;
		[SerializeField] RectTransform rtFeverSS;
		[SerializeField] RectTransform rtDeckSupportButton;
		[SerializeField] RectTransform rtEnemyText;
		[SerializeField] RectTransform rtDeckSupportBG;

		#endregion
		
		#region Animation Constant
		private const float ButtonSlideAnimationTime = 0.3f;		// アニメーション時間
		private const float ButtonSlideAnimationStartPosXL = -650f;		// アニメーションをスタートするX座標(左)
		private const float ButtonSlideAnimationStartPosXR = 600f;		// アニメーションをスタートするX座標(右)
		#endregion
		
		/// <summary>ポーズボタンが押された時に呼ばれるイベント </summary>
		public event System.Action OnPauseButtonClickCallback;
		/// <summary>サポートボタンが押された時に呼ばれるイベント </summary>
		public event System.Func<bool> OnSupportButtonClickCallback;
		/// <summary>倍速ボタンが押された時に呼ばれるイベント</summary>
		public event System.Func<SpeedButton.GameSpeed> OnClickSpeedButtonCallback;

		/// <summary>
		/// Offset used by HideImmediate and ShowImmediate; they subtract and add the same vector,
		/// so a matched pair returns the header to where it was.
		/// </summary>
		private readonly static Vector3 HideOffset = new Vector3(0, 1000, 0);

		/// <summary>
		/// A list, not a set: a requester that hides twice must show twice, because Remove takes
		/// out only one entry.
		/// </summary>
		List<object> hideRequesterList = new List<object>();

		/// <summary>初期化</summary>
		public override void Initialize()
		{
			// Left-side parts start from x = -650 and right-side parts from x = 600;
			// PlaySlideAnimation later slides them in.
			Vector3 focusArea = new Vector3(ButtonSlideAnimationStartPosXL, 0f);
			BattleScene.UI.BattleUIUtilitity.InitialAnimation(rtBackground, focusArea);
			BattleScene.UI.BattleUIUtilitity.InitialAnimation(rtTimeText, focusArea);
			BattleScene.UI.BattleUIUtilitity.InitialAnimation(rtTimeLabel, focusArea);
			foreach(var rtBonus in rtBonusList) {
				BattleScene.UI.BattleUIUtilitity.InitialAnimation(rtBonus, focusArea);
			}
			BattleScene.UI.BattleUIUtilitity.InitialAnimation(rtRoundText, focusArea);
			BattleScene.UI.BattleUIUtilitity.InitialAnimation(rtPauseButton, focusArea);
			BattleScene.UI.BattleUIUtilitity.InitialAnimation(rtSpeedButton, focusArea);
			BattleScene.UI.BattleUIUtilitity.InitialAnimation(rtFeverSS, focusArea);

			focusArea = new Vector3(ButtonSlideAnimationStartPosXR, 0f);
			BattleScene.UI.BattleUIUtilitity.InitialAnimation(rtDeckSupportButton, focusArea);
			BattleScene.UI.BattleUIUtilitity.InitialAnimation(rtEnemyText, focusArea);
			BattleScene.UI.BattleUIUtilitity.InitialAnimation(rtDeckSupportBG, focusArea);

			pauseButton.OnPauseClick += OnPauseButtonClick;
			supportButton.OnSupportClick += OnSupportButtonClick;

			base.Initialize();
		}

		/// <summary>表示/非表示</summary>
		/// <param name='type'>表示/非表示を変更するUIパーツの種類</param>
		/// <param name='bDisabled'>非表示かどうか</param>
		public bool IsUIDisabled(BattleScene.UI.BattleUIManager.UISystemType type, bool bDisabled)
		{
			// Returns the passed flag as is; the type argument has no effect on the result.
			return bDisabled;
		}
		
		/// <summary>ウィンドウスライドアニメーション処理</summary>
		public IEnumerator PlaySlideAnimation()
		{
			// Example with three bonus entries: the buttons and fever part start at 0.5 s; enemy,
			// support background, background and round text at 0.65 s; the bonuses at 0.8, 0.95
			// and 1.1 s; the time text at 1.25 s; the time label at 1.4 s. The coroutine then
			// waits 1.55 s before setting IsShow.
			float delay = 0.5f;
			const float AddDelay = 0.15f;
			
			BattleResourceManager.Instance.PlaySEDelayed (BattleResourceManager.SystemAndBattleCommonSEId.BattleSetupHeader, 0.5f);
			
			// ポーズボタン
			BattleUIUtilitity.SlideAnimation (rtPauseButton.gameObject, "x", delay, iTween.EaseType.easeOutExpo);

			// サポートボタン
			BattleUIUtilitity.SlideAnimation (rtDeckSupportButton.gameObject, "x", delay, iTween.EaseType.easeOutExpo);

			// スピードボタン
			BattleUIUtilitity.SlideAnimation (rtSpeedButton.gameObject, "x", delay, iTween.EaseType.easeOutExpo);

			// フィーバーＳＳ
			BattleUIUtilitity.SlideAnimation (rtFeverSS.gameObject, "x", delay, iTween.EaseType.easeOutExpo);

			// 敵テキスト
			delay += AddDelay;
			BattleUIUtilitity.SlideAnimation (rtEnemyText.gameObject, "x", delay, iTween.EaseType.easeOutExpo);

			BattleUIUtilitity.SlideAnimation (rtDeckSupportBG.gameObject, "x", delay, iTween.EaseType.easeOutExpo);

			// 背景
			BattleUIUtilitity.SlideAnimation (rtBackground.gameObject, "x", delay, iTween.EaseType.easeOutExpo);

			// ラウンド表示
			BattleUIUtilitity.SlideAnimation (rtRoundText.gameObject, "x", delay, iTween.EaseType.easeOutExpo);

			// ボーナス
			foreach (var rtBonus in rtBonusList) {
				// Each bonus entry adds another 0.15 seconds, so the later parts start later when
				// the list is longer.
				delay += AddDelay;
				BattleUIUtilitity.SlideAnimation (rtBonus.gameObject, "x", delay, iTween.EaseType.easeOutExpo);
			}
			
			// 時間関連
			delay += AddDelay;
			BattleUIUtilitity.SlideAnimation (rtTimeText.gameObject, "x", delay, iTween.EaseType.easeOutExpo);

			delay += AddDelay;
			BattleUIUtilitity.SlideAnimation (rtTimeLabel.gameObject, "x", delay, iTween.EaseType.easeInExpo);


			delay += AddDelay;
			// Waits one step past the last start delay, so IsShow is set only after the final
			// slide has started.
			yield return new WaitForSeconds(delay);

			IsShow = true;
		}
		
		/// <summary>ヘッダーのスライドアニメーション開始処理</summary>
		public IEnumerator PlaySlideSupportAnimation()
		{
			BattleResourceManager.Instance.PlaySEDelayed (BattleResourceManager.SystemAndBattleCommonSEId.BattleSetupSupport, ButtonSlideAnimationTime);
			
			yield return supportButton.PlaySlideAnimation();
		}
		
		/// <summary>サポートボタンの召喚時のアニメーション開始処理</summary>
		public IEnumerator PlaySortieSupportAnimation(BattleModel model, System.Action callback)
		{
			// The model is made visible only after the support button's sortie animation ends; the
			// callback runs once the appear effect's returned duration has passed.
			yield return StartCoroutine(supportButton.PlaySortieAnimation(model.GetPos()));
			model.SetVisibility(true);
			
			float waitTime = BattleUIManager.Instance.BattleEffect.CreateSupportCharacterAppear (model.GetPos());
			
			yield return new WaitForSeconds(waitTime);
			callback();
		}

		/// <summary>サポートボタンの消失時のアニメーション開始処理</summary>
		public IEnumerator FinishSortieSupportAnimation(BattleModel model, System.Action callback)
		{
			supportButton.FinishSortieAnimation();

			// Fixed pause after the finish animation starts. With a null model the callback runs
			// straight after it, with no effect and no visibility change.
			yield return new WaitForSeconds(1.25f);

			if(model != null) {
				float waitTime = BattleUIManager.Instance.BattleEffect.CreateSupportCharacterAppear (model.GetPos());
				yield return new WaitForSeconds(waitTime);
				model.SetVisibility(false);
			}

			callback();
		}
		
		/// <summary>サポートボタンカードを元に戻す</summary>
		public void ResetSupportCards()
		{
			supportButton.ResetCards();
		}
		
		/// <summary>ＳＳフィーバーコントローラー取得</summary>
		public BattleScene.UI.BattleSSFeverHeaderController GetSSFeverController()
		{
			return feverSS;
		}
		
		// 状態を見る
		private void Update()
		{
			// Runs every frame, so the time display and button states follow the battle state
			// without any separate notification.
			SetTimeText(BattleUserState.Instance.DisplatTime);

			// 表示/非表示変更
			pauseButton.SetActive(!BattleUIManager.Instance.IsUIDisabled(BattleScene.UI.BattleUIManager.UISystemType.PAUSE));
			speedButton.SetActive(!BattleUIManager.Instance.IsUIDisabled(BattleScene.UI.BattleUIManager.UISystemType.SPEED_CHANGE));
			supportButton.SetActive(!BattleUIManager.Instance.IsUIDisabled(BattleScene.UI.BattleUIManager.UISystemType.SUMMON_SUPPORT));

		}
		
		/// <summary>タイムテキスト表示処理</summary>
		public void SetTimeText(float time)
		{
			timeText.SetTime(time);
		}
		
		/// <summary>ラウンドテキストの表示更新処理</summary>
		public void UpdateRoundText()
		{
			Rounds r = new Rounds(BattleUserState.Instance.CurrentRoundNum, BattleUserState.Instance.Constant.RoundNum);
			roundText.SetData(r);
			roundText.UpdateView();
		}
		
		/// <summary>ボーナステキストの表示更新処理</summary>
		public void UpdateBonusText()
		{
			Bonuses bonuses = new Bonuses
				(
					BattleUserState.Instance.DropRainbow,
					BattleUserState.Instance.DropGold,
					BattleUserState.Instance.DropSilver,
					BattleUserState.Instance.DropCopper,
					BattleUserState.Instance.DropIron
				);
			bonusText.SetData(bonuses);
			bonusText.UpdateView();
		}
		
		/// <summary>敵テキストの表示更新処理</summary>
		public void UpdateEnemyText()
		{
			Enemies enemies = new Enemies(BattleUserState.Instance.LesserEnemy, BattleUserState.Instance.BossAndRivalEnemy);
			enemyText.SetData(enemies);
			enemyText.UpdateView();
		}
		
		/// <summary>サポートボタンのソースの初期設定</summary>
		public void SetSupportButtonSource(DeckSupportButton.IDeckSupportButtonSource source)
		{
			supportButton.Setup(source);
		}

		/// <summary>サポートボタンの状態を設定</summary>
		public void SetSupportButtonState(DeckSupportButton.SupportButtonSSType state)
		{
			supportButton.SetState(state);
		}

		/// <summary> コールバック系処理</summary>
		void OnPauseButtonClick()
		{
			if (OnPauseButtonClickCallback != null)
			{
				OnPauseButtonClickCallback();
			}
		}
		
		/// <summary>サポートボタンクリックコールバック</summary>
		bool OnSupportButtonClick()
		{
			if (OnSupportButtonClickCallback != null)
			{
				return OnSupportButtonClickCallback();
			}
			return false;
		}

		/// <summary> 表示更新 </summary>
		public void SetupSpeedButton(SpeedButton.GameSpeed speed)
		{
			if (speedButton != null)
			{
				speedButton.SetSpeed(speed);
				speedButton.SetImage();
			}
		}

		/// <summary> OnClick </summary>
		public SpeedButton.GameSpeed OnClickSpeedButton()
		{
			if (OnClickSpeedButtonCallback != null)
			{
				// Only the callback's return value is passed back; with no subscriber the result
				// falls back to Normal.
				return OnClickSpeedButtonCallback();
			}
			return SpeedButton.GameSpeed.Normal;
		}
		
		/// <summary>破棄処理</summary>
		public override void Destroy()
		{
			// Unsubscribes the same handlers that Initialize added, so a module that is destroyed
			// and set up again does not get duplicate click calls.
			pauseButton.OnPauseClick -= OnPauseButtonClick;
			supportButton.OnSupportClick -= OnSupportButtonClick;
			base.Destroy();
		}

		public void PlayHideAnimation(object requester)
		{
			// The requester is recorded even when the header is already hidden, so the matching
			// show call is still needed before it reappears.
			hideRequesterList.Add(requester);
			if(IsShow) {
				// The header moves to y = 600 (the right-side slide constant), not to an x offset.
				gameObject.transform.localPosition = new Vector3(0, ButtonSlideAnimationStartPosXR);
				IsShow = false;
			}
		}

		public void PlayShowAnimation(object requester)
		{
			hideRequesterList.Remove(requester);
			// Shown only when it is hidden and no requester still holds a hide.
			if(IsShow == false && hideRequesterList.IsNullOrEmpty()) {
				gameObject.transform.localPosition = new Vector3(0, 0);
				IsShow = true;
			}
		}

		public void ShowImmediate(object requester)
		{
			hideRequesterList.Remove(requester);
			if(IsShow == false && hideRequesterList.IsNullOrEmpty()) {
				// Moves world position by HideOffset, unlike PlayShowAnimation, which sets
				// localPosition to the origin.
				gameObject.transform.position += HideOffset;
				IsShow = true;
			}
		}

		public void HideImmediate(object requester)
		{
			hideRequesterList.Add(requester);
			if(IsShow) {
				// Lowers the header by HideOffset in world space; only ShowImmediate adds the
				// offset back.
				gameObject.transform.position -= HideOffset;
				IsShow = false;
			}
		}
		
		private void OnDestroy()
		{
			// Drops every serialized reference, event handler and hide request when the object is
			// destroyed.
			rtBackground = null;
			rtTimeText = null;
			rtTimeLabel = null;
			rtBonusList.Clear();
			rtBonusList = null;
			rtRoundText = null;
			rtPauseButton = null;
			rtSpeedButton = null;
			rtFeverSS = null;
			rtDeckSupportButton = null;
			rtEnemyText = null;
			rtDeckSupportBG = null;
			
			roundText = null;
			timeText = null;
			bonusText = null;
			enemyText = null;
			pauseButton = null;
			supportButton = null;
			feverSS = null;
			
			OnPauseButtonClickCallback = null;
			OnSupportButtonClickCallback = null;
			OnClickSpeedButtonCallback = null;
			
			hideRequesterList.Clear();
			hideRequesterList = null;
		}
	}
}
