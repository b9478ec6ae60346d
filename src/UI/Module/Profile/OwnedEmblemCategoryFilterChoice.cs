/*
 * Selectable choice whose value is an emblem category, used by OwnedEmblemFilterPopup.
 */
namespace UI.Module.Profile
{
	using App.Model;
	using UI.Parts.Common;

	public class OwnedEmblemCategoryFilterChoice :
		Choice<Emblem.Category>
	{
		public OwnedEmblemCategoryFilterChoice()
		{ }
	}
}
