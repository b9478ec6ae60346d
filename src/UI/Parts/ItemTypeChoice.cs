/*
 * Choice control bound to ItemCreateFilter keys for the filter popup.
 */
namespace UI.Parts {
	using App.Model;
	using UI.Parts.Common;

	public class ItemTypeChoice : Choice<ItemCreateFilter.Keys> {
		// nop
	}
}
