using UI.Parts.Common.Icon;

namespace App
{
	/// <summary>
	/// Receivable of friend points, held by the own user.
	/// </summary>
	public class FriendPointReceivable : BaseReceivable<int, Model.ModelBase>
	{
		public FriendPointReceivable(int id, int count)
		{
			this.idata = null;
			this.id = id;
			this.count = count;
		}

		/// <summary>
		/// No master table stands behind this kind, so there is no master row.
		/// </summary>
		public override Model.ModelBase GetMaster()
		{
			return null;
		}

		public override string GetName()
		{
			return Singleton<LocaleTextManager>.Instance.GetText("FRIEND_POINT");
		}

		public override string GetDescription()
		{
			return Singleton<LocaleTextManager>.Instance.GetText("FRIEND_POINT");
		}

		public override void SetIcon(IconBase icon)
		{
			icon.SetIcon(ItemIconNames.FriendPoint);
		}

		public override bool CanReceive()
		{
			return UserData.OwnUser.CanAddFriendPoint(this.count);
		}

		public override bool CanConsume()
		{
			return UserData.OwnUser.HasFriendPoint(this.ConsumeCount);
		}

		public override void Consume()
		{
			UserData.OwnUser.SubFriendPoint(this.ConsumeCount);
		}

		public override int GetUserCount()
		{
			return UserData.OwnUser.friend_point;
		}
	}
}
