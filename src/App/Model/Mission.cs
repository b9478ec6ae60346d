/*
 * Holds one mission: display text, a numeric condition kind with its threshold, the reward to
 * grant and whether the mission has been cleared.
 */
using App.Util;

namespace App.Model
{
    /// <summary>
    /// ミッションの情報
    /// </summary>
	public class Mission : ModelBase
	{
		public int 				sequence;
		public string 			title;
		public string 			description;
		/// <summary>
		/// Compared against the ConditionType values below. condition_value is read in that kind's
		/// own unit, such as a defeat count, a remaining-HP percentage or minutes.
		/// </summary>
		public int    			condition_type;
		public int 				condition_value;
		public long				reward_id;
		public bool             cleared;

        /// <summary>
        /// ミッション条件の種類
        /// </summary>
        public enum ConditionType
        {
            /// <summary>
            /// 味方ユニットを倒されずに◯体撃破(◯は自由)
            /// </summary>
            UnitDefeatedNum  = 1,  // 味方ユニットヲ倒されずにY体撃破 

            /// <summary>
            /// HP残存◯以上達成(◯は自由)
            /// </summary>
            RemainCarryHP   = 2, // ミッションクリア時の自分の城のHPがX%以上

            /// <summary>
            /// ◯分以内クリア(◯は自由)
            /// </summary>
            WithinMinutes     = 3,  // クリア時間X分以内
        
            /// <summary>
            /// ◯体撃破以上(◯は自由)
            /// </summary>
            EnemyDefeatNum    = 4,  // 敵Y体撃破

		    SortieUnitNum  = 5,
		    SortieUnitRarity   = 6,
		    SortieUnitAttribute   = 7,
            SortieUnitType = 8,
            SortieUnitLevel = 9,
            UseSupportNum      = 10,
        }
    }
}
