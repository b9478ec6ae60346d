/*
 * Describes a guild ability with an expiry date and builds a localized remaining-time text in
 * days, hours or minutes.
 */
using System;
using UnityEngine;
using App.Util;

namespace App.Model
{
	public class GuildAbility : ModelBase
	{
        public int ability_id;
        public DateTime expiry_date;    // 期限日
        public string last_add_nickname;

        public bool IsExpired()
        {
            return AppTime.IsExpired(expiry_date);
        }

        public string GetExpiryTimeLimitText()
        {
            // Uses the largest nonzero unit of the remaining span. Example: 1 day 5 hours shows 1
            // day, and 0 days 3 hours shows 3 hours. Thirty seconds shows 1 minute because minutes
            // are clamped to at least 1, and an expiry already passed also shows 1 minute.
            var timeSpan = expiry_date - AppTime.Now;
            if(timeSpan.Days > 0)
            {
                return string.Format(Singleton<LocaleTextManager>.Instance.GetText( "GUILD_ABILITY_EXPIRED_TIME_FORMAT_DAY" ), timeSpan.Days);
            }
            else if(timeSpan.Hours > 0)
            {
                return string.Format(Singleton<LocaleTextManager>.Instance.GetText( "GUILD_ABILITY_EXPIRED_TIME_FORMAT_HOUR" ), timeSpan.Hours);
            }
            else
            {
                return string.Format(Singleton<LocaleTextManager>.Instance.GetText( "GUILD_ABILITY_EXPIRED_TIME_FORMAT_MIN" ), Mathf.Max(1, timeSpan.Minutes));
            }
        }

	}
}
