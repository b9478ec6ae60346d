/*
 * Scroll list cell that casts its data to a Unit and passes it to its icon.
 */
using App.Model;
using UI.Parts.Common.Icon;
using UnityEngine;
using UnityEngine.UI;

public class SimpleUnitIconListNode
	: ScrollListNode
{
	[SerializeField]
	protected IconContent							icon;

	protected override void UpdateNodeInner(object data)
	{
		var unitModel = data as Unit;
		icon.SetIconContent(unitModel);
	}
}
