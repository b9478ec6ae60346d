using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Parts.Tutorial
{
	/// <summary>
	/// The highlighted area a tutorial step wants touched. WaitTap ends on a tap inside it;
	/// WaitSwipe ends on a drag from it in roughly the given direction.
	/// </summary>
	[RequireComponent(typeof(Image))]
	public class Focus : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IEndDragHandler
	{
		/// <summary>スワイプとみなす最小距離</summary>
		private const float SwipeMinDistance = 50f;
		/// <summary>方向の許容（内積）</summary>
		private const float SwipeMinDot = 0.7f;

		private Image image;
		private bool isTapped;
		private Vector2 swipeDir = Vector2.zero;
		private bool isSwiped;
		private Vector2 dragStart;

		public Image Image
		{
			get
			{
				if (image == null)
				{
					image = GetComponent<Image>();
				}
				return image;
			}
		}

		public IEnumerator WaitTap()
		{
			isTapped = false;
			while (!isTapped)
			{
				yield return null;
			}
		}

		public IEnumerator WaitSwipe(Vector2 dir)
		{
			swipeDir = dir.normalized;
			isSwiped = false;
			while (!isSwiped)
			{
				yield return null;
			}
			swipeDir = Vector2.zero;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			isTapped = true;
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			dragStart = eventData.position;
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			if (swipeDir == Vector2.zero)
			{
				return;
			}
			var delta = eventData.position - dragStart;
			if (delta.magnitude >= SwipeMinDistance && Vector2.Dot(delta.normalized, swipeDir) >= SwipeMinDot)
			{
				isSwiped = true;
			}
		}
	}
}
