/*
 * Wraps a popup whose only added action is a public Close method that runs the standard close.
 */
namespace UI.Module.Common.Popup
{
	public class DummyPopup : PopupBase
	{
		public void Close()
		{
			OnClickClose();
		}
	}
}
