/*
 * Keeps a slider gauge positioned over a world-space point and filled from a value source. SetData
 * stores the target and the value source, converts the target's display position into the battle
 * UI's canvas space using the UI camera, and sets the slider's range and value. Update repeats the
 * placement and the value copy every frame. It does nothing until both the target and the value
 * source have been set.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBattleGauge : MonoBehaviour
{
	public interface IUIBattleGaugeAttribute
	{
		int GetMaxValue();
		int GetCurrentValue();
	}

	public interface IUIBattleGaugeTarget
	{
		Vector3 GetGaugeDisplayPos();
	}

	[SerializeField]
	private Slider slider = null;

	private RectTransform myRectTrans = null;
	private RectTransform parentTrans = null;
	private Camera canvasCamera = null;

	private IUIBattleGaugeTarget target = null;
	private IUIBattleGaugeAttribute attr = null;

	protected bool IsInitialized
	{
		// SetData sets both fields at once, so this becomes true on the first SetData call with
		// non-null arguments.
		get { return this.target != null && this.attr != null; }
	}

	public virtual void SetData(IUIBattleGaugeTarget target, IUIBattleGaugeAttribute attr)
	{
		this.target = target;
		this.attr = attr;
		parentTrans = BattleScene.UI.BattleUIManager.Instance.BattlePackageObj.transform as RectTransform;
		canvasCamera = SceneManager.Instance.UiCamera;
		
		// 目標に表示場所に置く
		Vector2 uiPos = BattleScene.UI.BattleUIUtilitity.WorldToCanvasPos(
				this.target.GetGaugeDisplayPos(), parentTrans, canvasCamera);

		myRectTrans = gameObject.GetComponent<RectTransform>();
		myRectTrans.localPosition = new Vector2(uiPos.x, uiPos.y);

		// The range runs from 0 to the source's maximum. Update keeps refreshing the maximum
		// because it can change during play.
		this.slider.maxValue = this.attr.GetMaxValue();
		this.slider.minValue = 0;
		this.slider.value = this.attr.GetCurrentValue();
	}

	protected virtual void Update()
	{
		if (!IsInitialized)
		{
			return;
		}

		// 座標更新
		Vector2 uiPos = BattleScene.UI.BattleUIUtilitity.WorldToCanvasPos(
				target.GetGaugeDisplayPos(), parentTrans, canvasCamera);
		myRectTrans.localPosition = new Vector2(uiPos.x, uiPos.y);

		// 最大値はゲーム中に変わるため、毎フレームで値を更新する
		slider.maxValue = attr.GetMaxValue();
		slider.value = attr.GetCurrentValue();
	}

	protected virtual void OnDestroy()
	{
		this.slider = null;
		this.myRectTrans = null;
		this.parentTrans = null;
		this.canvasCamera = null;
		this.target = null;
		this.attr = null;
	}
}
