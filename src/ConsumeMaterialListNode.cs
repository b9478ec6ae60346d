/*
 * Shows one material to consume with its icon, the count it uses and the count held, and plays a
 * fade-and-grow highlight when clicked. OnClick disables the button and starts two iTween tweens
 * on the highlight rect. When the scale tween ends, iTween calls SelectAnimationCallback by name
 * on this object, which hides and resets the highlight and re-enables the button.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 消費する素材を選択するリストノード
/// </summary>
public class ConsumeMaterialListNode : ListNode<App.Model.UnitUpdate.ConsumeMaterial> {
	#region Private Member
	[SerializeField]
	protected UI.Parts.Common.Icon.IconContent icon;
	[SerializeField]
	private Text costNum;
	[SerializeField]
	private Text holdNum;
	[SerializeField]
	protected Button selectButton;
	[SerializeField]
	protected RectTransform selectAnimationRect;
	[SerializeField]
	protected Image selectAnimationImage;
	#endregion
	
	#region Public Method
	/// <summary>
	/// ノード追加時に呼ばれます。
	/// </summary>
	public override void OnAdd(App.Model.UnitUpdate.ConsumeMaterial data)
	{
		base.OnAdd(data);

		if (data.IsUnit) {
			icon.SetIconContent(data.userUnit);
		}
		else {
			icon.SetIconContent(data.masterItem);
		}
		costNum.enabled = true;
		costNum.text = data.useCount.ToString();
		holdNum.enabled = true;
		holdNum.text = data.count.ToString();
		// The held count turns red when the use count exceeds it, e.g. uses 3 with 2 held.
		holdNum.color = data.useCount <= data.count ? Color.white : Color.red;
		selectButton.enabled = true;
		// Hides the highlight so it shows only while the click animation runs.
		selectAnimationRect.gameObject.SetActive(false);
	}
	/// <summary>
	/// ノードがクリックされたときに呼ばれます。
	/// </summary>
	public override void OnClick()
	{
		base.OnClick();

		SelectIconAnimationRoutine();
	}
	#endregion

	#region Private Method
	private void SelectIconAnimationRoutine()
	{
		selectButton.enabled = false;
		selectAnimationRect.gameObject.SetActive(true);
		
		iTween.ColorTo(selectAnimationRect.gameObject, Color.clear, 0.5f);
		// The callback is looked up by this name string, so renaming SelectAnimationCallback stops
		// the reset and leaves the button disabled.
		iTween.ScaleTo(selectAnimationRect.gameObject, iTween.Hash("x", 1.5f, "y", 1.5f, "time", 0.5f, "isAnchors", true, "oncomplete", "SelectAnimationCallback", "oncompletetarget", gameObject));
	}
	/// <summary>
	/// Restores the scale and colour the tweens start from, so the next click plays the same
	/// animation.
	/// </summary>
	protected void SelectAnimationCallback()
	{
		selectAnimationRect.gameObject.SetActive(false);
		selectAnimationRect.localScale = Vector3.one;
		selectAnimationImage.color = Color.white;
		selectButton.enabled = true;
	}
	#endregion
}
