/*
 * A UI component that draws a deck support slot from the DeckSupportSlot it holds. Awake starts
 * with a Self slot and rider id 0 and draws it. SetData only stores the new slot, so UpdateView
 * must be called afterwards for the change to show.
 */
using UnityEngine;
using UnityEngine.UI;
using BattleUI;
using App;
using App.Model;

public class DeckSupportSlotImage : MonoBehaviour
{
	public enum SupportRiderType
	{
		Self,
		Other,
		Friend,
		Max
	}

	private DeckSupportSlot deckSupportSlot;
	
	[SerializeField]
	private Image imageBg;
	
	[SerializeField]
	private Sprite spriteBgSelf;
	
	[SerializeField]
	private Sprite spriteBgOther;
	
	[SerializeField]
	private Sprite spriteBgFriend;

	[SerializeField]
	private Image imageRider;

	private void Awake()
	{
		deckSupportSlot = new DeckSupportSlot(SupportRiderType.Self, 0);
		UpdateView();
	}
	
	public void SetImageBg()
	{
		// Only overrideSprite is changed, so the Image's own sprite stays; Max leaves the previous
		// override in place.
		switch (deckSupportSlot.supportType)
		{
		case SupportRiderType.Self:
			imageBg.overrideSprite = spriteBgSelf;
			break;
		case SupportRiderType.Other:
			imageBg.overrideSprite = spriteBgOther;
			break;
		case SupportRiderType.Friend:
			imageBg.overrideSprite = spriteBgFriend;
			break;
		default:
			break;
		}
	}
	
	public void SetImageRider()
	{
		
	}

	public void SetData(DeckSupportSlot deckSupportSlot)
	{
		this.deckSupportSlot = deckSupportSlot;
	}

	public void UpdateView()
	{
		SetImageBg();
		SetImageRider();
	}

	private void OnDestroy()
	{
		deckSupportSlot = null;
		imageBg = null;
		spriteBgSelf = null;
		spriteBgOther = null;
		spriteBgFriend = null;
		imageRider = null;
	}

}
