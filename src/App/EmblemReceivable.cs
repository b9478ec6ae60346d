/*
 * Wraps an emblem row from Data.Emblem as a receivable whose name and icon come from the master,
 * and of which the user may hold any number.
 */
using UI.Parts.Common.Icon;

namespace App
{
	/// <summary>
	/// Receivable wrapper for an emblem master entry; every emblem received is a new user emblem.
	/// </summary>
	public class EmblemReceivable : BaseReceivable<int, Model.Emblem>
	{
		public EmblemReceivable(int id, int count)
		{
			this.idata = Data.Emblem;
			this.id = id;
			this.count = count;
		}

		public override string GetName()
		{
			return this.GetMaster().name;
		}

		public override string GetDescription()
		{
			return this.GetMaster().name;
		}

		public override void SetIcon(IconBase icon)
		{
			icon.SetIcon(this.GetMaster());
		}

		public override bool CanReceive()
		{
			return true;
		}

		public override bool CanConsume()
		{
			UnityEngine.Debug.LogError("emblem is cant consumable.");
			return false;
		}

		public override void Consume()
		{
			UnityEngine.Debug.LogError("emblem is cant consumable.");
		}

		public override int GetUserCount()
		{
			// Counts the user emblems made from this master id, so two copies of one emblem give
			// 2.
			return UserData.Emblem.GetListForEmblemByEmblemId(this.id).Count;
		}
	}
}
