/*
 * Wraps a BGM row from Data.Bgm as a receivable whose name, artist and icon come from the master,
 * and which the user holds at most once.
 */
using UI.Parts.Common.Icon;

namespace App
{
	/// <summary>
	/// Receivable wrapper for a BGM; a BGM is owned once.
	/// </summary>
	public class BgmReceivable : BaseReceivable<int, Model.Bgm>
	{
		public BgmReceivable(int id, int count)
		{
			this.idata = Data.Bgm;
			this.id = id;
			this.count = count;
		}

		public override string GetName()
		{
			return this.GetMaster().name;
		}

		public override string GetDescription()
		{
			return this.GetMaster().artist;
		}

		public override void SetIcon(IconBase icon)
		{
			icon.SetIcon(this.GetMaster());
		}

		/// <summary>
		/// Receiving is refused once UserData.Bgm holds this id, whatever count says, matching
		/// GetUserCount, which gives only 0 or 1.
		/// </summary>
		public override bool CanReceive()
		{
			return UserData.Bgm.FindById(this.id) == null;
		}

		public override bool CanConsume()
		{
			UnityEngine.Debug.LogError("bgm is cant consumable.");
			return false;
		}

		public override void Consume()
		{
			UnityEngine.Debug.LogError("bgm is cant consumable.");
		}

		public override int GetUserCount()
		{
			return UserData.Bgm.FindById(this.id) != null ? 1 : 0;
		}
	}
}
