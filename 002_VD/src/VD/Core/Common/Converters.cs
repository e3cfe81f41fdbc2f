using System;
using VD.Core.Helpers;

namespace VD.Core.Common
{
    /// <summary>
    /// Turns lengths, sizes and dates into the short texts the lists show.
    /// </summary>
    public static class Converters
    {
        /// <summary>
        /// Seconds as "hh:mm:ss" (hours past a day keep counting). The text also serves as a
        /// cut position, so it must read back with TimeSpan.Parse.
        /// </summary>
        public static string ConvertDuration(int seconds)
        {
            return Utils.GetDuration(Math.Max(0, seconds));
        }

        /// <summary>
        /// Bytes in the largest unit that keeps the number at 1 or more, e.g. 1536 gives "1.5 KB".
        /// </summary>
        public static string ConvertFileSize(long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double size = bytes;
            int unit = 0;
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return unit == 0 ? bytes + " B" : string.Format("{0:0.#} {1}", size, units[unit]);
        }

        /// <summary>
        /// How long ago the local time was, from "Just now" to "N years ago"; a month counts as 30
        /// days and a year as 365, as in the Windows app's list.
        /// </summary>
        public static string DateToStringAge(DateTime date)
        {
            TimeSpan age = DateTime.Now - date;
            if (age.TotalDays >= 2 * 365)
            {
                return string.Format("{0} years ago", (int)(age.TotalDays / 365));
            }
            if (age.TotalDays >= 365)
            {
                return "Last year";
            }
            if (age.TotalDays >= 2 * 30)
            {
                return string.Format("{0} months ago", (int)(age.TotalDays / 30));
            }
            if (age.TotalDays >= 30)
            {
                return "Last month";
            }
            if (age.TotalDays >= 2 * 7)
            {
                return string.Format("{0} weeks ago", (int)(age.TotalDays / 7));
            }
            if (age.TotalDays >= 7)
            {
                return "Last week";
            }
            if (age.TotalDays >= 2)
            {
                return string.Format("{0} days ago", (int)age.TotalDays);
            }
            if (age.TotalDays >= 1)
            {
                return "Yesterday";
            }
            if (age.TotalHours >= 2)
            {
                return string.Format("{0} hours ago", (int)age.TotalHours);
            }
            if (age.TotalHours >= 1)
            {
                return "An hour ago";
            }
            if (age.TotalMinutes >= 2)
            {
                return string.Format("{0} minutes ago", (int)age.TotalMinutes);
            }
            if (age.TotalMinutes >= 1)
            {
                return "A minute ago";
            }
            if (age.TotalSeconds >= 3)
            {
                return string.Format("{0} seconds ago", (int)age.TotalSeconds);
            }
            return "Just now";
        }
    }
}
