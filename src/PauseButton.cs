/*
 * Forwards pause-button clicks to OnPauseClick subscribers unless the battle UI manager reports
 * the PAUSE system disabled. It also switches the button between interactable with a white image
 * and non-interactable with the disableColor tint.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseButton : MonoBehaviour
{
	[SerializeField]
	private Button button;

	public event System.Action OnPauseClick;

	private void Awake()
	{
		SetPause(false);
	}

	public void SetPause(bool bPause)
	{
	}

	public void OnClick()
	{
		// The check runs on every click, so disabling PAUSE blocks the event even while the button
		// is still interactable.
		if(Singleton<BattleScene.UI.BattleUIManager>.Instance.IsUIDisabled(BattleScene.UI.BattleUIManager.UISystemType.PAUSE))
		{
			return;
		}

		if(OnPauseClick != null)
		{
			OnPauseClick.Invoke();
		}
	}

	private static readonly Color disableColor = new Color(0.49803922f, 0.49803922f, 0.49803922f);
	private static readonly Color enableColor = Color.white;

	public void SetActive(bool isActive)
	{
		//ボタンが有効状態か無効状態かが一致する場合は何もしない. 
		if (button.interactable == isActive) { return; }

		button.interactable = isActive;

		// 現在の描画を切り替える.
		if (isActive)
		{
			button.image.color = enableColor;
		}
		else
		{
			button.image.color = disableColor;
		}
	}
}
