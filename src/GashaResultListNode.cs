/*
 * Shows one gacha result card: the fixed marker, the card image and an expiration emblem effect. A
 * sprite already on the result is used directly. Otherwise the rider's deck image is fetched in a
 * coroutine and set when it arrives.
 */
using UnityEngine;
using UnityEngine.UI;

public class GashaResultListNode : ListNode<App.Model.ModelBase> {
	#region Object Method
	[SerializeField]
	private Image mainImg;
	[SerializeField]
	private GameObject fixedObj;
	[SerializeField]
	private UI.Module.Common.ExpirationEmblemEffectController expirationEmblemEffectController;
	#endregion
	private Resource.CharacterDownloadService charaService = new Resource.CharacterDownloadService ();

	#region Override Method
	public override void OnAdd(App.Model.ModelBase model)
	{
		base.OnAdd(model);

		var result = model as App.Model.GashaResult;
		this.fixedObj.SetActive(result.is_fixed);
		if (result.sprite != null) {
			this.mainImg.sprite = result.sprite;
		}
		else {
			this.LoadImage (result.rider.resource_unit_id);
		}

		// The effect is initialized on every add and played only for riders with an expiration
		// emblem.
		this.expirationEmblemEffectController.Initialize();
		if (result.rider.HasExpirationEmblem())
		{
			this.expirationEmblemEffectController.Play();
		}
	}
	#endregion

	#region Mohdule Method
	private void LoadImage(long id) {
		StartCoroutine (this.charaService.GetDeckImage (id, (sp) => {
			// Skips the assignment if the node was destroyed during the download.
			if (this != null) {
				this.mainImg.sprite = sp;			
			}
		}, null, false));
	}
	#endregion
}
