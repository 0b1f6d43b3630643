/*
 * Turns date codes into DateTime values. Digit-only strings are read as Unix timestamps, names of
 * DateTimeCode members are compared case-insensitively, and the patterns LAST_n_DAYS, LAST_n_HOURS
 * and LAST_n_MINUTES are parsed for their count. CodeToDateTime gives a single starting point.
 * CodeFromToDateTime and CodeToToDateTime give the start and end of a paged window: page 1 is the
 * current period, and each higher page moves one period further back. All three methods test codes
 * in the same order and return DateTime.Now for anything unrecognized.
 */
using System;
using System.Text.RegularExpressions;
using NorsaLix.BaseKit.Utils.Tools;

namespace NorsaLix.BaseKit.Utils.Converters
{
    public class DateTimeCodeConverter
    {
        /// <summary>
        /// Prefix and suffixes for the relative patterns. MINUTES has no leading underscore, yet
        /// "LAST_15_MINUTES" still ends with it.
        /// </summary>
        public static readonly string LAST = "LAST_";
        public static readonly string DAYS = "_DAYS";
        public static readonly string HOURS = "_HOURS";
        public static readonly string MINUTES = "MINUTES";
        public static DateTime CodeToDateTime(string code)
        {
            // Checked first, so a code made only of digits is taken as a timestamp and never
            // reaches the named or pattern tests.
            if (Regex.IsMatch(code, "^[0-9]*$"))
            {
                return DateTimeTools.UnixTimeStampToDateTime(Int64.Parse(code));
            }
            // Both sides are lowered, so "today", "Today" and "TODAY" all match
            // DateTimeCode.Today.
            if (DateTimeCode.LastHour.ToString().ToLower() == code.ToLower())
            {
                return DateTime.Now.AddHours(-1);
            }
            if (DateTimeCode.Today.ToString().ToLower() == code.ToLower())
            {
                return DateTime.Now.Date;
            }
            if (DateTimeCode.Yesterday.ToString().ToLower() == code.ToLower())
            {
                return DateTime.Now.Date.AddDays(-1);
            }
            if (DateTimeCode.ThisWeek.ToString().ToLower() == code.ToLower())
            {
                // dw counts days since Monday. DayOfWeek puts Sunday at 0, so Wednesday gives 2,
                // and Sunday gives -1, which wraps to 6. Subtracting dw lands on Monday's
                // midnight.
                int dw = (int)DateTime.Now.Date.DayOfWeek - 1;
                if (dw < 0)
                {
                    dw += 7;
                }
                return DateTime.Now.Date.AddDays(-1 * dw).Date;
            }
            if (DateTimeCode.ThisMonth.ToString().ToLower() == code.ToLower())
            {
                var now = DateTime.Now.Date;
                return new DateTime(now.Year, now.Month, 1);
            }

            if (DateTimeCode.ThisYear.ToString().ToLower() == code.ToLower())
            {
                return new DateTime(DateTime.Now.Date.Year, 1, 1);
            }
            if (code.StartsWith(LAST) && code.EndsWith(DAYS))
            {
                // Splitting "LAST_30_DAYS" on underscores gives LAST, 30 and DAYS, so element 1 is
                // the count. A non-numeric count makes Int32.Parse throw.
                string num = code.Split('_', '_')[1];
                return DateTime.Now.AddDays(-Int32.Parse(num));
            }
            if (code.StartsWith(LAST) && code.EndsWith(HOURS))
            {
                string num = code.Split('_', '_')[1];
                return DateTime.Now.AddHours(-Int32.Parse(num));
            }
            if (code.StartsWith(LAST) && code.EndsWith(MINUTES))
            {
                string num = code.Split('_', '_')[1];
                return DateTime.Now.AddMinutes(-Int32.Parse(num));
            }

            // Unknown codes such as "LAST_3_WEEKS" yield the current moment.
            return DateTime.Now;
        }



        /// <summary>
        /// Start of the window for a page. With page 1 each branch returns the same value as
        /// CodeToDateTime, and each extra page subtracts one more period.
        /// </summary>
        public static DateTime CodeFromToDateTime(string code, int page)
        {
            if (Regex.IsMatch(code, "^[0-9]*$"))
            {
                return DateTimeTools.UnixTimeStampToDateTime(Int64.Parse(code));
            }
            if (DateTimeCode.LastHour.ToString().ToLower() == code.ToLower())
            {
                return DateTime.Now.AddHours(-1 * page);
            }
            if (DateTimeCode.Today.ToString().ToLower() == code.ToLower())
            {
                // Steps whole days: page 1 is today's midnight, and page 3 is two days earlier.
                return DateTime.Now.Date.AddDays(-1 * (page - 1));
            }
            if (DateTimeCode.Yesterday.ToString().ToLower() == code.ToLower())
            {
                // Sits one day further back than Today for the same page.
                return DateTime.Now.Date.AddDays(-1 * page);
            }
            if (DateTimeCode.ThisWeek.ToString().ToLower() == code.ToLower())
            {
                int dw = (int)DateTime.Now.Date.DayOfWeek - 1;
                if (dw < 0)
                {
                    dw += 7;
                }
                // Each page moves back seven days from this week's Monday. On a Wednesday, page 2
                // gives the Monday nine days earlier (dw 2 plus 7).
                return DateTime.Now.Date.AddDays(-1 * (dw + (page - 1) * 7)).Date;
            }
            if (DateTimeCode.ThisMonth.ToString().ToLower() == code.ToLower())
            {
                var now = DateTime.Now.Date;
                // The month is stepped back before day 1 is taken, so page 2 gives the first of
                // last month, including across a year boundary.
                var date = now.AddMonths(-1 * (page - 1));
                return new DateTime(date.Year, date.Month, 1);
            }

            if (DateTimeCode.ThisYear.ToString().ToLower() == code.ToLower())
            {
                var date = DateTime.Now.Date.AddYears(-1 * (page - 1));
                return new DateTime(date.Year, 1, 1);
            }
            if (code.StartsWith(LAST) && code.EndsWith(DAYS))
            {
                string num = code.Split('_', '_')[1];
                return DateTime.Now.AddDays(-Int32.Parse(num) * page);
            }

            if (code.StartsWith(LAST) && code.EndsWith(HOURS))
            {
                string num = code.Split('_', '_')[1];
                return DateTime.Now.AddHours(-Int32.Parse(num)* page);
            }
            if (code.StartsWith(LAST) && code.EndsWith(MINUTES))
            {
                string num = code.Split('_', '_')[1];
                return DateTime.Now.AddMinutes(-Int32.Parse(num)* page);
            }

            return DateTime.Now;
        }

        /// <summary>
        /// End of the page window, paired with CodeFromToDateTime for the same page. For page 2 and
        /// beyond, each page ends where the previous page starts.
        /// </summary>
        public static DateTime CodeToToDateTime(string code, int page)
        {
            if (Regex.IsMatch(code, "^[0-9]*$"))
            {
                return DateTimeTools.UnixTimeStampToDateTime(Int64.Parse(code));
            }
            if (DateTimeCode.LastHour.ToString().ToLower() == code.ToLower())
            {
                // Page 1 ends now, and page 2 ends an hour ago.
                return DateTime.Now.AddHours(-1 * (page - 1));
            }
            if (DateTimeCode.Today.ToString().ToLower() == code.ToLower())
            {
                // The +1 moves the end to the following midnight, so page 1 of Today ends at
                // tomorrow's midnight.
                return DateTime.Now.Date.AddDays(-1 * (page - 1) + 1);
            }
            if (DateTimeCode.Yesterday.ToString().ToLower() == code.ToLower())
            {
                return DateTime.Now.Date.AddDays(-1 * (page) + 1);
            }
            if (DateTimeCode.ThisWeek.ToString().ToLower() == code.ToLower())
            {
                // Page 1 of this week, month or year ends at today's midnight, not at the current
                // time or the period's end.
                if (page == 1)
                {
                    return DateTime.Now.Date;
                }
                int dw = (int)DateTime.Now.Date.DayOfWeek - 1;
                if (dw < 0)
                {
                    dw += 7;
                }
                // From page 2 on, the end is the start of the previous page, hence page - 2. Page
                // 2 therefore ends at this week's Monday.
                return DateTime.Now.Date.AddDays(-1 * (dw + (page - 2) * 7)).Date;
            }
            if (DateTimeCode.ThisMonth.ToString().ToLower() == code.ToLower())
            {
                if (page == 1)
                {
                    return DateTime.Now.Date;
                }
                var now = DateTime.Now.Date;
                var date = now.AddMonths(-1 * (page - 2));
                return new DateTime(date.Year, date.Month, 1);
            }

            if (DateTimeCode.ThisYear.ToString().ToLower() == code.ToLower())
            {
                if (page == 1)
                {
                    return DateTime.Now.Date;
                }
                var date = DateTime.Now.Date.AddYears(-1 * (page - 2));
                return new DateTime(date.Year, 1, 1);
            }
            if (code.StartsWith(LAST) && code.EndsWith(DAYS))
            {
                string num = code.Split('_', '_')[1];
                // Page 1 of LAST_7_DAYS ends now, and page 2 ends now minus 7 days. HOURS and
                // MINUTES codes step back the same way.
                return DateTime.Now.AddDays(-Int32.Parse(num) * (page - 1));
            }
            if (code.StartsWith(LAST) && code.EndsWith(HOURS))
            {
                string num = code.Split('_', '_')[1];
                return DateTime.Now.AddHours(-Int32.Parse(num) * (page - 1));
            }
            if (code.StartsWith(LAST) && code.EndsWith(MINUTES))
            {
                string num = code.Split('_', '_')[1];
                return DateTime.Now.AddMinutes(-Int32.Parse(num) * (page - 1));
            }

            return DateTime.Now;
        }

    }
}
