namespace App.Core
{
	/// <summary>
	/// アプリケーション設定レベル
	/// </summary>
	public enum ConfigLevel
	{
		/// <summary>
		/// Production is 0, so an unset value means Production.
		/// </summary>
		Production,		// 本番環境
		Staging,		// Staging
		StagingProRs,	// StagingProRs
		Develop,		// 開発版
		Feature,		// 機能検証
		Review,			// 審査
		ReviewProRs,	// ReviewProRs
		Local,			// ローカル
	}
}
