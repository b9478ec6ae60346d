/*
 * Base for Controller parts that refresh themselves from a UserRider.
 */
using App.Model;

namespace UI.Parts
{
	public abstract class AbstractRiderStatusOptionParts : Controller
	{
		public abstract void UpdateStatus(UserRider unit);
	}
}
