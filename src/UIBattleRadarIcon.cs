using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One icon on the battle radar (an enemy, the front rider or a view-range edge). Its X is in
/// the radar's local pixels; Destroy gives the object back to the battle instance cache it came
/// from.
/// </summary>
public class UIBattleRadarIcon : MonoBehaviour
{
	[SerializeField]
	private Image image = null;

	private GameObject radar = null;

	public void Initialize(GameObject radar)
	{
		this.radar = radar;
		gameObject.SetActive(true);
		transform.localScale = Vector3.one;
	}

	public void SetIconImage(Sprite sprite)
	{
		if (image == null)
		{
			image = GetComponent<Image>();
		}
		if (image != null)
		{
			image.sprite = sprite;
		}
	}

	public void SetPosX(float posX)
	{
		var pos = transform.localPosition;
		transform.localPosition = new Vector3(posX, pos.y, pos.z);
	}

	public void SetVisible(bool visible)
	{
		if (image == null)
		{
			image = GetComponent<Image>();
		}
		if (image != null)
		{
			image.enabled = visible;
		}
	}

	/// <summary>
	/// Mirrors the icon horizontally.
	/// </summary>
	public void Flip()
	{
		var scale = transform.localScale;
		transform.localScale = new Vector3(-scale.x, scale.y, scale.z);
	}

	/// <summary>
	/// Draws the icon above the other icons of the radar.
	/// </summary>
	public void ToFront()
	{
		transform.SetAsLastSibling();
	}

	public void Destroy()
	{
		radar = null;
		BattleScene.Logic.BattleResourceManager.DestoryResource(gameObject);
	}
}
