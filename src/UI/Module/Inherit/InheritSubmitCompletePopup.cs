/*
 * A popup with no behavior of its own beyond PopupBase.
 */
using UnityEngine;
using UnityEngine.UI;
using UI.Module.Common.Popup;
using App;

namespace UI.Module.Inherit
{
	public class InheritSubmitCompletePopup : PopupBase
	{
	}
}
