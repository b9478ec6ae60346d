/*
 * Shows the materials picked for an enhancement, their cash cost and whether the power-up button
 * can be used, and passes icon and button clicks on to callbacks set by the owner. Initialize must
 * run before UpdateList so that list node clicks reach OnClickListNode; UpdateList then rebuilds
 * the list, cost text and button state from one Enhance.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using App.Model.UnitUpdate.Enhance;
using App.Model.UnitUpdate;

namespace UI.Module.Rider.Common
{
	public class MaterialStockMenuModule : ModuleBase
	{
		[SerializeField] protected Text costText;
		[SerializeField] protected UnitMaterialListController list;
		[SerializeField] protected Button powerUpButton;
		[SerializeField] protected Text powerUpButtonText;

		public UnityAction OnClickIconCallback { get; set; }
		public UnityAction OnClickEnhanceButtonCallback { get; set; }

		public override void Initialize()
		{
			base.Initialize();
			this.list.Initialize();
			// The list reports a node id, but the id is dropped because the owner's callback takes
			// no arguments.
			list.onClickNode = OnClickListNode;
		}

		public void OnClickListNode(int id)
		{
			if (OnClickIconCallback != null) {
				OnClickIconCallback();
			}
		}

		public void OnClickEnhanceButton()
		{
			if (OnClickEnhanceButtonCallback != null) {
				OnClickEnhanceButtonCallback();
			}
		}

		public void UpdateList(Enhance enhance)
		{
			var units = enhance.GetUnitMaterials();
			// With fewer than 12 entries one dummy material is added, so 5 materials give 6 list
			// entries; at 12 or more nothing is added.
			if (units.Count < 12) {
				units.Add(UnitMaterial.CreateDummy());
			}
			list.CreateList(units);
			SetCost(enhance.CalcCash());
			// The button is enabled only when the enhance reports ready and the user can pay the
			// same cost shown in the cost text.
			if (enhance.IsReady() && UserData.OwnUser.HasEnoughCash(enhance.CalcCash())) {
				powerUpButton.interactable = true;
			}
			else {
				powerUpButton.interactable = false;
			}
			// Reads the interactable state set just above, so this line must stay after that
			// branch.
			powerUpButtonText.color = powerUpButton.interactable ? Color.white : App.Colors.Disable;
		}

		public void SetCost(int cost)
		{
			// costText may be left unassigned; the cost display is then skipped.
			if (costText != null) {
				Color color = UserData.OwnUser.HasEnoughCash(cost) ? Color.white : Color.red;
				this.costText.text = cost.ToString();
				this.costText.color = color;
			}
		}
	}
}
