namespace App.Model.UnitUpdate
{
	/// <summary>
	/// 更新の種類
	/// </summary>
	public enum UpdateType
	{
		None,
		Enhance,
		Evolve,
	}
}
