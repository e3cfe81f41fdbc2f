/*
 * Resolves a Vine post URL by taking the video id from the URL and fetching the simple embed page
 * for that id. The direct video URL and thumbnail come from a JSON configuration script block in
 * that page. The title comes from the description block or the page title. The page data passed in
 * is not used for any of this, and the result is a single location with no metadata.
 */
using System;
using System.Text;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using VD.Core.Models;
using System.Text.RegularExpressions;
using VD.Core.Helpers;
using VD.Core.Localization;

namespace VD.Core.Video.Resolvers
{
    public class VineResolver:BaseResolver
    {
        private const string EMBED_URL = "https://vine.co/v/{0}/embed/simple";
        public const string SiteName = "Vine";
        /// <summary>
        /// Accepts both /v/ and /oembed/ URLs. The vid group takes the word characters that follow.
        /// </summary>
        public const string URL_PATTERN = @"https?://(?:www\.)?vine\.co/(?:v|oembed)/(?<vid>\w+)";

        public static ResourceLocation MainPageOfServer
        {
            get { return new ResourceLocation("http://vine.co/"); }
        }

        protected override string GetTitle(string pageData)
        {
            // Returns nothing here, because ResolveVideoURL reads the title from the embed page
            // instead.
            return string.Empty;
        }

        protected override string ReadVideoLength(string pageData)
        {
            return string.Empty;
        }

        private string GetVideoId(string url)
        {
            // The pattern is not anchored, so a match anywhere in the URL counts. No match gives
            // an empty id.
            Match m = Regex.Match(url, URL_PATTERN);
            if (!m.Success)
                return string.Empty;
            return m.Groups["vid"].Value;
        }

        protected override ResourceLocation ResolveVideoURL(string url, string pageData, out string videoTitle, out ResourceLocation[] mirrors, out VideoMetaData metaData)
        {
            string vid = GetVideoId(url);

            if(string.IsNullOrEmpty(vid))
            {
                // The same localized error is thrown for every missing piece: the id, the JSON
                // block and the video URL.
                throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"));
            }

            string emburl = string.Format(EMBED_URL, vid);
            string embPageData = GetData(new ResourceLocation(emburl), 35000);
            string jsonData = StringHelper.JustAfter(embPageData, "<script type=\"application/json\" id=\"configuration\">", "</script>");

            if (string.IsNullOrEmpty(jsonData))
            {
                throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"));
            }

            string realVideoUrl = StringHelper.JustAfter(jsonData, "\"videoUrl\":\"", "\"");
            if (string.IsNullOrEmpty(realVideoUrl))
            {
                throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"));
            }
            // Undoes the JSON escaping of slashes.
            realVideoUrl = realVideoUrl.Replace("\\/", "/");

            string thumbUrl = StringHelper.JustAfter(jsonData, "\"thumbnailUrl\":\"", "\"");
            if (!string.IsNullOrEmpty(thumbUrl))
            {
                // Strips the query string first, then unescapes the slashes.
                thumbUrl = StringHelper.JustBefore(thumbUrl, "?");
                thumbUrl = thumbUrl.Replace("\\/", "/");
            }

            // Uses the trimmed description text. When it is empty, the <title> text is used as it
            // stands.
            videoTitle = StringHelper.JustAfter(embPageData, "<div class=\"description\">", "<").Trim();
            if(string.IsNullOrEmpty(videoTitle))
            {
                videoTitle = StringHelper.JustAfter(embPageData, "<title>", "</title>");
            }

            ResourceLocation res = new ResourceLocation(realVideoUrl);
            res.ThumbnailUrl = thumbUrl;
            // The single stream gets the fixed quality 1 and is also the only mirror.
            res.VideoStreamQuality = 1;

            mirrors = new ResourceLocation[]{ res };

            metaData = null;

            return res;
        }

        public static string[] VIDEO_STREAM_DOMAINS = new string[] { "vine.co" };
    }
}
