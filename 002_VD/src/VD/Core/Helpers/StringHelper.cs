using System;
using System.Globalization;
using System.Net;
using System.Text;
using System.Xml;
using VD.Core.Localization;

namespace VD.Core.Helpers
{
    /// <summary>
    /// Cuts text out of page data by its markers, and formats lengths as "hh:mm:ss". A start marker
    /// that is not found gives null; a missing end marker after a start marker gives the rest of the
    /// text, so the last item of a page, which no marker follows, is read too.
    /// </summary>
    public static class StringHelper
    {
        public enum FromTime
        {
            Seconds
        }

        /// <summary>
        /// The text after the first occurrence of after, to the end.
        /// </summary>
        public static string JustAfter(this string text, string after)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(after))
            {
                return null;
            }
            int index = text.IndexOf(after, StringComparison.Ordinal);
            return index < 0 ? null : text.Substring(index + after.Length);
        }

        /// <summary>
        /// The text between the first occurrence of after and the next occurrence of before, e.g.
        /// JustAfter("a[b]c", "[", "]") is "b" and JustAfter("a[bc", "[", "]") is "bc".
        /// </summary>
        public static string JustAfter(this string text, string after, string before)
        {
            string rest = JustAfter(text, after);
            return rest == null ? null : rest.JustBefore(before);
        }

        /// <summary>
        /// The text between the next occurrence of after from startIndex on and the occurrence of
        /// before that follows it, or the rest of the text when before does not follow; null when
        /// after is not there.
        /// </summary>
        public static string JustAfter(this string text, int startIndex, string after, string before)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(after) || string.IsNullOrEmpty(before)
                || startIndex < 0 || startIndex >= text.Length)
            {
                return null;
            }
            int start = text.IndexOf(after, startIndex, StringComparison.Ordinal);
            if (start < 0)
            {
                return null;
            }
            start += after.Length;
            int end = text.IndexOf(before, start, StringComparison.Ordinal);
            return end < 0 ? text.Substring(start) : text.Substring(start, end - start);
        }

        /// <summary>
        /// The text from startIndex to the next occurrence of before; null when it is not there.
        /// </summary>
        public static string JustAfter(this string text, int startIndex, string before)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(before) || startIndex < 0 || startIndex >= text.Length)
            {
                return null;
            }
            int end = text.IndexOf(before, startIndex, StringComparison.Ordinal);
            return end < 0 ? null : text.Substring(startIndex, end - startIndex);
        }

        /// <summary>
        /// The text before the first occurrence of before; the whole text when it is not there.
        /// </summary>
        public static string JustBefore(this string text, string before)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(before))
            {
                return text;
            }
            int index = text.IndexOf(before, StringComparison.Ordinal);
            return index < 0 ? text : text.Substring(0, index);
        }

        /// <summary>
        /// "125" gives "00:02:05"; text that is no number gives "00:00:00".
        /// </summary>
        public static string FormatDurationInSeconds(string seconds)
        {
            return GetTimeFromSeconds(seconds, FromTime.Seconds);
        }

        public static string GetTimeFromSeconds(string value, FromTime from)
        {
            double seconds;
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0)
            {
                seconds = 0;
            }
            return FormatTime(TimeSpan.FromSeconds(Math.Floor(seconds)));
        }

        /// <summary>
        /// Brings a length written as an ISO 8601 duration ("PT3M25S"), as "m:ss" or "h:mm:ss", or
        /// as whole seconds to "hh:mm:ss". Text of another shape is returned as it is.
        /// </summary>
        public static string GetTimeFormat(string time)
        {
            if (string.IsNullOrEmpty(time))
            {
                return time;
            }
            time = time.Trim();
            try
            {
                if (time.StartsWith("P", StringComparison.OrdinalIgnoreCase))
                {
                    return FormatTime(XmlConvert.ToTimeSpan(time.ToUpperInvariant()));
                }
                int seconds;
                if (int.TryParse(time, out seconds))
                {
                    return FormatTime(TimeSpan.FromSeconds(seconds));
                }
                var parts = time.Split(':');
                if (parts.Length == 2 || parts.Length == 3)
                {
                    int total = 0;
                    foreach (var part in parts)
                    {
                        total = total * 60 + int.Parse(part, CultureInfo.InvariantCulture);
                    }
                    return FormatTime(TimeSpan.FromSeconds(total));
                }
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
            return time;
        }

        /// <summary>
        /// HTML-decodes the text ("Tom &amp;amp; Jerry" gives "Tom &amp; Jerry"); null stays null.
        /// </summary>
        public static string SafeHTMLDecode(this string text)
        {
            return Utils.SafeHTMLDecode(text);
        }

        /// <summary>
        /// True when the text has at least one character.
        /// </summary>
        public static bool NotNullOrEmpty(this string text)
        {
            return !string.IsNullOrEmpty(text);
        }

        /// <summary>
        /// The text escaped for a query string value ("a b&amp;c" gives "a+b%26c"); null gives "".
        /// </summary>
        public static string UrlEncode(this string text)
        {
            return WebUtility.UrlEncode(text ?? string.Empty);
        }

        /// <summary>
        /// The UTF-8 bytes of the text in Base64, as a Basic authorization header takes
        /// "user:password"; null gives "".
        /// </summary>
        public static string ToBase64(this string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        /// <summary>
        /// The address with {lang}, {LANG} and {LANGUAGE} replaced by the two-letter code of the
        /// language the program shows ("de").
        /// </summary>
        public static string EmbedLang(string src)
        {
            string lang = LocalizationManager.UICulture.TwoLetterISOLanguageName;
            return src.Replace("{lang}", lang).Replace("{LANG}", lang).Replace("{LANGUAGE}", lang);
        }

        /// <summary>
        /// The host of an absolute address without a leading "www." ("https://www.youtube.com/watch?v=x"
        /// gives "youtube.com"); text that is no absolute address is returned as it is.
        /// </summary>
        public static string ExtractDomain(string url)
        {
            Uri uri;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri) || string.IsNullOrEmpty(uri.Host))
            {
                return url;
            }
            string host = uri.Host;
            return host.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? host.Substring(4) : host;
        }

        /// <summary>
        /// True when the text, spaces around it aside, is a whole number ("103", "-5"), as the
        /// licence server writes its error codes.
        /// </summary>
        public static bool IsInteger(string text)
        {
            long value;
            return !string.IsNullOrEmpty(text) && long.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// The text without end when it ends with it ("1.2.3.0" and ".0" give "1.2.3"), else the
        /// text as it is.
        /// </summary>
        public static string RemoveFromEnd(string text, string end)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(end) || !text.EndsWith(end, StringComparison.Ordinal))
            {
                return text;
            }
            return text.Substring(0, text.Length - end.Length);
        }

        internal static string FormatTime(TimeSpan time)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}",
                (int)time.TotalHours, time.Minutes, time.Seconds);
        }
    }
}
