/*
 * Resolves a Keek page to its video file and gathers metadata from the page markup.
 * ResolveVideoURL takes the title, builds metadata and reads thumbnail and duration from meta
 * tags. It returns the contentURL meta value or, failing that, the data-video-file attribute.
 * GetVideoMetaData adds the author name and link from the user heading and a year from the upload
 * date.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Models;

namespace VD.Core.Video.Resolvers
{
    public class KeekResolver : BaseResolver
    {
        public static string[] VIDEO_STREAM_DOMAINS = new[]{
            @"keek.com"
        };
        public const string SiteName = "Keek";
        public new static ResourceLocation MainPageOfServer
        {
            get { return new ResourceLocation("http://www.keek.com"); }
        }
        public const string URL_PATTERN = @"(?:[Kk][Ee][Ee][Kk]\.[Cc][Oo][Mm]/)";
        private const string TITLE_PATTERN = "<title dir=\"(.)+\">(.)+</title>";
        private const string VIDEO_URL_PATTERN = "<meta itemprop=\"contentURL\"(.)+/>";
        /// <summary>
        /// Uses the title tag that carries a dir attribute and takes the text between its first
        /// &gt; and the next &lt;. Without such a tag it falls back to og:title. Exceptions are
        /// swallowed and give an empty title.
        /// </summary>
        protected override string GetTitle(string pageData)
        {
            string title = string.Empty;
            try
            {
                Match titleMatch = Regex.Match(pageData, TITLE_PATTERN);
                if (titleMatch.Success)
                {
                    title = StringHelper.JustAfter(titleMatch.Value, ">", "<");
                }
                else
                {
                    title = StringHelper.JustAfter(pageData, "property=\"og:title\" content=\"", "\"");
                }
            }
            catch { }

            return title;
        }

        /// <summary>
        /// Splits an ISO 8601 duration into minutes and seconds. For "PT1M30S", the text between T
        /// and M is "1" and between M and S is "30", giving "1:30".
        /// </summary>
        protected override string ReadVideoLength(string pageData)
        {
            string videoLength = string.Empty;

            var x = StringHelper.JustAfter(pageData, "itemprop=\"duration\" content=\"", "\"");
            var mints = StringHelper.JustAfter(x, "T", "M");
            var seconds = StringHelper.JustAfter(x, "M", "S");
            videoLength = mints + ":" + seconds;

            return videoLength;
        }


        protected override ResourceLocation ResolveVideoURL(string url, string pageData, out string videoTitle, out ResourceLocation[] mirrors, out VideoMetaData metaData)
        {
            videoTitle = GetTitle(pageData);
            mirrors = null;
            // The metadata built here sets VideoUrl to the author link; the next line replaces it
            // with the page url.
            metaData = GetVideoMetaData(pageData, videoTitle);
            metaData.VideoUrl = url;
            string imageUrl = StringHelper.JustAfter(pageData, "og:image\" content=\"", "\"");
            string strDuration = StringHelper.JustAfter(pageData, "video:duration\" content=\"", "\"");
            int duration = 0;
            // An integer video:duration is taken as seconds. Otherwise the duration meta is read
            // as an ISO 8601 span.
            if (!String.IsNullOrEmpty(strDuration))
            {
                int.TryParse(strDuration, out duration);
            } else {
                strDuration = StringHelper.JustAfter(pageData, "meta name=\"duration\" content=\"", "\"");
                if (!String.IsNullOrEmpty(strDuration))
                {
                    // XmlConvert.ToTimeSpan needs the leading P, so "T2M5S" becomes "PT2M5S",
                    // which is 125 seconds. An unparsable value throws a FormatException out of
                    // this method.
                    if (!strDuration.StartsWith("P", StringComparison.CurrentCulture))
                    {
                        strDuration = "P" + strDuration;
                    }
                    duration = (int)XmlConvert.ToTimeSpan(strDuration).TotalSeconds;
                }
            }

            string urlData = string.Empty;
            try
            {
                Match urlMatch = Regex.Match(pageData, VIDEO_URL_PATTERN);
                if (urlMatch.Success)
                {
                    urlData = StringHelper.JustAfter(urlMatch.Value, "content=\"", "\"");
                }
            }
            catch { }
            // contentURL is preferred over data-video-file, and the method throws only when both
            // are empty.
            if (!string.IsNullOrEmpty(urlData))
            {
                return new ResourceLocation(urlData) { ThumbnailUrl = imageUrl, Duration = duration };
            }
            urlData = StringHelper.JustAfter(pageData, "data-video-file=\"", "\"");
            if (string.IsNullOrEmpty(urlData))
            {
                throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"));
            }
            return new ResourceLocation(urlData) { ThumbnailUrl = imageUrl, Duration = duration };
        }


        /// <summary>
        /// Scans the anchors in the user heading section up to &lt;/h2&gt;. Each anchor with an
        /// href overwrites producer and link, so the last such anchor wins; both stay empty when
        /// the section is missing.
        /// </summary>
        private void GetProducerAndAuthorLink(string pageData, out string producer, out string authorLink)
        {
            string tagHrefFormat = "https://www.keek.com/{0}";

            producer = "";
            authorLink = "";
            if (pageData.Contains("user-name-and-bio"))
            {
                var lfs = StringHelper.JustAfter(pageData, "user-name-and-bio", "</h2>");
                string pattern = "<a(.*?)</a>";
                foreach (Match match in Regex.Matches(lfs, pattern))
                {
                    var str = match.Groups[1].ToString();
                    if (str.Contains("href"))
                    {
                        producer = this.GetTag(str);
                        // The href path after the leading slash is appended to the site root.
                        string productLinkKey = StringHelper.JustAfter(str, "href=\"/", "\"");
                        authorLink = string.Format(tagHrefFormat, productLinkKey);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the link text that follows the end of the href attribute's tag.
        /// </summary>
        private string GetTag(string tagRes)
        {
            var targetLink = StringHelper.JustAfter(tagRes, "href=\"", ">");
            return StringHelper.JustAfter(tagRes, targetLink + ">", "</a>");
        }


        private VideoMetaData GetVideoMetaData(string pageData, string videoTitle)
        {
            string subTitle = StringHelper.JustAfter(pageData, "<meta name=\"description\" content=\"", "\"/>");
            string tags = SiteName;
            string producer, authorLink;
            this.GetProducerAndAuthorLink(pageData, out producer, out authorLink);
            string comment = "Downloaded using TelmeLin (www.videograb.example)";
            var contentProvider = "www.keek.com";
            var year = GetYear(pageData);
            return new VideoMetaData()
            {
                Title = videoTitle,
                SubTitle = subTitle,
                Rating = 0,
                Tags = tags,
                Producer = producer,
                Comment = comment,
                ContentProvider = contentProvider,
                VideoUrl = authorLink,
                Year = year
            };
        }

        /// <summary>
        /// Reads the uploadDate content and parses the text after its first hyphen as an integer.
        /// Only a positive result is kept; every other case returns the current year.
        /// </summary>
        private int GetYear(string pageData)
        {
            int publishedYear = 0;
            var date = StringHelper.JustAfter(pageData, "itemprop=\"uploadDate\" content=\"", "/>");
            if (!string.IsNullOrEmpty(date))
            {
                try
                {
                    var dates = StringHelper.JustAfter(date, "-");
                    if (!string.IsNullOrEmpty(dates))
                    {
                        int.TryParse(dates, out publishedYear);
                    }
                }
                catch
                {
                    publishedYear = DateTime.Now.Year;
                }
            }
            if (publishedYear != 0 && publishedYear >= 0)
            {
                return publishedYear;
            }
            return DateTime.Now.Year;
        }
    }
}
