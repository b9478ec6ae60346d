/*
 * Confirmation popup for one emblem enhancement. UpdateView reads the EmblemEnhance stored under
 * Keys.EmblemEnhance, draws the level info, base, material and cash cost, and enables the button
 * only when CanEnhance is true. Pressing the button hides the popup and passes the same entry to
 * onEnhanceEmblem.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UI.Parts;
using App.Model;

using UI.Module.Common.Popup;

namespace UI.Module.Emblem
{
	public class EmblemEnhancePopup : PopupBase
	{
		public delegate void OnEnhanceEmblem(EmblemEnhance emblemEnhance);
		public OnEnhanceEmblem onEnhanceEmblem;
		
		[SerializeField]
		private EmblemConsumeCash consumeCashParts;
		
		[SerializeField]
		private EmblemEnhanceInfo enhanceInfoParts;
		
		[SerializeField]
		private EmblemEnhanceMat baseEnhanceEmblemParts;
		
		[SerializeField]
		private EmblemEnhanceMat matEnhanceEmblemParts;
		
		[SerializeField]
		private Button enhanceButton;
		[SerializeField]
		private Text enhanceButtonText;
		
		
		public enum Keys
		{
			EmblemEnhance
		}
		
		private EmblemEnhance emblemEnhance;
		
		public override void Initialize ()
		{
			base.Initialize ();
			// Cleared so that a press before any UpdateView is rejected by OnConfirmEnhance.
			emblemEnhance = null;
			
			// ボタン系
			enhanceButton.onClick.AddListener(OnConfirmEnhance);
		}
		
		public override void UpdateView (Hashtable datas)
		{
			// A missing or differently typed value leaves emblemEnhance null and keeps the
			// previous drawing.
			emblemEnhance = datas[Keys.EmblemEnhance] as EmblemEnhance;
			if (emblemEnhance == null)
			{
				Debug.LogError("enhance emblem is null.");
				return;
			}
			
			App.Model.Emblem emblem = emblemEnhance.baseUserEmblem.Emblem;
			
			enhanceInfoParts.Draw(emblemEnhance);
			baseEnhanceEmblemParts.Draw(emblem, emblemEnhance.baseUserEmblem);
			// matUserEmblem may be null; EmblemEnhanceMat then shows level 1 and its improper
			// marker.
			matEnhanceEmblemParts.Draw(emblem, emblemEnhance.matUserEmblem);
			
			consumeCashParts.Draw(emblemEnhance.GetCost());
			if (emblemEnhance.CanEnhance())
			{
				enhanceButton.interactable = true;
				enhanceButtonText.color = Color.white;
			}
			else
			{
				enhanceButton.interactable = false;
				enhanceButtonText.color = App.Colors.Disable;
			}
		}
		
		#region COMMON
		private void OnConfirmEnhance()
		{
			if (onEnhanceEmblem == null || emblemEnhance == null)
			{
				Debug.LogError("onCreateEmblem or emblemCreate is null.");
				return;
			}
			
			// Disabled before hiding so a second press cannot send the request twice; the next
			// UpdateView enables it again when CanEnhance holds.
			enhanceButton.interactable = false;
			Hide();
			
			onEnhanceEmblem(emblemEnhance);
		}
		#endregion
	}
}
