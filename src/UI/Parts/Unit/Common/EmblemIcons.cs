/*
 * Fills a fixed list of emblem icons from per-slot emblems and slot categories, and tracks a
 * single selected icon. Awake wires each icon's click to OnClickEmblemIcon. UpdateView requires
 * the icon, slot and emblem counts to be equal, and a selection change fires
 * OnClickEmblemIconCallback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using App.Model;

namespace UI.Parts.Unit.Common {
	
	public class EmblemIcons : MonoBehaviour {
		[SerializeField]
		protected List<EmblemIcon> icons;
		[SerializeField]
		protected bool isSelectable;

		public UnityAction OnClickEmblemIconCallback { get; set; }

		protected EmblemIcon selectedIcon = null;

		private void Awake ()
		{
			if (icons == null || icons.Count == 0) {
				return;
			}

			int index = 1;
			foreach (EmblemIcon icon in icons) {
				icon.OnClickIconCallback = OnClickEmblemIcon;
				// Icons get 1-based indexes here, while GetIconByIndex takes a 0-based list
				// position.
				icon.Initialize (index, isSelectable);
				++index;
			}
		}

		public void UpdateView (UserRider unit)
		{
			UpdateView (unit.GetEmblems (), unit.unit.GetEmblemSlotCategories ());
		}

		public void UpdateView (App.Model.UnitUpdate.Equip equip)
		{
			UpdateView (equip.GetTmpEmblemList (), equip.GetBase().unit.GetEmblemSlotCategories ());
		}

		public void UpdateView (List<UserEmblem> emblems, List<Emblem.Category> slotCategories)
		{
			if (icons == null || icons.Count == 0) {
				return;
			}

			// Any count mismatch logs a warning and leaves every icon unchanged; for example, 4
			// icons, 4 slots and 3 emblems update nothing.
			if (icons.Count != slotCategories.Count
				|| slotCategories.Count != emblems.Count) {
				Debug.LogWarningFormat ("list num mismatch! icons num = {0} slot num = {1} emblems num = {2}", icons.Count, slotCategories.Count, emblems.Count);
				return;
			}
				
			for (int i = 0; i < slotCategories.Count; i++) {
				// A None category disables the slot, whatever emblem sits at that index.
				if (slotCategories [i] == Emblem.Category.None) {
					icons [i].SetDisable ();
					continue;
				}

				// A null emblem in an enabled slot shows that slot's category as empty.
				if (emblems [i] != null) {
					icons [i].SetEmblem (emblems [i]);
				} else {
					icons [i].SetEmpty (slotCategories [i]);
				}
			}
		}

		/// <summary>
		/// 繧｢繧､繧ｳ繝ｳ縺檎｢ｺ螳壭＠縺溘→縺阪↓遶九▽蜃ｦ逅・
		/// emblemIcon縺・・蜃ｺ縺丈ｸ翫′縺｣縺ｦ縺上ｋ
		/// </summary>
		/// <param name="icon">Icon.</param>
		public void OnClickEmblemIcon (EmblemIcon icon)
		{
			// Clicking the selected icon again does nothing and does not fire the callback.
			if (selectedIcon == icon) {
				return;
			}

			// Deselects the previous icon first, so at most one icon is marked selected.
			Release ();
			selectedIcon = icon;
			selectedIcon.SetSelected (true);

			if (OnClickEmblemIconCallback != null) {
				OnClickEmblemIconCallback ();
			}
		}

		/// <summary>
		/// 驕ｸ謚樔ｸｭ縺ｮ陦ｨ遉ｺ繧貞､ｱ縺・＾esource縺ｯ隗｣謾ｾ縺励↑縺
		/// </summary>
		public void Release ()
		{
			if (selectedIcon != null) {
				selectedIcon.SetSelected (false);
				selectedIcon = null;
			}
		}

		/// <summary>
		/// 驕ｸ謚樔ｸｭ縺ｮ繧｢繧､繧ｳ繝ｳ縺後≠繧九°縺ｩ縺・°縲・
		/// </summary>
		/// <returns><c>true</c>, if selected was ised, <c>false</c> otherwise.</returns>
		public bool IsSelected ()
		{
			return (selectedIcon != null);
		}

		public EmblemIcon GetSelectedIcon ()
		{
			if (IsSelected () == false) {
				return null;
			}
			return selectedIcon;
		}

		public EmblemIcon GetIconByIndex (int iconIndex)
		{
			// Out-of-range positions, including negative ones, return null instead of throwing.
			if (iconIndex < 0 || iconIndex >= icons.Count) {
				return null;
			}
			return icons [iconIndex];
		}
	}
}
