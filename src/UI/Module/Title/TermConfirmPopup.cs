using UI.Module.Common.Popup;

namespace UI.Module.Title
{
	/// <summary>
	/// Terms-of-use notice shown before first play. The terms page opens in the web view; closing
	/// the popup is taken as agreement by the title screen.
	/// </summary>
	public class TermConfirmPopup : PopupBase
	{
		private const string TermUrl = "webview/law/term";

		public void OnClickTerm()
		{
			Singleton<SceneManager>.Instance.ShowWebviewRelativeUrl(TermUrl);
		}

		public void OnClickAgree()
		{
			this.OnClickClose();
		}
	}
}
