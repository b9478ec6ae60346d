/*
 * Sets up the base-unit selector for an enhancement: hands the Enhance to the list controller,
 * runs base initialization, then preselects the current base unit if one is already chosen.
 * Tutorial mode turns off the filter, sort and cost controls.
 */
using System.Linq;
using UI.Module.Rider.Common;
using UnityEngine;
using UnityEngine.UI;
using App.Model.UnitUpdate.Enhance;
namespace UI.Module.Rider.Powerup
{
	public class EnhanceUnitSelectModule : UnitSelectModule
	{
		[SerializeField] protected Button filterButton;
		[SerializeField] protected Button SortButton;

		public void InitializeEnhance(Enhance enhance)
		{
			// The list must be a UnitEnhanceSelectListController for this cast to give a usable
			// value.
			var l = List as UnitEnhanceSelectListController;
			l.SetEnhance(enhance);
			base.Initialize();
			if (enhance.HasBase()) {
				// The base is found by unit id among the unit entries of the model list; item
				// entries are skipped.
				var bm = this.modelList.FirstOrDefault(m => m.IsUnit && m.unit.id == enhance.GetBaseUnitId());
				if(bm != null)
					List.UpdateSelect(bm);
			}
		}

		public override void InitTutorial(App.Model.UserRider target = null)
		{
			base.InitTutorial(target);
			this.DisableButtons();
		}

		public void DisableButtons()
		{
			filterButton.interactable = false;
			SortButton.interactable = false;
			unitCost.Disable();
		}
	}
}
