using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NorsaLix.BaseKit.Services;
using XLabs.Ioc;
using static NorsaLix.BaseKit.DTOs.GenericReportingTime;

namespace NorsaLix.BaseKit.Utils.Tools
{
    /// <summary>
    /// Conversions between DateTime values and Unix timestamps (seconds unless the name says
    /// milliseconds), and the formatting of timestamp values for display.
    /// </summary>
    public static class DateTimeTools
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Counts the seconds of the wall-clock value, whatever its Kind; callers pass UTC values
        /// for UTC stamps.
        /// </summary>
        public static long DateTimeToUnixTimeStamp(this DateTime dateTime)
        {
            return (long)Math.Floor((dateTime - UnixEpoch).TotalSeconds);
        }

        public static long LocalDateTimeToUnixTimeStamp(DateTime localDateTime)
        {
            return DateTimeToUnixTimeStamp(localDateTime.ToUniversalTime());
        }

        /// <summary>
        /// Returns local time.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(long unixTimeStamp)
        {
            return UnixEpoch.AddSeconds(unixTimeStamp).ToLocalTime();
        }

        /// <summary>
        /// Returns UTC.
        /// </summary>
        public static DateTime UnixMilisecondsTimeStampToDateTime(long unixMilliseconds)
        {
            return UnixEpoch.AddMilliseconds(unixMilliseconds);
        }

        /// <summary>
        /// Local time in the app's global date-time format; a non-numeric value is returned as it
        /// is.
        /// </summary>
        public static string UnixMilisecondsTimeStampToDateString(string unixMilliseconds)
        {
            if (!long.TryParse(unixMilliseconds, NumberStyles.Integer, CultureInfo.InvariantCulture, out long ms))
            {
                return unixMilliseconds;
            }

            return UnixMilisecondsTimeStampToDateTime(ms).ToLocalTime().ToString(GetFormat(DefaultSettings.GlobalDateTimeFormat, DefaultSettings.DateTimeFormat));
        }

        public static DateTime UnixTimestampToDateTime(this long unixTimeStamp)
        {
            return UnixEpoch.AddSeconds(unixTimeStamp);
        }

        public static DateTime UnixTimestampToLocalDateTime(this long unixTimeStamp)
        {
            return UnixEpoch.AddSeconds(unixTimeStamp).ToLocalTime();
        }

        public static DateTime UnixTimeStampToLocalDateTime(this long unixTimeStamp)
        {
            return UnixTimestampToLocalDateTime(unixTimeStamp);
        }

        /// <summary>
        /// Maps each of the given feature ids whose semantic tags include a date or time tag to
        /// that tag. Ids without such a tag are left out.
        /// </summary>
        public static Dictionary<string, Tags> GetSemanticTagDictForDatetime(Dictionary<string, string[]> semanticTags, List<string> featureIds)
        {
            var result = new Dictionary<string, Tags>();
            if (semanticTags == null || featureIds == null)
            {
                return result;
            }

            foreach (var id in featureIds)
            {
                if (id == null || !semanticTags.TryGetValue(id, out string[] tags) || tags == null)
                {
                    continue;
                }

                foreach (Tags tag in Enum.GetValues(typeof(Tags)))
                {
                    if (tags.Contains(StringValueAttribute.Of(tag)))
                    {
                        result[id] = tag;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Formats a Unix timestamp in seconds, or a parsable date text, as local time in the
        /// format configured for the tag. Anything else is returned unchanged.
        /// </summary>
        public static string GetFormattedLocalDateTime(string value, Tags tag)
        {
            DateTime local;
            if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long seconds))
            {
                local = UnixTimeStampToDateTime(seconds);
            }
            else if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime utc))
            {
                local = DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime();
            }
            else
            {
                return value;
            }

            switch (tag)
            {
                case Tags.date:
                    return local.ToString(GetFormat(DefaultSettings.GlobalDateFormat, DefaultSettings.DateFormat));
                case Tags.time:
                    return local.ToString("HH:mm:ss");
                default:
                    return local.ToString(GetFormat(DefaultSettings.GlobalDateTimeFormat, DefaultSettings.DateTimeFormat));
            }
        }

        /// <summary>
        /// Start of a reporting time frame as a UTC Unix stamp; "manual" uses the given start.
        /// An unknown frame gives a stamp 500 years ahead, so it selects nothing.
        /// </summary>
        public static long GetUnixTimeStampWithRange(string timeFrame, DateTime from)
        {
            var now = DateTime.UtcNow;
            switch (ParseTimeFrame(timeFrame))
            {
                case TimeFrame.Manual:
                    return DateTimeToUnixTimeStamp(from.ToUniversalTime());
                case TimeFrame.Today:
                    return DateTimeToUnixTimeStamp(now.Date);
                case TimeFrame.Yesterday:
                    return DateTimeToUnixTimeStamp(now.AddDays(-1).Date);
                case TimeFrame.LastHour:
                    return DateTimeToUnixTimeStamp(now.AddHours(-1));
                default:
                    return DateTimeToUnixTimeStamp(now.AddYears(500));
            }
        }

        /// <summary>
        /// End of a reporting time frame as a UTC Unix stamp: now for today and the last hour (or
        /// when updateLastPosition is set), today's midnight for yesterday, the given end for
        /// "manual" (never before its start), and 0 for an unknown frame.
        /// </summary>
        public static long UntilTimeStamp(string timeFrame, DateTime from, DateTime until, bool updateLastPosition)
        {
            var frame = ParseTimeFrame(timeFrame);
            if (updateLastPosition || frame == TimeFrame.Today || frame == TimeFrame.LastHour)
            {
                return DateTimeToUnixTimeStamp(DateTime.UtcNow);
            }

            switch (frame)
            {
                case TimeFrame.Yesterday:
                    return DateTimeToUnixTimeStamp(DateTime.UtcNow.Date);
                case TimeFrame.Manual:
                    return Math.Max(DateTimeToUnixTimeStamp(from.ToUniversalTime()), DateTimeToUnixTimeStamp(until.ToUniversalTime()));
                default:
                    return 0;
            }
        }

        private static TimeFrame? ParseTimeFrame(string timeFrame)
        {
            if (Enum.TryParse(timeFrame?.Trim(), true, out TimeFrame frame) && Enum.IsDefined(typeof(TimeFrame), frame))
            {
                return frame;
            }

            return null;
        }

        /// <summary>
        /// The formats an app sets in ApplicationPage, or the default when none is stored.
        /// </summary>
        private static string GetFormat(string key, string fallback)
        {
            string format = null;
            try
            {
                format = Resolver.Resolve<IKeyValueStoreService>()?.Load(key);
            }
            catch (Exception)
            {
                // No store registered or no value saved: use the default.
            }

            return string.IsNullOrWhiteSpace(format) ? fallback : format;
        }
    }
}
