/*
 * Wraps a user icon id and count as a receivable, reading name and description from its master row
 * and passing the id straight to the icon. The user's icon list decides ownership: receivable only
 * while missing, count 1 or 0, never consumed.
 */
using UI.Parts.Common.Icon;

namespace App
{
	/// <summary>
	/// Receivable wrapper for a user icon; an icon is owned once.
	/// </summary>
	public class IconReceivable : BaseReceivable<int, Model.Icon>
	{
		public IconReceivable(int id, int count)
		{
			this.idata = Data.Icon;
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
			icon.SetIcon(this.id);
		}

		public override bool CanReceive()
		{
			return UserData.Icon.FindById(this.id) == null;
		}

		public override bool CanConsume()
		{
			UnityEngine.Debug.LogError("icon is cant consumable.");
			return false;
		}

		public override void Consume()
		{
			UnityEngine.Debug.LogError("icon is cant consumable.");
		}

		public override int GetUserCount()
		{
			return UserData.Icon.FindById(this.id) != null ? 1 : 0;
		}
	}
}
