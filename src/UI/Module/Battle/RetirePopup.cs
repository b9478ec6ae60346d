/*
 * Shows the retire confirmation popup with capped drop counts and reports the choice through
 * OnClickRetire. OK sends true with the yes sound, and close sends false with the no sound.
 * UpdateView needs a "UserState" entry and also hands the OK handler to the smoke-test manager
 * with 2f.
 */
namespace UI.Module.Battle
{
	using Common.Popup;
	using BattleScene.Logic;
	using UnityEngine;
	using System.Collections;
	using SmokeTest;
	
	public class RetirePopup : PopupBase
	{
		/// <summary>
		/// Counts above 99 show as 99 with the plus marker switched on. Markers are only switched
		/// on here.
		/// </summary>
		private const int DisplayBonusMax = 99;
		
		[SerializeField]
		private BattlePackage battlePackage;
		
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
		
		public event System.Action<bool> OnClickRetire;
		
		public override void UpdateView (Hashtable datas)
		{
			base.UpdateView(datas);
			if (datas == null) return;
			
			BattleUserState userState = datas["UserState"] as BattleUserState;
			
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
			
			// As in the pause popup, the Iron count goes to the bonusNone field.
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

			SmokeTestManager.GetInstance("SmokeTest").TrySimple(OnClickOK, 2f);
		}
		
		public void OnClickOK()
		{
			// The sound plays only when a handler is subscribed.
			if (OnClickRetire != null)
			{
				Singleton<BattleScene.Logic.BattleResourceManager>.Instance.PlaySE(BattleScene.Logic.BattleResourceManager.SystemAndBattleCommonSEId.Yes);
				OnClickRetire(true);
			}
		}
		
		/// <summary>
		/// Replaces the base close handling with a decline: OnClickRetire(false) with the no sound.
		/// </summary>
		public override void OnClickClose ()
		{
			if (OnClickRetire != null)
			{
				Singleton<BattleScene.Logic.BattleResourceManager>.Instance.PlaySE(BattleScene.Logic.BattleResourceManager.SystemAndBattleCommonSEId.No);
				OnClickRetire(false);
			}
		}
		
		protected override void OnStartHide()
		{
			// Dropping subscribers when hiding starts keeps a later showing from calling handlers
			// attached for this one.
			OnClickRetire = null;
			base.OnStartHide();
		}
	}
}
