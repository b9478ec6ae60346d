/*
 * Empty deck module type that adds no members to ModuleBase.
 */
namespace UI.Module.Rider.Deck
{
	public class ListDisplayPopupWindowModule : ModuleBase
	{

	}
}
