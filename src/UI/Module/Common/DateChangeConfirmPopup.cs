/*
 * Popup type with no members beyond what PopupBase provides.
 */
using UI.Module.Common.Popup;

namespace UI.Module.Common
{
    public class DateChangeConfirmPopup : PopupBase
    {
    }
}
