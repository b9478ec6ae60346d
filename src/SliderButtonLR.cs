/*
 * Provides a slider with left and right step buttons and a whole-number readout. Init sets the
 * range and value, writes the floored value to the text, and attaches the caller's onValueChanged
 * listener. The caller's listener is expected to call OnSlide, which refreshes the text and
 * disables whichever step button sits at a range end. OnClickButton and GetTextNum parse that text
 * back into an int, so the text must always hold a number written here.
 */
using System;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SliderButtonLR : ModuleBase
{
	public const int ButtonDirL = 0;
	public const int ButtonDirR = 1;

	[SerializeField]
	private Slider slider;
	[SerializeField]
	private Button buttonL;
	[SerializeField]
	private Button buttonR;
	[SerializeField]
	private Text textNum;

	private bool bInteractible = false;

	/// <summary>
	/// Listeners are added on each call. The initial text uses the floored value, so 37.9 shows as
	/// 37.
	/// </summary>
	public void Init(float value, float maxValue, UnityAction<float> onSlide)
	{
		Initialize();
		slider.maxValue = maxValue;
		slider.value = value;
		textNum.text = Math.Floor(value).ToString();
		slider.onValueChanged.AddListener(onSlide);
		buttonL.onClick.AddListener(() => OnClickButton(ButtonDirL));
		buttonR.onClick.AddListener(() => OnClickButton(ButtonDirR));
	}

	public void OnSlide(float value)
	{
		textNum.text = Math.Floor(value).ToString();
		SetInteractableButton();
	}

	/// <summary>
	/// Steps from the displayed integer rather than from slider.value. Assigning slider.value
	/// raises onValueChanged, which runs the listener passed to Init.
	/// </summary>
	public void OnClickButton(int direction)
	{
		if (!slider.interactable)
		{
			return;
		}

		int newNum = int.Parse(textNum.text);
		if(direction == ButtonDirL)
		{
			if(newNum-- < (int)slider.minValue)
			{
				newNum = (int)slider.minValue;
			}
		}
		else
		{
			if(newNum++ > (int)slider.maxValue)
			{
				newNum = (int)slider.maxValue;
			}
		}
		slider.value = newNum;
	}

	public void SetInteractible(bool bInteractible)
	{
		slider.interactable = bInteractible;
	}

	/// <summary>
	/// A button is disabled only when the value matches that end of the range, using
	/// Mathf.Approximately.
	/// </summary>
	private void SetInteractableButton()
	{
		buttonL.interactable = Mathf.Approximately(slider.value, slider.minValue) ? false : true;
		buttonR.interactable = Mathf.Approximately(slider.value, slider.maxValue) ? false : true;
	}

	public float GetSliderMaxValue()
	{
		return slider.maxValue;
	}

	public float GetSliderValue()
	{
		return slider.value;
	}

	public void SetSliderValue(float value)
	{
		slider.value = value;
	}

	public int GetTextNum()
	{
		return int.Parse(textNum.text);
	}
}
