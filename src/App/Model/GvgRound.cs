/*
 * Derives a round's phase from the current app time against its start and end dates, and maps that
 * phase to a localized status text.
 */
using System;
using App.Util;

namespace App.Model
{
	public class GvgRound : ModelBase
	{
		public enum Status
		{
			Before,
			Open,
			End
		}

		public DateTime date;
		public DateTime start_date;
		public DateTime end_date;
		public bool has_next;

		public bool IsBefore() { return GetStatus() == Status.Before; }

		public bool IsOpen() { return GetStatus() == Status.Open; }

		public bool IsClose() { return GetStatus() == Status.End; }

		/// <summary>
		/// Recomputes the status on every call, so IsBefore, IsOpen and IsClose can change as time
		/// passes without any field changing. Anything neither before the start nor within the
		/// range, including after the end, is End.
		/// </summary>
		public Status GetStatus()
		{
			if (AppTime.IsBefore(start_date)) { return Status.Before; }
			if (AppTime.IsDateInRange(start_date, end_date)) { return Status.Open; }
			return Status.End;
		}

        public string GetStatusText()
        {
            var key = string.Empty;
            switch(GetStatus())
            {
                case Status.Before:
                    key = "FEATURE_GVG_STATUS_TEXT_BEFORE";
                    break;

                case Status.Open:
                    key = "FEATURE_GVG_STATUS_TEXT_OPEN";
                    break;

                // Status.End reaches this default branch and uses the close text.
                default:
                    key = "FEATURE_GVG_STATUS_TEXT_CLOSE";
                    break;
            }
            return Singleton<LocaleTextManager>.Instance.GetText(key);
        }
	}
}
