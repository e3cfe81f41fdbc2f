using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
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

        /// <summary>
        /// Binary units with up to two decimals, as the apps show sizes: 1536 gives "1.5 KB" and
        /// 1024 gives "1024 B".
        /// </summary>
        public static string FormatFileSize(long size)
        {
            string[] units = { "B", "KB", "MB", "GB" };
            double value = size;
            int unit = 0;
            while (value > 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return value.ToString("0.##", CultureInfo.InvariantCulture) + " " + units[unit];
        }

        /// <summary>
        /// The text as a file name: the characters that file names can't hold are left out and the
        /// spaces around it trimmed.
        /// </summary>
        public static string FormatFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' });
            return new string(fileName.Where(c => !invalid.Contains(c) && !char.IsControl(c)).ToArray()).Trim();
        }

        /// <summary>
        /// The stream quality just above the given level, so that a stream of a lower quality
        /// than the result is at most the level asked for; above the highest level, any.
        /// </summary>
        public static int NextQualityLevel(VideoQuality quality)
        {
            var higher = Enum.GetValues(typeof(VideoQuality)).Cast<int>().Where(q => q > (int)quality).ToList();
            return higher.Count > 0 ? higher.Min() : int.MaxValue;
        }

        public static void Add<T>(ICollection<T> target, IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                target.Add(item);
            }
        }

        /// <summary>
        /// Compares two versions written as numbers with dots, part by part, a missing part
        /// counting as 0 and a part that is no number as 0: below 0 when a is older than b, 0 when
        /// they are the same, above 0 when a is newer ("2.10" against "2.9.5" gives 1).
        /// </summary>
        public static int CompareAppVersions(string a, string b)
        {
            var partsA = (a ?? string.Empty).Trim().Split('.');
            var partsB = (b ?? string.Empty).Trim().Split('.');
            for (int i = 0; i < Math.Max(partsA.Length, partsB.Length); i++)
            {
                long x = i < partsA.Length ? VersionPart(partsA[i]) : 0;
                long y = i < partsB.Length ? VersionPart(partsB[i]) : 0;
                if (x != y)
                {
                    return x < y ? -1 : 1;
                }
            }
            return 0;
        }

        private static long VersionPart(string part)
        {
            long value;
            return long.TryParse(part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        /// <summary>
        /// A copy of the object that can be changed without changing it: its own Clone where it
        /// has one, else a copy of its public state through JSON. Null gives null.
        /// </summary>
        public static T Clone<T>(T source) where T : class
        {
            if (source == null)
            {
                return null;
            }
            var cloneable = source as ICloneable;
            if (cloneable != null)
            {
                return (T)cloneable.Clone();
            }
            return (T)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(source), source.GetType());
        }

        /// <summary>
        /// The two-letter code of the user's country from the machine's regional settings ("DE"),
        /// or "" when they name none (the invariant region, "IV").
        /// </summary>
        public static string Country
        {
            get
            {
                try
                {
                    string code = RegionInfo.CurrentRegion.TwoLetterISORegionName;
                    return code == "IV" ? string.Empty : code;
                }
                catch (ArgumentException)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// The free bytes of the drive with the given root, or -1 when it can't be read.
        /// </summary>
        public static long GetTotalFreeSpace(string driveName)
        {
            try
            {
                return new DriveInfo(driveName).AvailableFreeSpace;
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
