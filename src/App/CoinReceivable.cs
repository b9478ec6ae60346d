using UI.Parts.Common.Icon;

namespace App
{
	/// <summary>
	/// Receivable of coins (rush stones), held by the own user.
	/// </summary>
	public class CoinReceivable : BaseReceivable<int, Model.ModelBase>
	{
		public CoinReceivable(int id, int count)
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
			return Singleton<LocaleTextManager>.Instance.GetText("COIN");
		}

		public override string GetDescription()
		{
			return Singleton<LocaleTextManager>.Instance.GetText("COIN");
		}

		public override void SetIcon(IconBase icon)
		{
			icon.SetIcon(ItemIconNames.RushStone + "0");
		}

		public override bool CanReceive()
		{
			return UserData.OwnUser.CanAddCoin(this.count);
		}

		public override bool CanConsume()
		{
			return UserData.OwnUser.HasCoin(this.ConsumeCount);
		}

		public override void Consume()
		{
			UserData.OwnUser.SubCoin(this.ConsumeCount);
		}

		public override int GetUserCount()
		{
			return UserData.OwnUser.GetCoin();
		}
	}
}
