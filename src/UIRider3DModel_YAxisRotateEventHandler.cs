/*
 * Rotates a target object around Y while the pointer is dragged horizontally, clamping the yaw to
 * rotateYRange. SetOutputTarget must be called before any drag, because OnDrag writes to that
 * target. OnBeginDrag records the starting x so that the first step is measured from the press
 * point.
 */
using UnityEngine;
using UnityEngine.EventSystems;


/// <summary>
/// ライダー詳細の EventTrigger 付き Detail3dModel ドラッグで回転させる
/// ライダー育成 / 着せ替え 仕様書 Rev＝000 画面設計 № 48
/// </summary>
public class UIRider3DModel_YAxisRotateEventHandler
	: MonoBehaviour
	, IEventSystemHandler
	, IBeginDragHandler
	, IDragHandler
{
	private GameObject outputTarget;
	private float deltaX;
	private float prevX;

	public Vector2 rotateYRange;

	public UIRider3DModel_YAxisRotateEventHandler()
	{
		rotateYRange = new Vector2(105f, 180f);
	}

	public void SetOutputTarget(GameObject target)
	{
		outputTarget = target;
	}

	/// <summary>
	/// UGUI の IEventSystemHandler のコールバック
	/// ドラッグ時
	/// </summary>
	public void OnPointerDrag(BaseEventData eventData)
	{
		this.deltaX = (this.prevX - Input.mousePosition.x) / 2.0f;
		this.prevX = Input.mousePosition.x;

		Vector3 rotYaddValue = new Vector3(0f, this.deltaX, 0f);
		Vector3 currentAngle = outputTarget.transform.eulerAngles;

		outputTarget.transform.eulerAngles = new Vector3(
			rotYaddValue.x + currentAngle.x,
			Mathf.Clamp(rotYaddValue.y + currentAngle.y, this.rotateYRange.x, this.rotateYRange.y),
			rotYaddValue.z + currentAngle.z
			);
	}

	public void OnDrag(PointerEventData eventData)
	{
		// Example: prevX 300 and the mouse now at 260 give deltaX 20, so the yaw rises 20 degrees,
		// clamped into 105..180 by default.
		this.deltaX = (this.prevX - Input.mousePosition.x) / 2.0f;
		this.prevX = Input.mousePosition.x;
		Vector3 vector = new Vector3(0f, this.deltaX, 0f);
		Vector3 eulerAngles = this.outputTarget.transform.eulerAngles;
		this.outputTarget.transform.eulerAngles = new Vector3(vector.x + eulerAngles.x, Mathf.Clamp(vector.y + eulerAngles.y, this.rotateYRange.x, this.rotateYRange.y), vector.z + eulerAngles.z);
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		this.prevX = Input.mousePosition.x;
	}
}
