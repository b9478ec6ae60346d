/*
 * Keeps a scroll list of evolution items for one base rider and one selected entry, which is set
 * by the list's onSelectNode. The evolution button is interactable only while an entry is
 * selected. UpdateList rebuilds the list and clears the selection, so the button is disabled again
 * after every rebuild.
 */
using System;
using System.Collections.Generic;
using App.Model;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Rider.SpecialSkillEvolution
{
	/// <summary>
	/// The evolution items usable on the chosen base. Tapping one selects it (OnClickIconCallback);
	/// the evolution button runs the selected one (OnClickEvolutionButtonCallback).
	/// </summary>
	public class SpecialSkillEvolutionMaterialMenuModule : ModuleBase
	{
		[SerializeField]
		private ScrollListController list = null;

		[SerializeField]
		private Button evolutionButton = null;

		public Action<App.Model.SpecialSkillEvolution> OnClickIconCallback { get; set; }

		public Action<App.Model.SpecialSkillEvolution> OnClickEvolutionButtonCallback { get; set; }

		private App.Model.SpecialSkillEvolution selected;

		public override void Initialize()
		{
			// Without this guard a second Initialize would add the click listener again, and one
			// press would then run the evolution callback twice.
			if (IsInitialize)
			{
				return;
			}
			base.Initialize();
			list.Initialize(new List<App.Model.SpecialSkillEvolution>());
			list.onSelectNode = OnSelectNode;
			evolutionButton.onClick.AddListener(OnClickEvolutionButton);
			UpdateButton();
		}

		/// <summary>
		/// ベースのレアリティで使えるアイテムを並べ直す（選択は解除）
		/// </summary>
		public void UpdateList(UserRider baseRider)
		{
			selected = null;
			var items = baseRider == null || baseRider.unit == null
				? new List<App.Model.SpecialSkillEvolution>()
				: App.Data.SpecialSkillEvolution.GetRarityItems(baseRider.unit.rarity);
			// Sorted ascending by sort_order: an item with sort_order 1 comes before one with 3,
			// since 1 - 3 is negative.
			items.Sort((a, b) => a.sort_order - b.sort_order);
			list.UpdateList(items);
			list.Refresh();
			UpdateButton();
		}

		private void OnSelectNode(int index, object data, ScrollListNode node)
		{
			selected = data as App.Model.SpecialSkillEvolution;
			if (OnClickIconCallback != null && selected != null)
			{
				OnClickIconCallback(selected);
			}
			UpdateButton();
		}

		private void OnClickEvolutionButton()
		{
			// With nothing selected a press does nothing, even if the button was left
			// interactable.
			if (selected != null && OnClickEvolutionButtonCallback != null)
			{
				OnClickEvolutionButtonCallback(selected);
			}
		}

		private void UpdateButton()
		{
			evolutionButton.interactable = selected != null;
		}
	}
}
