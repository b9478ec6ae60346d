/*
 * Draws one candidate row in the emblem equip list. OnAdd stores the model, takes the Equip
 * context from the owning EmblemEquipListController and calls SetNode. A dummy entry shows only
 * the remove icon. The "new" icon stays visible until the controller marks the emblem as checked,
 * which OnClick does before the base click handling.
 */
using App.Model.UnitUpdate;
using UI.Parts.Common.Icon;
using UnityEngine;
using UnityEngine.UI;

public class EmblemEquipListNode : ListNode<EmblemEquip>
{
	[SerializeField]
	Button button;

	[SerializeField]
	IconContent iconContent;

	[SerializeField]
	Text levelText;

	[SerializeField]
	Text numText;

	[SerializeField]
	GameObject newIcon;

	[SerializeField]
	GameObject removeIcon;

	[SerializeField]
	GameObject num;

	[SerializeField]
	GameObject grayoutObj;

	protected App.Model.UnitUpdate.Equip equip;

	protected EmblemEquip ee;

	protected EmblemEquipListController List
	{
		get
		{
			// The node must belong to an EmblemEquipListController, or this cast throws.
			return (EmblemEquipListController)controller;
		}
	}

	public override void OnAdd(EmblemEquip model)
	{
		base.OnAdd(model);
		ee = model;
		// Equip must be set before SetNode, because the equippable count is read from it.
		this.equip = List.Equip;

		SetNode();
	}

	public void SetNode()
	{
		if (ee.IsDummy)
		{
			removeIcon.SetActive(true);
			newIcon.SetActive(false);
			num.SetActive(false);

			return;
		}

		iconContent.SetIconContent(ee.emblem);

		levelText.text = ee.level.ToString();
		// The count is capped at 99 and formatted with the localized EMBLEM_NUM format string.
		int count = Mathf.Min(equip.GetCountCanEquip(ee), 99);
		numText.text = count.ToString(Singleton<LocaleTextManager>.Instance.GetText("EMBLEM_NUM"));

		// At zero equippable the button is disabled and the grayout object is shown.
		button.interactable = count > 0;
		grayoutObj.SetActive(!button.interactable);

		newIcon.SetActive(!List.IsChecked(ee));
	}

	public override void OnClick()
	{
		// Marks the emblem as checked only while its new icon is showing; dummy entries are
		// skipped.
		if (!ee.IsDummy && newIcon.activeSelf)
		{
			List.Checked(ee);
		}
		base.OnClick();
	}
}
