using BattleScene.UI;
using System;
using System.Collections;
using UI.Parts.Common;
using UnityEngine;

/// <summary>
/// サポートカード射出ボタンのコントロールクラス.
/// </summary>
public class DeckSupportButton : SSAnimationButton
{
	/// <summary>
	/// ボタンにデータを通知する為のインターフェース.
	/// </summary>
	public interface IDeckSupportButtonSource
	{
		/// <summary>
		/// サポートカードの現在の番号を取得します.
		/// </summary>
		/// <returns>現在の番号.</returns>
		int GetCurrentIndex();

		/// <summary>
		/// サポートカードの編成数を取得します.
		/// </summary>
		/// <returns>編成数.</returns>
		int GetTotalSupportRiderNum();

		/// <summary>
		/// サポートカードの編成リストを取得します.
		/// </summary>
		long[] GetSupportRiderUnitId();
	}

	/// <summary>
	/// SSのアニメーションのタイプ.
	/// </summary>
	public enum SupportButtonSSType
	{
		/// <summary>
		/// ループ.
		/// </summary>
		Loop,

		/// <summary>
		/// 消します.
		/// </summary>
		Off,

		/// <summary>
		/// 押します.
		/// </summary>
		Push,

		/// <summary>
		/// 準備.
		/// </summary>
		Ready,
	}

	/// <summary>
	/// ボタンが押されたときに呼ばれるイベント.
	/// </summary>
	public event Func<bool> OnSupportClick;

	/// <summary>
	/// 添付するSSコントローラ.
	/// </summary>
	[SerializeField]
	private BattleSSAttachController attachController;

	/// <summary>
	/// スライド演出用コントローラ.
	/// </summary>
	[SerializeField]
	private SupportRiderAnimation supportRiderAnimation;

	/// <summary>
	/// カード一覧.
	/// </summary>
	[SerializeField]
	private DeckSupportCard[] deckSupportCards;

	/// <summary>
	/// サポートカードの状況を取得するインターフェース.
	/// </summary>
	private IDeckSupportButtonSource source;

	/// <summary>
	/// このボタンの状態（SS）.
	/// </summary>
	private SupportButtonSSType ssAnimState;

	/// <summary>
	/// リクエストされたボタンの状態（SS）.
	/// </summary>
	private SupportButtonSSType reqAnimState;

	/// <summary>
	/// 直前のボタンの状態（SS）.
	/// </summary>
	private SupportButtonSSType prevAnimState;

	/// <summary>
	/// ボタンが生きているか.
	/// </summary>
	private bool isActive = true;

	/// <summary>
	/// Initialize this instance.
	/// </summary>
	private void Awake()
	{
		UpdateView();
	}

	/// <summary>
	/// SSの初期化.
	/// </summary>
	/// <param name="type">Type.</param>
	protected override void SSInit(int type = 0)
	{
		if (attachController != null)
		{
			// SSボタンの設定.
			goSSAnimSupportButton = attachController.TargetSSRoot.gameObject;
		}

		// 親クラスに渡す.
		base.SSInit(type);
	}

	/// <summary>
	/// UIの表示を設定します.
	/// </summary>
	public void SetCardData()
	{
		// サポートカードのリストを取得.
		int totalNum = source.GetTotalSupportRiderNum();
		long[] supportRiderList = source.GetSupportRiderUnitId();

		// totalNum must not exceed the length of the unit ID list or of deckSupportCards.
		for (int i = 0; i < totalNum; ++i)
		{
			DeckSupportCardData data = new DeckSupportCardData(supportRiderList[i]);
			deckSupportCards[i].SetDate(data);
		}

		// カードをスライドするための猶予値を計算.
		supportRiderAnimation.SetMaxSize(totalNum);

		// ボタンをオフにします.
		SetState(SupportButtonSSType.Off);
	}

	/// <summary>
	/// ボタンのアニメーションを戻します.
	/// </summary>
	public void ResetCards()
	{
		StartCoroutine(PlaySlideAnimation());
	}

	/// <summary>
	/// Plays the slide animation.
	/// </summary>
	public IEnumerator PlaySlideAnimation()
	{
		// カードを順番に表示するためのディレイ.
		float supportDelay = 0.07f;

		supportRiderAnimation.SetUsedIndex(source.GetCurrentIndex());
		// The total is read again on each pass.
		for (int i = 0; i < source.GetTotalSupportRiderNum(); ++i)
		{
			supportRiderAnimation.AddAnimation(i);
			// With 3 cards, the slides start at 0, 0.07 and 0.14 seconds.
			yield return new WaitForSeconds(supportDelay);
		}
	}

	/// <summary>
	/// スポーンの射出演出.
	/// </summary>
	/// <returns>The sortie animation.</returns>
	public IEnumerator PlaySortieAnimation(Vector3 position)
	{
		supportRiderAnimation.SetUsedIndex(source.GetCurrentIndex());

		// 射出するアニメーション.
		Vector2 screenPos = BattleUIUtilitity.WorldToCanvasPos(
			position,
			transform as RectTransform,
			Singleton<SceneManager>.Instance.UiCamera);
		float delay = supportRiderAnimation.SortieAnimation(screenPos);
		// The coroutine finishes only after the duration reported by SortieAnimation.
		yield return new WaitForSeconds(delay);
	}

	/// <summary>
	/// スポーンの射出演出が終了したときの演出.
	/// </summary>
	public void FinishSortieAnimation()
	{
		supportRiderAnimation.SetUsedIndex(source.GetCurrentIndex());
		supportRiderAnimation.FinishSortieAnimation();
	}

	/// <summary>
	///データソースの設定を行い、UIを準備.
	/// </summary>
	/// <param name="source">Source.</param>
	public void Setup(IDeckSupportButtonSource source)
	{
		this.source = source;

		// Setup must run before OnClick, ResetCards or the sortie methods, since they use source
		// without a null check.
		SetCardData();
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	public override void Update()
	{
		// 親クラスに渡す.
		base.Update();
	}

	/// <summary>
	/// SSのアニメーションが終了したときに呼ばれる.
	/// </summary>
	/// <returns><c>true</c>, if end SS animation was played, <c>false</c> otherwise.</returns>
	public override bool PlayEndSSAnimation(Script_SpriteStudio_Root root, GameObject ObjectControl)
	{
		// The enum values double as SpriteStudio animation indices, so the enum order must match
		// the animation order in the SS data.
		if (root.IndexAnimation == (int)SupportButtonSSType.Ready)
		{
			// ループ表示に切り替える.
			SetState(SupportButtonSSType.Loop);
		}
		else if (root.IndexAnimation == (int)SupportButtonSSType.Push)
		{
			// リクエストされたボタンの表示を行う.
			SetState(reqAnimState);
		}

		return true;
	}

	/// <summary>
	/// UIの表示をリセットする.
	/// </summary>
	private void UpdateView()
	{
	}

	/// <summary>
	/// ボタンを押したときのコールバック.
	/// </summary>
	public void OnClick()
	{

		// UIが無効になっている場合処理を行わない（戻るで操作が戻ってきたときなど）.
		if (Singleton<BattleUIManager>.Instance.IsUIDisabled(
			BattleUIManager.UISystemType.SUMMON_SUPPORT))
		{
			return;
		}

		// 残り回数がない場合処理を行わない.
		if(source.GetCurrentIndex() == source.GetTotalSupportRiderNum())
		{
			return;
		}
		// ボタンがオフの場合処理を行わない(アニメーションで非アクティブにしてるので本来は実行しない）.
		if (ssAnimState == SupportButtonSSType.Off)
		{
			return;
		}

		// 設定したデリゲートを呼ぶ.
		if(OnSupportClick != null)
		{
			// Push starts before the delegate runs. The delegate's return value is ignored.
			SetState(SupportButtonSSType.Push);

			// ここで射出
			OnSupportClick();
		}
	}

	/// <summary>
	/// ボタンのSSを設定します.
	/// </summary>
	/// <param name="state">State.</param>
	public void SetState(SupportButtonSSType state)
	{
		// The request is recorded even when it is skipped below. When the Push animation ends,
		// PlayEndSSAnimation applies reqAnimState, so a state asked for during Push still takes
		// effect afterwards.
		reqAnimState = state;
		if (!isActive)
		{
			// While the button is inactive, nothing plays. The state is parked in prevAnimState so
			// that SetActive(true) can replay it.
			prevAnimState = state;
			return;
		}
		// アニメーションが同じものだったら処理を行わない.
		if (ssAnimState == state || (ssAnimState == SupportButtonSSType.Push && partsRootSupportButton.AnimationCheckPlay()))
		{
			// Repeat requests are ignored, and so is any change while Push is still playing.
			// reqAnimState already holds the latter for when Push ends.
			return;
		}

		switch (state)
		{
		case SupportButtonSSType.Off:
		{
			PlayOffAnimation();
		}
		break;

		case SupportButtonSSType.Loop:
		{
			PlayLoopAnimation();
		}
		break;

		case SupportButtonSSType.Push:
		{
			PlayPushAnimation();
		}
		break;

		case SupportButtonSSType.Ready:
		{
			// ループ状態では準備アニメーションを再生しない.
			if (ssAnimState != SupportButtonSSType.Loop)
			{
				PlayReadyAnimation();
			}
		}
		break;
		}

		// 現在のアニメーションを入れる.
		ssAnimState = state;
	}

	/// <summary>
	/// SSのオフアニメーションを再生.
	/// </summary>
	private void PlayOffAnimation()
	{
		partsRootSupportButton.AnimationPlay((int)SupportButtonSSType.Off, 0);
	}

	/// <summary>
	/// SSのループアニメーションを再生.
	/// </summary>
	private void PlayLoopAnimation()
	{
		partsRootSupportButton.AnimationPlay((int)SupportButtonSSType.Loop, 0);
	}

	/// <summary>
	/// SSのプッシュアニメーションを再生.
	/// </summary>
	private void PlayPushAnimation()
	{
		partsRootSupportButton.AnimationPlay((int)SupportButtonSSType.Push, 1);
	}

	/// <summary>
	/// SSの準備アニメーションを再生.
	/// </summary>
	private void PlayReadyAnimation()
	{
		partsRootSupportButton.AnimationPlay((int)SupportButtonSSType.Ready, 1);
	}

	/// <summary>
	/// ボタンのアクティブ状態を設定します. ElementSwitchControllerから呼び出されています.
	/// </summary>
	/// <param name="isActive">A flag for active status.</param>
	public void SetActive(bool isActive)
	{
		if (this.isActive == isActive)
		{
			return;
		}

		// Deactivation is refused while Push plays. isActive stays unchanged, so a later call can
		// retry it.
		if (ssAnimState == SupportButtonSSType.Push && partsRootSupportButton.AnimationCheckPlay())
		{
			return;
		}

		if (!isActive)
		{
			// ボタンをオフにする.
			prevAnimState = ssAnimState;
			ssAnimState = SupportButtonSSType.Off;
			PlayOffAnimation();
		}

		// This is set before SetState so that SetState does not take its inactive branch and only
		// park the state again.
		this.isActive = isActive;

		if (isActive)
		{
			// ssAnimState is Off at this point, so any parked state other than Off passes the
			// same-state check and is played.
			SetState(prevAnimState);
		}
	}

	/// <summary>
	/// Called when [destroy].
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();

		// Clearing the event drops the references to its subscribers.
		OnSupportClick = null;
		attachController = null;
		supportRiderAnimation = null;
		for (int i = 0; i < deckSupportCards.Length; ++i)
		{
			deckSupportCards[i] = null;
		}
		source = null;
	}
}
