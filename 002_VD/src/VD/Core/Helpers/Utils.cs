using System;
using System.Net;
using VD.Core.Enums;

namespace VD.Core.Helpers
{
    public class Utils
    {
        /// <summary>
        /// 312 gives "00:05:12".
        /// </summary>
        public static string GetDuration(int seconds)
        {
            return StringHelper.FormatTime(TimeSpan.FromSeconds(seconds));
        }

        /// <summary>
        /// HTML-decodes the text; null stays null.
        /// </summary>
        public static string SafeHTMLDecode(string text)
        {
            return string.IsNullOrEmpty(text) ? text : WebUtility.HtmlDecode(text);
        }

        /// <summary>
        /// Maps the subtype of a mime type ("mp4", "webm", "x-flv", "3gpp") to its stream type.
        /// Returns false for any other text.
        /// </summary>
        public static bool StreamTypeFromString(string rawType, out VideoStreamTypes streamType)
        {
            streamType = VideoStreamTypes.MP4;
            switch ((rawType ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "mp4":
                    streamType = VideoStreamTypes.MP4;
                    return true;
                case "webm":
                    streamType = VideoStreamTypes.WebM;
                    return true;
                case "flv":
                case "x-flv":
                    streamType = VideoStreamTypes.FLV;
                    return true;
                case "3gpp":
                case "3gp":
                    streamType = VideoStreamTypes.ThreeGP;
                    return true;
                default:
                    return false;
            }
        }
    }
}
