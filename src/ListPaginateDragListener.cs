/*
 * Reports a page change when a drag on the ScrollRect ends pulled past either end. On end drag it
 * reads the normalized position along the scroll axis. Outside 0 to 1, it calls onPaging with the
 * direction and perPage.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


[RequireComponent(typeof(ScrollRect))]
public class ListPaginateDragListener : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
	protected const float DragThresholdSec = 0f;
	protected const float PullBuffer = 0f;

	public Action<bool, int> onPaging;

	protected ScrollRect scrollRect;
	protected float dragStartTime;

	[SerializeField]
	protected int perPage = 18;

	private void Awake()
	{
		scrollRect = GetComponent<ScrollRect>();
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		dragStartTime = Time.time;
	}

	public void OnEndDrag(PointerEventData data)
	{
		var position = scrollRect.horizontal ? scrollRect.horizontalNormalizedPosition : scrollRect.verticalNormalizedPosition;
		// Inside 0..1 the drag stayed within the content; both constants are 0, so any overscroll
		// counts and any drag length passes.
		if (-PullBuffer <= position && position <= (1f + PullBuffer)) { return; }

		var dragTimeSec = Time.time - dragStartTime;
		if (dragTimeSec < DragThresholdSec) { return; }

		if (onPaging != null) {
			// A position above 1 gives isNext true, below 0 false.
			bool isNext = position > 0f;
			onPaging.Invoke(isNext, perPage);
		}
	}
}
