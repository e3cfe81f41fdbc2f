/*
 * Handles one video site's pages on top of InfoSitesHandler. It accepts watch, embed, shorts and
 * live page URLs, and info URLs on the get_video_info path that carry a video_id parameter; it
 * never composes a referer. When a page body arrives, ParsePageData scans it for quoted name/value
 * pairs. For the fmt_url_map entry, it turns each comma-separated format URL into a mirror
 * location, records mirror-to-page mappings and stores one cache item titled from the page's title
 * meta tag. Mirror URLs are compared by host and three query parameters, not as whole strings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using VD.Core.Cache;
using VD.Core.Common;
using VD.Core.Helpers;
using VD.Core.Interfaces;
using VD.Core.Models;
using VD.Core.Tasks;
using VD.Core.Video;
using VD.Core.Video.Resolvers;

namespace PelsaRex.Instrumentation.Cache
{
    public class YouTubeInfoHandler : InfoSitesHandler
    {
        /// <summary>
        /// Matches page URLs on youtube.com, youtu.be and music.youtube.com, with an optional
        /// scheme and www prefix. A new Regex is built on every access.
        /// </summary>
        protected override Regex ReferrerRegex => new Regex(@"^(?:https?\:\/\/)?(?:www\.)?((?:youtube\.com|youtu.be|music\.youtube\.com))(\/(?:embed\/|[a-zA-Z0-9-_\.]+\?si\=[a-zA-Z0-9-_\.]+|v\/|watch\?v\=|shorts\/|live\/|([^?]+)\?t=))(?:([\w-]{10,12})(?:$|\&|\?\#).*|(?<videoId>[\w\-]+)(\?.*)?$)");
       
        protected override Regex InfoRegex => new Regex(INFO_URL_EXP);
        protected override IVideoInfoAnalyzer InfoAnalyzer => new YouTubeResolver();

        /// <summary>
        /// This info URL pattern matches the video site's get_video_info path.
        /// </summary>
        private const String INFO_URL_EXP =
            @"(\S*[yY][oO][uU][tT][uU][bB][eE].[cC][oO][mM][\S]*[gG][eE][tT][_][vV][iI][dD][eE][oO][_][iI][nN][fF][oO])";
        /// <summary>
        /// Because the outer group repeats zero or more times, Regex.Matches also yields empty
        /// matches. Their param group is unsuccessful with an empty Value, so they fail the
        /// fmt_url_map test.
        /// </summary>
        private const String PLAYER_PARAMS_EXP =
            @"(?<playerOptions>\""(?<param>[\w\S]*)\"":\s*\""(?<value>[\w\S\""]*)\"",)*";

        /// <summary>
        /// Maps a mirror URL to its page URL using YouTubeURLComparer, so mirror strings that
        /// differ only in other query parameters share one entry.
        /// </summary>
        private readonly Dictionary<String, String> videoURLMap =
            new Dictionary<string, string>(new YouTubeURLComparer());

        protected override IURLNormalizer URLNormalizer => new YouTubeResolver();

        protected override IEqualityComparer<string> URLComparer => new YouTubeURLComparer();

        protected override string VideoIdentityParam => "video_id=";

        /// <summary>
        /// Two URLs are equal when the host and the signature, id and expire query values all
        /// match. A parameter missing on both sides counts as equal, because Get returns null for
        /// each. Both methods throw for a string that is not an absolute URI.
        /// </summary>
        protected class YouTubeURLComparer : IEqualityComparer<String>
        {
            #region IEqualityComparer<string> Members

            public bool Equals(String x, String y)
            {
                var firstUri = new Uri(x);
                var firstParams = HttpUtility.ParseQueryString(firstUri.Query);

                var secondUri = new Uri(y);
                var secondParams = HttpUtility.ParseQueryString(secondUri.Query);

                return firstUri.Host == secondUri.Host &&
                       firstParams.Get("signature") == secondParams.Get("signature") &&
                       firstParams.Get("id") == secondParams.Get("id") &&
                       firstParams.Get("expire") == secondParams.Get("expire");

            }

            public int GetHashCode(String obj)
            {
                var uri = new Uri(obj);
                var queryParams = HttpUtility.ParseQueryString(uri.Query);

                // Concatenates the host and the three values that Equals compares, so equal URLs
                // hash alike; 4 is only the starting capacity. Example: host a.com with signature
                // s, id 1 and expire 9 hashes the string "a.coms19".
                var hashBuilder = new StringBuilder(4);

                hashBuilder.Append(uri.Host);

                hashBuilder.Append(queryParams.Get("signature"));
                hashBuilder.Append(queryParams.Get("id"));
                hashBuilder.Append(queryParams.Get("expire"));

                return hashBuilder.ToString().GetHashCode();
            }

            #endregion
        }

        public YouTubeInfoHandler(ICache cacheManager)
            : base(cacheManager)
        {
        }


        protected override void ParsePageData(String pageData, String requestedURL)
        {
            var matches = Regex.Matches(pageData, PLAYER_PARAMS_EXP);

            foreach (Match match in matches)
            {
                var paramGroup = match.Groups["param"];
                if (paramGroup != null)
                {
                    // Only the fmt_url_map parameter is used; every other pair is skipped.
                    if (paramGroup.Value == "fmt_url_map")
                    {
                        var videoInfo = new VideoInfo();

                        var fmt_url_map = match.Groups["value"].Value;
                        if (!String.IsNullOrEmpty(fmt_url_map))
                        {
                            // The value is URL-decoded once and then split on commas, giving one
                            // format URL per entry. Example: "u1%2Cu2" decodes to "u1,u2" and
                            // yields two mirrors.
                            var urls = HttpUtility.UrlDecode(fmt_url_map).Split(',');
                            videoInfo.Mirrors = new ResourceLocation[urls.Length];

                            // The player URL is taken from the swfConfig block, and its
                            // JSON-escaped slashes are turned back into plain slashes.
                            var playerURL = StringHelper.JustAfter(pageData, "swfConfig = {\"url\": \"", "\"");
                            if (!String.IsNullOrEmpty(playerURL))
                            {
                                playerURL = playerURL.Replace("\\/", "/");
                            }


                            for (int i = 0; i < urls.Length; i++)
                            {
                                // Each format URL gets its own resolver, which receives the player
                                // URL even when that URL is null or empty.
                                videoInfo.Mirrors[i] = new YouTubeResolver().ParseFmtURL(urls[i], playerURL, null);

                                var normalizedMirrorName =
                                    UrlComparer<String>.RemoveInvalidCharacters(
                                    videoInfo.Mirrors[i].URL);

                                // The first page URL stays for a mirror; a later page with an
                                // equal mirror under the comparer leaves the map unchanged.
                                if (!this.videoURLMap.ContainsKey(normalizedMirrorName))
                                {
                                    this.videoURLMap.Add(normalizedMirrorName, requestedURL);
                                }
                            }

                            videoInfo.MappedURL = new ResourceLocation(requestedURL);
                            videoInfo.Titile = StringHelper.JustAfter(pageData, "<meta name=\"title\" content=\"", "\">");

                            // Stores one cache item per fmt_url_map match, found by any of its
                            // mirrors and pointing back at the page URL.
                            SetCacheItem(videoInfo.Mirrors, requestedURL, videoInfo.Titile);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Never called while CheckRefererForInfoURL returns true.
        /// </summary>
        protected override String ComposeRefererFromInfoURL(string infoURL)
        {
            return null;
        }

        /// <summary>
        /// True makes info URLs that have neither a matching referer nor a video_id parameter get
        /// rejected.
        /// </summary>
        protected override bool CheckRefererForInfoURL
        {
            get
            {
                return true;
            }
        }
    }
}
