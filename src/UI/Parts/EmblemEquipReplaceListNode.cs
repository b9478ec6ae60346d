/*
 * Draws a selectable row for an equipped emblem, identified by its owning rider's icon and level.
 * An emblem without an owner logs a warning and leaves the row as it was. The button, when
 * assigned, selects the node.
 */
using UI;
using UnityEngine;
using UnityEngine.UI;
using UI.Parts.Common.Icon;

namespace UI.Parts
{
	public class EmblemEquipReplaceListNode : ScrollSelectListNode
	{
		[SerializeField]
		private IconContent iconContent = null;
		[SerializeField]
		private GameObject unitLevelFrame = null;
		[SerializeField]
		private Text unitLevelText = null;
		[SerializeField]
		private Button button = null;

		private void Awake()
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
			if (!model.HasOwner())
			{
				Debug.LogWarning("Not has owner");
				return;
			}

			App.Model.UserRider owner = model.GetOwner();

			// Clears any previous icon content before the rider is set.
			iconContent.Init();
			iconContent.SetIconContent(owner);

			unitLevelText.text = owner.level.ToString();
		}
	}
}
