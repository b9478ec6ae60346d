/*
 * Shows the battle-defeat popup: capped drop counts per bonus type, whether and how many more
 * times the player may continue, and the coin cost of continuing. It raises continue or give-up
 * events when the buttons are pressed. UpdateView reads the battle's user state from a Hashtable.
 * While the popup exists, coin changes reach the coin display through a user-change subscription
 * that Initialize adds and OnDestroy removes. Both button events are cleared when hiding starts.
 */
namespace UI.Module.Battle
{
	using Common.Popup;
	using BattleScene.Logic;
	using UnityEngine;
	using System.Collections;
	using SmokeTest;
	
	/// <summary>戦闘で敗北した時のポップアップ</summary>
	public class DefeatPopup : PopupBase
	{
		/// <summary>
		/// The largest count drawn in a bonus field. Larger counts show 99 and switch on the
		/// matching plus marker. Plus markers are only ever switched on here.
		/// </summary>
		private const int DisplayBonusMax = 99;
		
		// ボーナス表示分
		[SerializeField]
		private NumberText bonusRainbow;
		
		[SerializeField]
		private NumberText bonusGold;
		
		[SerializeField]
		private NumberText bonusSilver;
		
		[SerializeField]
		private NumberText bonusCopper;
		
		[SerializeField]
		private NumberText bonusIron;
		[SerializeField]
		private GameObject bonusRainbowPlus;
		
		[SerializeField]
		private GameObject bonusGoldPlus;
		
		[SerializeField]
		private GameObject bonusSilverPlus;
		
		[SerializeField]
		private GameObject bonusCopperPlus;
		
		[SerializeField]
		private GameObject bonusIronPlus;


		[SerializeField]
		ContinueCondition coinCondition;
		[SerializeField]
		private UnityEngine.UI.Text remainingContinueCount;
		string REMAINING_CONTINUE_COUNT = "REMAINING_CONTINUE_COUNT";
		
		public event System.Action OnClickContinueCallback;
		public event System.Action OnClickGiveUpCallback;
		
		public override void Initialize ()
		{
			base.Initialize();
			// This must stay paired with the removal in OnDestroy, or the user-data event keeps
			// calling into a destroyed popup.
			UserData.OnChangeOwnUser += OnChangeUser;
		}
		
		protected override void OnDestroy ()
		{
			UserData.OnChangeOwnUser -= OnChangeUser;
			base.OnDestroy ();
		}
		
		private void OnChangeUser()
		{
			if (coinCondition != null) coinCondition.UpdateCoin(UserData.OwnUser.coin);
		}
		
		
		/// <summary>UIWindowController.OpenModal内部で呼び出される</summary>
		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);
			// With null data only the base view update runs. Otherwise the data must hold a
			// "UserState" entry of type BattleUserState, because it is used right away.
			if (datas == null) return;
			
			BattleUserState userState = datas["UserState"] as BattleUserState;
			
			// For example, a DropRainbow of 150 shows 99 and turns on the plus marker, while 40
			// shows 40.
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
			
			if (userState.DropIron > DisplayBonusMax)
			{
				bonusIron.number = DisplayBonusMax;
				if (!bonusIronPlus.activeSelf)
				{
					bonusIronPlus.SetActive(true);
				}
			}
			else
			{
				bonusIron.number = userState.DropIron;
			}
			
			// A negative limit means unlimited continues: continuing is allowed and the remaining
			// count stays -1, which hides the label. With a limit of 3 and 1 continue used, 2
			// remain. With 3 used, continuing is disabled and the label is also hidden.
			var limitContinue = userState.Constant.Battle.continue_limit;
			var enableContinueMyself = false;
			int remainingContinueCountNum = -1;  //残回数
			if(limitContinue < 0)
			{
				enableContinueMyself = true;
			}
			else
			{
				if (limitContinue - userState.ContinueCount > 0)
				{
					enableContinueMyself = true;
					remainingContinueCountNum = limitContinue - userState.ContinueCount;
				}
			}
			
			if (this.coinCondition != null)
			{
				// The coin cost comes from the "battle_continue_coin" constant, with 0 passed as
				// the fallback.
				int requireCoins =  App.Data.Constant.GetIntValue("battle_continue_coin", 0);
				
				coinCondition.UpdateView(UserData.OwnUser.coin, requireCoins, enableContinueMyself);
			}
			
			if(remainingContinueCountNum<0)
			{
				this.remainingContinueCount.gameObject.SetActive(false);
			}
			else
			{
				this.remainingContinueCount.text = string.Format(Singleton<LocaleTextManager>.Instance.GetText(REMAINING_CONTINUE_COUNT),remainingContinueCountNum);
			}
			
			// The usable action goes to the smoke-test manager with 2f: continue when allowed,
			// otherwise give up.
			var onSimpleCallback = (enableContinueMyself) ? OnClickCoinButton : (System.Action)OnClickGiveUp;
			
			SmokeTestManager.GetInstance("SmokeTest").TrySimple(onSimpleCallback, 2f);
		}
		
		public void OnClickGiveUp()
		{
			if (OnClickGiveUpCallback != null)
			{
				OnClickGiveUpCallback();
			}
		}
		
		public void OnClickCoinButton()
		{
			if (this.OnClickContinueCallback != null)
			{
				OnClickContinueCallback();
			}
		}
		
		/// <summary>
		/// Clearing both events before the base hide keeps a later showing from calling handlers
		/// attached for this one.
		/// </summary>
		protected override void OnStartHide()
		{
			OnClickGiveUpCallback = null;
			OnClickContinueCallback = null;
			base.OnStartHide();
		}
	}
}
