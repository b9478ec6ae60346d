using UI.Parts.Common.Icon;

namespace App
{
	/// <summary>
	/// Receivable of medals, held by the own user.
	/// </summary>
	public class MedalReceivable : BaseReceivable<int, Model.ModelBase>
	{
		public MedalReceivable(int id, int count)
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
			return Singleton<LocaleTextManager>.Instance.GetText("MEDAL");
		}

		public override string GetDescription()
		{
			return Singleton<LocaleTextManager>.Instance.GetText("MEDAL");
		}

		public override void SetIcon(IconBase icon)
		{
			icon.SetIcon(ItemIconNames.Medal);
		}

		public override bool CanReceive()
		{
			return UserData.OwnUser.CanAddMedal(this.count);
		}

		public override bool CanConsume()
		{
			return UserData.OwnUser.HasMedal(this.ConsumeCount);
		}

		public override void Consume()
		{
			UserData.OwnUser.SubMedal(this.ConsumeCount);
		}

		public override int GetUserCount()
		{
			return UserData.OwnUser.medal;
		}
	}
}
