using UI.Parts.Common.Icon;

namespace App
{
	/// <summary>
	/// Receivable of cash (justice points), held by the own user.
	/// </summary>
	public class CashReceivable : BaseReceivable<int, Model.ModelBase>
	{
		public CashReceivable(int id, int count)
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
			return Singleton<LocaleTextManager>.Instance.GetText("CASH");
		}

		public override string GetDescription()
		{
			return Singleton<LocaleTextManager>.Instance.GetText("CASH");
		}

		public override void SetIcon(IconBase icon)
		{
			icon.SetIcon(ItemIconNames.JusticePoint);
		}

		public override bool CanReceive()
		{
			return UserData.OwnUser.CanAddCash(this.count);
		}

		public override bool CanConsume()
		{
			return UserData.OwnUser.HasEnoughCash(this.ConsumeCount);
		}

		public override void Consume()
		{
			UserData.OwnUser.SubCash(this.ConsumeCount);
		}

		public override int GetUserCount()
		{
			return UserData.OwnUser.cash;
		}
	}
}
