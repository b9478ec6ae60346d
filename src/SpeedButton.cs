/*
 * A battle speed button that shows one of four modes (three speeds and auto mode) as a sprite and
 * dims itself when disabled. A click asks the battle header for the next mode and shows the mode
 * it returns.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using BattleScene.Logic;
using BattleScene.UI;

/// <summary>
/// 倍速ボタン
/// </summary>
public class SpeedButton : MonoBehaviour
{
	private GameSpeed gameSpeed;

	[SerializeField] Button button;
	[SerializeField] Image image;
	[SerializeField] List<Sprite> spriteSpeeds;
	[SerializeField] Image backImage;

	/// <summary>
	/// Mid-grey with full alpha, used for both background and button image while the button cannot
	/// be clicked.
	/// </summary>
	private static readonly Color disableColor = new Color(0.49803922f,0.49803922f,0.49803922f);
	private static readonly Color enableColor = Color.white;

	public enum GameSpeed
	{
		Normal,
		Middle,
		High,
		AutoMode
	}

	private void Awake()
	{
		SetSpeed(GameSpeed.Normal);
		SetImage();
	}

	/// <summary> 速度を変更 </summary>
	public void SetSpeed(GameSpeed speed)
	{
		gameSpeed = speed;
	}

	public void SetImage()
	{
		// The enum value is used as the sprite index, so spriteSpeeds must follow the enum's
		// order. A missing sprite leaves the current image unchanged.
		int index = (int)gameSpeed;
		if (index >= spriteSpeeds.Count)
			return;

		image.sprite = spriteSpeeds[index];
	}

	public void OnClick()
	{
		if (BattleUIManager.Instance.IsUIDisabled(BattleScene.UI.BattleUIManager.UISystemType.SPEED_CHANGE))
			return;

		BattleResourceManager.Instance.PlaySE (BattleResourceManager.SystemAndBattleCommonSEId.Yes);

		// The header returns its callback's result, or Normal when no callback is registered.
		GameSpeed speed = BattleUIManager.Instance.HeaderModule.OnClickSpeedButton();
		SetSpeed(speed);
		SetImage();
	}

	public void SetActive(bool isActive)
	{
		// Skips the work when the state has not changed; the header calls this every frame.
		if (button.interactable == isActive)
			return;

		button.interactable = isActive;
		if (isActive)
		{
			backImage.color = enableColor;
			button.image.color = enableColor;
		} else
		{
			backImage.color = disableColor;
			button.image.color = disableColor;
		}
	}
}
