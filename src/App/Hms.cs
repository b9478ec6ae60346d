/*
 * Holds a time of day as hour, minute and second, built from an "hh:mm:ss" string, a DateTime or
 * three integers. The string and integer constructors run the same range check, and any failure
 * sets all three parts to -1, which IsValid later detects. ToDateTime pins the time to today's
 * date from AppTime.Now, and ToString renders two-digit parts.
 */
using UnityEngine;
using System;
using App.Util;

namespace App
{
    /// <summary>
    /// 時分秒を扱う共有クラス
    /// </summary>
	public struct Hms
	{
        /// <summary>
        /// Each part is -1 after a failed parse or range check; a default(Hms) has all zeros and so
        /// counts as valid.
        /// </summary>
        private int h;
        private int m;
        private int s;

        /// <summary>
        /// hh:mm:ss をパースする
        /// </summary>
		public  Hms(string time)
		{
			if (string.IsNullOrEmpty(time))
			{
				this.h = this.m = this.s = -1;
				return;
			}

			// Split gives exactly three tokens only for two colons; "12:30" yields two and
			// "1:2:3:4" four, and both are rejected below.
			string[] tokens = time.Split(':');

            if (tokens.Length != 3)
            {
                this.h = this.m = this.s = -1;
                return;
            }

            int h;
			int m;
			int s = 0;

			// The chain stops at the first failed parse, so Validate only runs once all three
			// tokens are numbers; int.TryParse also accepts leading or trailing spaces in a token.
			if (int.TryParse(tokens[0], out h) &&
				int.TryParse(tokens[1], out m) &&
				int.TryParse(tokens[2], out s) &&
				Validate(h, m, s))
			{
				this.h = h;
				this.m = m;
				this.s = s;
			}
			else
			{
				this.h = this.m = this.s = -1;
			}
		}

		public Hms(DateTime dateTime)
		{
			this.h = dateTime.Hour;
			this.m = dateTime.Minute;
			this.s = dateTime.Second;
		}

        public Hms(int h, int m, int s)
        {
            if (Validate(h, m, s))
            {
                this.h = h;
                this.m = m;
                this.s = s;
            }
            else
            {
                this.h = this.m = this.s = -1;
            }
        }

        public int Hour { get { return this.h; } }

        public int Minute { get { return this.m; } }

        public int Second { get { return this.s; } }

        private static bool InRange(int value, int min, int max)
        {
            return min <= value && value <= max;
        }

        /// <summary>
        /// Checks all three parts instead of stopping at the first failure, so one call can log up
        /// to three errors; for 24:60:00 both the hour and the minute are logged.
        /// </summary>
        private static bool Validate(int h, int m, int s)
        {
            var isValid = true;
            if (!InRange(h, 0, 23))
            {
                Debug.LogErrorFormat("hour is out of range. hour {0}.", h);
                isValid = false;
            }
            if (!InRange(m, 0, 59))
            {
                Debug.LogErrorFormat("min is out of range. min {0}.", m);
                isValid = false;
            }
            if (!InRange(s, 0, 59))
            {
                Debug.LogErrorFormat("sec is out of range. sec {0}.", s);
                isValid = false;
            }
            return isValid;
        }

        public bool IsValid()
        {
            // Any negative part counts as invalid, matching the -1 marker set by the constructors.
            return 0 <= this.h && 0 <= this.m && 0 <= this.s;
        }

		public DateTime ToDateTime()
		{
			var now = AppTime.Now;
			// With a -1 part the DateTime constructor throws ArgumentOutOfRangeException, so call
			// this only when IsValid is true.
			return new DateTime(now.Year, now.Month, now.Day, this.h, this.m, this.s);
		}

		public override string ToString()
		{
			// D2 pads each part to two digits: 7, 5, 0 prints "07:05:00", and an invalid value
			// prints "-01:-01:-01".
			return string.Format("{0:D2}:{1:D2}:{2:D2}", this.h, this.m, this.s);
		}

	}
}
