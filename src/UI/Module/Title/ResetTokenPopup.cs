using UI.Module.Common.Popup;

namespace UI.Module.Title
{
	/// <summary>
	/// Asks whether to reset the account with the pending reset token. ResetTokenConfirm is true
	/// only when the player pressed the confirm button; declining or closing leaves it false.
	/// </summary>
	public class ResetTokenPopup : PopupBase
	{
		public bool ResetTokenConfirm { get; protected set; }

		protected override void OnStartShow()
		{
			this.ResetTokenConfirm = false;
			base.OnStartShow();
		}

		public void OnClickYes()
		{
			this.ResetTokenConfirm = true;
			this.OnClickClose();
		}

		public void OnClickNo()
		{
			this.ResetTokenConfirm = false;
			this.OnClickClose();
		}
	}
}
