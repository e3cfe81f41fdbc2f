/*
 * Turns a video page of the site into a stream location by trying, in order, an HLS URL embedded
 * in the page, two POST endpoints keyed by the video id and a page hash, and finally an RSS info
 * feed parsed with LINQ to XML. GetVideoId supplies the id from the URL, the page or a fresh
 * download of the page. The title and metadata are built from page markup before any stream
 * lookup. ResolveVideoURL stores a formatted duration in the videoLength field when its HLS branch
 * runs. ReadVideoLength returns that stored value before reading the page, so its answer depends
 * on whether resolution already ran on the same instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using VD.Core.Enums;
using VD.Core.Helpers;
using VD.Core.Models;

namespace VD.Core.Video.Resolvers
{
    public class MySpaceResolver : BaseResolver
    {
        #region members

        public const string SiteName = "MySpace";
        public const string URL_PATTERN = @"([Vv][Ii][Dd][Ss]\.[Mm][Yy][Ss][Pp][Aa][Cc][Ee]\.[Cc][Oo][Mm]/index\.cfm\?)|((www\.)?myspace.com(/[a-z0-9]*)*(/video[s]?))";
        /// <summary>
        /// ResolveVideoURL fills this with the id from GetVideoId at its end. The response is an
        /// RSS document that ParseInfo reads item by item.
        /// </summary>
        private const string INFO_URL_TEMPLATE = @"http://mediaservices.myspace.com/services/rss.ashx?type=video&videoID={0}";
        /// <summary>
        /// This stays empty until ResolveVideoURL's HLS branch finds a positive duration. Once it
        /// is set, ReadVideoLength returns it without looking at the page.
        /// </summary>
        private string videoLength = string.Empty;
        public static string[] VIDEO_STREAM_DOMAINS = new string[] {"myspace.com"};

        #endregion


        #region cctors
        #endregion


        #region properties

        #endregion


        #region ResourceResolver's members

        public static ResourceLocation MainPageOfServer => new ResourceLocation("http://myspace.com");

        /// <summary>
        /// Tries four sources in order and stops at the first non-empty id: a videoid= query value
        /// in the URL, the &amp;m= value inside the movie param tag, a "mediaId": value in the
        /// page, and the same mediaId value from a fresh download of the URL. When all four fail,
        /// it returns whatever the last lookup gave.
        /// </summary>
        public string GetVideoId(string url, string pageData)
        {
            // For example, a URL ending in index.cfm?videoid=12345&x=1 is expected to give 12345,
            // the text after the key and before the next ampersand.
            string result = StringHelper.JustAfter(url, "videoid=", "&");

            if (string.IsNullOrEmpty(result))
            {
                // The inner lookup first narrows the page to the movie param tag, so an &m=
                // elsewhere in the page is not picked up.
                result = StringHelper.JustAfter(StringHelper.JustAfter(pageData, "<param name=\"movie\"", "/>"), "&m=", "&");
                if (string.IsNullOrEmpty(result))
                {
                    result = StringHelper.JustAfter(pageData, "\"mediaId\":", ",");
                    if (string.IsNullOrEmpty(result))
                    {
                        // As a last resort the page is downloaded again with browser-like headers.
                        // The reassigned pageData is only this method's local copy, so the
                        // caller's string is unchanged.
                        var getIdUrl = new ResourceLocation(url);
                        getIdUrl.Headers.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.2) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/28.0.1500.72 Safari/537.36");
                        getIdUrl.Headers.Add("Content-Type", "text/plain; charset=utf-8");
                        getIdUrl.Headers.Add("Accept", "*/*");
                        getIdUrl.Headers.Add("Accept-Encoding", "gzip,deflate,sdch");
                        getIdUrl.Headers.Add("Accept-Language", "en-US,en;q=0.8");
                        pageData = GetData(getIdUrl, 35000);
                        // A response containing "unsupported" is fetched once more with the same
                        // request. A second such response is still parsed as it is.
                        if (pageData.Contains("unsupported"))
                            pageData = GetData(getIdUrl, 35000);
                        result = StringHelper.JustAfter(pageData, "\"mediaId\":", ",");
                    }
                }
            }
            return result;
        }

        public VideoInfo ParseVideoInfo(ResourceLocation infoURL)
        {
            var readerSettings = new XmlReaderSettings();
            // Ignore lets a feed that has a DOCTYPE load, instead of raising the XmlException that
            // the default Prohibit setting causes.
            readerSettings.DtdProcessing = DtdProcessing.Ignore;
            // The reader opens infoURL.URL itself rather than going through GetData.
            XmlReader xmlReader = XmlReader.Create(infoURL.URL, readerSettings);
            return ParseInfo(xmlReader);
        }

        /// <summary>
        /// Parses the same way as the URL overload, for feed text that is already in memory.
        /// </summary>
        public VideoInfo ParseVideoInfo(string infoContent)
        {
            var readerSettings = new XmlReaderSettings();
            readerSettings.DtdProcessing = DtdProcessing.Ignore;
            XmlReader xmlReader = XmlReader.Create(new StringReader(infoContent), readerSettings);
            return ParseInfo(xmlReader);
        }

        #endregion


        #region Protected members

        /// <summary>
        /// Looks the title up in three steps: the tv_tbar_title heading, then the page title
        /// element, then the content attribute that follows og:title. ResolveVideoURL uses this
        /// result for the first title and for the metadata.
        /// </summary>
        protected string GetOnlyTitle(string pageData)
        {
            string videoTitle = StringHelper.JustAfter(pageData, "<h1 id=\"tv_tbar_title\">", "</h1>");
            if (string.IsNullOrEmpty(videoTitle))
            {
                videoTitle = StringHelper.JustAfter(pageData, "<title>", "</title>");
            }

            if (string.IsNullOrEmpty(videoTitle))
            {
                videoTitle = StringHelper.JustAfter(StringHelper.JustAfter(pageData, "og:title"), "content=\"", "\"");
            }

            return videoTitle;
        }


        #endregion

        #region ResourceResolver's members

        /// <summary>
        /// Uses the same three-step lookup as GetOnlyTitle. ResolveVideoURL calls it only when the
        /// RSS item has no title.
        /// </summary>
        protected override string GetTitle(string pageData)
        {
            string videoTitle = StringHelper.JustAfter(pageData, "<h1 id=\"tv_tbar_title\">", "</h1>");
            if (string.IsNullOrEmpty(videoTitle))
            {
                videoTitle = StringHelper.JustAfter(pageData, "<title>", "</title>");
            }

            if (string.IsNullOrEmpty(videoTitle))
            {
                videoTitle = StringHelper.JustAfter(StringHelper.JustAfter(pageData, "og:title"), "content=\"", "\"");
            }

            return videoTitle;
        }
        /// <summary>
        /// A stored value comes from the HLS branch in mm:ss or hh:mm:ss form. Otherwise the raw
        /// content value after video:duration is returned, trimmed.
        /// </summary>
        protected override string ReadVideoLength(string pageData)
        {
            if (!string.IsNullOrEmpty(videoLength))
            {
                return videoLength;
            }

            var length = string.Empty;

            length = StringHelper.JustAfter(StringHelper.JustAfter(pageData, "video:duration"), "content=\"", "\"");

            if (!string.IsNullOrEmpty(length))
            {
                length = length.Trim();
            }

            return length;
        }

        /// <summary>
        /// An HLS URL in the page wins outright. Otherwise, when the id is non-empty, the streamurl
        /// and rail POSTs are tried, and any exception from them is swallowed so control falls
        /// through to the RSS feed. The feed path also handles an empty id. Title and metadata are
        /// assigned before any network call, so every path that returns carries them.
        /// </summary>
        protected override ResourceLocation ResolveVideoURL(string url, string pageData, out string videoTitle, out ResourceLocation[] mirrors, out VideoMetaData metaData)
        {
            string id = GetVideoId(url, pageData);
            videoTitle = GetOnlyTitle(pageData);
            metaData = GetVideoMetaData(pageData, videoTitle);
            // This replaces the empty VideoUrl that GetVideoMetaData sets.
            metaData.VideoUrl = url;

            var hlsUrl = StringHelper.JustAfter(pageData, "\"hlsStreamUrl\":\"", "\"");
            if (!string.IsNullOrEmpty(hlsUrl))
            {
                var imgUrl = StringHelper.JustAfter(pageData, "\"imageUrl\":\"", "\"");
                var lenStr = StringHelper.JustAfter(pageData, @"video:duration"" content=""", "\"");
                // A missing or non-numeric duration leaves len at 0, so the stored length stays
                // empty and Duration is 0.
                var len = 0; int.TryParse(lenStr, out len);

                if (len>0)
                {
                    var t = TimeSpan.FromSeconds(len);
                    // For example, 125 seconds gives Hours 0 and the string 02:05, while 3725
                    // seconds gives TimeSpan's own form 01:02:05.
                    videoLength = t.Hours == 0
                        ? string.Format("{0:d2}:{1:d2}", t.Minutes, t.Seconds)
                        : t.ToString();
                }

                // The HLS URL serves as both the location and its inner ResourceLocation, marked
                // M3U8. It is also the only mirror.
                var mappedURL = new F4MResourceLocation(hlsUrl, new ResourceLocation(hlsUrl), F4MProtocol.M3U8, 5)
                {
                    ThumbnailUrl = imgUrl,
                    Duration = len
                };

                mirrors = new[] {mappedURL};
                return mappedURL;
            }

            try
            {
                if (!string.IsNullOrEmpty(id))
                {
                    // The page's hashMashter value is sent as the Hash header on both POSTs below.
                    var mediaKey = StringHelper.JustAfter(pageData, "\"hashMashter\":\"", "\"");
                    var ajaxRequest = new ResourceLocation("https://myspace.com/ajax/streamurl");
                    ajaxRequest.Headers.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.2) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/28.0.1500.72 Safari/537.36");
                    ajaxRequest.Headers.Add("Content-Type", "text/plain; charset=utf-8");
                    ajaxRequest.Headers.Add("Accept", "*/*");
                    ajaxRequest.Headers.Add("Accept-Encoding", "gzip,deflate,sdch");
                    ajaxRequest.Headers.Add("Accept-Language", "en-US,en;q=0.8");
                    ajaxRequest.Headers.Add("Hash", mediaKey);
                    ajaxRequest.PostDataRequest = "mediaType=video&mediaId=" + id;
                    var response = GetData(ajaxRequest, 35000);
                    if (!string.IsNullOrWhiteSpace(response))
                    {
                        // A streamUrl value in the response becomes the single RTMP location and
                        // mirror. Without one, the rail endpoint is tried next.
                        url = StringHelper.JustAfter(response, "streamUrl: \"", "\"");
                        if (!string.IsNullOrWhiteSpace(url))
                        {
                            IList<RTMPResourceLocation> mirrs = new List<RTMPResourceLocation>();
                            var mappedURL = new RTMPResourceLocation();
                            mirrs.Add(mappedURL);
                            mappedURL.URL = url;
                            mirrors = mirrs.ToArray();

                            return mappedURL;
                        }
                    }
                    // This second POST sends a fixed Cookie header and repeats the id in entityKey
                    // and entityId. Its response is searched for streamUrl in the same way.
                    ajaxRequest = new ResourceLocation("https://myspace.com/ajax/rail");
                    ajaxRequest.Headers.Clear();
                    ajaxRequest.Headers.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.2) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/28.0.1500.72 Safari/537.36");
                    ajaxRequest.Headers.Add("Content-Type", "text/plain; charset=utf-8");
                    ajaxRequest.Headers.Add("Accept", "*/*");
                    ajaxRequest.Headers.Add("Accept-Encoding", "gzip,deflate,sdch");
                    ajaxRequest.Headers.Add("Accept-Language", "en-US,en;q=0.8");
                    ajaxRequest.Headers.Add("Hash", mediaKey);
                    ajaxRequest.Headers.Add("Cookie", "persistent_id=pid%3Db51513ef-6116-4b84-95c0-063d725ade6f%26llid%3D%26lprid%3D%26lltime%3D; visit_id=07b53880-6aa8-4d62-8efb-80e3c4272d53");
                    ajaxRequest.PostData = "entityKey=video_" + id + "&entityType=video&getConnectBtn=true&section=info&entityId=" + id;
                    response = GetData(ajaxRequest, 35000);
                    if (!string.IsNullOrWhiteSpace(response))
                    {
                        url = StringHelper.JustAfter(response, "streamUrl: \"", "\"");
                        if (!string.IsNullOrWhiteSpace(url))
                        {
                            IList<RTMPResourceLocation> mirrs = new List<RTMPResourceLocation>();
                            var mappedURL = new RTMPResourceLocation();
                            mirrs.Add(mappedURL);
                            mappedURL.URL = url;
                            mirrors = mirrs.ToArray();

                            return mappedURL;
                        }
                    }
                }
            }
            catch
            {
            }

            // This is reached when no HLS URL exists and neither POST produced a stream URL, or
            // when the id is empty.
            string infoURL = string.Format(INFO_URL_TEMPLATE, id);

            var info = ParseVideoInfo(new ResourceLocation(infoURL));
            // ParseInfo assigns Mirrors only together with MappedURL, so the else branch covers a
            // feed in which no item carried a url attribute.
            if (info.Mirrors != null)
            {
                mirrors = info.Mirrors;
            }
            else
            {
                mirrors = new[] { info.MappedURL };
            }

            // The RSS title replaces the page title when present, but metaData keeps the title
            // found earlier.
            videoTitle = !string.IsNullOrEmpty(info.Titile) ? info.Titile : GetTitle(pageData);



            return info.MappedURL;
        }
        #endregion


        #region Private
        /// <summary>
        /// VideoUrl stays empty here and ResolveVideoURL fills it in. Tags is the site name and
        /// Year comes from GetYear.
        /// </summary>
        private VideoMetaData GetVideoMetaData(string pageData, string videoTitle)
        {
            //SubTitle
            string VideoDescription = StringHelper.JustAfter(pageData, @"<meta name=""description"" content=""", @""" />");
            string VideoTags = SiteName;
            string Comment = "Downloaded using TelmeLin (www.app-home.example)";
            string Producer = "";
            string VideoUrl = "";
            string ContentProvider = "http://myspace.com";
            int Year = GetYear(pageData);

            return new VideoMetaData
            {
                Title = videoTitle,
                SubTitle = VideoDescription,
                Rating = 0,
                Tags = VideoTags,
                Producer = Producer,
                Comment = Comment,
                ContentProvider = ContentProvider,
                VideoUrl = VideoUrl,
                Year = Year
            };
        }

        /// <summary>
        /// Reads the video:release_date content, takes the part before the first hyphen and parses
        /// it, so an ISO-style date yields its leading year digits. No date, an unparsable part, a
        /// result of zero or less, or an exception from the split all give the current year.
        /// </summary>
        private int GetYear(string pageData) 
        {
            int year = 0;
            string pubYear = StringHelper.JustAfter(pageData, @"property=""video:release_date"" content=""", @"/>");
            if (!string.IsNullOrEmpty(pubYear)) 
            {
                try
                {
                    var auxYear = StringHelper.JustBefore(pubYear, "-");

                    if (!string.IsNullOrEmpty(auxYear))
                    {
                        int.TryParse(auxYear, out year);
                    }
                }
                catch 
                {
                    year = DateTime.Now.Year;
                }
            }
               
            // TryParse leaves year at 0 on failure, so this test also sends unparsable text to the
            // current year.
            if(year != 0 && year >= 0)
                return year;
            else
                return DateTime.Now.Year; 
        }

        /// <summary>
        /// Every item element is read in document order and overwrites the result. The last item
        /// therefore decides Titile, which is empty when that item has no title, and the last item
        /// with a url decides MappedURL and Mirrors. An exception in one item is swallowed and the
        /// loop moves on.
        /// </summary>
        private VideoInfo ParseInfo(XmlReader xmlReader)
        {
            var result = new VideoInfo();

            foreach (var itemElement in XDocument.Load(xmlReader).Descendants("item"))
            {
                try
                {
                    XNamespace media = "http://search.yahoo.com/mrss";
                    var titleElement = itemElement.Element("title");

                    // The media content element is looked up in the mrss namespace both without
                    // and with a trailing slash.
                    var mediaElement = itemElement.Element(XName.Get("content", "http://search.yahoo.com/mrss"));
                    if (mediaElement == null)
                        mediaElement = itemElement.Element(XName.Get("content", "http://search.yahoo.com/mrss/"));

                    result.Titile = titleElement != null ? titleElement.Value : String.Empty;

                    if (mediaElement != null)
                    {
                        var urlAtrribute = mediaElement.Attribute("url");

                        if (urlAtrribute != null)
                        {
                            var url = urlAtrribute.Value;
                            // RTMP addresses are rewritten to an HTTP address on a fixed cache
                            // host, keeping only the path after ondemand/.
                            if (url.StartsWith("rtmp:", StringComparison.CurrentCulture))
                            {
                                url = string.Format("http://cache01-videos02.myspacecdn.com/{0}", StringHelper.JustAfter(url, "ondemand/"));
                            }

                            result.MappedURL = new ResourceLocation(url);
                            // Mirrors holds just the mapped URL from the same item.
                            result.Mirrors = new[] { result.MappedURL };
                        }
                    }
                }
                catch
                {
                }
            }

            return result;
        }
        #endregion


    }
}
