/*
 * Converts times between stored strings and culture-aware display text, and maps weekdays to flag
 * bits. In 24-hour cultures parsing and formatting use the invariant format; otherwise they use
 * the current culture.
 */
using System;
using System.Globalization;

namespace BreakTime
{
    public static class TimeDayHelper
    {
        public static bool Is24Hour => CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("H");

        /// <summary>
        /// This field and ItemStringFormat are computed once, from the culture at type load.
        /// </summary>
        private static DateTimeFormatInfo DateTimeFormatInfo = Is24Hour ? CultureInfo.InvariantCulture.DateTimeFormat : CultureInfo.CurrentCulture.DateTimeFormat;

        private static string ItemStringFormat = DateTimeFormatInfo.ShortTimePattern;

        public static SelectedDaysInWeek GetSelectedDayOfWeek(DayOfWeek dayId)
        {
            // One bit per day with Sunday as 0, so Monday gives 1 << 1 = 2.
            return (SelectedDaysInWeek)(1 << ((int)dayId));
        }

        public static bool ParseTime(string text, out TimeSpan time)
        {
            var success = DateTime.TryParse(text, DateTimeFormatInfo, DateTimeStyles.None, out var parsedDate);
            // On failure parsedDate is the default value, so time is midnight.
            time = parsedDate.TimeOfDay;
            return success;
        }

        public static string ParseTimeInString(string text)
        {
            ParseTime(text, out var time);
            return new DateTime(time.Ticks).ToString(ItemStringFormat, DateTimeFormatInfo);
        }

        public static string ParseTimeInString24Hrs(string text)
        {
            ParseTime(text, out var time);
            return new DateTime(time.Ticks).ToString(CultureInfo.InvariantCulture.DateTimeFormat.ShortTimePattern, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// True for Korean, Japanese and Chinese, where the AM/PM marker comes before the time.
        /// </summary>
        public static bool IsDesignatorBeforeTime()
        {
            switch(CultureInfo.CurrentCulture.TwoLetterISOLanguageName)
            {
                case "ko":
                case "ja":
                case "zh":
                    return true;
                default:
                    return false;
            }
        }

    }
}
