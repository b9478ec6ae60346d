using UI.Module.Rider.Common;

namespace UI.Module.Rider.Sell
{
	/// <summary>
	/// Status panel of the unit or item chosen on the sell screen.
	/// </summary>
	public class SellUnitStatusModule : RiderStatusMenuModule
	{
	}
}
