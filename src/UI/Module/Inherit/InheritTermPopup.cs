/*
 * Shows the localized data-inheritance terms text, set once in Start. InheritConfirmPopup extends
 * it.
 */
using UnityEngine;
using UnityEngine.UI;
using App;
using UI.Module.Common.Popup;

namespace UI.Module.Inherit
{
	public class InheritTermPopup : PopupBase
    {
		[SerializeField]
		private Text termTextLabel;

		void Start()
		{
			this.termTextLabel.text = Singleton<LocaleTextManager>.Instance.GetText("DATA_INHERIT_CONFIRM");
		}
	}
}
