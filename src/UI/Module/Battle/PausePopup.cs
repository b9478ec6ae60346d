/*
 * Fills the battle pause popup from the battle's user state: stage title, win and lose condition
 * texts, mission rows, difficulty icon, capped drop counts, round progress and the time display.
 * UpdateView reads "UserState", "WinText" and "LoseTexts" from the Hashtable and keeps them in
 * fields. The resume and give-up buttons raise events, which are cleared when hiding starts.
 * SetTimer and GetTimer convert between seconds and the minute and second text fields.
 */
namespace UI.Module.Battle
{
	using Common.Popup;
	using BattleScene.Logic;
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	
	public class PausePopup : PopupBase 
	{
		public const int SEC_PER_MIN = 60;
		/// <summary>
		/// This uses the same 99 cap as the other battle popups. Larger counts show 99 and switch
		/// on the plus marker, which is never switched off here.
		/// </summary>
		private const int DisplayBonusMax = 99;
		private BattleUserState userState;
		private string winText;
		private List<string> loseTexts;

		[SerializeField]
		private UnityEngine.UI.Text textSubTitle;

		[SerializeField]
		private List<UnityEngine.UI.Text> listVictoryCondition;
		
		[SerializeField]
		private List<UnityEngine.UI.Text> listLoseCondition;
		
		[SerializeField]
		private List<MissionCondition> listMissionCondition;
		
		// 난이도
		[SerializeField]
		private UnityEngine.UI.Image imgQuestDifficult;
		
		[SerializeField]
		private List<Sprite> spriteQuestDifficults;
		
		[SerializeField]
		private NumberText bonusRainbow;
		
		[SerializeField]
		private NumberText bonusGold;
		
		[SerializeField]
		private NumberText bonusSilver;
		
		[SerializeField]
		private NumberText bonusCopper;
		
		[SerializeField]
		private NumberText bonusNone;
		
		[SerializeField]
		private GameObject bonusRainbowPlus;
		
		[SerializeField]
		private GameObject bonusGoldPlus;
		
		[SerializeField]
		private GameObject bonusSilverPlus;
		
		[SerializeField]
		private GameObject bonusCopperPlus;
		
		[SerializeField]
		private GameObject bonusNonePlus;
		
		[SerializeField]
		private NumberText roundNow;
		
		[SerializeField]
		private NumberText roundMax;

		[SerializeField]
		private UnityEngine.UI.Text textTimerMinute;

		[SerializeField]
		private UnityEngine.UI.Text textTimerSecond;

		// 배틀 패키지
		[SerializeField]
		private BattlePackage battlePackage;

		public event System.Action OnClickResumeCallback;
		public event System.Action OnClickGiveUpCallback;
		
		/// <summary>
		/// Difficulty levels are 1-based, so level 1 uses spriteQuestDifficults[0]. The level must
		/// be between 1 and the number of sprites.
		/// </summary>
		public void SetImageQuestDifficult(int difficultLevel)
		{
			
			int difficultIndex = difficultLevel - 1;
			imgQuestDifficult.overrideSprite = spriteQuestDifficults[difficultIndex];
		}
		
		public void SetTimer(float time)
		{
			// For example, 125.7 seconds gives min 2 and sec 5, shown as "02" and "05". The pad
			// width is the digit count of 60, which is 2. PadLeft never truncates, so minutes
			// above 99 show in full.
			int min = (int)(time / SEC_PER_MIN);
			int sec = (int)(time % SEC_PER_MIN);
			int strLength = SEC_PER_MIN.ToString().Length;
			textTimerMinute.text = min.ToString().PadLeft(strLength, '0');
			textTimerSecond.text = sec.ToString().PadLeft(strLength, '0');
		}
		
		public int GetTimer()
		{
			// Reverses SetTimer from the displayed text, so any fraction is lost: "02" and "05"
			// give 125. Both texts must hold integers, which SetTimer ensures.
			return int.Parse(textTimerMinute.text) * SEC_PER_MIN + int.Parse(textTimerSecond.text);
		}
		
		/// <summary>UIWindowController.OpenModal内部で呼び出される</summary>
		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);
			if (datas == null) return;

			BattleUserState userState = datas["UserState"] as BattleUserState;
			this.userState = userState;
			this.winText = datas["WinText"] as string;
			// "LoseTexts" must be present, since the loop below reads its Count. listLoseCondition
			// needs at least as many entries as there are lose texts, and null entries are
			// skipped.
			this.loseTexts = datas["LoseTexts"] as List<string>;
			
			textSubTitle.text = userState.Constant.Stage.title;
			// Only the first victory text field is set; the others are not touched.
			if(winText != null && listVictoryCondition != null && listVictoryCondition.Count > 0)
			{
				listVictoryCondition[0].text = winText;
			}
			for (int i = 0; i < loseTexts.Count; i++)
			{
				if (listLoseCondition[i] == null)
				{
					continue;
				}
				listLoseCondition[i].text = loseTexts[i];
			}
			
			// ミッションを表示---================>>
			App.Model.Mission[] missions = userState.Constant.Missions;
			
			if (missions != null && missions.Length > 0)
			{
				// Missions map to rows by index, so listMissionCondition needs at least as many
				// entries as there are missions. Extra rows are neither filled nor hidden.
				for (int i = 0; i < missions.Length; i++)
				{
					MissionCondition mission = listMissionCondition[i];
					
					if (mission == null)
					{
						continue;
					}
					
					mission.SetMission(missions[i]);
				}
			}
			// ミッションが存在しない場合、すべてのMissionCondition非表示
			else
			{
				foreach (MissionCondition mission in listMissionCondition)
				{
					if (mission != null)
					{
						mission.Hide();
					}
				}
			}
			// <<================---===================
			
			// 難易度
			SetImageQuestDifficult(userState.Constant.Battle.difficult_level);
			
			if (userState.DropRainbow > DisplayBonusMax)
			{
				bonusRainbow.number = DisplayBonusMax;
				if (!bonusRainbowPlus.activeSelf)
				{
					bonusRainbowPlus.SetActive(true);
				}
			}
			else
			{
				bonusRainbow.number = userState.DropRainbow;
			}
			
			if (userState.DropGold > DisplayBonusMax)
			{
				bonusGold.number = DisplayBonusMax;
				if (!bonusGoldPlus.activeSelf)
				{
					bonusGoldPlus.SetActive(true);
				}
			}
			else
			{
				bonusGold.number = userState.DropGold;
			}
			
			if (userState.DropSilver > DisplayBonusMax)
			{
				bonusSilver.number = DisplayBonusMax;
				if (!bonusSilverPlus.activeSelf)
				{
					bonusSilverPlus.SetActive(true);
				}
			}
			else
			{
				bonusSilver.number = userState.DropSilver;
			}
			
			if (userState.DropCopper > DisplayBonusMax)
			{
				bonusCopper.number = DisplayBonusMax;
				if (!bonusCopperPlus.activeSelf)
				{
					bonusCopperPlus.SetActive(true);
				}
			}
			else
			{
				bonusCopper.number = userState.DropCopper;
			}
			
			// The Iron drop count is shown in the bonusNone field and its plus marker.
			if (userState.DropIron > DisplayBonusMax)
			{
				bonusNone.number = DisplayBonusMax;
				if (!bonusNonePlus.activeSelf)
				{
					bonusNonePlus.SetActive(true);
				}
			}
			else
			{
				bonusNone.number = userState.DropIron;
			}
			
			// ラウンド
			roundNow.number = userState.CurrentRoundNum;
			roundMax.number = userState.Constant.RoundNum;
			
			// 타이머
			SetTimer(userState.DisplatTime);
		}
		
		public void OnClickResume()
		{
			if (OnClickResumeCallback != null)
			{
				OnClickResumeCallback();
			}
		}
		
		public void OnClickGiveUp()
		{
			if (OnClickGiveUpCallback != null)
			{
				OnClickGiveUpCallback();
			}
		}

		/// <summary>
		/// Clearing both events before the base hide keeps a later showing from calling handlers
		/// attached for this one.
		/// </summary>
		protected override void OnStartHide()
		{
			OnClickResumeCallback = null;
			OnClickGiveUpCallback = null;
			base.OnStartHide();
		}
	}
}
