namespace BattleScene.Logic
{
	/// <summary>
	/// 撃破報酬: what a defeated battle object gives, and to which side (tag 0 is the user side).
	/// </summary>
	public interface IBattleReward
	{
		int GetReceiverTag();
		int GetSummonPoint();
		int GetSpecialSkillPoint();
	}
}
