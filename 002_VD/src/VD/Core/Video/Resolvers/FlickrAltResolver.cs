/*
 * Resolves a Flickr video page to a stream address through two follow-up requests. ResolveVideoURL
 * reads the photo secret and photo id from the page, asks the video XML service for a node id,
 * then fetches the playlist built from INFO_URL. It passes that playlist to ParseVideoInfo and
 * returns its MappedURL, with no mirrors and null metadata. A missing secret, photo id or node id
 * stops resolution with a TelmeLinException.
 */
using System;
using System.Net;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Models;

namespace VD.Core.Video.Resolvers
{
    public class FlickrAltResolver : BaseResolver
    {
        public static string[] VIDEO_STREAM_DOMAINS = new[]{
            @"flickr.com"
        };
        public const string SiteName = "Flickr";
        public new static ResourceLocation MainPageOfServer
        {
            get { return new ResourceLocation("http://www.flickr.com"); }
        }
        public const string URL_PATTERN = @"(http://)?.*flic\.kr/.*$";
        private const string INFO_URL = "http://www.flickr.com/video_playlist.gne?node_id={0}&secret={1}";
        /// <summary>
        /// Builds the stream address by joining the APP attribute with the HTML-decoded FULLPATH.
        /// It attaches the full-size thumbnail, duration and title taken from the playlist tags.
        /// </summary>
        public VideoInfo ParseVideoInfo(string infoContent)
        {
            VideoInfo vinfo = new VideoInfo();

            var image = StringHelper.JustAfter(infoContent, "<THUMB TYPE=\"FULLSIZETHUMB\">", "</THUMB>");
            var strDuration = StringHelper.JustAfter(infoContent, "<DURATION>", "</DURATION>");
            // Duration stays 0 when the tag is absent or is not an integer.
            int duration = 0;
            if (!String.IsNullOrEmpty(strDuration))
            {
                int.TryParse(strDuration, out duration);
            }
            string fallBackURL = StringHelper.JustAfter(infoContent, "FULLPATH=\"", "\"");
            string sURL;
            sURL = StringHelper.JustAfter(infoContent, "APP=\"", "\"") + WebUtility.HtmlDecode(fallBackURL);
            vinfo.MappedURL = new ResourceLocation(sURL)
            {
                ThumbnailUrl = image,
                Duration = duration
            };
            vinfo.Titile = StringHelper.JustAfter(infoContent, "<TITLE>", "</TITLE>");
            return vinfo;
        }
        /// <summary>
        /// Fetches the playlist text and parses it with the overload above.
        /// </summary>
        public VideoInfo ParseVideoInfo(ResourceLocation infoURL)
        {
            string sContent;

            sContent = GetData(infoURL, 35000);
            return ParseVideoInfo(sContent);
        }

        /// <summary>
        /// Cuts the title at the first " |" and HTML-decodes it, so "Sea &amp;amp; sky | Flickr"
        /// gives "Sea &amp; sky".
        /// </summary>
        protected string GetOnlyTitle(string pageData)
        {
            string title;

            title = StringHelper.JustAfter(pageData, "<title>", "</title>");
            if (title.IndexOf(" |", StringComparison.CurrentCulture) != -1)
            {
                title = StringHelper.JustBefore(title, " |");
            }
            title = WebUtility.HtmlDecode(title);

            return title;
        }

        /// <summary>
        /// Runs the same steps as GetOnlyTitle, which ResolveVideoURL calls directly.
        /// </summary>
        protected override string GetTitle(string pageData)
        {
            string title;

            title = StringHelper.JustAfter(pageData, "<title>", "</title>");
            if (title.IndexOf(" |", StringComparison.CurrentCulture) != -1)
            {
                title = StringHelper.JustBefore(title, " |");
            }
            title = WebUtility.HtmlDecode(title);

            return title;
        }
        protected override string ReadVideoLength(string pageData)
        {
            return string.Empty;
        }

        const string TITLE_EXP = "<h1\\s+id=\"title[^<>]+>\\s*([^<>\"]+)\\s*</h1>";
        protected override ResourceLocation ResolveVideoURL(string url, string pageData, out string videoTitle, out ResourceLocation[] mirrors, out VideoMetaData metaData)
        {
            videoTitle = GetOnlyTitle(pageData);
            // The secret comes first from the photo_secret query value of the video_src link, then
            // from a "secret" JSON field.
            string secret = StringHelper.JustAfter(StringHelper.JustAfter(pageData, "<link rel=\"video_src\" href=\"", "\""), "photo_secret=", "&");
            if (string.IsNullOrEmpty(secret)) {
                secret = StringHelper.JustAfter(pageData, "\"secret\":\"", "\"");
            }
            if (string.IsNullOrEmpty(secret))
            {
                throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"));
            }
            string node_id = StringHelper.JustAfter(pageData, "\"photoId\":\"", "\"");
            if (string.IsNullOrEmpty(node_id))
            {
                throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"));
            }
            // This first request only yields the node id; the secret is sent again with that id in
            // the playlist request.
            string url2 = string.Format("https://secure.flickr.com/apps/video/video_mtl_xml.gne?v=x&photo_id={0}&secret={1}", node_id, secret);
            string data = GetData(new ResourceLocation(url2), 35000);
            string node_id2 = StringHelper.JustAfter(data, "<Item id=\"id\">", "<");
            if (string.IsNullOrEmpty(node_id2))
            {
                throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"));
            }
            ResourceLocation infoURL = new ResourceLocation(string.Format(INFO_URL, node_id2, secret));
            VideoInfo vinfo = ParseVideoInfo(infoURL);
            // This site supplies no mirrors and no metadata.
            mirrors = null;
            metaData = null;
            return vinfo.MappedURL;
        }
    }
}
