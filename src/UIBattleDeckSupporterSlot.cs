/*
 * Shows one supporter entry: Awake caches this object's image and the child "riderImage", and
 * SetImages replaces both sprites.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBattleDeckSupporterSlot : MonoBehaviour
{
	private Image imgBG;
	private Image imgRider;

	private void Awake()
	{
		imgBG = transform.GetComponent<Image>();
		imgRider = transform.Find("riderImage").GetComponent<Image>();
	}
	
	public void SetImages(Sprite bg, Sprite rider)
	{
		imgBG.overrideSprite = bg;
		imgRider.overrideSprite = rider;
	}
}
