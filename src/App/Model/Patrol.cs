/*
 * Describes a patrol and the player's current run of it. A Patrol is in session only when three
 * checks pass at once: the date window, the daily start/end times and the day of week. UserPatrol
 * holds the run state, which StartPatrol and FinishPatrol rewrite. IsPatroling compares against
 * the status string those two methods store.
 */
using System;
using App.Util;
using UnityEngine;

namespace App.Model
{
    public class Patrol : ModelBase
    {
        public int id;
        public string name;
        public string description;
        public int unlock_level;
        public int difficulty;
        public int series_id;
        public int reward_low_id;
        public int reward_middle_id;
        public int reward_high_id;
        public int resource_id;
        public DateTime start_date;
        public DateTime end_date;
        public int day_of_week;
        public string start_time;
        public string end_time;
        public UserPatrol user_patrol;

        /// <summary>
        /// 現在表示期間かどうか。
        /// </summary>
        /// <returns></returns>
        public bool IsInSession()
        {
            // All three checks must hold. start_time and end_time are parsed into Hms on every
            // call.
            return AppTime.IsDateInRange(start_date, end_date) &&
                AppTime.IsTimeInRange(new Hms(start_time), new Hms(end_time)) &&
                AppTime.IsDayOfWeek(AppTime.Now, day_of_week);
        }
    }

    public class UserPatrol
    {
        /// <summary>
        /// Stored as the lowercased enum name, so Start becomes "start" and Complete becomes
        /// "complete". A value from the server must match that spelling.
        /// </summary>
        public string status;
        public int deck_id;
        public DateTime start_date;
        public int duration;

        public enum PatrolStatus
        {
            Start = 0,
            Complete = 1,
            Cancel = 2
        }

        public bool IsPatroling()
        {
            return status == GetStatusStr(PatrolStatus.Start);
        }

        public bool IsEnded()
        {
            // duration is in minutes; e.g. 30 gives an end 1800 seconds after start_date.
            var endDate = start_date.AddSeconds(duration * 60);
            return AppTime.IsExpired(endDate);
        }

        /// <summary>
        /// 完了までの時間
        /// </summary>
        /// <returns>分</returns>
        public int GetCompleteRemainingMin()
        {
            if (IsPatroling())
            {
                // Remaining seconds are rounded up to whole minutes, so 61 seconds reports 2 and
                // 60 reports 1. The -1 below means the run is not patrolling.
                var remaining = AppTime.CalcRemainingForLimit(AppTime.Now, start_date, duration * 60);
                return Mathf.CeilToInt((float)remaining/60f);
            }

            Debug.LogError("not patroling.");
            return -1;
        }

        private string GetStatusStr(PatrolStatus status)
        {
            return status.ToString().ToLower();
        }

        public void StartPatrol(int deckId, int duration, DateTime startDate)
        {
            status = GetStatusStr(PatrolStatus.Start);
            deck_id = deckId;
            start_date = startDate;
            this.duration = duration;
        }

        public void FinishPatrol()
        {
            // Completion clears the deck and duration and moves start_date to now, so the old end
            // time is not kept.
            status = GetStatusStr(PatrolStatus.Complete);
            deck_id = 0;
            start_date = AppTime.Now;
            duration = 0;
        }
    }
}
