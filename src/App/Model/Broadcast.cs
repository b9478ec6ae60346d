using System;

// Auto Generated.
// TableName: App.Models.Broadcast
namespace App.Model
{
    /// <summary>告知マスター情報</summary>
    public class Broadcast : ModelBase
    {
        #region Enums

        public enum BroadcastType
        {
            /// <summary>
            /// 通常
            /// </summary>
            Default = 1,

            /// <summary>
            /// リソース獲得
            /// </summary>
            ResourceReceived = 2,

            /// <summary>
            /// 巨大絶滅クリア
            /// </summary>
            StageCleared = 3,

            /// <summary>
            /// 敵拠点撃破
            /// </summary>
            RivalDestruction = 4,

            /// <summary>
            /// 今月獲得実績解除
            /// </summary>
            AchievementCommon = 5,

            /// <summary>
            /// 当日獲得実績解除
            /// </summary>
            AchievementDay = 6,

            /// <summary>
            /// サポート完了時
            /// </summary>
            SupportReport = 7,

            /// <summary>
            /// 捜索完了時
            /// </summary>
            SearchingFinished = 8,

            /// <summary>
            /// プレゼント到着
            /// </summary>
            PresentReport = 9,

            /// <summary>
            /// 危険度クエスト解放
            /// </summary>
            DangerQuestRelease = 10,

            UnreadMessage = 11,
        }

        public enum ViewPage
        {
            /// <summary>
            /// ロード画面
            /// </summary>
            Load = 1,

            /// <summary>
            /// マイページ
            /// </summary>
            MyPage = 2,

            /// <summary>
            /// クエスト選択
            /// </summary>
            QuestSelect = 3,

            /// <summary>
            /// ガシャ
            /// </summary>
            Gasha = 4,
        }

        #endregion

        #region Serialized Fields

        /// <summary>表示タイプ</summary>
        public int type;

        /// <summary>表示優先度</summary>
        public int priority;

        /// <summary>表示ページ</summary>
        public int view_page;

        /// <summary>表示テキスト</summary>
        public string text;

        /// <summary>表示開始日</summary>
        public DateTime start_date;

        /// <summary>表示終了日</summary>
        public DateTime end_date;

        /// <summary>表示開始時刻</summary>
        public string start_time;

        /// <summary>表示終了時刻</summary>
        public string end_time;
        #endregion //Serialized Fields

        #region Additional Fields
        /// <summary>
        /// Set at runtime. Unviewed entries sort ahead of viewed ones in ComparePriority.
        /// </summary>
        public bool Viewed = false;
        #endregion //Additional Fields
        #region Methods



        public int ComparePriority(Broadcast their)
        {
            // The sign carries the order. With the same viewed state, higher priority is positive,
            // so it sorts later in an ascending sort: priority 5 against 3 returns 1. With mixed
            // states, the viewed one is positive. Equal priorities return 0 and tie, whatever
            // their sign.
            if(Viewed && their.Viewed || !Viewed && !their.Viewed)
            {
                if(this.priority == their.priority)
                {
                    return 0;
                }
                else
                {
                    return (this.priority > their.priority) ? 1 : -1;
                }
            }
            else
            {
                return Viewed ? 1 : -1;
            }
        }

		/// <summary>
		/// 繰り返し表示を行うか
		/// </summary>
		public bool IsRepeat()
		{
			// The int is cast without a check. Types not in this list, including unknown values,
			// are treated as not repeating.
			var type = (BroadcastType)this.type;
			return  type == BroadcastType.Default ||
					type == BroadcastType.SupportReport ||
					type == BroadcastType.SearchingFinished ||
					type == BroadcastType.PresentReport ||
					type == BroadcastType.DangerQuestRelease ||
                    type == BroadcastType.UnreadMessage;
		}

        public bool IsInSession()
        {
            // The date range and the daily time window must both hold. The time strings are parsed
            // on every call.
            return App.Util.AppTime.IsDateInRange(this.start_date, this.end_date)
                    && App.Util.AppTime.IsTimeInRange(new Hms(this.start_time), new Hms(this.end_time));
        }
        #endregion
    }
}
