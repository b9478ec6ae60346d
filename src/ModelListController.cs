using System;
using App.Model;
using UnityEngine;
using UnityEngine.EventSystems;

	/// <summary>
	/// An general purpose model list controller.
	/// </summary>
public class ModelListController : ListController<ModelBase>, IEndDragHandler
{
	public Action<PointerEventData> onEndDrag;

	/// <summary>
	/// Forwards end-drag to an optional listener; nothing happens when none is set.
	/// </summary>
	public void OnEndDrag( PointerEventData eventData )
	{
		if (onEndDrag != null)
		{
			onEndDrag( eventData );
		}
	}
}
