namespace BattleScene.Logic
{
	/// <summary>
	/// インスタンスキャッシュ制御用インターフェイス
	/// </summary>
	public interface IBattleInstanceCacheRemover
	{
		// ターゲットかどうか
		bool IsTarget( string key );

		// 再利用可能な数を取得
		// 戻り値の数以上だとキャッシュ削除（-1で制限なし）
		int GetReusableCount( string key );
	}
}
