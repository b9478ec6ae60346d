/*
 * Master data for one battle round: the win condition, the map presentation, and the units,
 * strategies, tactics and special actions it contains. WinConditionText maps condition_type to a
 * localized text key. For the conditions that carry a number, it also formats condition_value into
 * that text.
 */
namespace App.Model
{
    /// <summary>
    /// 〔Master Data Model 〕
    /// ラウンドの情報
    /// サーバーは「 /master/loadall/round 」の形
    /// ・ 「 round 」の中に「 round_unit 」（出現ユニットの情報）が含まれている
    /// </summary>
	public class Round : ModelBase
	{
        /// <summary>
        /// Values match condition_type from the master data. WinConditionText compares them as
        /// ints.
        /// </summary>
        public enum WinCondition
		{
            EnemiesDefeat = 1, // 敵の撃破
			BaseDestruction = 2, // 拠点の破壊
			BossDefeat = 3, // ボス撃破
			DistancePass = 4, // 距離走破
			TimeLimit = 5, // タイムリミット
			EnemiesDefeatOrTimeLimit = 6, // 敵の撃破orタイムリミット
			BossDefeatOrTimeLimit = 7, // ボス撃破orタイムリミット
		}

		public int					id;
		public int					battle_id;
		public int					condition_type;
		/// <summary>
		/// Read by WinConditionText only for conditions 4 to 7. Conditions 1 to 3 ignore it.
		/// </summary>
		public int					condition_value;

		public string				map_background; // マップの背景画像ファイル名
		public string				map_bgm; // マップごとの BGM ファイル名
		public string				map_fever_bgm; // フィーバー時の BGM ファイル名

		public RoundUnit[]			round_units;
        public EnemyStrategy[]      enemy_strategies;
        public EnemyTactic[]        enemy_tactics;
        public SpecialAction[]      special_actions;

        #region 勝利条件テキスト

        /// <summary>
        /// Localization keys passed to LocaleTextManager; each key equals its field name.
        /// </summary>
        string WIN_CONDITION_ENEMIES_DEFEAT = "WIN_CONDITION_ENEMIES_DEFEAT";
        string WIN_CONDITION_BASE_DESTRUCTION = "WIN_CONDITION_BASE_DESTRUCTION";
        string WIN_CONDITION_BOSS_DEFEAT = "WIN_CONDITION_BOSS_DEFEAT";
        string WIN_CONDITION_DISTANCE_PASS = "WIN_CONDITION_DISTANCE_PASS";
        string WIN_CONDITION_TIME_LIMIT = "WIN_CONDITION_TIME_LIMIT";
        string WIN_CONDITION_ENEMIES_DEFEAT_OR_TIME_LIMIT = "WIN_CONDITION_ENEMIES_DEFEAT_OR_TIME_LIMIT";
        string WIN_CONDITION_BOSS_DEFEAT_OR_TIME_LIMIT = "WIN_CONDITION_BOSS_DEFEAT_OR_TIME_LIMIT";


        /// <summary>
        /// 勝利条件のテキスト
        /// </summary>
        /// <returns></returns>
        public string WinConditionText()
        {
            var text = Singleton<LocaleTextManager>.Instance;

            // Example: condition_type 5 with condition_value 180 formats 180 into the TIME_LIMIT
            // text's first placeholder.
            switch (this.condition_type)
            {
                case (int)WinCondition.EnemiesDefeat:
                    return text.GetText(WIN_CONDITION_ENEMIES_DEFEAT);
                case (int)WinCondition.BaseDestruction:
                    return text.GetText(WIN_CONDITION_BASE_DESTRUCTION);
                case (int)WinCondition.BossDefeat:
                    return text.GetText(WIN_CONDITION_BOSS_DEFEAT);
                case (int)WinCondition.DistancePass:
                    return string.Format(text.GetText(WIN_CONDITION_DISTANCE_PASS), this.condition_value);
                case (int)WinCondition.TimeLimit:
                    return string.Format(text.GetText(WIN_CONDITION_TIME_LIMIT), this.condition_value);
                case (int)WinCondition.EnemiesDefeatOrTimeLimit:
                    return string.Format(text.GetText(WIN_CONDITION_ENEMIES_DEFEAT_OR_TIME_LIMIT), this.condition_value);
                case (int)WinCondition.BossDefeatOrTimeLimit:
                    return string.Format(text.GetText(WIN_CONDITION_BOSS_DEFEAT_OR_TIME_LIMIT), this.condition_value);

                // An unknown condition_type returns null, so callers must handle a missing text.
                default: return null;
            }
        }

        #endregion
	}
}
