/*
 * Turns a DateTime into a relative English phrase such as "3 weeks ago" by subtracting it from the
 * local clock. The span is tested against thresholds from largest to smallest, so the first match
 * wins. Years count as 365 days and months as 30, and ConvertBack is unsupported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PelsaRex.UI.Converters
{
    class Date2PeriodConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // The span is measured against local time, so a UTC value would be off by the time
                // zone offset.
                DateTime now = DateTime.Now;
                DateTime dateValue = (DateTime)value;
                TimeSpan differenceInTime = now - dateValue;

                // Each branch floors the count with an int cast: 800 days gives 800/365 = 2.19,
                // shown as "2 years ago", while 400 days falls to "Last year".
                if (differenceInTime.TotalDays >= 2 * 365)
                {
                    return string.Format("{0} years ago",(int)(differenceInTime.TotalDays / 365));
                }
                else if (differenceInTime.TotalDays >= 365)
                {
                    return "Last year";
                }
                else if (differenceInTime.TotalDays >= 2 * 30)
                {
                    return string.Format("{0} months ago",(int)(differenceInTime.TotalDays / 30));
                }
                else if (differenceInTime.TotalDays >= 30)
                {
                    return "Last month";
                }
                else if (differenceInTime.TotalDays >= 2 * 7)
                {
                    return string.Format("{0} weeks ago",(int)(differenceInTime.TotalDays / 7));
                }
                else if (differenceInTime.TotalDays>=7)
                {
                    return "Last week";
                }
                else if (differenceInTime.TotalDays >= 2)
                {
                    return string.Format("{0} days ago", (int)differenceInTime.TotalDays);
                }
                else if (differenceInTime.TotalDays >= 1)
                {
                    return "Yesterday";
                }
                else if (differenceInTime.TotalHours >= 2)
                {
                    return string.Format("{0} hours ago", (int)differenceInTime.TotalHours);
                }
                else if (differenceInTime.TotalHours >= 1)
                {
                    return "An hour ago";
                }
                else if (differenceInTime.TotalMinutes >= 2)
                {
                    return string.Format("{0} minutes ago", (int)differenceInTime.TotalMinutes);
                }
                else if (differenceInTime.TotalMinutes >= 1)
                {
                    return "A minute ago";
                }
                else if (differenceInTime.TotalSeconds >= 3)
                {
                    return string.Format("{0} seconds ago", (int)differenceInTime.TotalSeconds);
                }
                else
                {
                    return "Just now";
                }
            }
            // A null value yields null rather than a phrase.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
