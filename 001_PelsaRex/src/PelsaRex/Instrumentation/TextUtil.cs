/*
 * String extension helpers for trimming, HTML tag removal, title clean-up, domain extraction and
 * conversion between clock text and second counts. The methods are independent of each other,
 * except that ExtendedTrim chains the left and right trims and HtmlToText reuses one pattern held
 * in a static field. Several parsers catch every exception and return an empty string or the
 * input, so callers get no error signal for bad input.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
namespace PelsaRex.Instrumentation
{
	public static class TextUtil
	{
		/// <summary>
		/// Built once and reused by HtmlToText. The pattern `[^&gt;]*` stops at the first '&gt;'
		/// and, unlike the lazy `.` in HTMLStrip, also matches across line breaks.
		/// </summary>
		private static readonly Regex htmlToTextExp = new Regex("<[^>]*>");
		public enum FromTime
		{
			Seconds,
			Milliseconds,
			Minutes
		}
		public static char CharAt(this string x, int i)
		{
			return x[i];
		}
		public static int CharCodeAt(this string x, int index)
		{
			return x[index];
		}
		/// <summary>
		/// A null source gives false before a null text is looked at, so (null, null) yields false
		/// while ("abc", null) yields true.
		/// </summary>
		public static bool Contains(this string source, string text, StringComparison comp)
		{
			if (source == null)
			{
				return false;
			}
			if (text == null)
			{
				return true;
			}
			return source.IndexOf(text, comp) >= 0;
		}
		/// <summary>
		/// Parses as a double, then rounds to the nearest even Int32, so "2.5" gives "2" and "3.5"
		/// gives "4". Text that is not a number throws FormatException, values outside the Int32
		/// range throw OverflowException, and blank input returns empty.
		/// </summary>
		public static string ConvertDoubleToInteger(this string str)
		{
			string text = string.Empty;
			if (!string.IsNullOrWhiteSpace(str))
			{
				double num = Convert.ToDouble(str);
				text = Convert.ToInt32(num).ToString();
			}
			return text;
		}
		public static string EmbedLang(this string src, string lang)
		{
			if (string.IsNullOrEmpty(lang))
			{
				throw new ArgumentException("lang");
			}
			return src.Replace("{lang}", lang).Replace("{LANG}", lang).Replace("{LANGUAGE}", lang);
		}
		public static string ExtendedLTrim(this string originalString)
		{
			if (originalString == null)
			{
				throw new ArgumentNullException("originalString");
			}
			// Removes one character per pass and checks only spaces and '\n', so " \t x" stops at
			// the tab.
			while (originalString.StartsWith(" ") || originalString.StartsWith("\n"))
			{
				if (originalString.Length > 0)
				{
					originalString = originalString.Substring(1);
				}
				else
				{
					originalString = string.Empty;
				}
			}
			return originalString;
		}
		public static string ExtendedRTrim(this string originalString)
		{
			if (originalString == null)
			{
				throw new ArgumentNullException("originalString");
			}
			while (originalString.EndsWith(" ") || originalString.EndsWith("\n"))
			{
				if (originalString.Length > 0)
				{
					originalString = originalString.Substring(0, originalString.Length - 1);
				}
				else
				{
					originalString = string.Empty;
				}
			}
			return originalString;
		}
		public static string ExtendedTrim(this string originalString)
		{
			if (originalString == null)
			{
				throw new ArgumentNullException("originalString");
			}
			return originalString.ExtendedLTrim().ExtendedRTrim();
		}
		public static string ExtractDomain(this string hostname)
		{
			try
			{
				// Needs an absolute URI. A bare host such as "a.example.org" makes the constructor
				// throw, and the catch returns the input unchanged.
				Uri uri = new Uri(hostname);
				string host = uri.Host;
				Regex regex = new Regex("(?<=\\.|)\\w+\\.\\w+$");
				System.Text.RegularExpressions.Match match = regex.Match(host);
				if (match.Success)
				{
					return match.Groups[0].Value;
				}
				return hostname;
			}
			catch
			{
				return hostname;
			}
		}
		public static string GetDomain(this string url)
		{
			return url.Substring(0, url.LastIndexOf("/"));
		}
		public static string GetTimeFormat(this string vlength)
		{
			string result;
			try
			{
				// The pattern is unanchored, so any text that contains a digits:digits run enters
				// this branch. Once "00:" is prepended the string has two colons and is formatted
				// as HH:mm:ss, so "5:7" becomes "00:05:07". An hour above 23 makes DateTime.Parse
				// throw, and the catch returns empty.
				if (Regex.IsMatch(vlength, "(\\d{1,2}:\\d{1,2}:\\d{1,2})|(\\d{1,2}:\\d{1,2})"))
				{
					if (vlength.Count((char x) => x == ':') == 1)
					{
						vlength = "00:" + vlength;
					}
					if (vlength.Count((char x) => x == ':') == 1)
					{
						vlength = DateTime.Parse(vlength).ToString("mm:ss");
					}
					if (vlength.Count((char x) => x == ':') == 2)
					{
						vlength = DateTime.Parse(vlength).ToString("HH:mm:ss");
					}
					result = vlength;
					return result;
				}
				// "PT4M13S" gives "4:13", then the steps above yield "00:04:13". Text with no
				// minutes part, or with an hours part between T and the minutes, does not match
				// and returns empty.
				if (Regex.IsMatch(vlength, "T(\\d{1,2})M(\\d{1,2})S"))
				{
					string value = Regex.Match(vlength, "T(\\d{1,2})M(\\d{1,2})S").Groups[1].Value;
					string value2 = Regex.Match(vlength, "T(\\d{1,2})M(\\d{1,2})S").Groups[2].Value;
					vlength = value + ":" + value2;
					if (vlength.Count((char x) => x == ':') == 1)
					{
						vlength = "00:" + vlength;
					}
					if (vlength.Count((char x) => x == ':') == 1)
					{
						vlength = DateTime.Parse(vlength).ToString("mm:ss");
					}
					if (vlength.Count((char x) => x == ':') == 2)
					{
						vlength = DateTime.Parse(vlength).ToString("HH:mm:ss");
					}
					result = vlength;
					return result;
				}
				result = string.Empty;
				return result;
			}
			catch
			{
				result = string.Empty;
			}
			return result;
		}
		/// <summary>
		/// Only the Hours, Minutes and Seconds components are formatted, so days and fractions are
		/// dropped: 90061 seconds gives "01:01:01". Text that does not parse returns empty through
		/// the catch.
		/// </summary>
		public static string GetTimeFromSeconds(this string Str, FromTime typeoftime = FromTime.Seconds)
		{
			try
			{
				if (!string.IsNullOrEmpty(Str))
				{
					TimeSpan timeSpan = TimeSpan.FromSeconds(0.0);
					if (typeoftime == FromTime.Seconds)
					{
						timeSpan = TimeSpan.FromSeconds(double.Parse(Str));
					}
					if (typeoftime == FromTime.Milliseconds)
					{
						timeSpan = TimeSpan.FromMilliseconds(double.Parse(Str));
					}
					if (typeoftime == FromTime.Minutes)
					{
						timeSpan = TimeSpan.FromMinutes(double.Parse(Str));
					}
					Str = $"{timeSpan.Hours:D2}:{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}";
					return Str;
				}
				return string.Empty;
			}
			catch
			{
				return string.Empty;
			}
		}
		public static string HTMLStrip(this string html)
		{
			string pattern = "<.*?>";
			// The lazy match stops at the first '>', but '.' does not match a line break, so a tag
			// split over lines stays in place.
			return Regex.Replace(html, pattern, string.Empty);
		}
		public static string HtmlToText(this string htmlString)
		{
			return htmlToTextExp.Replace(htmlString, "");
		}
		public static bool IsExe(this string source)
		{
			return source.EndsWith(".exe");
		}
		public static bool IsURL(this string source)
		{
			if (!source.StartsWith("http://"))
			{
				return source.StartsWith("https://");
			}
			return true;
		}
		public static string Join<T>(this T[] x, string separator)
		{
			return string.Join(separator, x);
		}
		public static string RemoveInBetweenSpaces(this string title)
		{
			if (string.IsNullOrEmpty(title))
			{
				return title;
			}
			// Only tabs are removed, and trimming happens only when a tab was found. "a\tb"
			// becomes "ab", while "  ab  " is returned untouched.
			if (title.Contains("\t"))
			{
				title = title.Replace("\t", null);
				title = title.Trim();
			}
			return title;
		}
		public static string RemoveIncompatibleSymbols(this string title)
		{
			if (string.IsNullOrEmpty(title))
			{
				return title;
			}
			// "\\n", "\\r" and "\\t" here are two-character backslash sequences, not control
			// characters. The "&amp;" replacement deletes the entity outright, so "Tom &amp;
			// Jerry" becomes "Tom  Jerry".
			title = title.Replace("/", "-").Replace("&amp;", string.Empty).Replace("quot;", string.Empty)
				.Replace(".com", "com")
				.Replace("|", string.Empty)
				.Replace("?", string.Empty)
				.Replace("\\n", string.Empty)
				.Replace("\\r", string.Empty)
				.Replace("\\r\\n", string.Empty)
				.Replace("\\n\\r", string.Empty)
				.Replace("\\t", string.Empty)
				.Replace("&nbsp;", " ")
				.Replace("&#39;", "'");
			title = title.Replace("\\", "-");
			title = title.Replace("\"", "-");
			title = title.Replace("<", "-");
			title = title.Replace(">", "-");
			title = title.Replace('\u2028', '2');
			return title.Trim();
		}
		public static string Slice(this string x, int start, int end)
		{
			// Takes the characters from start up to, but not including, end. Indices out of range
			// are clipped instead of throwing, and end <= start gives an empty string:
			// "abcdef".Slice(2, 4) is "cd".
			return new string(x.Skip(start).Take(end - start).ToArray());
		}
		public static string StringDurationToSeconds(this string duration)
		{
			// Splits on ':' and weights the parts from the left, so "1:02:03" gives "3723" and
			// "2:03" gives "123". Four or more parts give empty, and a part that is not a number
			// throws FormatException.
			string[] array = duration.Split(Convert.ToChar(":"));
			if (array.Length == 3)
			{
				return (Convert.ToInt32(array[0]) * 3600 + Convert.ToInt32(array[1]) * 60 + Convert.ToInt32(array[2])).ToString();
			}
			if (array.Length == 2)
			{
				return (Convert.ToInt32(array[0]) * 60 + Convert.ToInt32(array[1])).ToString();
			}
			if (array.Length == 1)
			{
				return Convert.ToInt32(array[0]).ToString();
			}
			return string.Empty;
		}
	}
}
