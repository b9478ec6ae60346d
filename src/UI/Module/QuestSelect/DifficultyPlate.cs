using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.QuestSelect
{
	/// <summary>
	/// One difficulty of a stage on the sortie window: its AP cost, a clear mark and an on/off
	/// highlight. Tapping it reports the plate through onSelect.
	/// </summary>
	public class DifficultyPlate : MonoBehaviour
	{
		[SerializeField]
		private Button button = null;

		[SerializeField]
		private Text apCostText = null;

		[SerializeField]
		private GameObject clearMark = null;

		[SerializeField]
		private GameObject selectedFrame = null;

		public Action<DifficultyPlate> onSelect;

		public App.Model.Battle battle { get; private set; }

		public bool IsOn { get; private set; }

		void Awake()
		{
			button.onClick.AddListener(OnClick);
		}

		public void Draw(App.Model.Battle battle)
		{
			this.battle = battle;
			apCostText.text = battle.ap_cost.ToString();
			if (clearMark != null)
			{
				clearMark.SetActive(battle.IsBattleClear());
			}
			Off();
		}

		public void On()
		{
			IsOn = true;
			if (selectedFrame != null)
			{
				selectedFrame.SetActive(true);
			}
		}

		public void Off()
		{
			IsOn = false;
			if (selectedFrame != null)
			{
				selectedFrame.SetActive(false);
			}
		}

		private void OnClick()
		{
			if (onSelect != null)
			{
				onSelect(this);
			}
		}
	}
}
