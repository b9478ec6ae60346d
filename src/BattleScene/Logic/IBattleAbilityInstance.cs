namespace BattleScene.Logic
{
	/// <summary>
	/// Ability instances form a singly linked list through SetNext and GetNext; Remove takes the
	/// node to unlink.
	/// </summary>
	public interface IBattleAbilityInstance
	{
		// 消費処理
		void Consume();

		// 元の能力を取得
		BattleAbility GetSrcAbility();

		// 次の能力ノードを設定
		void SetNext( IBattleAbilityInstance next );

		// ノード取得
		IBattleAbilityInstance GetNext();

		// 削除
		void Remove( IBattleAbilityInstance remove );

		// 合計値
		int TotalValue();

		// 優先度
		float TotalPriority();
	}
}
