namespace VD.Core.Video.Resolvers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VD.Core.Enums;
    using VD.Core.Helpers;
    using VD.Core.Localization;
    using VD.Core.Models;

    /// <summary>
    /// Title or resolver StarTV
    /// </summary>
    public class StarTVResolver : BaseResolver
    {
        /// <summary>
        /// The dict k s
        /// </summary>
        public static Dictionary<string, string> dictKS = new Dictionary<string, string>();

        /// <summary>
        /// The site name
        /// </summary>
        public const string SiteName = "startv";

        /// <summary>
        /// The URL_PATTERN
        /// </summary>
        public const string URL_PATTERN = @"(http://)?([\w]*.)?startv\.com\.tr(/[\w]*.)*"; 

        /// <summary>
        /// The video_ strea m_ domains
        /// </summary>
        public static string[] VIDEO_STREAM_DOMAINS = new string[] { "startv.com" };

        /// <summary>
        /// The play downloa d_ U r l
        /// </summary>
        private const string PlAY_DOWNLOAD_URL = "http://dogus.kaltura.com.edgesuite.net/p/1077802/sp/107780200/raw/entry_id/{0}/version/0/?ks={1}";

        /// <summary>
        /// The player_ U r l_ pattern
        /// </summary>
        private const string PLAYER_URL_PATTERN = "http://media-api.spinmediavideo.com/index.php/kwidget/wid/{0}/uiconf_id/{1}/entry_id/{2}";

        /// <summary>
        /// The thum b_ U r l
        /// </summary>
        private const string THUMB_URL = "http://dogus.kaltura.com.edgesuite.net/p/1077802/sp/107780200/thumbnail/entry_id/{0}/version/0/?ks={1}";

        /// <summary>
        /// The title_ pattern
        /// </summary>
        private const string TITLE_PATTERN = "<h1><a class=\"logo\" href=\".*\" title=\".*\">(.*)</a></h1>";

        /// <summary>
        /// Gets the main page of server.
        /// </summary>
        /// <value>
        /// The main page of server.
        /// </value>
        public static ResourceLocation MainPageOfServer
        {
            get
            {
                return new ResourceLocation("http://www.startv.com");
            }
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <param name="pageData"></param>
        /// <returns></returns>
        protected override string GetTitle(string pageData)
        {
            // The title is cut at the next '<' and is not trimmed or decoded.
            return StringHelper.JustAfter(pageData, "<title>", "<");
        }

        /// <summary>
        /// Reads the length of the video.
        /// </summary>
        /// <param name="pageData"></param>
        /// <returns></returns>
        protected override string ReadVideoLength(string pageData)
        {
            // The page carries no length, so an empty string is returned.
            return string.Empty;
        }

        /// <summary>
        /// Resolves the video URL.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="pageData"></param>
        /// <param name="videoTitle">The video title.</param>
        /// <param name="mirrors">The mir ro rs.</param>
        /// <param name="metaData">The meta data.</param>
        /// <returns></returns>
        /// <exception cref="TelmeLinException">System.Exception - UnableToObtainInitialInfo
        /// or
        /// System.Exception - UnableToObtainInitialInfo</exception>
        protected override ResourceLocation ResolveVideoURL(string url, string pageData, out string videoTitle, out ResourceLocation[] mirrors, out VideoMetaData metaData)
        {
            videoTitle = GetTitle(pageData);
            // Metadata is built before the stream lookup, so a failure below discards it.
            metaData = this.GetVideoMetaData(pageData, videoTitle);
            metaData.VideoUrl = url;

            string thumbURL = StringHelper.JustAfter(pageData, "og:image\" content=\"", "\"");

            if (thumbURL != null && thumbURL.Contains("?"))
            {
                // The query string is dropped and only the base image address is kept.
                thumbURL = StringHelper.JustBefore(thumbURL, "?");
            }

            // This script variable holds the URL of a JSON document listing the stream addresses.
            // Without it nothing can be resolved.
            var videoUrlKey = StringHelper.JustAfter(pageData, "var videoUrl = '", "'");

            if (string.IsNullOrEmpty(videoUrlKey))
            {
                throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"));
            }

            var json = GetData(new ResourceLocation(videoUrlKey), 35000);

            // The HLS address is preferred and HDS is the fallback. When both are empty the method
            // fails with UnableToObtainInitialInfo.
            var data = StringHelper.JustAfter(json, "\"hls\":\"", "\"");
            if (string.IsNullOrEmpty(data))
            {
                data = StringHelper.JustAfter(json, "\"hds\":\"", "\"");
            }

            if (string.IsNullOrEmpty(data))
            {
                throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"));
            }

            // The JSON is read as text, so its escaped "\/" slashes are undone here by hand.
            data = data.Replace(@"\/", "/");

            // Whichever address was found is wrapped with the M3U8 protocol.
            var f4m = new F4MResourceLocation(data, new ResourceLocation(data)
            {
                ThumbnailUrl = thumbURL,
            }, F4MProtocol.M3U8, 5);

            // The thumbnail is set on both the outer location and the inner one.
            f4m.ThumbnailUrl = thumbURL;

            mirrors = new ResourceLocation[] { f4m };
            return f4m;
        }

        /// <summary>
        /// Gets the video meta data.
        /// </summary>
        /// <param name="pageData">The page data.</param>
        /// <param name="videoTitle">The video title.</param>
        /// <returns></returns>
        private VideoMetaData GetVideoMetaData(string pageData, string videoTitle)
        {
            var subTitle = StringHelper.JustAfter(pageData, "<meta name=\"description\" content=\"", ">");
            var comment = "Downloaded using TelmeLin (www.video-tool.example)";
            string producer = "";
            string author = "";
            var contentProvider = "http://www.startv.com";

            // Tags and VideoUrl are empty here. VideoUrl is replaced by the caller.
            return new VideoMetaData()
            {
                Title = videoTitle,
                SubTitle = subTitle,
                Rating = 0,
                Tags = producer,
                Producer = producer,
                Comment = comment,
                ContentProvider = contentProvider,
                VideoUrl = author
            };
        }
    }
}
