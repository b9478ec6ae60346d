/*
 * Shows a header banner that cycles through boost and campaign messages, which are built from app
 * constants when the module is initialized. Initialize fills the text list and hides the banner
 * root. OnStartShow resets the text index, shows the first message and activates the root.
 * ShowAnimation slides the banner in, starts a looping flash sweep, and then rotates the remaining
 * messages by shrinking the text, swapping it and growing it again. The rotation loops endlessly
 * for users without a valid VIP item and otherwise stops after every message has been shown once;
 * when the owner's user data changes, and when showing finishes, the banner hides itself if VIP is
 * valid.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Common.Header
{
	/// <summary>
	/// バーニングタイムモジュールクラス
	/// </summary>
	public class BurningTimeModule : ModuleBase
	{
		#region UnityEditor
		/// <summary>
		/// バーニングタイム縦移動場所
		/// </summary>
		[SerializeField]
		private GameObject moveRoot = null;

		/// <summary>
		/// フラッシュ画像
		/// </summary>
		[SerializeField]
		private Image flash = null;

		/// <summary>
		/// メッセージテキスト
		/// </summary>
		[SerializeField]
		private Text messageText = null;
		#endregion UnityEditor

		/// <summary>
		/// バーニングタイムチケット1枚の時の時間(秒)
		/// </summary>
		private const float onlyOneTextDispWaitSec = 6.0f;

		/// <summary>
		/// バーニングタイムチケット二枚以上の時間（秒）
		/// </summary>
		private const float textDispWaitSec = 2.0f;

		/// <summary>
		/// 文章の切り替えにかかってる時間（秒）
		/// </summary>
		private const float textChangeSec = 0.5f;

		/// <summary>
		/// 現在、何個のバーニングチケットが有効かどうかを保持しておく。
		/// (何回、バーニングチケットの文章を出せてるか)
		/// </summary>
		private int dispIndex = 0;

		/// <summary>
		/// 切り替えて表示する文言リスト
		/// </summary>
		private List<string> textList = new List<string>();

		/// <summary>
		/// 出現時のかかってる時間（秒）
		/// </summary>
		private const float frameInSec = 0.3f;

		/// <summary>
		/// 消滅時にかかってる時間（秒）
		/// </summary>
		private const float frameOutSec = 0.5f;

		/// <summary>
		/// 初期化
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			// The root stays inactive until OnStartShow finds at least one message, so an empty
			// text list never shows an empty banner.
			this.SetBurningTimeActive(false);

			// OnFinish is the only place this handler is removed, so it must be called before the
			// module goes away.
			UserData.OnChangeOwnUser += this.ShowBurningTimeConditionHide;

			// Clearing first keeps a repeated Initialize from duplicating messages.
			textList.Clear();

			// バーニングタイム文言
			if(App.Data.Constant.IsExist("burning_time_boost"))
			{
				// Each message is added only if its constant exists, so the list ends up holding
				// between 0 and 3 entries.
				this.textList.Add(Singleton<LocaleTextManager>.Instance.GetText("BURNING_TIME_BOOST_TEXT"));
			}

			// ブーストレベル上限
			if(App.Data.Constant.IsExist("boost_target_level"))
			{
				// 0 is also the fallback when the value cannot be read, and a limit of 0
				// suppresses both level-limited messages below.
				int boostLevelLimit = App.Data.Constant.GetIntValue("boost_target_level", 0);

				// ブーストレベル上限が0でなく、
				// レベルが上限値以下の場合は、ブーストが有効。
				// 両方を満たしていた場合は、文言を表示する
				if(0 != boostLevelLimit && UserData.OwnUser.level <= boostLevelLimit)
				{
					// AP回復量文言
					if(App.Data.Constant.IsExist("boost_factor_ap"))
					{
						// The format receives the level limit as {0} and the AP factor as {1},
						// with 0 as the fallback factor.
						this.textList.Add(
							string.Format(
								Singleton<LocaleTextManager>.Instance.GetText("AP_RECOVERY_SPEED_BOOST_TEXT_FORMAT"),
								boostLevelLimit,
								App.Data.Constant.GetFloatValue("boost_factor_ap", 0f)
							)
						);
					}

					// 初心者キャンペーン文言
					if(
						App.Data.Constant.IsExist("boost_factor_exp") ||
						App.Data.Constant.IsExist("boost_factor_cash")
					)
					{
						// This message is added when either the exp or the cash factor exists, but
						// the value formatted into it is the exp factor, read with fallback 0.
						this.textList.Add(
							string.Format(
								Singleton<LocaleTextManager>.Instance.GetText("BEGINNER_BOOST_TEXT_FORMAT"),
								boostLevelLimit,
								App.Data.Constant.GetFloatValue("boost_factor_exp", 0f)
							)
						);
					}
				}
			}
			return;
		}

		/// <summary>
		/// バーニングチケットの文章をすべて表示したか
		/// </summary>
		/// <returns><c>true</c>, if complate text all pattern was ised, <c>false</c> otherwise.</returns>
		private bool IsComplateTextAllPattern()
		{
			// UpdateText wraps dispIndex back to 0 after the last message, so 0 after at least one
			// update means the cycle is complete. Example with 3 messages: OnStartShow shows
			// message 0 (index becomes 1), two swaps show messages 1 and 2 (index 2, then 3, which
			// wraps to 0), and the next check returns true.
			return this.dispIndex == 0;
		}

		/// <summary>
		/// Updates the text.
		/// </summary>
		private void UpdateText()
		{
			// ElementAtOrDefault yields null instead of throwing when the index is out of range,
			// for example with an empty list.
			this.messageText.text = this.textList.ElementAtOrDefault(this.dispIndex);
			this.dispIndex++;

			// 文言数を超えたら、リセットしておく
			if(this.dispIndex >= this.textList.Count)
			{
				// Wrapping here makes the next call start again from the first message.
				this.dispIndex = 0;
			}
		}

		/// <summary>
		/// 終了
		/// </summary>
		public void OnFinish()
		{
			// Detaches the handler added in Initialize.
			UserData.OnChangeOwnUser -= this.ShowBurningTimeConditionHide;
		}
		#region Animation methods
		protected override void OnStartShow()
		{
			// With no messages the root stays inactive, and ShowAnimation then exits at its
			// activeSelf check.
			if(this.textList.Count > 0)
			{
				// 表示している文言の場所をリセット
				this.dispIndex = 0;

				// 表示する文言の更新
				this.UpdateText();

				// バーニングタイムを出しておく。
				this.SetBurningTimeActive(true);
			}

			// The base show runs last, so the text and the active root are in place before it
			// starts.
			base.OnStartShow();
		}

		/// <summary>
		/// 出現アニメーション
		/// </summary>
		/// <returns>The animation.</returns>
		protected override IEnumerator ShowAnimation()
		{
			// Steps run in order: slide in over frameInSec, start the flash, then run
			// WaitToNextText. Without a valid VIP item the rotation loops forever. With one, it
			// stops after all messages have been shown once, or after onlyOneTextDispWaitSec when
			// there is a single message. With a single message and no VIP, or with no messages,
			// the wait returns at once.
			if(null == this.moveRoot || false == this.moveRoot.activeSelf)
			{
				yield break;
			}

			// The banner starts 100 units above its resting position, so the move to y 0 brings it
			// down into place.
			this.moveRoot.transform.localPosition = new Vector3(0.0f, 100.0f, 0.0f);

			// 移動アニメーション
			Hashtable moveHash = new Hashtable();
			moveHash.Add("y", 0.0f);
			moveHash.Add("time", frameInSec);
			moveHash.Add("easetype", "linear");
			moveHash.Add("isAnchors", true);
			// The yield that follows uses the same frameInSec, so the flash starts only after the
			// slide has finished.
			iTween.MoveTo(this.moveRoot, moveHash);

			// 移動アニメーション待機
			yield return new WaitForSeconds(frameInSec);

			// フラッシュ演出があるなら再生
			if(null != this.flash)
			{
				// Stopping any running tween first keeps a second looping move from stacking on
				// the flash when the banner is shown again.
				iTween.Stop(this.flash.gameObject);

				// Each pass sweeps from y -120 to 100 over textDispWaitSec and then loops; the
				// first pass starts after a frameOutSec delay.
				this.flash.transform.localPosition = new Vector3(0.0f, -120.0f, 0.0f);

				// フラッシュ演出移動アニメーション
				Hashtable flashMoveHash = new Hashtable();
				flashMoveHash.Add("y", 100.0f);
				flashMoveHash.Add("delay", frameOutSec);
				flashMoveHash.Add("time", textDispWaitSec);
				flashMoveHash.Add("loopType", "loop"); // ループして移動する
				flashMoveHash.Add("isAnchors", true);
				iTween.MoveTo(this.flash.gameObject, flashMoveHash);
			}

			// 課金状態
			yield return this.WaitToNextText(false == UserData.Item.IsVipValid());
		}

		/// <summary>
		/// 次のテキストまで
		/// </summary>
		/// <param name="isInfinityLoop">
		/// true バーニングチケットの文言無限ループ、すべてのバーニングチケットの文言を表示すると、最初からループする
		/// false 1回で終了
		/// </param>
		private IEnumerator WaitToNextText(bool isInfinityLoop)
		{
			// 文字列表示の時間を出す
			// バーニングチケット1枚の時の待機時間
			if(false == isInfinityLoop && 1 == this.textList.Count)
			{
				// 一定時間表示
				yield return new WaitForSeconds(onlyOneTextDispWaitSec);
			}
			else if(1 < this.textList.Count)
			{
				// 文字列切り替え開始
				while(true)
				{
					// バーニングチケット2枚以上の場合
					yield return new WaitForSeconds(textDispWaitSec);

					// すべてのバーニングチケットの文言を表示した
					if(false == isInfinityLoop && this.IsComplateTextAllPattern())
					{
						// 文字列表示終了
						break;
					}

					// 縮小演出誘導
					this.StartChangeScale(true);

					// 演出終了時に文字列切り替
					yield return new WaitForSeconds(textChangeSec * 0.5f);

					// 文字列更新
					this.UpdateText();

					// 拡大演出誘導
					this.StartChangeScale(false);

					// 演出終了を待機
					yield return new WaitForSeconds(textChangeSec * 0.5f);
				}
			}
		}

		/// <summary>
		/// 文字列の変更アニメーション開始
		/// </summary>
		/// <param name="toSmall">文字縮小演出</param>
		private void StartChangeScale(bool toSmall)
		{
			var scaleHash = new Hashtable();

			// y 0 flattens the text and y 1 restores it. Each half takes textChangeSec / 2,
			// matching the two waits in WaitToNextText, so the text is swapped while it is flat.
			scaleHash.Add("y", toSmall ? 0.0f : 1.0f);
			scaleHash.Add("time", textChangeSec * 0.5f);
			scaleHash.Add("easetype", iTween.EaseType.linear);
			scaleHash.Add("isAnchors", true);
			iTween.ScaleTo(this.messageText.gameObject, scaleHash);
		}

		/// <summary>
		/// 終了
		/// </summary>
		protected override void OnFinishShow()
		{
			// When showing completes, the banner is hidden if VIP is valid; otherwise it stays on
			// screen.
			this.ShowBurningTimeConditionHide();

			base.OnFinishShow();
		}

		/// <summary>
		/// 消去アニメーション
		/// </summary>
		/// <returns>The animation.</returns>
		protected override IEnumerator HideAnimation()
		{
			// Mirrors ShowAnimation by moving from y 0 up to 100 over frameOutSec. The move is
			// skipped when the root is missing or already inactive.
			if(null != this.moveRoot && true == this.moveRoot.activeSelf)
			{
				this.moveRoot.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);

				// 移動アニメーション
				Hashtable moveHash = new Hashtable();
				moveHash.Add("y", 100.0f);
				moveHash.Add("time", frameOutSec);
				moveHash.Add("easetype", "linear");
				moveHash.Add("isAnchors", true);
				iTween.MoveTo(this.moveRoot, moveHash);

				// 移動アニメーション待機
				yield return new WaitForSeconds(frameOutSec);
			}
		}

		/// <summary>
		/// 終了
		/// </summary>
		protected override void OnFinishHide()
		{
			// Deactivating after the hide lets the next OnStartShow decide again whether to
			// activate the root.
			this.SetBurningTimeActive(false);

			base.OnFinishHide();
		}
		#endregion Animation methods

		#region Private methods

		/// <summary>
		/// Sets the burning time active.
		/// </summary>
		/// <param name="active">If set to <c>true</c> active.</param>
		private void SetBurningTimeActive(bool active)
		{
			// The null check lets the module run without a root assigned, in which case both
			// animations do nothing.
			if(null != this.moveRoot)
			{
				this.moveRoot.SetActive(active);
			}
		}

		/// <summary>
		/// バーニング表示条件非表示
		/// </summary>
		private void ShowBurningTimeConditionHide()
		{
			// Used both as the user-change handler and after showing, so a user who gains VIP
			// while the banner is up sees it hidden.
			if(UserData.Item.IsVipValid())
			{
				// VIPが有効だったら表示条件を非表示
				this.Hide();
			}
		}

		#endregion Private methods
	}
}
