/*
 * Wraps a housing item id and count as a receivable: name and description come from the master row
 * GetMaster returns, the icon from a name built from the id, and ownership from the user's housing
 * list. It can be received only while not owned.
 */
using UI.Parts.Common.Icon;

namespace App
{
	/// <summary>
	/// Receivable wrapper for a housing item; a housing item is owned once.
	/// </summary>
	public class HousingItemReceivable : BaseReceivable<int, Model.HousingItem>
	{
		public HousingItemReceivable(int id, int count)
		{
			this.idata = Data.HousingItem;
			this.id = id;
			this.count = count;
		}

		public override string GetName()
		{
			return this.GetMaster().name;
		}

		public override string GetDescription()
		{
			return this.GetMaster().description;
		}

		public override void SetIcon(IconBase icon)
		{
			// Example: id 12 gives the icon name housing_12.
			icon.SetIcon(string.Format("housing_{0}", this.id));
		}

		public override bool CanReceive()
		{
			return UserData.HousingItem.FindById(this.id) == null;
		}

		public override bool CanConsume()
		{
			UnityEngine.Debug.LogError("housing item is cant consumable.");
			return false;
		}

		public override void Consume()
		{
			UnityEngine.Debug.LogError("housing item is cant consumable.");
		}

		public override int GetUserCount()
		{
			// Ownership gives 1 or 0, whatever count was passed in.
			return UserData.HousingItem.FindById(this.id) != null ? 1 : 0;
		}
	}
}
