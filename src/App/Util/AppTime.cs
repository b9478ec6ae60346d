using System;

namespace App.Util
{
	/// <summary>
	/// The game's clock: the device time moved by the offset to the server clock that LoadUser
	/// takes. A game day ("app day") starts at the hour of the constant next_day_hour_threshold
	/// rather than at midnight.
	/// </summary>
	public static class AppTime
	{
		/// <summary>server time minus device time</summary>
		public static TimeSpan DifferFromServer { get; set; }

		public static DateTime Now
		{
			get { return DateTime.Now + DifferFromServer; }
		}

		/// <summary>Unix time of Now in seconds.</summary>
		public static long NowTs
		{
			get { return new DateTimeOffset(Now).ToUnixTimeSeconds(); }
		}

		private static int NextDayHour
		{
			get { return Data.Constant.GetIntValue("next_day_hour_threshold", 0); }
		}

		/// <summary>The date of the game day the time falls in.</summary>
		public static DateTime AppDay(DateTime date)
		{
			return date.AddHours(-NextDayHour).Date;
		}

		public static bool IsSameAppDay(DateTime date)
		{
			return AppDay(date) == AppDay(Now);
		}

		public static bool IsDayChanged(DateTime since)
		{
			return AppDay(since) != AppDay(Now);
		}

		/// <summary>Weeks start on Monday.</summary>
		public static bool IsWeekChanged(DateTime since)
		{
			return WeekStart(AppDay(since)) != WeekStart(AppDay(Now));
		}

		public static bool IsMonthChanged(DateTime since)
		{
			var a = AppDay(since);
			var b = AppDay(Now);
			return a.Year != b.Year || a.Month != b.Month;
		}

		private static DateTime WeekStart(DateTime day)
		{
			int offset = ((int)day.DayOfWeek + 6) % 7;
			return day.AddDays(-offset);
		}

		/// <summary>day_of_week: 0 Sunday .. 6 Saturday, 9 every day.</summary>
		public static bool IsDayOfWeek(DateTime now, int dayOfWeek)
		{
			return dayOfWeek == 9 || (int)now.DayOfWeek == dayOfWeek;
		}

		/// <summary>True when a lies before b.</summary>
		public static bool IsBefore(DateTime a, DateTime b)
		{
			return a < b;
		}

		/// <summary>True when now lies before the date.</summary>
		public static bool IsBefore(DateTime date)
		{
			return IsBefore(Now, date);
		}

		/// <summary>
		/// start &lt;= now &lt;= end. An unset end (DateTime.MinValue, what an empty date string reads
		/// as) leaves the range open.
		/// </summary>
		public static bool IsDateInRange(DateTime now, DateTime start, DateTime end)
		{
			return start <= now && (end == DateTime.MinValue || now <= end);
		}

		public static bool IsDateInRange(DateTime start, DateTime end)
		{
			return IsDateInRange(Now, start, end);
		}

		/// <summary>
		/// Time of day in [start, end]; a start after the end spans midnight. Without a valid start
		/// and end (empty time strings) there is no time window.
		/// </summary>
		public static bool IsTimeInRange(DateTime now, Hms start, Hms end)
		{
			if (!start.IsValid() || !end.IsValid())
			{
				return true;
			}
			var t = now.TimeOfDay;
			var s = new TimeSpan(start.Hour, start.Minute, start.Second);
			var e = new TimeSpan(end.Hour, end.Minute, end.Second);
			if (s <= e)
			{
				return s <= t && t <= e;
			}
			return s <= t || t <= e;
		}

		public static bool IsTimeInRange(Hms start, Hms end)
		{
			return IsTimeInRange(Now, start, end);
		}

		public static bool IsExpired(DateTime now, DateTime end)
		{
			return end < now;
		}

		public static bool IsExpired(DateTime end)
		{
			return IsExpired(Now, end);
		}

		/// <summary>Whole seconds left of a limit that started at start; never below 0.</summary>
		public static int CalcRemainingForLimit(DateTime now, DateTime start, int limitSec)
		{
			var remain = (start.AddSeconds(limitSec) - now).TotalSeconds;
			return remain > 0 ? (int)Math.Ceiling(remain) : 0;
		}
	}
}
