using UI.Parts.Common.Icon;

namespace App
{
	/// <summary>
	/// Receivable of user exp; it only adds up.
	/// </summary>
	public class ExpReceivable : BaseReceivable<int, Model.ModelBase>
	{
		public ExpReceivable(int id, int count)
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
			return Singleton<LocaleTextManager>.Instance.GetText("EXP");
		}

		public override string GetDescription()
		{
			return Singleton<LocaleTextManager>.Instance.GetText("EXP");
		}

		public override void SetIcon(IconBase icon)
		{
			icon.SetIcon(ItemIconNames.Exp);
		}

		public override bool CanReceive()
		{
			return true;
		}

		public override bool CanConsume()
		{
			UnityEngine.Debug.LogError("exp is cant consumable.");
			return false;
		}

		public override void Consume()
		{
			UnityEngine.Debug.LogError("exp is cant consumable.");
		}

		public override int GetUserCount()
		{
			return UserData.OwnUser.exp;
		}
	}
}
