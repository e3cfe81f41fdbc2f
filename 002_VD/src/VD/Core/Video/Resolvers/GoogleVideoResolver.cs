/*
 * Resolves a Google Video page by pulling the stream address embedded in the player markup. The
 * url argument is overwritten with that value, and the metadata is an empty object whose VideoUrl
 * is set to the partly decoded address.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using VD.Core.Helpers;
using VD.Core.Models;

namespace VD.Core.Video.Resolvers
{
    public class GoogleVideoResolver : BaseResolver
    {
        public static string[] VIDEO_STREAM_DOMAINS = new[]{
            @"google.com"
        };
        public const string SiteName = "Google Video";
        public new static ResourceLocation MainPageOfServer
        {
            get { return new ResourceLocation("http://video.google.com"); }
        }
        /// <summary>
        /// Group 1 captures the docid, including an optional leading minus.
        /// </summary>
        public const string URL_PATTERN = @"(?:[Vv][Ii][Dd][Ee][Oo]\.[Gg][Oo][Oo][Gg][Ll][Ee]\.[Cc][Oo][Mm]/videoplay\?docid=)(-?(\w[\w|-]*))";
        private const string validURLprefix = "http://video.google.com/videoplay?docid={0}";
        /// <summary>
        /// Rebuilds a canonical watch URL from the captured docid. An ArgumentException gives a
        /// location with a null URL.
        /// </summary>
        private ResourceLocation NormalizeURL(ResourceLocation location)
        {
            string nurl;
            try
            {
                var id = Regex.Match(location.URL, URL_PATTERN).Groups[1].Value;
                nurl = string.Format(string.Format(validURLprefix, id));
            }
            catch (ArgumentException)
            {
                nurl = null;
            }
            return new ResourceLocation(nurl);
        }

        protected override string GetTitle(string pageData)
        {
            return StringHelper.JustAfter(pageData, "<title>", "</title>");
        }
        protected override string ReadVideoLength(string pageData)
        {
            return string.Empty;
        }

        protected override ResourceLocation ResolveVideoURL(string url, string pageData, out string videoTitle, out ResourceLocation[] mirrors, out VideoMetaData metaData)
        {
            mirrors = null;
            videoTitle = GetTitle(pageData);
            // The markers are matched literally, as the escaped \x3d and \x26 sequences written in
            // the page script.
            url = StringHelper.JustAfter(pageData, "/googleplayer.swf?videoUrl\\x3d", "\\x26thumbnailUrl");
            url = url.Replace("%3F", "?").Replace("%3D", "=");
            metaData = GetVideoMetaData(pageData, videoTitle);
            metaData.VideoUrl = url;
            return new ResourceLocation(WebUtility.UrlDecode(url));
        }

        private VideoMetaData GetVideoMetaData(string pageData, string videoTitle)
        {
            return new VideoMetaData
            {
            };
        }
    }
}
