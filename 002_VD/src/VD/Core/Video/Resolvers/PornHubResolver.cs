/*
 * Resolves an adult-video page into as many as three MP4 locations, at 720, 480 and 240 lines,
 * read from player_quality_ variables in the page script. The title, duration and thumbnail come
 * from the flashvars JSON object, parsed with Json.NET. ResolveVideoURL throws the localized
 * UnableToObtainInitialInfo error when the flashvars body is missing or when no quality URL is
 * usable. GetTitle and ReadVideoLength read the title element and the flashvars duration
 * separately from that path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using VD.Core.Enums;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Models;
using Newtonsoft.Json.Linq;
using System.Net;

namespace VD.Core.Video.Resolvers
{
    public class PornHubResolver : BaseResolver
    {
        #region members

        public static string[] VIDEO_STREAM_DOMAINS = new string[] { "pornhub.com" };
        public const string SiteName = "PornHub";
        /// <summary>
        /// Letter classes match the host in any case, and the view key part accepts zero or more
        /// digits.
        /// </summary>
        public const string URL_PATTERN = @"(http://)?.*[Pp][Oo][Rr][Nn][Hh][Uu][Bb]\.[Cc][Oo][Mm]/view_video.php\?viewkey=[0-9]*";
        /// <summary>
        /// GetTitle keeps the text of the title element that comes before this suffix.
        /// </summary>
        public const string TitleDelimiter = @" - Pornhub.com";

        private const string FLASH_VARS_PATTERN = @"var flashvars_[0-9]* = {"".+}}";
        private const string FLASH_VARS_JSON_PATTERN = @"(?!var flashvars_[0-9]* = ){"".+};";
        /// <summary>
        /// Matches a script line that begins with a player_quality_ assignment. The greedy .+ runs
        /// to the last '; on that line, so several assignments on one line land in a single match.
        /// </summary>
        private const string FLASH_QUALITYURLS_PATTERN = @"var player_quality_[0-9]+p = '.+';";
        private const string FLASH_QUALITYURLS_GROUPS_PATTERN = @"var player_quality_([0-9]+)p = '(.*?)';"; //::Group1 -> Quality , Group2 -> function Url
        #endregion


        #region ResourceResolver members

        public override bool IsAdultContent()
        {
            return true;
        }

        public static ResourceLocation MainPageOfServer => new ResourceLocation("http://pornhub.com/");

        #endregion


        #region ResourceResolver's members

        /// <summary>
        /// Builds the JSON object from the text after the first var flashvars_ marker. It takes the
        /// body between { and }; and wraps it in braces again for JObject.Parse.
        /// </summary>
        protected override ResourceLocation ResolveVideoURL(string url, string pageData, out string videoTitle, out ResourceLocation[] mirrors, out VideoMetaData metaData)
        {
            videoTitle = string.Empty;
            mirrors = null;
            metaData = new VideoMetaData();

            var jsonVars = StringHelper.JustAfter(pageData, "var flashvars_");
            var flashVarsBody = StringHelper.JustAfter(jsonVars, "{", "};");
            jsonVars = "{"+flashVarsBody + "}";
            // The body is checked rather than the wrapped string, which is never empty. An empty
            // body means no flashvars object was found.
            if (string.IsNullOrEmpty(flashVarsBody))
            {
                throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"));
            }

            var flashVarValues = JObject.Parse(jsonVars);

            // video_title, image_url and video_duration must all be present, because a missing key
            // makes the indexer return null and the ToString call throw.
            videoTitle = flashVarValues["video_title"].ToString();
            var imageUrl = WebUtility.UrlDecode(flashVarValues["image_url"].ToString());
            var lenStr = flashVarValues["video_duration"].ToString();
            int len = 0;
            // A non-numeric duration leaves len at 0.
            int.TryParse(lenStr, out len);
            var url240p = StringHelper.JustAfter(pageData, "var player_quality_240p = '", "'");
            var url480p = StringHelper.JustAfter(pageData, "var player_quality_480p = '", "'");
            var url720p = StringHelper.JustAfter(pageData, "var player_quality_720p = '", "'");
            var res = new List<ResourceLocation>();
            // A quality variable set to the literal false, in any letter case, is skipped just
            // like an empty one.
            var fl = "false";
            // Entries are added highest first, so res[0], the returned location, is the best
            // quality present. For example, with only 480 and 240 URLs, res[0] is the 640x480
            // entry.
            if(!string.IsNullOrWhiteSpace(url720p) && !url720p.Equals(fl, StringComparison.CurrentCultureIgnoreCase))
                res.Add(new ResourceLocation(url720p){ThumbnailUrl = imageUrl, Duration = len, VideoStreamQuality = 1000, VideoHeight = 720, VideoWidth = 1280, Resolution = "1280x720", StreamType = VideoStreamTypes.MP4});
            if (!string.IsNullOrWhiteSpace(url480p) && !url480p.Equals(fl, StringComparison.CurrentCultureIgnoreCase))
                res.Add(new ResourceLocation(url480p) { ThumbnailUrl = imageUrl, Duration = len, VideoStreamQuality = 100, VideoHeight = 480, VideoWidth = 640, Resolution = "640x480", StreamType = VideoStreamTypes.MP4 });
            if (!string.IsNullOrWhiteSpace(url240p) && !url240p.Equals(fl, StringComparison.CurrentCultureIgnoreCase))
                res.Add(new ResourceLocation(url240p) { ThumbnailUrl = imageUrl, Duration = len, VideoStreamQuality = -100, VideoHeight = 240, VideoWidth = 320, Resolution = "320x240", StreamType = VideoStreamTypes.MP4 });

            if (res.Count == 0)
            {
                throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"));
            }

            var mappedURL = res[0];
            mirrors = res.ToArray();
            metaData = GetVideoMetaData(pageData, videoTitle);
            return mappedURL;
        }

        /// <summary>
        /// Picks the largest numeric quality among the player_quality_ assignments in the first
        /// match. For example, 720p 'a' and 480p 'b' on one line give 'a'. Returns null when
        /// nothing matches or no quality number parses.
        /// </summary>
        private string GetMaxQualityUrl(string pageData)
        {
            string maxQualityUrl = null;

            Match qualitiesMatch = Regex.Match(pageData, FLASH_QUALITYURLS_PATTERN);
            if (qualitiesMatch.Success)
            {
                MatchCollection concreteQualitiesMatches = Regex.Matches(qualitiesMatch.Value, FLASH_QUALITYURLS_GROUPS_PATTERN);
                if (concreteQualitiesMatches.Count > 0)
                {
                    Dictionary<int, string> qualitiesDict = new Dictionary<int, string>();
                    foreach (Match match in concreteQualitiesMatches)
                    {
                        int quality = 0;
                        if (Int32.TryParse(match.Groups[1].Value, out quality))
                        {
                            qualitiesDict.Add(quality, match.Groups[2].Value);
                        }
                    }

                    if (qualitiesDict.Count > 0)
                    {
                        var maxQuality = qualitiesDict.Max(x => x.Key);
                        maxQualityUrl = qualitiesDict[maxQuality];
                    }
                }
            }

            return maxQualityUrl;
        }

        private VideoMetaData GetVideoMetaData(string pageData, string videoTitle)
        {
            //SubTitle
            string VideoDescription = StringHelper.JustAfter(pageData, @"<meta name=""description"" content=""", @""" />");
            string VideoTags = SiteName;
            string Comment = "Downloaded with TelmeLin";
            string Producer = "";
            string VideoUrl = "";
            string ContentProvider = SiteName;

            return new VideoMetaData
            {
                Title = videoTitle,
                SubTitle = VideoDescription,
                Rating = 0,
                Tags = VideoTags,
                Producer = Producer,
                Comment = Comment,
                ContentProvider = ContentProvider,
                VideoUrl = VideoUrl
            };
        }
        #endregion

        #region Protected

        /// <summary>
        /// Writes each char code as lowercase hex with at least two digits. 'A' is 65 and becomes
        /// 41, so Hi gives 4869, and codes above 255 produce more digits.
        /// </summary>
        public string ConvertStringToHex(string asciiString) 
        {
            string hex = "";
            string str = asciiString;

            for (int i = 0; i < str.Length; i++)
            {
                int val = str[i];
                hex += string.Format("{0:x2}", Convert.ToUInt32(val.ToString()));
            }

            return hex;
        }

        /// <summary>
        /// Returns the title text before TitleDelimiter. When the delimiter is absent, IndexOf
        /// gives -1, Substring throws, and the catch leads to an empty string.
        /// </summary>
        protected override string GetTitle(string pageData)
        {
            try
            {
                string titleFull = StringHelper.JustAfter(pageData, "<title>", "</title>");
                int delimiterIndex = titleFull.IndexOf(TitleDelimiter, StringComparison.CurrentCulture);
                string title = titleFull.Substring(0, delimiterIndex);
                string videoId = StringHelper.JustAfter(pageData, "'vkey': '", "'");
                return title;
            }
            catch { }

            return string.Empty;
        }

        protected override string ReadVideoLength(string pageData)
        {
            // The duration is searched for only in the text after the first flashvars marker, so
            // an earlier video_duration is ignored.
            string durationStr = StringHelper.JustAfter(StringHelper.JustAfter(pageData, "flashvars"), "\"video_duration\":\"", "\"");
            return durationStr;
        }

        #endregion

        #region convert

        #endregion
    }
}
