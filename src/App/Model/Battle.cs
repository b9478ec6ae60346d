/*
 * Master record for one battle that turns its lose-condition code into localized lines and reports
 * whether the battle is cleared from the stored best rank. LoseConditionText looks up fixed keys
 * through the LocaleTextManager singleton and fills the time-limit text with time_limit.
 */
using System.Collections.Generic;

// Auto Generated.
// TableName: App.Models.Battle
namespace App.Model
{
    /// <summary>クエストのマスターデータ</summary>
    public class Battle : ModelBase
	{

		#region Serialized Fields

		/// <summary>バトルID</summary>
		public int id;

		/// <summary>クエストランク</summary>
		public int difficult_level;

		/// <summary>敗北条件</summary>
		public int lose_condition;

		/// <summary>制限時間</summary>
		public int time_limit;

        public int ap_cost;

        public int continue_limit;

        public int max_rank;

        #endregion //Serialized Fields

        #region Enums

        /// <summary>敗北条件</summary>
        public enum LoseCondition
        {
            BaseDestruction = 1,
            TimeLimit = 2,
            Special = 3,
        }

        #endregion //Enums
        /// <summary>
        /// Lookup keys for LocaleTextManager; the time-limit text is used as a format string with
        /// time_limit as its only argument, so a limit of 180 fills {0} with 180.
        /// </summary>
        private string LOSE_CONDITION_BASE_DESTRUCTION = "LOSE_CONDITION_BASE_DESTRUCTION";
        private string LOSE_CONDITION_TIME_LIMIT = "LOSE_CONDITION_TIME_LIMIT";

        public List<string> LoseConditionText()
        {
            var LocaleTextManager = Singleton<LocaleTextManager>.Instance;
            var text_list = new List<string>();
            // Codes 1 and 2 give one line each; any other code, including 3 (Special) and 0, falls
            // to the else branch and gets both lines, base destruction first.
            if(lose_condition == 1)
            {
                text_list.Add(LocaleTextManager.GetText(LOSE_CONDITION_BASE_DESTRUCTION));
            }
            else if(lose_condition == 2)
            {
                text_list.Add(string.Format(LocaleTextManager.GetText(LOSE_CONDITION_TIME_LIMIT), time_limit));
            }
            else
            {
                text_list.Add(LocaleTextManager.GetText(LOSE_CONDITION_BASE_DESTRUCTION));
                text_list.Add(string.Format(LocaleTextManager.GetText(LOSE_CONDITION_TIME_LIMIT), time_limit));
            }
            

            return text_list;
        }

        /// <summary>
        /// このバトルがクリア済みであるか否かを取得します。
        /// </summary>
        /// <returns>クリア済みであるならtrue、そうでないならfalse。</returns>
        public bool IsBattleClear()
        {
            // Any positive max_rank counts as cleared; 0 or a negative value means not cleared.
            return max_rank > 0;
        }
    }
}
