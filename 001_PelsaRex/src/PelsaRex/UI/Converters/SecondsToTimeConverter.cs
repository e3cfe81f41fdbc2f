/*
 * Formats a double number of seconds as "mm:ss", or as "hh:mm:ss" from one hour up, and parses
 * such colon-separated text back to whole seconds. ConvertRunTime uses the same formatting as
 * Convert, for callers outside bindings. Failures come back as an empty string or 0 rather than an
 * exception.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PelsaRex.UI.Converters
{
    public class SecondsToTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo language)
        {
            try
            {
                // Only a boxed double is formatted; an int, a string or null falls through to the
                // empty string.
                if (value is double)
                {
                    var seconds = (double)value;
                    var ts = TimeSpan.FromSeconds(seconds);
                    // For example, 75 gives "01:15" and 3725 gives "01:02:05"; "hh" is the hours
                    // part of the TimeSpan, so 90000 seconds (25 hours) shows "01:00:00".
                    return seconds >= 3600 ? ts.ToString(@"hh\:mm\:ss") : ts.ToString(@"mm\:ss");
                }

                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo language)
        {
            try
            {
                // The result is an int: "01:02:05" gives 1*3600 + 2*60 + 5 = 3725, "2:30" gives
                // 150 and "45" gives 45. Four or more parts, a non-number or a null value give 0.
                var str = value.ToString();
                var parts = str.Split(System.Convert.ToChar(":"));
                if (parts.Length == 3)
                {
                    return (System.Convert.ToInt32(parts[0]) * 3600) + (System.Convert.ToInt32(parts[1]) * 60) + System.Convert.ToInt32(parts[2]);
                }
                else if (parts.Length == 2)
                {
                    return (System.Convert.ToInt32(parts[0]) * 60) + System.Convert.ToInt32(parts[1]);
                }
                else if (parts.Length == 1)
                {
                    return System.Convert.ToInt32(parts[0]);
                }
                return 0;
            }
            catch { return 0; }
        }

        public string ConvertRunTime(object value)
        {
            try
            {
                if (value is double)
                {
                    var seconds = (double)value;
                    var ts = TimeSpan.FromSeconds(seconds);
                    // Same rule as Convert: below 3600 seconds the hours field is left out.
                    return seconds >= 3600 ? ts.ToString(@"hh\:mm\:ss") : ts.ToString(@"mm\:ss");
                }

                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
