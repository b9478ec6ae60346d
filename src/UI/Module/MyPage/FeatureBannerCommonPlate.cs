/*
 * Fills the banner plate for features other than GVG and GC. It shows total EP, the end date or a
 * countdown, and either the next reward or the rank, and it requests the banner sprite through
 * onLoadBanner. UpdatePlate stores quest and userFeature before anything else, because
 * UpdatePeriod, UpdateBanner and the click handler read those fields, including later from the
 * timer callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using App;
using App.Model;
using App.Util;

namespace UI.Module.MyPage
{
  public class FeatureBannerCommonPlate : ModuleBase
	{
		/// <summary>
		/// Set by the owning module to load a sprite for a feature id; while it is null, banner
		/// updates only log an error.
		/// </summary>
		public Action<int, string> onLoadBanner;
		
		#region InspectorData
		[SerializeField]
		private GameObject timePeriod;

		[SerializeField]
		private Text periodMD;

		[SerializeField]
		private Text periodTime;
		
		[SerializeField]
		private GameObject timeAlert;
		
		[SerializeField]
		private Text alertLabel;
		
		[SerializeField]
		private FeatureTimer timer;
		
		[SerializeField]
		private Text epText;

		[SerializeField]
		private Parts.Feature.NextReward nextReward;

		[SerializeField]
		private GameObject ranking;

		[SerializeField]
		private Text rankText;

		[SerializeField]
		private GameObject treasure;

		[SerializeField]
		private System.Collections.Generic.List<GameObject> objects;

		[SerializeField]
		private Button button;
		#endregion

		private Quest quest;
		private UserFeature userFeature;

		public override void Initialize()
		{
			if(IsInitialize) return;
			base.Initialize();
			//ボタン押下時のコールバックを登録
			button.onClick.AddListener(OnClickButton);
			//タイマーのフォーマットを設定
			timer.SetFormat("{0:00}:{1:00}:{2:00}");
		}
		public void UpdatePlate(Quest quest, UserFeature userFeature)
		{
			this.quest = quest;
			this.userFeature = userFeature;
			epText.text = userFeature.total_ep.ToString();
			//タイマー系（左下）の表示更新
			UpdatePeriod();
			//バナー表示更新
			UpdateBanner();

			// 報酬表示の更新
			var nextReward = this.nextReward.UpdateView(userFeature);
			// ランキング表示
			rankText.text = userFeature.rank.ToString();
			// 次ご褒美
			this.nextReward.gameObject.SetActive(nextReward != null);
			// ランキング
			ranking.SetActive(nextReward == null);
			
			// ランキングが無効の場合は非表示にする
			var feature = userFeature.Feature;
			// The next reward and the rank are shown alternately: with a reward the reward panel
			// shows, and without one the rank shows. A missing feature or disabled ranking hides
			// the rank either way.
			if(feature == null || !feature.IsEnableRanking())
			{
				ranking.SetActive(false);
			}
			
			if(feature != null){
				
				objects.ForEach(o =>{
					o.SetActive(feature.IsShowMyPageBannerInfo());
				});
				
				// 進化クエストなら
				if(feature.IsEvolution()){
					// activeSelf reads the flags set just above, so evolution features show the
					// treasure only when both the reward panel and the rank are hidden.
					treasure.SetActive(!this.nextReward.gameObject.activeSelf && !ranking.activeSelf);
				}	
			}
		}

		#region ButtonEvents

		private void UpdateBanner()
		{
			var rival = userFeature.rival;

			// 差し替え対象の画像
			string spriteName = "MyPage/banner";
			// パターンごとで画像アセット名を切り替える為、ライバル情報の有無で判定
			if (rival != null)
			{
				// Example: rival_id 3 yields MyPage/banner_3; without a rival the plain
				// MyPage/banner is requested.
				spriteName += string.Format("_{0}", rival.rival_id);
			}
			if (onLoadBanner != null)
			{
				onLoadBanner(userFeature.feature_id, spriteName);
			}
			else
			{
				Debug.LogError("onLoadBanner is null.");
			}
		}
		
		
		private void UpdatePeriod()
		{
			// タイマー系非表示に
			timePeriod.SetActive(false);
			timeAlert.SetActive(false);
			// 期間表示
			periodMD.text = quest.EndDate.ToString("M/d");
			periodTime.text = quest.EndDate.ToString("HH:mm");

			// ライバル戦の残り時間
			var rival = userFeature.rival;
			// The rival countdown is capped by the quest end: 600 s of rival time in a quest
			// ending in 300 s gives 300. Without a rival the value is 0 and the rival branch is
			// skipped.
			var tRemaining = rival != null ? Mathf.Min(rival.CalcRemainingSec(), quest.EndRemainingTime) : 0;

			// ライバル戦中は残りタイマー表示
			if(rival != null && !rival.IsDefeat() && !rival.IsTimeLimit() && tRemaining > 0)
			{
				alertLabel.text = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_RIVAL_REMAINING");
				timeAlert.SetActive(true);
				timer.Initialize(tRemaining);
				// When the rival countdown ends, the banner and period are recomputed from the
				// stored fields, so the end-date display or the last-day countdown takes over.
				timer.PlayCallback(() => {
					// タイムアウト後はバナーと期間表示を更新
					UpdateBanner();
					UpdatePeriod();
				});
			}
			// 終了1日前なら終了までの残り時間を表示
			else if(AppTime.IsExpired(quest.EndDate.AddDays(-1)))
			{
				// Inside the last day, EndDate minus one day is already past, so a countdown to
				// the quest end replaces the date.
				alertLabel.text = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_PERIOD_REMAINING");
				timeAlert.SetActive(true);
				timer.Initialize(quest.EndRemainingTime);
				timer.PlayCallback(() => {
					// タイムアウト後はボタン押下不可に
					button.enabled = false;
				});
			}
			//通常時は期間を表示
			else
			{
				timePeriod.SetActive(true);
			}
		}
		
		
		//Questwindowオープンボタンのコールバック
		private void OnClickButton()
		{
			Hashtable data = new Hashtable();
			data.Add(QuestSelectPackage.Keys.FeatureId.ToString(), userFeature.feature_id.ToString());
			Singleton<SceneManager>.Instance.NextScene(SceneLabel.QuestSelect, true, TransitionEffect.EffectType.Wipe, data);
		}
		#endregion
	}

}
