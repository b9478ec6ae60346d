/*
 * Holds a guerrilla event window as date strings. The strings are parsed on every access and
 * checked against AppTime. The two remaining-time methods share thresholds: whole days if any,
 * else hours, else minutes with a floor of 1.
 */
using System;
using System.Linq;

using UnityEngine;

namespace App.Model
{
    [Serializable]
    public class Guerrilla : ModelBase
    {
        public int id;
        public string start_date;
        public string end_date;

        /// <summary>
        /// Parsed again on each read; nothing is cached.
        /// </summary>
        private DateTime StartDate
        {
            get { return start_date.ToDateTime(); }
        }

        private DateTime EndDate
        {
            get { return end_date.ToDateTime(); }
        }

        public bool IsInSession()
        {
            return App.Util.AppTime.IsDateInRange(StartDate, EndDate);
        }

        public string[] GetRemainingTimePair()
        {
            string time;
            string remineder;
            // Days is whole days and Hours is only the 0–23 remainder. So 1 day 5 hours shows "1"
            // with the day label, and 5 hours 40 minutes shows "5" with the hour label.
            TimeSpan t = EndDate.Subtract(App.Util.AppTime.Now);
            if (t.Days > 0)
            {
                time = t.Days.ToString();
                // The localized format gets an empty argument, so any placeholder in it is blanked
                // and only the unit text remains.
                remineder = string.Format(Singleton<LocaleTextManager>.Instance.GetText("TIMER_DAY"),String.Empty);
            }
            else if (t.Hours > 0)
            {
                time = t.Hours.ToString();
                remineder = string.Format(Singleton<LocaleTextManager>.Instance.GetText("TIMER_HOUR"), String.Empty);
            }
            else
            {
                // Below one minute, or after EndDate when every component is zero or negative,
                // this shows 1. For example, 30 seconds left gives Minutes 0 and the display "1".
                time = Mathf.Max(1, t.Minutes).ToString();
                remineder = string.Format(Singleton<LocaleTextManager>.Instance.GetText("TIMER_MIN"), String.Empty);
            }

            return new[] { time, remineder };
        }

        public string GetRemainingFormatTime()
        {
            // Same day, hour and minute thresholds as GetRemainingTimePair, but the number is
            // written into a single localized format string.
            TimeSpan t = EndDate.Subtract(App.Util.AppTime.Now);
            if (t.Days > 0)
            {
                return string.Format(Singleton<LocaleTextManager>.Instance.GetText("GUERRILLA_EXPIRY_FORMAT_D"), t.Days);
            }

            if (t.Hours > 0)
            {
                return string.Format(Singleton<LocaleTextManager>.Instance.GetText("GUERRILLA_EXPIRY_FORMAT_H"), t.Hours);
            }

            return string.Format(Singleton<LocaleTextManager>.Instance.GetText("GUERRILLA_EXPIRY_FORMAT_M"), Mathf.Max(1, t.Minutes));
        }
    }
}
