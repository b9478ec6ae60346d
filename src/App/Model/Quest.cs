/*
 * Describes a quest. It has a Type stored as an int, a date window plus a daily time window, and
 * unlock requirements. The session check combines both windows through AppTime. Its areas are
 * fetched from Data.Area by the quest's own id.
 */
using System.Collections.Generic;
using System;
using App.Util;

namespace App.Model
{
    [System.Serializable]
    public class Quest : ModelBase
    {
        public enum Type
        {
            Tutorial,
            Story,
            WeekDay,
            Danger,
            Individual,
            Feature,
            Defense,
            Campaign,	// イベント・ステージ
            FinalEvolve,
        }

        public int id;
        public string title;
        public int type;
        public int unlock_stage_id;
        public int unlock_level;
        public int unlock_item_id;
        public int unlock_limit_time;
        public int feature_id;
        public string start_date;
        public string end_date;
        public string start_time;
        public string end_time;
        /// <summary>
        /// Areas does not read this array; it queries Data.Area by id.
        /// </summary>
        public Area[] areas;

        public DateTime StartDate
        {
            get { return start_date.ToDateTime(); }
        }
        public DateTime EndDate
        {
            get { return end_date.ToDateTime(); }
        }
        public List<Area> Areas
        {
            get
            {
                // Keyed by this quest's id, not by area id.
                return Data.Area.GetByKey(this.id);
            }
        }

        public int EndRemainingTime
        {	// 表示用なので秒単位まで
            get
            {
                // Seconds are truncated toward zero and negatives clamp to 0. For example, 59.9
                // seconds left gives 59, and a past end date gives 0.
                int s = (int)(EndDate.Subtract(AppTime.Now).TotalSeconds);
                return (s >= 0) ? s : 0;
            }
        }

        public bool CanUnlockLevel(int level)
        {
            // Inclusive, so a level equal to unlock_level passes.
            return level >= this.unlock_level;
        }

        public bool IsInSession()
        {
            DateTime now = AppTime.Now;
            // The current moment must be inside the date range and also inside the daily
            // start_time–end_time window; failing either makes the quest closed.
            return App.Util.AppTime.IsDateInRange(now, StartDate, EndDate) && App.Util.AppTime.IsTimeInRange(now, new Hms(this.start_time), new Hms(this.end_time));
        }

        /// <summary>
        /// チュートリアルかどうか
        /// </summary>
        public bool IsTutorial()
        {
            return type == (int)Type.Tutorial;
        }

        public bool IsStory()
        {
            return type == (int)Type.Story;
        }

        public bool IsWeekDay()
        {
            return type == (int)Type.WeekDay;
        }
        public bool IsDefense()
        {
            return type == (int)Type.Defense;
        }

        public bool IsFeature()
        {
            return type == (int)Type.Feature;
        }

        public bool IsFinalEvolve()
        {
            return type == (int)Type.FinalEvolve;
        }
    }
}
