/*
 * A terms popup that records confirmation: OnClick sets InheritConfirm to true and closes, while
 * any other close leaves it false.
 */
using UnityEngine;
using UI.Module.Common.Popup;
using App;

namespace UI.Module.Inherit
{
	public class InheritConfirmPopup : InheritTermPopup
    {
		public bool InheritConfirm { get; protected set; }
        
		public void OnClick()
		{
			this.InheritConfirm = true;
			this.OnClickClose();
		}
	}
}
