/*
 * Resolves a news video page of the site into one downloadable location. It regex-matches the
 * 'flv' entry in the page script, then attaches the thumbnail and the seconds value found in the
 * page. Title, description and duration come from plain marker lookups. When no flv URL is found,
 * the localized UnableToObtainInitialInfo error is thrown. Mirrors are left null.
 */
using System.Text.RegularExpressions;
using VD.Core.Enums;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Models;

namespace VD.Core.Video.Resolvers
{
    public class ReutersResolver : BaseResolver
    {
        #region Members

        public const string SiteName = "Reuters";

        public static string[] VIDEO_STREAM_DOMAINS = new string[] 
        { 
            "reuters.com" ,
            "ara.reuters.com",
            "ar.reuters.com",
            "br.reuters.com",
            "ca.reuters.com",
            "cn.reuters.com",
            "fr.reuters.com",
            "de.reuters.com",
            "it.reuters.com",
            "in.reuters.com",
            "jp.reuters.com",
            "lta.reuters.com",
            "mx.reuters.com",
            "ru.reuters.com",
            "es.reuters.com",
            "uk.reuters.com"
        };

        /// <summary>
        /// Inside the non-capturing group the alternation is at top level. One branch is an
        /// optional country subdomain, the host in any case and a path containing storyID. The
        /// other is a videoId=digits query with an optional videoChannel, which matches without the
        /// host.
        /// </summary>
        public const string URL_PATTERN = @"(?:((ara|ar|br|ca|cn|fr|de|it|in|jp|lta|mx|ru|es|uk)\.)?[Rr][Ee][Uu][Tt][Ee][Rr][Ss]\.[Cc][Oo][Mm]/(news/)?(.)+storyID|videoId=[0-9]+(&videoChannel=[0-9]+)?)"; //Added all country-codes as subdomains here
        /// <summary>
        /// The greedy .+ extends to the last single quote on the line. ResolveVideoURL then cuts
        /// out just the quoted flv value.
        /// </summary>
        private const string VIDEO_URL_PATTERN = @"'flv': (.)+'";
        #endregion



        #region ResourceResolver's members

        public static ResourceLocation MainPageOfServer => new ResourceLocation("http://www.reuters.com");

        #endregion


        #region ResourceResolver's members

        #region Protected
        protected override string GetTitle(string pageData)
        {
            var tit = StringHelper.JustAfter(pageData, "<title>", "</title>");
            return tit;
        }
        /// <summary>
        /// Reads the quoted "duration" value and trims it, unlike ResolveVideoURL, which uses the
        /// 'seconds' entry.
        /// </summary>
        protected override string ReadVideoLength(string pageData)
        {
            var tim = StringHelper.JustAfter(pageData, @"""duration"": """, @"""");
            return tim.Trim();
        }
        #endregion

        #region Private
        /// <summary>
        /// Any exception during extraction is swallowed, and only an empty realUrl counts as
        /// failure. A missing thumbnail or duration therefore still yields a location.
        /// </summary>
        protected override ResourceLocation ResolveVideoURL(string url, string pageData, out string videoTitle, out ResourceLocation[] mirrors, out VideoMetaData metaData)
        {
            videoTitle = GetTitle(pageData);
            mirrors = null;
            metaData = GetVideoMetaData(pageData, videoTitle);
            metaData.VideoUrl = url;

            string realUrl = string.Empty;
            string thumbOnline = string.Empty;
            string timeDur = string.Empty;
            int realLenght = 0;

            try
            {
                Match lnkMatch = Regex.Match(pageData, VIDEO_URL_PATTERN);
                if (lnkMatch.Success)
                {
                    realUrl = StringHelper.JustAfter(lnkMatch.Value, "'flv': '", "'");

                    thumbOnline = StringHelper.JustAfter(pageData, "\"thumbnail\": \"", "\"");
                    // Query strings are dropped from the thumbnail, so thumb.jpg?w=300 becomes
                    // thumb.jpg.
                    if (!string.IsNullOrEmpty(thumbOnline) && thumbOnline.IndexOf("?", System.StringComparison.CurrentCulture) != -1)
                        thumbOnline = StringHelper.JustBefore(thumbOnline, "?");
                    // realLenght stays 0 when seconds is absent or is not an integer.
                    timeDur = StringHelper.JustAfter(pageData, "'seconds': '", "'");
                    if(!string.IsNullOrEmpty(timeDur))
                        int.TryParse(timeDur, out realLenght);
                }
            }
            catch
            {
            }

            if (!string.IsNullOrEmpty(realUrl))
            {
                return new ResourceLocation(realUrl) {ThumbnailUrl = thumbOnline, Duration = realLenght};
            }

            throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"));
        }

        /// <summary>
        /// The description here ends at "&gt; rather than " /&gt;. VideoUrl is left empty for
        /// ResolveVideoURL to fill.
        /// </summary>
        private VideoMetaData GetVideoMetaData(string pageData, string videoTitle)
        {
            //SubTitle
            string VideoDescription = StringHelper.JustAfter(pageData, @"name=""description"" content=""", @""">");
            string VideoTags = SiteName;
            string Comment = "Downloaded using TelmeLin (www.app-home.example)";
            string Producer = "";
            string VideoUrl = "";
            string ContentProvider = "http://www.reuters.com";

            return new VideoMetaData
            {
                Title = videoTitle,
                SubTitle = VideoDescription,
                Rating = 0,
                Tags = VideoTags,
                Producer = Producer,
                Comment = Comment,
                ContentProvider = ContentProvider,
                VideoUrl = VideoUrl
            };
        }
        #endregion
        #endregion
    }
}
