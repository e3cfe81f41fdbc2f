/*
 * Resolves a Comedy Central page into RTMP stream locations, a title and metadata. ResolveVideoURL
 * scrapes a thumbnail and a media id from the page, trying several markers in turn. For URLs
 * containing "full-episodes" it then fetches an MRSS feed whose media:content entries each point
 * to their own mediagen document; for other URLs it fetches a single mediagen XML document.
 * ParseVideoInfo turns every rendition into an RTMPResourceLocation ranked from its height and
 * maps the best one, while ParseEpisodeInfo records each part's best stream and mirrors in the
 * inherited episodeParts dictionary. The page thumbnail is finally copied onto the returned
 * locations.
 */
using System;
using System.Linq;
using System.Web;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using System.Globalization;

using VD.Core.Helpers;
using VD.Core.Models;
using VD.Core.Enums;


namespace VD.Core.Video.Resolvers
{
    public class ComedyCentralResolver : BaseResolver
    {
        public const string SiteName = "ComedyCentral";

        public const string URL_PATTERN = @"(http://)?(www.)?(comedycentral.com|cc.com|on.cc.com|thecolbertreport.cc.com){1}/((video-clips|episodes|videos||cc-studios|video-collections|full-episodes|video-playlists)|(thecolbertreport.cc.com/videos/[a-z0-9-]*/)|([a-zA-Z0-9]+)){1}(/[a-zA-Z0-9]+)?(/[a-zA-Z0-9-._]+)?";

        private const string EPISODE_INFO_URL_PATTERN = @"http://www.comedycentral.com/feeds/mrss?uri={0}";
        private const string MEDIACONTENT_PATTERN = @"<media:content(?<params>[^>]*)/>";
        private const string RENDITION_PATTERN = @"<rendition(?<params>[^>]*)>(?<content>.*?)</rendition>";
        private const string SWF_URL_LINK = @"http://media.mtvnservices.com/player/prime/mediaplayerprime.1.12.2.swf";

        private const string TitleDelimiter = " | Comedy Central";

        private const string VIDEO_INFO_URL_PATTERN = @"http://www.comedycentral.com/feeds/mediagen/?uri={0}";

        public static string[] VIDEO_STREAM_DOMAINS = new string[] { "comedycentral.com" };

        public static ResourceLocation MainPageOfServer { get { return new ResourceLocation("http://www.cc.com/"); } }

        /// <summary>
        /// Mirrors keep the order in which renditions appear in the XML; only MappedURL is chosen,
        /// by ordering on VideoStreamQuality descending. With no rendition elements, MappedURL is
        /// null and Mirrors is empty, which makes ResolveVideoURL throw.
        /// </summary>
        public VideoInfo ParseVideoInfo(string infoContent, string swfPlayerUrl)
        {
            VideoInfo info = new VideoInfo();

            // Singleline lets ".*?" span line breaks inside a rendition, and the lazy match stops
            // at the first closing tag, so each rendition is captured separately.
            MatchCollection mcRenditions = Regex.Matches(infoContent, RENDITION_PATTERN, RegexOptions.Singleline);
            IList<RTMPResourceLocation> qualitySortedList = new List<RTMPResourceLocation>();
            foreach (Match mRendition in mcRenditions)
            {
                String renditionValue = mRendition.Value;
                string url = StringHelper.JustAfter(renditionValue, @"<src>", @"</src>");

                // int.Parse throws if a rendition lacks a numeric width or height attribute.
                int width = int.Parse(StringHelper.JustAfter(renditionValue, @"width=""", @""""));
                int height = int.Parse(StringHelper.JustAfter(renditionValue, @"height=""", @""""));
                // The duration is parsed with the invariant culture, so "123.45" reads the same
                // under any system locale, and is then truncated to 123.
                int duration = (int)Convert.ToSingle(StringHelper.JustAfter(renditionValue, @"duration=""", @""""), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                
                VideoStreamTypes type = VideoStreamTypes.FLV; 
                // Only "video/mp4" maps to MP4; any other or missing type is treated as FLV.
                switch(StringHelper.JustAfter(renditionValue, @"type=""", @""""))
                {
                    case "video/mp4":
                        type = VideoStreamTypes.MP4;
                        break;
                    case "video/x-flv":
                        type = VideoStreamTypes.FLV;
                        break;
                    default:    // Be optimistic
                        type = VideoStreamTypes.FLV;
                        break;
                }
                // The height picks the value passed as the location's third constructor argument.
                // A height of 1080 gives 2000 because it is not above 1080, 720 gives 1000, 480
                // gives 100, and 360 or less gives 1; only heights above 1080 reach 4000.
                int tempBitrate = 1;
                if (height > 1080)
                    tempBitrate = 4000;
                 else if (height > 720)
                    tempBitrate = 2000;
                else if (height > 480)
                    tempBitrate = 1000;
                else if (height > 360)
                    tempBitrate = 100;
                else
                    tempBitrate = 1;
                // Every rendition uses the same SWF player URL as its second argument. Resolution
                // is formatted as width, "x", height, for example "1280x720".
                qualitySortedList.Add(new RTMPResourceLocation(url, new ResourceLocation(swfPlayerUrl), tempBitrate) { StreamType = type, Duration = duration, 
                                                               VideoHeight = height, VideoWidth = width, Resolution = width.ToString() + "x" + height.ToString() }); 
            }

            RTMPResourceLocation bestQualityStream = (from c in qualitySortedList orderby c.VideoStreamQuality descending select c).FirstOrDefault();
            info.MappedURL = bestQualityStream;
            ResourceLocation[] renditionArray = qualitySortedList.ToArray();          
            info.Mirrors = renditionArray;

            return info;
        }

        public VideoInfo ParseVideoInfo(ResourceLocation infoURL, string swfPlayerUrl)
        {
            return ParseVideoInfo(GetData(infoURL, 35 * 1000), swfPlayerUrl);
        }

        /// <summary>
        /// Parse Episode from Full Episode list
        /// </summary>
        /// <param name="infoContent">infoContent</param>
        /// <param name="swfPlayerUrl">swfPlayerUrl</param>
        /// <returns>Return info about the LAST episode, or the only episode in the full episode list</returns>
        public VideoInfo ParseEpisodeInfo(string infoContent, string swfPlayerUrl)
        {
            VideoInfo info = new VideoInfo();

            // An empty feed throws before any request is made. Each media:content url is then
            // fetched and parsed in turn, so a feed of four parts costs four downloads.
            MatchCollection mcEpisodeParts = Regex.Matches(infoContent, MEDIACONTENT_PATTERN, RegexOptions.Singleline);
            if (mcEpisodeParts.Count == 0)
                throw new Exception();
            
            foreach (Match mEpisodePart in mcEpisodeParts)
            {              
                string videoUrl = StringHelper.JustAfter(mEpisodePart.Value, @"url=""", @"""");
                info = ParseVideoInfo(new ResourceLocation(videoUrl), swfPlayerUrl);
                // episodeParts is created only when it is null, sized to the part count, so
                // entries from an earlier call on the same resolver instance stay in it. Each part
                // is keyed by its best stream.
                if (episodeParts == null) { episodeParts = new SerializableDictionary<ResourceLocation, ResourceLocation[]>(new Dictionary<ResourceLocation, ResourceLocation[]>(mcEpisodeParts.Count)); } 
                episodeParts.Add(info.MappedURL, info.Mirrors);
            }
            return info;
        }

        public VideoInfo ParseEpisodeInfo(ResourceLocation infoURL, string swfPlayerUrl)
        {
            return ParseEpisodeInfo(GetData(infoURL, 35 * 1000), swfPlayerUrl);
        }

        protected override string GetTitle(string pageData)
        {
            string content = StringHelper.JustAfter(pageData, @"<title>", @"</title>");

            // IndexOf without a comparison argument uses the current culture. "Clip | Comedy
            // Central" gives "Clip", and a title without the suffix is kept whole.
            int titleDelimiterStart = content.IndexOf(TitleDelimiter);
            if (titleDelimiterStart != -1)
                content = content.Substring(0, titleDelimiterStart);

            return content;
        }

        protected override string ReadVideoLength(string pageData)
        {

            string vLength = String.Empty;
            // Takes the text in the first parentheses after the video_data div, so "(02:45)" gives
            // "02:45". That text is returned as read on both paths.
            vLength = StringHelper.JustAfter(StringHelper.JustAfter(pageData, "<div class=\"video_data\">"), "(", ")");
            if (vLength.Contains(":") && (Regex.IsMatch(vLength, @"(\d{2}:\d{2}:\d{2})|(\d{2}:\d{2})")))
            {
                if ((vLength.Split(Convert.ToChar(":")).Length) == 1)
                {
                    vLength = @"00:" + vLength;
                }
                return vLength;
            }
            return vLength;            
        }

        protected override ResourceLocation ResolveVideoURL(string url, string pageData, out string videoTitle, out ResourceLocation[] mirrors, out VideoMetaData metaData)
        {
            VideoInfo vInfo = new VideoInfo();
            // Thumbnails are looked up in this order: itemprop thumbnail, then itemprop
            // thumbnailUrl, then og:image. Any query string is cut off, so
            // "poster.jpg?quality=0.85" becomes "poster.jpg".
            string ComedyImageThumbnail = StringHelper.JustAfter(pageData, @"itemprop=""thumbnail"" content=""", @"""");
            if (string.IsNullOrEmpty(ComedyImageThumbnail))
            {
                ComedyImageThumbnail = StringHelper.JustAfter(pageData, @"itemprop=""thumbnailUrl"" content=""", @"""");
            }
            if (!string.IsNullOrEmpty(ComedyImageThumbnail) && ComedyImageThumbnail.IndexOf("?", System.StringComparison.CurrentCulture) != -1)
            {
                ComedyImageThumbnail = StringHelper.JustBefore(ComedyImageThumbnail, "?");
            }
            if (string.IsNullOrEmpty(ComedyImageThumbnail))
            {
                ComedyImageThumbnail = StringHelper.JustAfter(pageData, @"og:image"" content=""", @"""");
                if (!string.IsNullOrEmpty(ComedyImageThumbnail) && ComedyImageThumbnail.IndexOf("?", System.StringComparison.CurrentCulture) != -1)
                {
                    ComedyImageThumbnail = StringHelper.JustBefore(ComedyImageThumbnail, "?");                   
                }                        
            }                
            videoTitle = GetTitle(pageData);
            
            // http://www.comedycentral.com/full-episodes/the-daily-show-with-trevor-noah/october-4-2016---brian-greene-pt--1

            var fullEpisode = url.ToLower().IndexOf("full-episodes", StringComparison.CurrentCulture) != -1;

            // Full episodes use the data-mgid attribute. Other pages use the text after "/embed/"
            // up to the encoded quote, and fall back to data-mgid when that text is empty.
            string sId = fullEpisode ? StringHelper.JustAfter(pageData, @"data-mgid=""", @"""") : StringHelper.JustAfter(pageData, @"/embed/", @"&quot;");
            if (string.IsNullOrEmpty(sId))
            {
              sId = StringHelper.JustAfter(pageData, @"data-mgid=""", @"""");
            }
            // This block runs only for a null id; an empty id goes straight on to the requests
            // below.
            if (sId == null)
            {
                var index = pageData.IndexOf("mgid", StringComparison.CurrentCulture);
                if (index != -1)
                {
                    // Reads from the first "mgid" occurrence up to "::og", then requests the
                    // mediagen document here only to detect the not_found item. For a clip page,
                    // ParseVideoInfo requests the same document a second time.
                    sId = StringHelper.JustAfter(pageData, index, "::og");
                    if (sId != null)
                    {
                        string s = GetData(new ResourceLocation(string.Format(VIDEO_INFO_URL_PATTERN, sId)), 35 * 1000);
                        if (!string.IsNullOrWhiteSpace(s) && s.IndexOf("<item type=\"text\" code=\"not_found\">", System.StringComparison.CurrentCulture) != -1)
                            throw new Exception("Sorry, this video is not found or no longer available due to date or rights restrictions.");
                    }
                }
                else
                {
                    // When the page has no "mgid" text, the id is rebuilt from the ManifestURL
                    // value: that response is fetched, its "feed" value is read, and the segment
                    // after the last '/' up to '?' is appended to the fixed prefix. A feed ending
                    // in "/abc123?x=1" therefore gives "mgid:arc:video:comedycentral.com:abc123".
                    // A missing manifest URL or an empty response raises the localized
                    // UnableToObtainInitialInfo error.
                    const string MANIFEST_URL = "ManifestURL = \"";

                    string surl = StringHelper.JustAfter(pageData, MANIFEST_URL, "\"");
                    if (string.IsNullOrEmpty(surl)) { throw new TelmeLinException(Localization.LocExtension.GetString("UnableToObtainInitialInfo")); }
                    string data = GetData(new ResourceLocation(surl), 35 * 1000);
                    if (string.IsNullOrEmpty(data)) { throw new TelmeLinException(Localization.LocExtension.GetString("UnableToObtainInitialInfo")); }
                    string surl2 = StringHelper.JustAfter(data, "\"feed\":\"", "\"");
                    int lastIndex = surl2.LastIndexOf("/",StringComparison.CurrentCulture);
                    sId = "mgid:arc:video:comedycentral.com:" + StringHelper.JustAfter(surl2, lastIndex + 1, "?");
                }
            }

            if (fullEpisode)
                vInfo = ParseEpisodeInfo(new ResourceLocation(string.Format(EPISODE_INFO_URL_PATTERN, sId)), SWF_URL_LINK);
            else
                vInfo = ParseVideoInfo(new ResourceLocation(string.Format(VIDEO_INFO_URL_PATTERN, sId)), SWF_URL_LINK);

            // A null mapped URL, which comes from a mediagen document without renditions, stops
            // resolution here; for a full episode the check applies to the last part.
            if (vInfo.MappedURL == null)
                throw new Exception();

            mirrors = vInfo.Mirrors;
            // For a clip, the mapped location is also one of the mirrors; for a full episode, the
            // mirrors are those of the last part.
            foreach (ResourceLocation rl in mirrors)
            {                
                rl.ThumbnailUrl = ComedyImageThumbnail;
            }            
            vInfo.MappedURL.ThumbnailUrl = ComedyImageThumbnail;
            metaData = GetVideoMetaData(pageData, videoTitle);
            // Replaces the empty author link set by GetVideoMetaData with the page URL.
            metaData.VideoUrl = url;
            return vInfo.MappedURL;
        }
                
        private string GetTag(string tagRes)
        {
            string tagHref = StringHelper.JustAfter(tagRes, "href=\"", ">");
            return StringHelper.JustAfter(tagRes, tagHref + ">", @"</a>");
        }
        /// <summary>
        /// Any exception while scraping returns an empty VideoMetaData instead of failing the
        /// resolution; on the normal path, producer and author link are left empty.
        /// </summary>
        private VideoMetaData GetVideoMetaData(string pageData, string videoTitle)
        {
            try
            {
                string subTitle = StringHelper.JustAfter(pageData, "<meta name=\"description\" content=\"", ">");

                string generes = "";
                string tags = GetVideoTags(pageData, out generes);
                string comment = "Downloaded using TelmeLin (www.video-saver.example)";
                string producer = "";
                string authorlink = "";
                string contentProvider = "www.comedycentral.com";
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
            catch
            {
                return new VideoMetaData();
            }
        }

        private string GetVideoTags(string pageData, out string gen)
        {

            StringBuilder sbTags = new StringBuilder();
            sbTags.Append(SiteName);

            // Tag text comes from each anchor in the first tags paragraph. Anchors "Politics" and
            // "Satire" give "ComedyCentral, Politics, Satire", and the genre is " Politics", the
            // text between the first two commas.
            if (pageData.Contains("<p class=\"tags\">"))
            {
                string Infotag = StringHelper.JustAfter(pageData, @"<p class=""tags"">", @"</p>");
                string regExpTag = "<a(.*?)</a>";

                foreach (Match match in Regex.Matches(Infotag, regExpTag))
                {
                    string acontent = match.Groups[1].ToString();
                    string tag = GetTag(acontent);
                    sbTags.Append(", " + tag);
                }
            }
            
            string str = sbTags.ToString();
            gen = StringHelper.JustAfter(str, ",", ",");
            return str;

        }

        /// <summary>
        /// Parses the text between "Posted:" and the closing span with DateTime.Parse in the
        /// current culture. Unparseable text, a missing marker or a non-positive year each yield
        /// the current year.
        /// </summary>
        private int GetYear(string pageData)
        {
            int year = 0;
            string info = StringHelper.JustAfter(pageData, "Posted:", "</span>");
            if (!string.IsNullOrEmpty(info))
            {
                try
                {
                    info = info.Trim();
                    DateTime d = DateTime.Parse(info);
                    year = d.Year;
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
