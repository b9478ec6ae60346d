/*
 * Confirm popup for a power-up. It shows the cost, the current cash and the cash left afterwards,
 * an optional warning, and an enhance button that runs a callback before closing.
 */
using UI.Module.Rider.Powerup;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Rider.Powerup
{
	public class UnitEnhanceConfirmPopup : global::UI.Module.Common.Popup.PopupBase
	{
		public UnityEngine.Events.UnityAction EnhanceButtonCallBack { private get; set; }

		public override void Initialize()
		{
			base.Initialize();
			this.noticeField.SetActive(false);
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		public void UpdateView(App.Model.UnitUpdate.Enhance.Enhance enhance)
		{
			this.consumeCash.text = string.Format("{0} {1}", Singleton<LocaleTextManager>.Instance.GetText("CONSUME_CASH"), enhance.CalcCash());
			this.currentCash.text = global::UserData.OwnUser.cash.ToString();
			// Remaining cash is the current cash minus CalcCash.
			this.enhancedCash.text = (global::UserData.OwnUser.cash - enhance.CalcCash()).ToString();
			string text = string.Empty;
			// The not-effective warning takes priority over the rare-material one. With neither,
			// the notice field is hidden.
			if (enhance.HasNotEffectiveItem())
			{
				text = Singleton<LocaleTextManager>.Instance.GetText("UNIT_ENHANCE_CONFIRM_POPUP_NOICE_UNEFFECTIVE");
			}
			else if (enhance.HasMaterialUnitRare())
			{
				text = Singleton<LocaleTextManager>.Instance.GetText("UNIT_ENHANCE_CONFIRM_POPUP_NOICE_RARE");
			}
			this.noticeText.text = text;
			this.noticeField.SetActive(!string.IsNullOrEmpty(text));
			this.enhanceButton.interactable = enhance.IsReady();
		}

		public void OnClickEnhanceButton()
		{
			// The callback runs before the popup closes.
			if (this.EnhanceButtonCallBack != null)
			{
				this.EnhanceButtonCallBack();
			}
			base.OnClickClose();
		}

		[SerializeField]
		protected Text consumeCash;

		[SerializeField]
		protected Text currentCash;

		[SerializeField]
		protected Text enhancedCash;

		[SerializeField]
		protected GameObject noticeField;

		[SerializeField]
		protected Text noticeText;

		[SerializeField]
		protected Button enhanceButton;

		protected App.Model.UnitUpdate.Enhance.Enhance enhance;
	}
}
