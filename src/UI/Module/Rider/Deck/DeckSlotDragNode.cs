/*
 * Declares a deck slot drag node adding nothing to DragNodeBase.
 */
namespace UI.Module.Rider.Deck
{
	using UI.Parts;
	using UI.Parts.DragNode;
	using UnityEngine;
	using UI.Module.Common;

	public class DeckSlotDragNode : DragNodeBase
	{
	}
}
