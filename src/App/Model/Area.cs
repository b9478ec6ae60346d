/*
 * Area master record that decides whether an area is open now. IsInSession needs all of these to
 * hold at AppTime.Now: the date range, the day of week, the time-of-day window and, when
 * guerrilla_id is set, an in-session guerrilla.
 */
using System;


using System.Collections.Generic;
using App.Util;

namespace App.Model
{
    [Serializable]
    public class Area : ModelBase
    {
        public const int AreaIdNone = 0;

        public int id;
        public string chapter;
        public string title;
        public int quest_id;
        public int unlock_area_id;
        public int series_id;
        public int priority;
        public int day_of_week;
        public string start_date;
        public string end_date;
        public string start_time;
        public string end_time;
        public int guerrilla_id;

        private Guerrilla guerrilla;

        public DateTime StartDate { get { return start_date.ToDateTime(); } }
        public DateTime EndDate { get { return end_date.ToDateTime(); } }
        public string Chapter { get {
            // With no chapter text, the last two digits of id go into the localized
            // QUEST_AREA_CHAPTER template: id 1203 formats 3.
            return string.IsNullOrEmpty( chapter ) ?
                string.Format( LocaleTextManager.Instance.GetText( "QUEST_AREA_CHAPTER" ), id % 100 ) : chapter;
        }}
        public Quest Quest { get { return Data.Quest.GetByKey(quest_id); } }
        public List<Stage> Stages { get { return Data.Stage.GetByKey( id ); } }

        public Guerrilla Guerrilla { get {
            // The cached guerrilla is looked up again whenever it is missing or has left its
            // session, so the cache follows the current session.
            if ( guerrilla == null || ! guerrilla.IsInSession() ) guerrilla = Data.Guerrilla.FindInSessionById( guerrilla_id );
            return guerrilla;
        } }

        /// <summary>
        /// 設定された period, schedules, guerrilla の日時情報で範囲内であるかどうか
        /// </summary>
        public bool IsInSession()
        {
            var now = AppTime.Now;
            return AppTime.IsDateInRange( now, StartDate, EndDate ) &&
                AppTime.IsDayOfWeek( now, day_of_week ) &&
                AppTime.IsTimeInRange( now, new Hms(start_time), new Hms(end_time) ) && IsInGuerrilla();
        }

        /// <summary>
        /// ゲリラフィルタが設定されていない or 設定されていれば true
        /// </summary>
        private bool IsInGuerrilla()
        {
            // A guerrilla_id of zero means no guerrilla filter; otherwise the Guerrilla property
            // must yield an object.
            return guerrilla_id == 0 || (Guerrilla) != null;
        }
    }
}
