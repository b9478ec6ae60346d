using App.Model;
using UI.Module.Common.Popup;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.Module.Rider.SpecialSkillEvolution
{
	/// <summary>
	/// Shows a rider's special skill next to the evolution it would get. In Confirm mode the
	/// evolution button runs EvolutionButtonCallBack (cancel just closes); in Ok mode a single OK
	/// button does.
	/// </summary>
	public class SpecialSkillEvolutionConfirmPopup : PopupBase
	{
		public enum DialogMode
		{
			Confirm,
			Ok,
		}

		[SerializeField]
		private Text currentSkillText = null;

		[SerializeField]
		private Text evolutionSkillText = null;

		[SerializeField]
		private GameObject confirmButtons = null;

		[SerializeField]
		private GameObject okButton = null;

		public UnityAction EvolutionButtonCallBack { private get; set; }

		public DialogMode Mode { get; private set; }

		public void UpdateView(UserRider rider, DialogMode mode)
		{
			this.Mode = mode;
			confirmButtons.SetActive(mode == DialogMode.Confirm);
			okButton.SetActive(mode == DialogMode.Ok);
			if (rider == null)
			{
				currentSkillText.text = string.Empty;
				evolutionSkillText.text = string.Empty;
				return;
			}
			var current = rider.GetSpecialSkill();
			currentSkillText.text = current != null ? current.name : string.Empty;
			var evolution = rider.HasSpecialSkillEvolutionCandidate() ? rider.GetSpecialSkillEvolutionCandidate() : rider.GetSpecialSkillEvolution();
			evolutionSkillText.text = evolution != null ? evolution.name : string.Empty;
		}

		public void OnClickEvolutionButton()
		{
			this.OnClickClose();
			if (EvolutionButtonCallBack != null)
			{
				EvolutionButtonCallBack();
			}
		}

		public void OnClickCancelButton()
		{
			this.OnClickClose();
		}
	}
}
