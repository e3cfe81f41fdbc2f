/*
 * Resolves a page on the site by reading its og:url meta tag, taking the last path segment as the
 * video id, and querying the site's JSON API for that id. The first API result supplies the media
 * link, a thumbnail and, when present, a description that replaces the page title. The description
 * is also stored in detectedTitle, which GetTitle prefers on later calls to the same instance.
 */
using System;
using Newtonsoft.Json.Linq;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Models;

namespace VD.Core.Video.Resolvers
{
    public class BlinkxResolver : BaseResolver
    {
        public const string SiteName = "Blinkx";

        public const string URL_PATTERN =
            @"(http://)?(\w*.)?[bB][lL][iI][nN][kK][xX].[cC][oO][mM]/[Cc][Ee]/|(http://)?(\w*.)?[bB][lL][iI][nN][kK][xX].[cC][oO][mM]/[Ww][Aa][Tt][Cc][Hh]-[Vv][Ii][Dd][Ee][Oo]/";

        public static ResourceLocation MainPageOfServer => new ResourceLocation("http://blinkx.com/");

        public static string[] VIDEO_STREAM_DOMAINS =
        {
            "blinkx.com"
        };

        private const string INFO_URL = "https://apib4.blinkx.com/api.php?action=play_video&video={0}&num_results=1";

        /// <summary>
        /// Persists across calls on one instance; once it is set, GetTitle returns it instead of
        /// the page's og:title.
        /// </summary>
        private string detectedTitle = string.Empty;

        protected override ResourceLocation ResolveVideoURL(string url, string pageData, out string videoTitle,
            out ResourceLocation[] mirrors, out VideoMetaData metaData)
        {
            videoTitle = GetTitle(pageData);
            mirrors = null;
            metaData = null;
            var ogp = StringHelper.JustAfter(pageData, "og:url\" content=\"", "\"");
            if (string.IsNullOrEmpty(ogp))
            {
                throw new TelmeLinException("UnableToObtainInitialInfo".GetString());
            }

            // The id is everything after the last '/', so an og:url ending in /12345 gives 12345.
            var array = ogp.Split(Convert.ToChar("/"));
            var id = array[array.Length - 1];
            var apiUrl = string.Format(INFO_URL, id);
            var apiData = GetData(new ResourceLocation(apiUrl));

            string image = string.Empty;

            try
            {
                var obj = JObject.Parse(apiData);
                var mappedUrl = obj["api"]["results"][0]["media"][0]["link"].Value<string>();
                // A link that does not contain the site host is rejected. That exception, like any
                // failed JSON lookup, is caught below and replaced by the generic
                // TelmeLinException.
                if (mappedUrl.IndexOf("blinkx.com", StringComparison.CurrentCulture) == -1)
                {
                    var siteUrl = obj["api"]["results"][0]["channel_domain_url"].Value<string>();
                    throw new Exception("This video is not hosted on Blinkx.com. It is hosted by " + siteUrl);
                }
                // get thumbnail
                foreach (var jitem in obj["api"]["results"][0]["media"])
                {
                    var type = jitem["type"].Value<string>();
                    if ((type == "jpg") || (type == "jpeg") || (type == "png"))
                    {
                        image = jitem["link"].Value<string>();
                        break;
                    }
                }

                // try get title
                try
                {
                    detectedTitle = obj["api"]["results"][0]["description"].Value<string>();
                    videoTitle = detectedTitle;
                }
                catch
                {
                }

                var loc = new ResourceLocation(mappedUrl)
                {
                    ThumbnailUrl = image
                };

                mirrors = new ResourceLocation[] { loc };
                return loc;
            }
            catch
            {
            }

            throw new TelmeLinException("UnableToObtainInitialInfo".GetString());
        }

        protected override string GetTitle(string pageData)
        {
            if (!string.IsNullOrEmpty(this.detectedTitle))
            {
                return this.detectedTitle;
            }
            return StringHelper.JustAfter(pageData, "og:title\" content=\"", "\"");
        }

        /// <summary>
        /// Reports no length, so GetVideoLength returns its "00:00:00" default for this site.
        /// </summary>
        protected override string ReadVideoLength(string pageData)
        {
            string videoLength = string.Empty;
            return videoLength;
        }
    }
}
