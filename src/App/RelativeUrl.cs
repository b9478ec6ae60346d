/*
 * Server-relative URL paths for web views; Close and CloseNotUser start with a slash, the others
 * do not.
 */
namespace App
{
	/// <summary>
	/// サーバー相対URL一覧
	/// </summary>
	public struct RelativeUrl
	{
		public const string Tokusho						    = "webview/law/tokusho";
		public const string Shikin						    = "webview/law/shikin";
		public const string TermBbs						    = "webview/law/termsbbs";
		public const string Lineup						    = "webview/gasha/lineup";
		public const string News						    = "webview/news/index";
		/// <summary>
		/// A composite format string whose {0} takes the news id, so string.Format with 12 gives
		/// webview/news/detail?id=12&amp;is_direct=1.
		/// </summary>
		public const string ImportantNews					= "webview/news/detail?id={0}&is_direct=1";
		public const string Help						        = "webview/help/index";

		// マイページ
		public const string FeatureIndex = "webview/feature/index";
		/// <summary>
		/// The feature paths share the webview/feature/ prefix; FeatureReward maps to the segment
		/// rewardStep, not reward.
		/// </summary>
		public const string FeatureManual = "webview/feature/manual";
		public const string FeatureRanking = "webview/feature/ranking";
		public const string FeatureReward = "webview/feature/rewardStep";

		// ギルドランキング
		public const string GuildRanking					= "webview/guild/dailyranking";

		// 図鑑
		public const string UnitDetail                        = "webview/gasha/unitdetail?unit_id={0}&is_direct=1";

		// サーバーメンテナンスWebView終了
		public const string Close 							= "/webview/maintenance/close";
		// サーバーメンテナンスWebView終了（使用ユーザーを特定しないCloseもの）
		public const string CloseNotUser					= "/webview/maintenance/closeNotUser";
	}
}
