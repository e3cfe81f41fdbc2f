/*
 * Turns a CollegeHumor video page into download locations and metadata. ResolveVideoURL takes the
 * numeric id from the page URL, fetches an XML description for that id through ParseVideoInfo, and
 * builds F4M locations from its hq and file entries. The title, tags, producer and year are
 * scraped separately from the page HTML by the private helpers and combined in GetVideoMetaData.
 * When the XML has an hq entry it becomes the mapped URL and the normal file becomes a second
 * mirror; otherwise the normal file is the only location.
 */
using System;
using System.Web;
using System.Text;
using System.Text.RegularExpressions;

using VD.Core.Helpers;
using VD.Core.Models;
using VD.Core.Enums;


namespace VD.Core.Video.Resolvers
{
    using Newtonsoft.Json.Linq;

    public class CollegeHumorResolver : BaseResolver
    {
        public const string SiteName = "CollegeHumor";

        /// <summary>
        /// The videoid group captures the digits between "/video/" and the next slash, so
        /// "…/video/6712345/some-title" yields "6712345"; because the group is [0-9]*, an empty id
        /// also matches.
        /// </summary>
        public const string URL_PATTERN = @"[http://]?(\w*.)?[cC][oO][lL][lL][eE][gG][eE][hH][uU][mM][oO][rR].[cC][oO][mM]/[vV][iI][dD][eE][oO]/(?<videoid>[0-9]*)/";

        private const string TitleDelimiter = " - ";

        private const string VIDEO_INFO_URL_PATTERN = @"http://www.collegehumor.com/moogaloop/video/{0}";

        public static string[] VIDEO_STREAM_DOMAINS = new string[] { "collegehumor.com" };

        public static ResourceLocation MainPageOfServer { get { return new ResourceLocation("http://collegehumor.com/"); } }

        /// <summary>
        /// Reads each value from the CDATA section of its element. A null argument yields a
        /// VideoInfo with no mapped URL and no mirrors, and ResolveVideoURL then returns that null
        /// location.
        /// </summary>
        public VideoInfo ParseVideoInfo(string infoContent)
        {
            VideoInfo info = new VideoInfo();

            if (infoContent != null)
            {
                string hqURL = StringHelper.JustAfter(infoContent, @"<hq><![CDATA[", @"]]></hq>");
                string normalURL = StringHelper.JustAfter(infoContent, @"<file><![CDATA[", @"]]></file>");
                string thumbnailUrl = StringHelper.JustAfter(infoContent, @"<thumbnail><![CDATA[", @"]]></thumbnail>");
                // The duration element is integer-divided by 1000, so 95500 becomes 95;
                // Convert.ToInt64 throws on text that is not a whole number.
                int duration = (int)(Convert.ToInt64(StringHelper.JustAfter(infoContent, @"<duration>", @"</duration>")) / 1000);

                if (hqURL != null)
                {                    
                    // Only the mapped hq URL gets the hdcore/g query, with g set to a fresh
                    // CreateGUID string; the second mirror keeps the plain file URL.
                    hqURL += string.Format(@"?hdcore=2.6.8&g={0}", CreateGUID());
                    // The hq entry is built with 1000 as its fourth constructor argument and the
                    // normal file with 1. Both entries share the same thumbnail and duration.
                    info.MappedURL = new F4MResourceLocation(hqURL, new ResourceLocation(hqURL), F4MProtocol.F4M, 1000) { StreamType = VideoStreamTypes.MP4, ThumbnailUrl = thumbnailUrl, Duration = duration };                    
                    info.Mirrors = new ResourceLocation[2]; 
                    info.Mirrors[0] = info.MappedURL;
                    info.Mirrors[1] = new F4MResourceLocation(normalURL, new ResourceLocation(normalURL), F4MProtocol.F4M,1) { StreamType = VideoStreamTypes.MP4, ThumbnailUrl = thumbnailUrl, Duration = duration }; 
                }
                else
                {
                    // Without an hq entry, the normal file URL receives the query and becomes the
                    // single mirror, the same object as MappedURL.
                    normalURL += string.Format(@"?hdcore=2.6.8&g={0}", CreateGUID());
                    info.MappedURL = new F4MResourceLocation(normalURL, new ResourceLocation(normalURL), F4MProtocol.F4M,1) { StreamType = VideoStreamTypes.MP4, ThumbnailUrl = thumbnailUrl, Duration = duration };
                    info.Mirrors = new[] { info.MappedURL };
                }
            }
            else
            {
                info.MappedURL = null;
                info.Mirrors = null;
            }

            return info;
        }

        public VideoInfo ParseVideoInfo(ResourceLocation infoURL)
        {
            return ParseVideoInfo(GetData(infoURL, 35 * 1000));
        }

        public override string DefaultVideoExtension { get { return ".mp4"; } }

        /// <summary>
        /// Cuts the first title element at the first " - ", so "Cat Prank - CollegeHumor Video"
        /// gives "Cat Prank"; without the delimiter the whole title is returned.
        /// </summary>
        protected override string GetTitle(string pageData)
        {
            string content = StringHelper.JustAfter(pageData, @"<title>", @"</title>");

            int titleDelimiterStart = content.IndexOf(TitleDelimiter, StringComparison.CurrentCulture);
            if (titleDelimiterStart == -1)
                return content;
            return content.Substring(0, titleDelimiterStart);
        }

        protected override string ReadVideoLength(string pageData)
        {
            return String.Empty;
        }

        /// <summary>
        /// Throws a plain Exception when the URL does not match URL_PATTERN. The id is formatted
        /// into VIDEO_INFO_URL_PATTERN, so the XML request happens before the title and metadata
        /// are read from pageData.
        /// </summary>
        protected override ResourceLocation ResolveVideoURL(string url, string pageData, out string videoTitle, out ResourceLocation[] mirrors, out VideoMetaData metaData)
        {
            Match mUrl = Regex.Match(url, URL_PATTERN);
            if (!mUrl.Success)
                throw new Exception();

            string vid = mUrl.Groups["videoid"].Value;
            VideoInfo vInfo = ParseVideoInfo(new ResourceLocation(string.Format(VIDEO_INFO_URL_PATTERN, vid)));
            videoTitle = GetTitle(pageData);
            mirrors = vInfo.Mirrors;

            metaData = GetVideoMetaData(pageData, videoTitle);
            // Replaces the author link that GetVideoMetaData stored in VideoUrl with the page URL.
            metaData.VideoUrl = url;
            return vInfo.MappedURL;
        }

        /// <summary>
        /// Builds 12 letters from code 65 plus Random.Next(0, 25), which gives 'A' through 'Y'
        /// because the upper bound is exclusive. The generator is seeded with the current second,
        /// so calls within the same second return the same string.
        /// </summary>
        private string CreateGUID()
        {
            Random rand = new Random(DateTime.Now.Second);
            byte[] ip = new byte[12];
            for (int i = 0; i < 12; i++)
                ip[i] = (byte)(65 + (rand.Next(0, 25)));
            return System.Text.Encoding.UTF8.GetString(ip, 0, ip.Length);
        }

        private string GetAuthorLink(string producer)
        {
            return string.Format(@"http://www.youtube.com/user/{0}?feature=watch", producer);
        }
        private string GetP(string pRes)
        {
            string tagHref = StringHelper.JustAfter(pRes, "href=\"", ">");
            return StringHelper.JustAfter(pRes, tagHref + ">", @"</a>");
        }
        /// <summary>
        /// Looks only inside the first cfx div and its byline paragraph. Each anchor overwrites
        /// producer, so the last anchor's text wins, and an empty string is returned when either
        /// marker is missing.
        /// </summary>
        private string GetProducer(string pageData)
        {
            string producer = "";
            string acontent;
            if (pageData.Contains("<div class=\"cfx\">"))
            {
                string Info = StringHelper.JustAfter(pageData, @"<div class=""cfx"">", @"</div>");
                if (Info.Contains("<p class=\"byline\">"))
                {
                    string tagRes = StringHelper.JustAfter(Info, @"<p class=""byline"">", @"</p>");
                    string regExpTag = "<a(.*?)</a>";
                    foreach (Match match in Regex.Matches(tagRes, regExpTag))
                    {
                        acontent = match.Groups[1].ToString();
                        producer = GetP(acontent);
                    }
                }

            }
            return producer;
        }

        private VideoMetaData GetVideoMetaData(string pageData, string videoTitle)
        {
            string subTitle = StringHelper.JustAfter(pageData, "<meta name=\"description\" content=\"", ">");
            string generes = "";
            string tags = GetVideoTags(pageData,out generes);
            string comment = "Downloaded using TelmeLin (www.video-saver.example)";
            string producer = GetProducer(pageData);
            string authorlink = GetAuthorLink(producer);
            string contentProvider = "www.collegehumor.com";
            int year = GetYear(pageData);

            return new VideoMetaData()
            {
                Title = videoTitle,
                SubTitle = subTitle,
                Rating = 0.0f,//always 0
                Tags = tags,
                Producer = producer,
                Comment = comment,
                ContentProvider = contentProvider,
                VideoUrl = authorlink,
                Genre = generes,
                Year = year
            };          
        }

        private string GetVideoTags(string pageData, out string genre)
        {
                     
            // Reads the video:tag meta content up to the tag's '>' and splits it on commas,
            // skipping empty pieces, so "funny,,sketch" gives "CollegeHumor, funny, sketch".
            string metaInfo = StringHelper.JustAfter(pageData, "property=\"video:tag\" content=\"", ">");
            StringBuilder sbTags = new StringBuilder();
            sbTags.Append(SiteName);
            if (!(string.IsNullOrEmpty(metaInfo)))
            {
                foreach (string s in metaInfo.Split(','))
                {
                    if (!string.IsNullOrEmpty(s))
                        sbTags.Append(", " + s);
                }
            }

            string str = sbTags.ToString();
            // The genre is the text between the first and second commas, which is the first page
            // tag with its leading space: " funny" in the example above.
            genre = VD.Core.Helpers.StringHelper.JustAfter(str, ",", ",");
            return str;

        }

        /// <summary>
        /// Parses the text after the first comma in the time element as an integer. Int32.TryParse
        /// accepts the leading space and sets year to 0 on failure, and any zero or negative result
        /// falls back to the current year.
        /// </summary>
        private int GetYear(string pageData)
        {
            int year = 0;

            string info = StringHelper.JustAfter(pageData, "<time class=\"date\">", "</time>");
            if (!string.IsNullOrEmpty(info))
            {
                try
                {
                    string strYear = StringHelper.JustAfter(info, ",");
                    if (!string.IsNullOrEmpty(strYear)) { Int32.TryParse(strYear, out year); };
                }
                catch
                {
                    year = DateTime.Now.Year;
                }
            }

            if (year == 0 || year < 0)
                year = DateTime.Now.Year;

            return year;
        }

    }
}
