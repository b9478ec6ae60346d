/*
 * Fills the guild-content banner plate: floor name and floor reward for guild members, a
 * not-in-guild notice for others, plus the end date or a last-day countdown. UpdatePlate stores
 * quest and userFeature first, then runs banner, period and reward updates in that order. The
 * quest button opens quest select only for guild members and otherwise reports through
 * onErrorPopup. The community button forwards to the current My Page package.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using App;
using App.Model;
using App.Util;
using System.Linq;
using UI.Module.Common;
using UI.Parts.Common.Icon;

namespace UI.Module.MyPage
{
	public class FeatureBannerGcPlate : ModuleBase
	{
		public Action<int, string> onLoadBanner;
		/// <summary>
		/// Raised with a title and a ConfirmPopup parameter table when a user outside a guild taps
		/// the banner; if it is null the tap does nothing.
		/// </summary>
		public Action<string, Hashtable> onErrorPopup;

		#region InspectorData
		[SerializeField]
		private Text floorNameText = null;

		[SerializeField]
		private GameObject timePeriod;

		[SerializeField]
		private Text periodMD = null;

		[SerializeField]
		private Text periodTime = null;

		[SerializeField]
		private GameObject timeAlert;

		[SerializeField]
		private Text alertLabel = null;

		[SerializeField]
		private FeatureTimer timer = null;

		[SerializeField]
		private GameObject infoObj = null;

		[SerializeField]
		private IconBase floorRewardIcon = null;

		[SerializeField]
		private GameObject notInGuildObj = null;

		[SerializeField]
		private Button button = null;

		[SerializeField]
		private Button communityButton = null;
		#endregion

		private Quest quest;
		private UserFeature userFeature;

		public override void Initialize()
		{
			if (IsInitialize){ return; }
			base.Initialize();
			//ボタン押下時のコールバックを登録
			button.onClick.AddListener(OnClickButton);
			//ギルドメンバーを見る押下時のコールバックを登録
			communityButton.onClick.AddListener(OnClickCommunityButton);
			//タイマーのフォーマットを設定
			timer.SetFormat("{0:00}:{1:00}:{2:00}");
		}
		public void UpdatePlate(Quest quest, UserFeature userFeature)
		{
			this.quest = quest;
			this.userFeature = userFeature;

			// ギルド参加しているか
			bool isJoin = UserData.OwnUser.IsJoinGuild();
			// Both objects are toggled from the same flag, but UpdateReward runs later in this
			// call and sets infoObj again from whether a floor exists.
			infoObj.SetActive(isJoin);
			notInGuildObj.SetActive(!isJoin);
			if (isJoin)
			{
				var text = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_GC_BANNER_FLOOR_INFO");
				// The localized text is a format string that takes the floor name; without a floor
				// the label is emptied.
				floorNameText.text = this.userFeature.HasFloor() ? string.Format(text, this.userFeature.floor.name) : string.Empty;
			}

			//バナー表示更新
			UpdateBanner();
			//タイマー系（左下）の表示更新
			UpdatePeriod();
			//報酬表示
			UpdateReward();
		}

		#region ButtonEvents

		private void UpdateBanner()
		{
			// 差し替え対象の画像
			string spriteName = "MyPage/banner";
			if (onLoadBanner != null)
			{
				onLoadBanner(this.userFeature.feature_id, spriteName);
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

			// 終了1日前なら終了までの残り時間を表示
			if (AppTime.IsExpired(quest.EndDate.AddDays(-1)))
			{
				// Once EndDate minus one day has passed, a countdown to the quest end replaces the
				// date. When the countdown ends, the banner button component is disabled so taps
				// no longer open quest select.
				alertLabel.text = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_PERIOD_REMAINING");
				timeAlert.SetActive(true);
				timer.Initialize(quest.EndRemainingTime);
				timer.PlayCallback(() =>
				{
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

		/// <summary>
		/// 報酬アイテム取得
		/// </summary>
		private void UpdateReward()
		{
			if (!this.userFeature.HasFloor())
			{
				// フロアを所属していない場合は報酬表示欄を非表示に
				this.infoObj.SetActive(false);
				return;
			}

			// 報酬アイコンを非表示（後でrewardの有無で表示するかしないか決める）
			this.floorRewardIcon.gameObject.SetActive(false);
			this.infoObj.SetActive(true);

			// 全ての報酬の中の先頭（全部の報酬同じ内容のアイテムなので）
			Reward reward = null;
			// Only the first reward is shown. A null or empty list leaves reward null, so the icon
			// stays hidden from the step above.
			if ((this.userFeature.floor.rewards != null) && (this.userFeature.floor.rewards.Count > 0))
			{
				reward = this.userFeature.floor.rewards.FirstOrDefault();
			}
			if (reward != null)
			{
				var addIconData = Receivable.Create(reward);
				addIconData.SetIcon(this.floorRewardIcon);
				this.floorRewardIcon.gameObject.SetActive(true);
			}
		}

		//Questwindowオープンボタンのコールバック
		private void OnClickButton()
		{
			// Membership is checked again at tap time, not taken from the flag computed in
			// UpdatePlate, so a change since the last update is respected.
			if (!UserData.OwnUser.IsJoinGuild())
			{
				if (onErrorPopup != null)
				{
					var param = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
					param[ConfirmPopup.keys.Note] = Singleton<LocaleTextManager>.Instance.GetText("QUEST_STAGE_GVG_NOT_JOIN_GUILD");
					onErrorPopup("ERROR", param);
				}
				return;
			}

			Hashtable data = new Hashtable();
			data.Add(QuestSelectPackage.Keys.FeatureId.ToString(), userFeature.feature_id.ToString());
			Singleton<SceneManager>.Instance.NextScene(SceneLabel.QuestSelect, true, TransitionEffect.EffectType.Wipe, data);
		}

		/// <summary>
		/// ギルドメンバー見るボタン押下
		/// </summary>
		private void OnClickCommunityButton()
		{
			// マイページシーンのデータを取得
			MyPagePackage package = Singleton<SceneManager>.Instance.GetCurrentPackageScript() as MyPagePackage;
			// Only when the current scene package is a MyPagePackage is its friend button handler
			// run; in any other scene the tap does nothing.
			if (package != null)
			{
				package.OnClickFriendButton();
			}
		}
		#endregion
	}

}
