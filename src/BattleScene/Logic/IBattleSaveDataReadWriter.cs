namespace BattleScene.Logic
{
	/// <summary>
	/// バトルセーブデータ読み書き用インターフェイス
	/// </summary>
	public interface IBattleSaveDataReadWriter
	{
		// 読み込み
		bool Read( BattleSaveData data );

		// 書き込み
		bool Write( BattleSaveData data );
	}
}
