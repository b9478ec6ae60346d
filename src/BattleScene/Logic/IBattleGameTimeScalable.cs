namespace BattleScene.Logic
{
	/// <summary>
	/// 時間速度通知インターフェイス
	/// </summary>
	public interface IBattleGameTimeScalable
	{
		//GameSpeed変更通知
		void OnSpeedChanged( BattleGameTimeController.GameSpeedType type, float gameSpeedScale );
	}
}
