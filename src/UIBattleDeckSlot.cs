/*
 * Drives one battle deck slot: Awake caches its child images by name and adds drag listeners to
 * the object's EventTrigger, then the public setters swap sprites and gauge fills. A cooldown
 * coroutine disables the button and tints every image gray until the time passes. When the SP
 * gauge fills, the slot is raised 10 units once; a later drag lowers it and clears the flag. Awake
 * must run before any setter, since the cached references are unset until then.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

public class UIBattleDeckSlot : MonoBehaviour
{
	public int deckIndex;

	private Button btnDeckSlot;

	private Image imgRider;
	private Image imgBoost;
	private Image imgBoostBG;
	private Image imgHP;
	private Image imgSP;

	private Image imgSlot;
	private Image imgSlotBG;
	private Image imgProperty;
	private Image imgType;

	/// <summary>
	/// Awake overwrites all three entries from the children "Cost_0" to "Cost_2"; index 0 holds the
	/// ones digit, 1 the tens and 2 the hundreds.
	/// </summary>
	[SerializeField] private Image[] imgCosts = new Image[3];

	/// <summary>
	/// True while the slot sits raised after a full SP gauge; it stops repeated full updates from
	/// raising it again and lets a drag lower it exactly once.
	/// </summary>
	private bool bSPActivated = false;

	// Use this for initialization
	private void Awake()
	{
		btnDeckSlot = transform.GetComponent<Button>();

		imgRider = transform.Find("RiderImg").GetComponent<Image>();
		imgBoost = transform.Find("BattleXtext").GetComponent<Image>();
		imgHP = transform.Find("HpGauge").GetComponent<Image>();
		imgSP = transform.Find("SpGauge").GetComponent<Image>();
		for (int i = 0; i < 3; i++)
		{
			imgCosts[i] = transform.Find("Cost_" + i).GetComponent<Image>();
		}

		imgSlotBG = transform.Find("ChaSlotBG").GetComponent<Image>();
		imgSlot = transform.Find("ChaSlot").GetComponent<Image>();
		imgBoostBG = transform.Find("BattleXBG").GetComponent<Image>();
		imgProperty = transform.Find("Property").GetComponent<Image>();
		imgType = transform.Find("Type").GetComponent<Image>();

		// add event to deck (drag)
		EventTrigger trigger = GetComponent<EventTrigger>();

		// Entries are appended to the trigger's existing list, so listeners already set on the
		// EventTrigger stay in place.
		var beginDrag = new EventTrigger.Entry();
		beginDrag.eventID = EventTriggerType.BeginDrag;
		beginDrag.callback.AddListener(OnDeckBeginDrag);
		trigger.triggers.Add(beginDrag);

		var drag = new EventTrigger.Entry();
		drag.eventID = EventTriggerType.Drag;
		drag.callback.AddListener(OnDeckDrag);
		trigger.triggers.Add(drag);
	}

	/// <summary>
	/// Each image is made visible and given an override sprite, which is drawn instead of its base
	/// sprite.
	/// </summary>
	public void SetRiderImage(Sprite riderImg, Sprite slot, Sprite slotBG, Sprite property, Sprite type)
	{
		if (imgRider != null)
		{
			imgRider.gameObject.SetActive(true);
			imgRider.overrideSprite = riderImg;
		}
		if (imgSlot != null)
		{
			imgSlot.gameObject.SetActive(true);
			imgSlot.overrideSprite = slot;
		}
		if (imgSlotBG != null)
		{
			imgSlotBG.gameObject.SetActive(true);
			imgSlotBG.overrideSprite = slotBG;
		}
		imgProperty.gameObject.SetActive(true);
		imgProperty.overrideSprite = property;
		imgType.gameObject.SetActive(true);
		imgType.overrideSprite = type;
	}

	/// <summary>
	/// if you want to hide imgBoost, set this image with null.
	/// </summary>
	/// <param name="boost"></param>
	public void SetBoostImage(Sprite boost)
	{
		if (imgBoost == null)
		{
			return;
		}
		else if (boost == null)
		{
			imgBoost.gameObject.SetActive(false);
		}
		else
		{
			imgBoost.gameObject.SetActive(true);
			imgBoost.overrideSprite = boost;
		}
	}

	/// <summary>
	/// A null digit sprite hides that digit, so a cost of 7 passed as (seven, null, null) shows
	/// only the ones image.
	/// </summary>
	public void SetCost(Sprite ones, Sprite tens, Sprite hundreds)
	{
		if (imgCosts[0] == null || imgCosts[1] == null || imgCosts[2] == null)
		{
			return;
		}

		if (ones != null)
		{
			imgCosts[0].gameObject.SetActive(true);
			imgCosts[0].overrideSprite = ones;
		}
		else
		{
			imgCosts[0].gameObject.SetActive(false);
		}
		if (tens != null)
		{
			imgCosts[1].gameObject.SetActive(true);
			imgCosts[1].overrideSprite = tens;
		}
		else
		{
			imgCosts[1].gameObject.SetActive(false);
		}
		if (hundreds != null)
		{
			imgCosts[2].gameObject.SetActive(true);
			imgCosts[2].overrideSprite = hundreds;
		}
		else
		{
			imgCosts[2].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Overlapping calls each run their own timer, and whichever ends first makes the slot
	/// interactable again.
	/// </summary>
	public void SetCoolTime(float coolTime)
	{
		StartCoroutine(WaitForCoolTime(coolTime));
	}

	public void SetHPRate(float fRate)
	{
		// Image.fillAmount is clamped to 0..1, so 0.25 fills a quarter of the gauge and values
		// above 1 show it full.
		imgHP.fillAmount = fRate;
	}

	public void SetSPRate(float fRate)
	{
		imgSP.fillAmount = fRate;

		// Once the slot is raised, bSPActivated stays true until a drag, so further updates at 1.0
		// leave the position alone.
		if (1.0f <= fRate && false == bSPActivated)
		{
			OnSPGaugeFull();
		}
	}

	private void OnSPGaugeFull()
	{
		bSPActivated = true;

		// Raising 10 units against the anchor is undone by OnDeckDrag subtracting the same 10.
		Vector3 pos = GetComponent<RectTransform>().anchoredPosition3D;
		pos.y += 10;
		GetComponent<RectTransform>().anchoredPosition3D = pos;
	}

	private void OnDeckBeginDrag(BaseEventData data)
	{
	}

	private void OnDeckDrag(BaseEventData data)
	{
		// Only a raised slot is lowered, so dragging a slot whose gauge never filled leaves it
		// where it is.
		if (bSPActivated)
		{
			bSPActivated = false;

			Vector3 pos = GetComponent<RectTransform>().anchoredPosition3D;
			pos.y -= 10;
			GetComponent<RectTransform>().anchoredPosition3D = pos;
		}
	}

	#region Coroutine

	private IEnumerator WaitForCoolTime(float coolTime)
	{
		SetInteractiable(false);
		yield return new WaitForSeconds(coolTime);
		SetInteractiable(true);
	}
	
	private void SetInteractiable(bool bInteractable)
	{
		btnDeckSlot.interactable = bInteractable;

		// White leaves sprite colors unchanged because image color multiplies the sprite, while
		// gray darkens them.
		Color tempColor = bInteractable ? Color.white : Color.gray;
		imgRider.color = tempColor;
		imgBoost.color = tempColor;
		for (int i = 0; i < 3; i++)
		{
			imgCosts[i].color = tempColor;
		}

		imgBoostBG.color = tempColor;
		imgSlot.color = tempColor;
		imgSlotBG.color = tempColor;
		imgProperty.color = tempColor;
		imgType.color = tempColor;
	}
	#endregion
}
