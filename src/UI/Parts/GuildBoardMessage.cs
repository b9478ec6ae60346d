/*
 * Draws one guild board entry: name, message, level and post date. Activity entries hide the
 * player icon and skip setting it. The date uses its default ToString format.
 */
using UnityEngine;
using UI.Parts.Common.Icon;
using UnityEngine.UI;
using App.Model;

namespace UI.Parts
{
	public class GuildBoardMessage : MonoBehaviour
	{
		[SerializeField]
		IconBase iconBase = null;

		[SerializeField]
		Text nameText = null;

		[SerializeField]
		Text messageText = null;

		[SerializeField]
		Text levelText = null;

		[SerializeField]
		Text postDateText = null;

		public void Draw (GuildBoard model)
		{
			// For activity entries, both the icon's visibility and the icon assignment follow
			// IsActivity().
			iconBase.gameObject.SetActive (!model.IsActivity ());

			if (!model.IsActivity ())
			{
				iconBase.SetIcon (model.icon_id);
			}

			nameText.text = model.nickname;
			messageText.text = model.message;
			postDateText.text = model.ins_date.ToString ();
			levelText.text = model.level.ToString ();
		}
	}
}
