using UI.Parts.Common.Icon;

namespace App
{
	/// <summary>
	/// Receivable of AP (action points); AP may go over its maximum when received.
	/// </summary>
	public class ApReceivable : BaseReceivable<int, Model.ModelBase>
	{
		public ApReceivable(int id, int count)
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
			return Singleton<LocaleTextManager>.Instance.GetText("AP");
		}

		public override string GetDescription()
		{
			return Singleton<LocaleTextManager>.Instance.GetText("AP");
		}

		public override void SetIcon(IconBase icon)
		{
			icon.SetIcon("ap");
		}

		public override bool CanReceive()
		{
			return true;
		}

		public override bool CanConsume()
		{
			UnityEngine.Debug.LogError("ap is cant consumable.");
			return false;
		}

		public override void Consume()
		{
			UnityEngine.Debug.LogError("ap is cant consumable.");
		}

		public override int GetUserCount()
		{
			return UserData.OwnUser.ap;
		}
	}
}
