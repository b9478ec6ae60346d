/*
 * Drives the guild-war banner plate: the up button opens quest select and the down button opens
 * the feature scene, both only for guild members. UpdatePlate records the feature id and rescue
 * count, then builds a closure over the quest and round that runs UpdatePeriod. The same closure
 * is handed to the timer, so each countdown end recomputes the phase. UpdatePeriod picks one phase
 * (out of session, no round, before start, in battle, before the next day's start, or finished)
 * and sets labels, buttons, timer and the open or close banner.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using App;
using App.Model;
using App.Util;
using UI.Module.Common;

namespace UI.Module.MyPage
{
	public class FeatureBannerGvgPlate : ModuleBase
	{
		public Action<int, string> onLoadBanner;
		public Action<string, Hashtable> onErrorPopup;

		#region InspectorData
		[SerializeField]
		private Button upButton;

		[SerializeField]
		private Button downButton;

		[SerializeField]
		private GameObject rescueObj;

		[SerializeField]
		private Text rescueNum;

		[SerializeField]
		private FeatureTimer timer = null;

		[SerializeField]
		private Text timerLabel = null;

		[SerializeField]
		private Text preparedLabel;

		[SerializeField]
		private Text endLabel;
		#endregion

  		private int featureId;
		private Action onUpdateView;
		private int rescueCount;

		public override void Initialize()
		{
			if (IsInitialize) { return; }
			base.Initialize();
			//ボタン押下時のコールバックを登録
			upButton.onClick.AddListener(()=>
			{
				DoClickButton(() => {
					Hashtable data = new Hashtable();
					data.Add(QuestSelectPackage.Keys.FeatureId.ToString(), featureId.ToString());
					Singleton<SceneManager>.Instance.NextScene(SceneLabel.QuestSelect, true, TransitionEffect.EffectType.Wipe, data);
				});
			});
			downButton.onClick.AddListener(OpenFeature);


			//タイマーのフォーマットを設定
			timer.SetFormat("{0:00}:{1:00}:{2:00}");
		}

		private void OpenFeature()
		{
			DoClickButton(() => {
				Hashtable data = new Hashtable();
				// Quest select receives the feature id as a string, while this passes the int
				// itself under the feature scene's key.
				data.Add(FeaturePackage.Keys.FeatureId.ToString(), featureId);
				Singleton<SceneManager>.Instance.NextScene(SceneLabel.Feature, true, TransitionEffect.EffectType.Wipe, data);
			});
		}

		/// <summary>
		/// Runs callback only for guild members; others get a not-in-guild popup, or an error log
		/// when no popup handler is set.
		/// </summary>
		private void DoClickButton(Action callback)
		{

			// ギルド非所属
			if (!UserData.OwnUser.IsJoinGuild())
			{
				if (onErrorPopup != null)
				{
					var param = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
					param[ConfirmPopup.keys.Note] = Singleton<LocaleTextManager>.Instance.GetText("QUEST_STAGE_GVG_NOT_JOIN_GUILD");
					onErrorPopup("ERROR", param);
				}
				else
				{
					Debug.LogError("onErrorPopup is null.");
				}
				return;
			}
			callback();
		}

		public void UpdatePlate(Quest quest, UserFeature userFeature)
		{
			featureId = userFeature.feature_id;
			
			// GVGのみに適用されてる項目なので、決め打ちでこの処理
			// rescue_count >= 0の時に表示（api側で-1が返ってきているとき＝本月戦闘参加なし、レスキューできない)
			rescueObj.SetActive(userFeature.rescue_count >= 0);
			rescueNum.text = userFeature.rescue_count.ToString();
			rescueCount = userFeature.rescue_count;

			// The closure captures this quest and round, so timer-driven refreshes reuse them
			// until UpdatePlate is called again.
			onUpdateView = CreateUpdateViewCallback(quest, userFeature.round);
			onUpdateView();
		}

		private Action CreateUpdateViewCallback(Quest quest, GvgRound round)
		{
			return () => {
				UpdatePeriod(quest, round);
			};
		}

		/// <summary>
		/// Disables both buttons, hides the rescue count and timer, and requests the closed banner;
		/// callers that need a button re-enable it afterwards.
		/// </summary>
		private void Deactive(Quest quest)
		{
			upButton.enabled = false;
			downButton.enabled = false;
			rescueObj.SetActive(false);
			timer.gameObject.SetActive(false);
			UpdateBanner(quest, false);
		}


		private void UpdatePeriod(Quest quest, GvgRound round)
		{
			preparedLabel.gameObject.SetActive(false);
			endLabel.gameObject.SetActive(false);

			if (!quest.IsInSession())
			{
				Deactive(quest);
				return;
			}

			if (round == null)
			{
				// 現在の日付がGVGセッション期間外。
				// gvg/roundの結果がnullで帰ってくる
				Deactive(quest);
				preparedLabel.gameObject.SetActive(true);
				// With no round, both buttons are re-enabled after Deactive, but the down button
				// is rewired to show a not-open popup with CloseDisp set to false.
				upButton.enabled = true;
				downButton.enabled = true;

				// 開催前はダウンボタンで未開催のメッセージを表示する
				downButton.onClick.RemoveAllListeners();
				downButton.onClick.AddListener(() =>
				{
					if (onErrorPopup != null)
					{
						var param = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
						param[ConfirmPopup.keys.Note] = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_GVG_NOT_OPEN");
						param[ConfirmPopup.keys.CloseDisp] = false;
						onErrorPopup("ERROR", param);
					}
				});
				return;
			}

			// Restores OpenFeature, since an earlier call without a round may have replaced the
			// down button's listener with the not-open popup.
			downButton.onClick.RemoveAllListeners();
			downButton.onClick.AddListener(OpenFeature);

			string timerLabelText = string.Empty;
			int limitSec = 0;
			// ラウンド開催中フラグ
			bool isEnded = false;

			// いまのラウンド開始前
			if ((int)round.start_date.Subtract(AppTime.Now).TotalSeconds > 0)
			{
				timerLabelText = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_GVG_ROUND_UNTIL_START");// "戦闘開始まで"
				// Example: round 20:00 to 21:00. At 19:30 this branch counts 1800 s to start. At
				// 20:30 the next branch counts 1800 s to end. At 22:00 with has_next, the third
				// branch counts 79200 s to 20:00 the next day.
				limitSec = (int)round.start_date.Subtract(AppTime.Now).TotalSeconds;
			}
			// いまのラウンド開始中
			else if ((int)round.end_date.Subtract(AppTime.Now).TotalSeconds > 0)
			{
				timerLabelText = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_GVG_ROUND_UNTIL_END");// "戦闘終了まで"
				limitSec = (int)round.end_date.Subtract(AppTime.Now).TotalSeconds;
				// Set only in this in-battle branch; it selects the open banner and lets the
				// rescue count show when rescueCount is not negative.
				isEnded = true;
			}
			// 翌日にセッションがあり、次のラウンド開始前
			else if (round.has_next && (int)round.start_date.AddDays(1).Subtract(AppTime.Now).TotalSeconds > 0)
			{
				timerLabelText = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_GVG_ROUND_UNTIL_START");// "戦闘開始まで"
				limitSec = (int)round.start_date.AddDays(1).Subtract(AppTime.Now).TotalSeconds;
			}
			// 今月の戦闘終了
			else
			{
				Deactive(quest);
				endLabel.gameObject.SetActive(true);
				downButton.enabled = true;
				return;
			}

			timerLabel.text = timerLabelText;
			rescueObj.SetActive(isEnded && rescueCount >= 0);

			// 残り時間が0より大きい場合のみタイマー起動する（定期的に呼ばれるので、マイナス表示を防ぐ）
			if (limitSec > 0)
			{
				upButton.enabled = true;
				downButton.enabled = true;
				timer.gameObject.SetActive(true);
				timer.Initialize(limitSec);
				// When the countdown ends, onUpdateView re-runs UpdatePeriod with the captured
				// quest and round, moving the plate into its next phase.
				timer.PlayCallback(onUpdateView);
				UpdateBanner(quest, isEnded);
			}
			else {
				// Reached when the recomputed seconds truncate to 0 or less, which the checks
				// above cannot rule out because they read AppTime.Now again.
				Deactive(quest);
			}
		}

		/// <summary>
		/// ギルドウォー期間終了時刻過ぎたときにバナーがOFFになる対応
		/// </summary>
		/// <param name="quest"></param>
		/// <param name="isOpen"></param>
		private void UpdateBanner(Quest quest, bool isOpen)
		{
			// 差し替え対象の画像
			string spriteName = "MyPage/banner";
			// Example: isOpen true gives MyPage/banner_open, and false gives MyPage/banner_close.
			spriteName += string.Format("_{0}", isOpen ? "open" : "close");
			if (onLoadBanner != null)
			{
				onLoadBanner(quest.feature_id, spriteName);
			}
			else
			{
				Debug.LogError("onLoadBanner is null.");
			}
		}
	}

}
