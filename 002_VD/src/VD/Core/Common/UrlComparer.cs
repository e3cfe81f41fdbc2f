using System;
using System.Collections.Generic;
using System.Text;

namespace VD.Core.Common
{
    /// <summary>
    /// Compares addresses by their text once escapes written by pages ("\/", "\u0026", "&amp;")
    /// are undone and characters that can't stand in a URL (spaces, quotes, backslashes, control
    /// and non-ASCII characters) are dropped, so a link copied out of a script matches the one
    /// requested.
    /// </summary>
    public class UrlComparer<T> : IEqualityComparer<T>
    {
        private const string UrlCharacters = "-._~:/?#[]@!$&'()*+,;=%";

        public bool Equals(T x, T y)
        {
            if (x == null || y == null)
            {
                return x == null && y == null;
            }
            return string.Equals(RemoveInvalidCharacters(x.ToString()), RemoveInvalidCharacters(y.ToString()), StringComparison.Ordinal);
        }

        public int GetHashCode(T obj)
        {
            return obj == null ? 0 : RemoveInvalidCharacters(obj.ToString()).GetHashCode();
        }

        public static string RemoveInvalidCharacters(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }
            string unescaped = url.Replace("\\/", "/")
                .Replace("\\u0026", "&")
                .Replace("&amp;", "&");
            var result = new StringBuilder(unescaped.Length);
            foreach (char c in unescaped)
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || UrlCharacters.IndexOf(c) >= 0)
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }
    }
}
