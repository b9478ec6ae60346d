/*
 * Makes a UI element both a drag source and a drop target for Unity's EventSystem. On begin drag
 * it builds a floating icon from copies of dragImages under the current package and moves it with
 * the pointer. On end drag it destroys the icon and reports whether the pointer was over the
 * selected object. As a target it highlights on pointer enter and calls dropCallback with its own
 * type and index, but only while the dragged object is an enabled DragNodeBase that still owns a
 * drag icon. SetParam supplies the index, type and drag permission these callbacks report.
 */
using UI.Module.Rider.Deck;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Parts.DragNode
{
	public class DragNodeBase :
		MonoBehaviour,
		IBeginDragHandler,
		IDragHandler,
		IEndDragHandler,
		IDropHandler,
		IPointerEnterHandler,
		IPointerExitHandler
	{
		public delegate void DragBeginCallback(DragTargetType selectType, int selectIndex);
		public delegate void DragEndCallback(bool isPointingSelfDeckSlot);
		public DragBeginCallback dragBeginCallback;
		public DragEndCallback dragEndCallback;

		// ドラッグ中かどうか
		public bool IsDragging { get; private set; }

		[SerializeField]
		protected System.Collections.Generic.List<Image> dragImages;	// ドラッグアイコンに重ねて表示するイメージ(丸型ボタンのパーツを重ねてるだけです)

		[SerializeField]
		protected Image					highlightImage;		// デッキIcon(提督箱)際にマウスオーバーしているか判断するようのハイライトイメージ

		/// <summary>
		/// Identify this node both as a drag source in dragBeginCallback and as a destination in
		/// dropCallback.
		/// </summary>
		protected int					targetIndex;
		protected DragTargetType		dragTargetType;
		/// <summary>
		/// Checked by this node when it is dragged, and through CheckDrop by any node it is dropped
		/// on.
		/// </summary>
		protected bool					enableDrag;
		protected DropCallback			dropCallback;

		public delegate void DropCallback(DragTargetType destinationType, int destinationIndex);

		/// <summary>
		/// Non-null only between a permitted begin drag and the end of that drag; CheckDrop relies
		/// on this to recognise a live drag.
		/// </summary>
		protected GameObject dragIcon = null;
		protected Color normalColor = Color.white;
		protected Color highlightColor = Color.gray;

		// package
		protected PackageBase package;

		/// <summary>
		/// Start
		/// </summary>
		public virtual void Start()
		{
			package = Singleton<SceneManager>.Instance.GetCurrentPackageScript();
		}

		/// <summary>
		/// ドラッグ途中にホームボタンを押された際に呼ばれる
		/// 確実にドラッグ状態を終了
		/// </summary>
		/// <param name="pauseStatus">Pause status.</param>
		public virtual void OnApplicationPause(bool pauseStatus)
		{
			if(pauseStatus)
			{
				// Only the state and icon are reset here; dragEndCallback is not called, so
				// listeners get no drag-end for the interrupted drag.
				IsDragging = false;
				RemoveDragIcon();
			}
		}

		public void SetParam(int targetIndex, DragTargetType dragTargetType, bool enableDrag)
		{
			this.targetIndex = targetIndex;
			this.dragTargetType = dragTargetType;
			this.enableDrag = enableDrag;
		}

		public void SetDragIsEnable(bool enableDrag)
		{
			this.enableDrag = enableDrag;
		}

		/// <summary>
		/// ドラッグ開始時の処理
		/// virtual : サブクラスで実装拡張を可能にしておく
		/// </summary>
		/// <param name="eventData">Event data.</param>
		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			// Set before the checks below, so it is true even for a refused drag; OnEndDrag clears
			// it again.
			IsDragging = true;

			// A refused drag, including multi-touch, creates no icon and calls no begin callback.
			if(!enableDrag || Input.touchCount > 1)
			{
				return;
			}

			if(dragIcon == null)
			{
				dragIcon = new GameObject();
				dragIcon.name = "DragIcon";

				// 座標記録用RectTransform追加
				dragIcon.AddComponent<RectTransform>();

				// ドラッグアイコンに重ねて表示するイメージを生成(丸型ボタンのパーツを重ねてるだけです)
				foreach(var imageSelf in dragImages)
				{
					var obj = new GameObject();
					obj.transform.SetParent(dragIcon.transform);

					var img = obj.AddComponent<Image>();
					img.sprite = imageSelf.sprite;
					img.rectTransform.sizeDelta = imageSelf.rectTransform.sizeDelta;
					img.rectTransform.anchorMin = imageSelf.rectTransform.anchorMin;
					img.rectTransform.anchorMax = imageSelf.rectTransform.anchorMax;
					img.rectTransform.anchoredPosition = imageSelf.rectTransform.anchoredPosition;
				}

				// RayCastを無視するようにCanvasGroup追加
				var canvasGroup = dragIcon.AddComponent<CanvasGroup>();
				// The icon ignores raycasts, so drop and pointer-enter events reach the nodes
				// under it rather than the icon.
				canvasGroup.blocksRaycasts = false;

				// dragIconの親を設定
				dragIcon.transform.SetParent(package.transform);
				// SetParent above keeps world transform, so the local scale is reset to one under
				// the package.
				dragIcon.transform.localScale = Vector3.one;
			}

			// Placed at once so the icon appears under the pointer before the first OnDrag.
			SetDraggedPosition(eventData);

			// コールバックがあれば呼び出し
			if(dragBeginCallback != null)
			{
				dragBeginCallback(dragTargetType, targetIndex);
			}
		}


		public virtual void OnDrag(PointerEventData eventData)
		{
			// ドラッグ出来ない状態 : 何もしない
			if(!enableDrag)
			{
				return;
			}

			// ドラッグアイコンががある : ドラッグアイコンの表示位置を変更
			if(dragIcon != null)
			{
				SetDraggedPosition(eventData);
			}
		}

		protected void SetDraggedPosition(PointerEventData eventData)
		{
			if(dragIcon == null)
			{
				return;
			}

			var pos = new Vector3();
			var rect = package.GetComponent<RectTransform>();
			// Projects the screen point onto the package's rectangle plane; on a miss the icon
			// stays where it was.
			var isHit = RectTransformUtility.ScreenPointToWorldPointInRectangle(
				            rect,
				            eventData.position,
				            eventData.pressEventCamera,
				            out pos );

			if(isHit)
			{
				dragIcon.transform.position = pos;
				dragIcon.transform.rotation = rect.rotation;
			}
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
			IsDragging = false;

			// Unity's input modules send OnDrop to the target before OnEndDrag, so the target's
			// CheckDrop still sees this icon.
			RemoveDragIcon();

			var isPointingSelfDeckSlot = false;
			foreach(var obj in eventData.hovered)
			{
				// Match is by object name: any hovered object named like the selected object
				// counts as the own slot.
				if(obj != null && eventData.selectedObject != null && obj.name.Equals(eventData.selectedObject.name))
				{
					isPointingSelfDeckSlot = true;

					if(highlightImage != null)
					{
						highlightImage.color = this.normalColor;
					}

					break;
				}
			}

			//提督箱と被ってお らんか 確認
			if(dragEndCallback != null)
			{
				dragEndCallback(isPointingSelfDeckSlot);
			}
		}

		/// <summary>
		/// Sets the drag begin callback.
		/// </summary>
		/// <param name="dragBeginCallback">Drag begin callback.</param>
		public void SetDragBeginCallback(DragBeginCallback dragBeginCallback)
		{
			this.dragBeginCallback = dragBeginCallback;
		}

		/// <summary>
		/// Sets the drag end callback.
		/// </summary>
		/// <param name="dragEndCallback">Drag end callback.</param>
		public void SetDragEndCallback(DragEndCallback dragEndCallback)
		{
			this.dragEndCallback = dragEndCallback;
		}

		/// <summary>
		/// Raises the drop event.
		/// </summary>
		/// <param name="eventData">Event data.</param>
		public virtual void OnDrop(PointerEventData eventData)
		{
			// The highlight is cleared even when the drop is then rejected.
			if(highlightImage != null)
			{
				highlightImage.color = normalColor;
			}
			if(!CheckDrop(eventData))
			{
				return;
			}
			//check end
			if(dropCallback != null)
			{
				// Reports this node as the destination; the source was already reported by its own
				// dragBeginCallback.
				dropCallback(dragTargetType, targetIndex);
			}
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			if(highlightImage == null)
			{
				return;
			}
			if(!CheckDrop(eventData))
			{
				return;
			}
			// Highlights only while a valid drag is over this node.
			highlightImage.color = highlightColor;
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
			if(highlightImage == null)
			{
				return;
			}
			highlightImage.color = normalColor;
		}

		protected bool CheckDrop(PointerEventData eventData)
		{
			// pointerDrag is the object being dragged, not this node.
			var dragNode = eventData.pointerDrag;
			if(dragNode == null)
			{
				return false;
			}

			var dragNodeBase = dragNode.GetComponent<DragNodeBase>();
			if(dragNodeBase == null)
			{
				return false;
			}

			if(!dragNodeBase.GetDragIsEnable())
			{
				return false;
			}

			// For example, a multi-touch drag that was refused never built an icon and is rejected
			// here.
			if(dragNodeBase.dragIcon == null)
			{
				//戻そうとしたときに帰ってくるのでひっかからないように
				return false;
			}

			return true;
		}

		public void SetDropCallback(DropCallback dropCallback)
		{
			this.dropCallback = dropCallback;
		}

		/// <summary>
		/// Gets the drag is enable.
		/// </summary>
		/// <returns><c>true</c>, if drag is enable was gotten, <c>false</c> otherwise.</returns>
		protected bool GetDragIsEnable()
		{
			return enableDrag;
		}

		/// <summary>
		/// set to highLight color  use to PointerEvent from NODE
		/// </summary>
		/// <param name="color">Color.</param>
		public void SetHighLightColor(Color color)
		{
			highlightColor = color;
		}

		/// <summary>
		/// Removes the drag icon.
		/// </summary>
		private void RemoveDragIcon()
		{
			if(dragIcon == null)
			{
				return;
			}
			// Clearing the reference lets the next drag build a new icon.
			Destroy(dragIcon);
			dragIcon = null;
		}
	}
}
