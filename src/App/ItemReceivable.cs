/*
 * Wraps an item id and count as a receivable backed by the item master and the user's item list,
 * which decides whether the count fits, how many are held and whether ConsumeCount can be spent.
 */
using UI.Parts.Common.Icon;

namespace App
{
	/// <summary>
	/// Receivable wrapper for an item master entry.
	/// </summary>
	public class ItemReceivable : BaseReceivable<int, Model.Item>
	{
		public ItemReceivable(int id, int count)
		{
			this.idata = Data.Item;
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
			icon.SetIcon(this.GetMaster());
		}

		public override bool CanReceive()
		{
			return UserData.Item.CanAdd(this.id, this.count);
		}

		public override bool CanConsume()
		{
			Model.UserItem userItem;
			return UserData.Item.TryGetById(this.id, out userItem) && userItem.Has(this.ConsumeCount);
		}

		public override void Consume()
		{
			// Relies on CanConsume having found the user's item before this call.
			UserData.Item.FindById(this.id).Consume(this.ConsumeCount);
		}

		public override int GetUserCount()
		{
			return UserData.Item.GetCount(this.id);
		}
	}
}
