using System;
using Shared.Localization;

namespace Shared.Utilities
{
    /// <summary>
    /// Time spans as short texts with localized units, such as "1h 5m".
    /// </summary>
    public static class TimeUtils
    {
        /// <summary>
        /// The two largest units of the span: "2d 3h", "1h 5m", "4m 30s" or "12s". A span below
        /// zero reads as "0s".
        /// </summary>
        public static string TimeSpanToString(TimeSpan span)
        {
            if (span < TimeSpan.Zero)
            {
                span = TimeSpan.Zero;
            }

            if (span.TotalDays >= 1)
            {
                return Unit("TIME_DAYS", (int)span.TotalDays) + " " + Unit("TIME_HOURS", span.Hours);
            }
            if (span.TotalHours >= 1)
            {
                return Unit("TIME_HOURS", span.Hours) + " " + Unit("TIME_MINUTES", span.Minutes);
            }
            if (span.TotalMinutes >= 1)
            {
                return Unit("TIME_MINUTES", span.Minutes) + " " + Unit("TIME_SECONDS", span.Seconds);
            }
            return Unit("TIME_SECONDS", span.Seconds);
        }

        /// <summary>
        /// Only the largest unit of the span, rounded up so a wait never reads shorter than it is:
        /// 61 s gives "2m".
        /// </summary>
        public static string TimeSpanToShortString(TimeSpan span)
        {
            if (span < TimeSpan.Zero)
            {
                span = TimeSpan.Zero;
            }

            if (span.TotalDays >= 1)
            {
                return Unit("TIME_DAYS", (int)Math.Ceiling(span.TotalDays));
            }
            if (span.TotalHours >= 1)
            {
                return Unit("TIME_HOURS", (int)Math.Ceiling(span.TotalHours));
            }
            if (span.TotalMinutes >= 1)
            {
                return Unit("TIME_MINUTES", (int)Math.Ceiling(span.TotalMinutes));
            }
            return Unit("TIME_SECONDS", (int)Math.Ceiling(span.TotalSeconds));
        }

        private static string Unit(string key, int amount)
        {
            return Localizations.I.Translate(key, amount);
        }
    }
}
