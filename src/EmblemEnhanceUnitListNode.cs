/*
 * Draws a selectable row for an owned emblem. An emblem with an owner shows the owning unit's icon
 * and level in the unit frame. An emblem without one shows its own icon and next level in the
 * level frame.
 */
using UI.Parts.Common.Icon;
using UnityEngine;
using UnityEngine.UI;

public class EmblemEnhanceUnitListNode : ScrollSelectListNode
{
	[SerializeField]
	IconContent iconContent;

	[SerializeField]
	GameObject levelFrame;

	[SerializeField]
	GameObject unitLevelFrame;

	[SerializeField]
	Text levelText;

	[SerializeField]
	Text unitLevelText;

	[SerializeField]
	Button button;

	void Awake()
	{
		if (button != null)
		{
			button.onClick.AddListener(SelectNode);
		}
	}

	protected override void UpdateNodeInner(object data)
	{
		base.UpdateNodeInner(data);

		App.Model.UserEmblem model = data as App.Model.UserEmblem;

		levelFrame.SetActive(!model.HasOwner());
		unitLevelFrame.SetActive(model.HasOwner());

		// Resets the icon before either kind of content is set on it.
		iconContent.Init();
		if (model.HasOwner())
		{
			var owner = UserData.Unit.FindById((int)model.rider_id);
			iconContent.SetIconContent(owner);

			unitLevelText.text = owner.level.ToString();
		}
		else
		{
			iconContent.SetIconContent(model.Emblem);

			// The next level is shown, so level 2 displays 3.
			levelText.text = (model.level + 1).ToString();
		}
	}
}
