/*
 * Shows one unit update material slot: a dummy slot shows the add mark, a unit shows its icon and
 * level, and an item shows its icon. It plays the expiration emblem effect for units that have
 * one. It sets the button and sound trigger state from the controller's CanClickNode.
 */
using UnityEngine;
using UnityEngine.UI;
using App.Model.UnitUpdate;
using UI.Parts.Common.Icon;

public class UnitMaterialListNode : ListNode<UnitMaterial>
{
	[SerializeField]
	protected IconContent icon; // アイコンの表示を制御

	[SerializeField]
	protected GameObject levelView;

	[SerializeField]
	protected Text levelText;

	[SerializeField]
	protected Button button;

	[SerializeField]
	protected PlaySETrigger seTrigger;

	[SerializeField]
	private UI.Module.Common.ExpirationEmblemEffectController expirationEmblemEffectController;

	public override void OnAdd(UnitMaterial data)
	{
		base.OnAdd(data);

		// The level view is shown for unit materials only.
		levelView.SetActive(data.IsUnit);

		// アイコンの表示
		if (data.IsDummy) {
			icon.SetAddMark(true);
		}
		else if (data.IsUnit) {
			icon.SetIconContent(data.unit);
			levelText.text = data.unit.level.ToString();
		} else if (data.IsItem) {
			icon.SetIconContent(data.item.Item);
		}

		// The effect controller is optional; a node without one skips this step.
		if (this.expirationEmblemEffectController != null)
		{
			this.expirationEmblemEffectController.Initialize();
			if (data.IsUnit && data.unit.HasExpirationEmblem())
			{
				this.expirationEmblemEffectController.Play();
			}
		}

		// ダミーボタンの制御
		if(controller != null) {
			SetButtonActive(controller.CanClickNode);
		}
	}

	/// <summary>
	/// Either component may be unassigned; only the assigned ones are toggled.
	/// </summary>
	public void SetButtonActive(bool isActive) {
		if(button != null) {
			button.interactable = isActive;
		}
		
		if (seTrigger != null) {
			seTrigger.enabled = isActive;
		}
	}
}
