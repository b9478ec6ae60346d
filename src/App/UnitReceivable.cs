/*
 * Receivable for a unit reward, resolved through Data.Unit. It can be received while the user has
 * room for one more unit, but it can never be consumed.
 */
using System.Text.RegularExpressions;
using UI.Parts.Common.Icon;

namespace App
{
	public class UnitReceivable : BaseReceivable<long, Model.Unit>
	{
		public UnitReceivable(long id, int count)
		{
			this.idata = Data.Unit;
			this.id = id;
			this.count = count;
		}

		public override string GetTitle()
		{
			string name = this.GetName();
			// The title replaces each "#n" in the name with a space and leaves out the count,
			// unlike the base "name x count".
			return Regex.Replace(name, "#n", " ");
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
			// A new UserRider with only unit_id set is passed, so the icon shows the master unit.
			Model.UserRider model = new Model.UserRider();
			model.unit_id = this.GetMaster().id;
			icon.SetIcon(model);
		}

		public override int GetBoxRarity()
		{
			return 5;
		}

		public override bool CanReceive()
		{
			return UserData.OwnUser.CanAddUnit(1);
		}

		public override bool CanConsume()
		{
			UnityEngine.Debug.LogError("unit is cant consumable.");
			return false;
		}

		public override void Consume()
		{
			UnityEngine.Debug.LogError("unit is cant consumable.");
		}

		public override int GetUserCount()
		{
			// Counts the owned units that have this unit id.
			var list = UserData.Unit.GetListByUnitId(this.id);
			return list.Count;
		}
	}
}
