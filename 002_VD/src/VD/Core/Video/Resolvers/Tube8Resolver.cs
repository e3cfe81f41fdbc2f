/*
 * Turns a video page into one direct stream location. The title comes from the main-title heading,
 * or else from the page's flashvars JSON. That JSON is cut out with two regular expressions and
 * parsed with Json.NET, and the best of four quality URLs that is not empty or "false" is chosen.
 * Duration and thumbnail are attached to it, and metadata is built from the description, the Tags
 * list and the Submitted by link. The ParseVideoInfo overloads read a standard_url field from a
 * separate JSON response.
 */
namespace VD.Core.Video.Resolvers
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using Newtonsoft.Json.Linq;
    using VD.Core.Enums;
    using VD.Core.Helpers;
    using VD.Core.Localization;
    using VD.Core.Models;

    /// <summary>
    /// Class Tube8Resolver.
    /// </summary>
    public class Tube8Resolver : BaseResolver
    {
        /// <summary>
        /// The SiteName.
        /// </summary>
        public const string SiteName = "Tube8";

        /// <summary>
        /// The URL_PATTERN.
        /// </summary>
        public const string URL_PATTERN = @"(https?://)?(www.)?[tT][uU][bB][eE]8.[cC][oO][mM]/[a-z]*/.*/(?<video_id>[0-9]*)";

        /// <summary>
        /// The VIDEO_STREAM_DOMAINS.
        /// </summary>
        public static string[] VIDEO_STREAM_DOMAINS = new string[] { "tube8.com" };

        /// <summary>
        /// The FLASH_VARS_PATTERN.
        /// </summary>
        private const string FLASH_VARS_PATTERN = "flashvars = {\".+}";

        /// <summary>
        /// The FLASH_VARS_JSON_PATTERN.
        /// </summary>
        private const string FLASH_VARS_JSON_PATTERN = "(?!flashvars = ){\".+}";

        /// <summary>
        ///  The VIDEOINFO_URL_PATTERN
        /// </summary>
       private const string VIDEOINFO_URL_PATTERN = "http://www.tube8.com/ajax/getVideoDownloadURL.php?={0}&hash={1}&video={2}";

        /// <summary>
        /// Gets a value indicating whether this instance is adult content.
        /// </summary>
        /// <value><c>true</c> if this instance is adult content; otherwise, <c>false</c>.</value>
        public override bool IsAdultContent()
        {
            return true;
        }

        /// <summary>
        /// Gets the main page of server.
        /// </summary>
        /// <value>The main page of server.</value>
        public static ResourceLocation MainPageOfServer
        {
            get
            {
                return new ResourceLocation("http://www.tube8.com/");
            }
        }

        /// <summary>
        /// Parses the video info.
        /// </summary>
        /// <param name="infoContent">Content of the info.</param>
        /// <returns>VideoInfo.</returns>
        /// <exception cref="System.Exception"></exception>
        public VideoInfo ParseVideoInfo(string infoContent)
        {
            var infoOfVideo = new VideoInfo();

            var sUrl = StringHelper.JustAfter(infoContent, "\"standard_url\":\"", "\"");

            if (sUrl == null)
            {
                throw new Exception();
            }

            sUrl = sUrl.Replace("\\", string.Empty);
            infoOfVideo.MappedURL = new ResourceLocation(sUrl);

            return infoOfVideo;
        }

        /// <summary>
        /// Parses the video info.
        /// </summary>
        /// <param name="infoURL">The info URL.</param>
        /// <returns>VideoInfo.</returns>
        public VideoInfo ParseVideoInfo(ResourceLocation infoURL)
        {
            string dataOfInfo = this.GetData(infoURL, 35000);
            return this.ParseVideoInfo(dataOfInfo);
        }

        /// <summary>
        /// Resolves the video URL.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="pageData">The page data.</param>
        /// <param name="videoTitle">The video title.</param>
        /// <param name="mirrors">The mirrors.</param>
        /// <param name="metaData">The meta data.</param>
        /// <returns>ResourceLocation.</returns>
        protected override ResourceLocation ResolveVideoURL(string url, string pageData, out string videoTitle, out ResourceLocation[] mirrors, out VideoMetaData metaData)
        {
            videoTitle = string.Empty;
            mirrors = null;
            metaData = new VideoMetaData();

            var data = StringHelper.JustAfter(pageData, "<h1 class=\"main-title\">", "</h1>");
            if (!string.IsNullOrWhiteSpace(data))
            {
                var title = StringHelper.JustAfter(System.Text.RegularExpressions.Regex.Replace(data, "\t|\n|\r", string.Empty), "<span class=\"item\">", "</span>");

                if (!string.IsNullOrEmpty(title))
                {
                    videoTitle = title.Trim();
                }
            }

            // Without Singleline, . does not cross line breaks, so the flashvars object must sit
            // on one line; the greedy .+} runs to the last } on that line.
            var flash_match = Regex.Match(pageData, FLASH_VARS_PATTERN);
            ResourceLocation streamLocation = null;
            if (flash_match.Success)
            {
                // The match starts at the first {" inside the flashvars text, which drops the
                // "flashvars = " prefix and leaves text that JObject.Parse can read.
                var match = Regex.Match(flash_match.Value, FLASH_VARS_JSON_PATTERN);
                if (match.Success)
                {
                    var obj = JObject.Parse(match.Value);
                    //video info
                    if (string.IsNullOrWhiteSpace(videoTitle))
                    {
                        // The JSON title is only used when the heading gave nothing.
                        videoTitle = obj["video_title"].ToString();
                    }

                    // An explicit string cast of a missing key gives null, which the
                    // IsNullOrWhiteSpace checks below treat like an absent quality.
                    var quality_180p = (string)obj["quality_180p"];
                    var quality_240p = (string)obj["quality_240p"];
                    var quality_480p = (string)obj["quality_480p"];
                    var quality_720p = (string)obj["quality_720p"];
                    var imageUrl = WebUtility.UrlDecode(obj["image_url"].ToString());

                    // video qualities
                    string videoUrlRaw = string.Empty;

                    // Qualities are tried from 720p down to 180p, and a value of "false" counts as
                    // absent. For example, if 720p is "false" and 480p holds a URL, the 480p URL
                    // is used.
                    if (!string.IsNullOrWhiteSpace(quality_720p) && !quality_720p.Equals("false", System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        videoUrlRaw = quality_720p;
                    }
                    else if (!string.IsNullOrWhiteSpace(quality_480p) && !quality_480p.Equals("false", System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        videoUrlRaw = quality_480p;
                    }
                    else if (!string.IsNullOrWhiteSpace(quality_240p) && !quality_240p.Equals("false", System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        videoUrlRaw = quality_240p;
                    }
                    else if (!string.IsNullOrWhiteSpace(quality_180p) && !quality_180p.Equals("false", System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        videoUrlRaw = quality_180p;
                    }

                    if (string.IsNullOrWhiteSpace(videoUrlRaw))
                    {
                        throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"));
                    }

                    var videoUrl = videoUrlRaw;
                    int duration;
                    // The duration is the raw text between "video_duration": and the next comma.
                    // TryParse leaves 0 when it is missing or quoted, as in "\"123\"".
                    int.TryParse(StringHelper.JustAfter(flash_match.Value, "\"video_duration\":", ","), out duration);

                    streamLocation = new ResourceLocation(videoUrl)
                    {
                        ThumbnailUrl = imageUrl,
                        Duration = duration
                    };

                    mirrors = new ResourceLocation[] { streamLocation };
                    metaData = this.GetVideoMetaData(pageData, videoTitle);
                }
            }

            // This is null when the page has no flashvars object; mirrors then stay null and
            // metaData stays empty.
            return streamLocation;
        }

        /// <summary>
        /// Gets the video meta data.
        /// </summary>
        /// <param name="pageData">The page data.</param>
        /// <param name="videoTitle">The video title.</param>
        /// <returns>VideoMetaData.</returns>
        private VideoMetaData GetVideoMetaData(string pageData, string videoTitle)
        {
            var subTitle = StringHelper.JustAfter(pageData, "<meta name=\"description\" content=\"", "\" />");

            var tags = GetVideoTags(pageData);
            var comment = "Downloaded with TelmeLin";
            string producer = "";
            string producerLink = "";
            GetProducerAndAuthorLink(pageData, out producer, out producerLink);
            var contentProvider = SiteName;

            return new VideoMetaData()
           {
               Title = videoTitle,
               SubTitle = subTitle,
               Rating = 0,
               Tags = tags,
               Producer = producer,
               Comment = comment,
               ContentProvider = contentProvider,
               VideoUrl = producerLink
           };
        }

        /// <summary>
        /// Gets the video tags.
        /// </summary>
        /// <param name="pageData">The page data.</param>
        /// <returns>System.String.</returns>
        private string GetVideoTags(string pageData)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(SiteName);

            // Each <a ...>...</a> in the Tags segment yields, in group 1, everything between "<a"
            // and "</a>", which GetTag reduces to the bold link text.
            if (pageData.Contains("Tags:"))
            {
                string res = StringHelper.JustAfter(pageData, "Tags:", "</li>");
                string pat = "<a(.*?)</a>";

                // Instantiate the regular expression object.
                Regex r = new Regex(pat);
                var matches = r.Matches(res);

                foreach (var match in matches)
                {
                    string matchValue = ((Match)match).Groups[1].ToString();

                    var ta = this.GetTag(matchValue);
                    sb.Append(", " + ta);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the tag.
        /// </summary>
        /// <param name="tagRes">The tag res.</param>
        /// <returns>System.String.</returns>
        private string GetTag(string tagRes)
        {
            // dd is the text from the href value to the first '>', so searching for dd + "><b>"
            // lands just before the bold text. For example, for ' href="/t/x/"><b>x</b>', dd is
            // '/t/x/"' and the result is "x".
            string dd = StringHelper.JustAfter(tagRes, "href=\"", ">");
            return StringHelper.JustAfter(tagRes, dd + "><b>", "</b>");
        }

        /// <summary>
        /// Gets the producer and author link.
        /// </summary>
        /// <param name="pageData">The page data.</param>
        /// <param name="producer">The producer.</param>
        /// <param name="authorLink">The author link.</param>
        private void GetProducerAndAuthorLink(string pageData, out string producer, out string authorLink)
        {
            producer = "";
            authorLink = "";
            // Only anchors that contain href are used, and the last such link in the segment wins
            // because each one overwrites the values before it.
            if (pageData.Contains("Submitted by:"))
            {
                string res = StringHelper.JustAfter(pageData, "Submitted by:", "</li>");
                string pat = "<a(.*?)</a>";

                // Instantiate the regular expression object.
                Regex r = new Regex(pat);
                var matches = r.Matches(res);

                foreach (var match in matches)
                {
                    string matchValue = ((Match)match).Groups[1].ToString();

                    if (matchValue.Contains("href"))
                    {
                        producer = GetProducer(matchValue);
                        authorLink = StringHelper.JustAfter(matchValue, "href=\"", "\"");
                    }
                }
            }
        }

        /// <summary>
        /// Gets the producer.
        /// </summary>
        /// <param name="tagRes">The tag res.</param>
        /// <returns>System.String.</returns>
        private string GetProducer(string tagRes)
        {
            // Group 1 stops before "</a>", and a name need not be bold, so "</b>" is appended to
            // give JustAfter an end marker. For example, ' href="/u/n">name' yields "name".
            tagRes += "</b>";
            string dd = StringHelper.JustAfter(tagRes, "href=\"", ">");
            return StringHelper.JustAfter(tagRes, dd + ">", "</b>");
        }

        /// <summary>
        /// Gets the default extension to save
        /// </summary>
        public override string DefaultVideoExtension
        {
            get
            {
                return ".mp4";
            }
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <param name="pageData">The page data.</param>
        /// <returns>System.String.</returns>
        protected override string GetTitle(string pageData)
        {
            try
            {
                // The script variable is tried first; the regex scan below is only a fallback for
                // when it is missing or empty.
                string title = StringHelper.JustAfter(pageData, "var videotitle=\"", "\";");

                if (string.IsNullOrEmpty(title))
                {
                    try
                    {
                        string videoTitlePattern = @"(videotitle\s*=\s*\D*\w*)";
                        var option = RegexOptions.None;
                        Regex rVideoSource = new Regex(videoTitlePattern, option);
                        foreach (Match matchedItem in rVideoSource.Matches(pageData))
                        {
                            if (matchedItem.Success)
                            {
                                // The second quote-delimited piece is the title: matched text
                                // starting videotitle = "my-clip" gives "my-clip", which becomes
                                // "my clip" below. Fewer than two pieces throws, and the catch
                                // turns that into an empty title.
                                title = matchedItem.Value.Split(new string[] { "\"" }, StringSplitOptions.RemoveEmptyEntries)[1];
                                if (!string.IsNullOrEmpty(title))
                                {
                                    string videoIDpattern = @"(videoId\s*=\s*\D*\w*)";
                                    var option1 = RegexOptions.None;
                                    Regex rVideoSource1 = new Regex(videoIDpattern, option1);
                                    foreach (Match matchedItemID in rVideoSource1.Matches(pageData))
                                    {
                                        if (matchedItemID.Success)
                                        {
                                            var id = matchedItemID.Value.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries)[1];
                                        }
                                    }
                                }

                                if (!string.IsNullOrEmpty(title))
                                {
                                    title = title.Replace("-", " ");
                                }

                                return title;
                            }
                        }
                    }
                    catch
                    {
                        title = string.Empty;
                    }
                }

                return title;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Reads the length of the video.
        /// </summary>
        /// <param name="pageData">The page data.</param>
        /// <returns>System.String.</returns>
        protected override string ReadVideoLength(string pageData)
        {
            try
            {
                // The duration is read from a commented-out list item in the page markup.
                string videoLength = StringHelper.JustAfter(pageData, "<!--li><strong>Duration:</strong>", "</li");
                if (!string.IsNullOrEmpty(videoLength))
                {
                    videoLength = videoLength.Trim();
                }

                return videoLength;
            }
            catch
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the unix epoch.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <returns>System.Int64.</returns>
        private long GetUnixEpoch(DateTime dateTime)
        {
            // Returns milliseconds, not seconds, since 1970-01-01 UTC; one second past the epoch
            // gives 1000.
            return (long)(dateTime.ToUniversalTime() -
                   new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }
    }
}
