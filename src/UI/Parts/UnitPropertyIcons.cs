/*
 * Shows a unit's attribute, battle style and extended battle style as sprites picked by index from
 * three spritesets, or hides all three when no unit is given. An enabled extended style image
 * hides the plain battle style image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Parts {

	public class UnitPropertyIcons : MonoBehaviour {
		[SerializeField]
		private Image attributeImage;
		[SerializeField]
		private ScriptableSpriteset attributeSpriteset;
		[SerializeField]
		private Image battleStyleImage;
		[SerializeField]
		private ScriptableSpriteset battleStyleSpriteset;
		[SerializeField]
		private Image battleStyleExImage;
		[SerializeField]
		private ScriptableSpriteset battleStyleExSpriteset;

		public void SetProperties (App.Model.Unit unit)
		{
			// A null unit hides all three images and loads nothing.
			if (unit == null) {
				attributeImage.enabled = false;
				battleStyleImage.enabled = false;
				battleStyleExImage.enabled = false;
				return;
			}

			SetProperties (unit.attribute, unit.battle_style, unit.battle_style_ex);
		}
		public void SetProperties (int attribute, int battleStyle, int battleStyleEx)
		{
			attributeSpriteset.LoadSpriteByIndex (attributeImage, attribute);
			battleStyleSpriteset.LoadSpriteByIndex (battleStyleImage, battleStyle);
			battleStyleExSpriteset.LoadSpriteByIndex (battleStyleExImage, battleStyleEx);

			// The extended image takes the battle style's place: whenever it is enabled after its
			// sprite load, the plain battle style image is hidden.
			if (battleStyleExImage.enabled) {
				battleStyleImage.enabled = false;
			}
		}
	}
}
