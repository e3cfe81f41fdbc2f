/*
 * Scrapes VBox7 pages for a downloadable video location. ResolveVideoURL reads the contentURL,
 * thumbnailUrl and duration meta tags from the page HTML and returns one mirror. The
 * ParseVideoInfo overloads fetch an info response and pull the videoFile and jpg_addr values out
 * of it. Private helpers scrape the producer, vote counts, views, tags and upload year into a
 * VideoMetaData. When _pagedata is non-empty, GetTitle and ReadVideoLength read it in place of the
 * page they are given.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Models;

namespace VD.Core.Video.Resolvers
{
    public class VBox7Resolver : BaseResolver
    {
        public const string SiteName = "VBox7";
        /// <summary>
        /// The named group "vid" captures the id after "play:", so "vbox7.com/play:abc-12" gives
        /// "abc-12".
        /// </summary>
        public const string URL_PATTERN = @"(http://)?([a-z0-9]*\.)*vbox7\.com/play:(?<vid>[a-zA-Z0-9\-]*)";
        private const string USER_PREFIX = "http://vbox7.com/user:{0}";
        public static string[] VIDEO_STREAM_DOMAINS = new[] { "vbox7.com" };

        private string _pagedata = string.Empty;

        public static ResourceLocation MainPageOfServer
        {
            get { return new ResourceLocation("http://vbox7.com/"); }
        }

        public VideoInfo ParseVideoInfo(string infoContent)
        {
            var vidLocStr = StringHelper.JustAfter(infoContent, "&videoFile=", "&");
            if (!vidLocStr.StartsWith("http:", StringComparison.CurrentCulture))
            {
                vidLocStr = "http:" + vidLocStr;
            }

            var vidLoc = new ResourceLocation(vidLocStr);

            var thumbUrl = StringHelper.JustAfter(infoContent, "jpg_addr=", "&");
            if (!thumbUrl.StartsWith("http:", StringComparison.CurrentCulture))
            {
                thumbUrl = "http:" + thumbUrl;
            }
            vidLoc.ThumbnailUrl = thumbUrl;

            var vinfo = new VideoInfo { MappedURL = vidLoc };
            return vinfo;
        }

        /// <summary>
        /// When GetData returns null, the result has null MappedURL and Mirrors. Otherwise the
        /// Referer of infoURL is copied only onto locations that do not have one yet.
        /// </summary>
        public VideoInfo ParseVideoInfo(ResourceLocation infoURL)
        {
            var result = new VideoInfo();
            {
                var gv = GetData(infoURL, 35000);
                if (gv != null)
                {
                    result = ParseVideoInfo(gv);
                    if (infoURL != null)
                    {
                        if (result.MappedURL != null && result.MappedURL.Referer == null)
                        {
                            result.MappedURL.Referer = infoURL.Referer;
                        }

                        // set the referrer of the mirrors
                        if (result.Mirrors != null)
                            foreach (var m in result.Mirrors)
                            {
                                if (m != null && m.Referer == null)
                                {
                                    m.Referer = infoURL.Referer;
                                }
                            }
                    }
                }
                else
                {
                    result.Mirrors = null;
                    result.MappedURL = null;
                }
            }
            return result;
        }

        protected override string GetTitle(string pageData)
        {
            if (!string.IsNullOrEmpty(_pagedata)) pageData = _pagedata;
            var res = StringHelper.JustAfter(pageData, "var videoTitle = '", "'");

            return res;
        }

        protected override string ReadVideoLength(string pageData)
        {
            try
            {
                // The durationHint value is read from _pagedata when that is set, otherwise from
                // pageData. Any failure gives an empty string.
                var t = string.IsNullOrEmpty(_pagedata)
                    ? StringHelper.FormatDurationInSeconds(StringHelper.JustAfter(pageData, "v.setAttribute('durationHint','", "'"))
                    : StringHelper.FormatDurationInSeconds(StringHelper.JustAfter(_pagedata, "v.setAttribute('durationHint','", "'"));
                return t;
            }
            catch
            {
                return string.Empty;
            }
        }

        protected override ResourceLocation ResolveVideoURL(string url, string pageData, out string videoTitle,
            out ResourceLocation[] mirrors, out VideoMetaData metaData)
        {
            videoTitle = GetTitle(pageData);
            var videoURL = StringHelper.JustAfter(pageData, "\"contentURL\" content=\"", "\"");
            // A page without a contentURL meta tag cannot be resolved, so this throws with a
            // localized message.
            if (string.IsNullOrEmpty(videoURL)) throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"));
            if (videoURL.Contains(".mpd"))
            {
                // change from mpd to mp4
                videoURL = videoURL.Replace(".mpd", ".mp4");
            }

            metaData = null;
            var thumbURL = StringHelper.JustAfter(pageData, "\"thumbnailUrl\" content=\"", "\"");
            if (!string.IsNullOrEmpty(thumbURL) && !thumbURL.StartsWith("http", StringComparison.CurrentCulture))
            {
                // Unlike ParseVideoInfo, protocol-relative thumbnails get "https:" here.
                thumbURL = "https:" + thumbURL;
            }

            var loc = new ResourceLocation(videoURL)
            {
                ThumbnailUrl = thumbURL
            };

            // read duration
            var dur = StringHelper.JustAfter(pageData, "meta itemprop=\"duration\" content=\"", "\"");
            if (!string.IsNullOrEmpty(dur))
            {
                try
                {
                    // XmlConvert.ToTimeSpan expects an ISO 8601 duration, so a missing leading "P"
                    // is added: "T1M5S" becomes "PT1M5S", which gives 65 seconds. A value that
                    // cannot be parsed leaves Duration unset.
                    if (!dur.StartsWith("P", StringComparison.CurrentCulture))
                        dur = "P" + dur;

                    var ts = XmlConvert.ToTimeSpan(dur);
                    loc.Duration = (int)ts.TotalSeconds;
                }
                catch
                {
                    // ignored
                }
            }

            mirrors = new[] { loc };
            return loc;
        }

        private string GetProducer(string pageData)
        {
            var prodRes = StringHelper.JustAfter(pageData, "<a class=\"user-name\"", "</a>");
            return string.IsNullOrEmpty(prodRes) ? null : StringHelper.JustAfter(prodRes, "user:", "\"");
        }

        /// <summary>
        /// Likes come from the vote-up block and dislikes from the vote-down block. Counts that are
        /// missing or cannot be parsed stay 0.
        /// </summary>
        private byte GetRating(string pageData)
        {
            var downRes = StringHelper.JustAfter(pageData, "id=\"play-vote-up\"", "</a>");
            var likes = 0;
            if (!string.IsNullOrEmpty(downRes))
            {
                var likeRes = StringHelper.JustAfter(downRes, "<span class=\"vote-count\">", "</span>");
                if (!string.IsNullOrEmpty(likeRes))
                    int.TryParse(likeRes, out likes);
            }

            // dislikes
            var upRes = StringHelper.JustAfter(pageData, "id=\"play-vote-down\"", "</a>");
            var dislikes = 0;
            if (!string.IsNullOrEmpty(upRes))
            {
                var dislikeRes = StringHelper.JustAfter(upRes, "<span class=\"vote-count\">", "</span>");
                if (!string.IsNullOrEmpty(dislikeRes))
                    int.TryParse(dislikeRes, out dislikes);
            }

            // views
            var viewsRes = StringHelper.JustAfter(pageData, "<i class=\"icon-eye-dark\"></i>", "</span>");
            var views = 0;
            if (!string.IsNullOrEmpty(viewsRes))
                int.TryParse(viewsRes, out views);

            var finalScore = 0;
            var divider = views - (likes + dislikes);
            // Uses integer division. With likes 5, dislikes 1 and views 100, divider is 94, 5 / 94
            // is 0, and the score is 63. With no likes or no positive divider, the score is 0.
            if (divider > 0 && likes > 0)
            {
                finalScore = (likes / divider * 100) + 63;
            }

            return (byte)finalScore;
        }

        private string GetTag(string tagRes)
        {
            // Takes the href value up to the closing '>' and then uses that text plus '>' as the
            // start marker for the link text.
            var tt = StringHelper.JustAfter(tagRes, "href=\"", ">");
            var res = StringHelper.JustAfter(tagRes, tt + ">", "</a>");
            return res;
        }

        /// <summary>
        /// Combines the description, tags, genre, producer, rating and year. VideoUrl points to the
        /// producer's user page, or stays empty when no producer is found.
        /// </summary>
        private VideoMetaData GetVideoMetaData(string pageData, string videoTitle)
        {
            var description = StringHelper.JustAfter(pageData, "<meta name=\"Description\" content=\"", " />");
            var gen = string.Empty;
            var tags = GetVideoTags(pageData, out gen);
            var comment = "Downloaded using TelmeLin (www.telmelin.com)";
            var videoUrl = "";

            var producer = GetProducer(pageData);
            if (!string.IsNullOrEmpty(producer))
                videoUrl = string.Format(USER_PREFIX, producer);

            var rating = GetRating(pageData);
            var contentProvider = "http://vbox7.com/";
            var year = GetYear(pageData);
            var vmd = new VideoMetaData
            {
                Title = videoTitle,
                SubTitle = description,
                Rating = rating,
                Tags = tags,
                Producer = producer,
                Comment = comment,
                ContentProvider = contentProvider,
                VideoUrl = videoUrl,
                Genre = gen,
                Year = year
            };

            return vmd;
        }

        /// <summary>
        /// The result always starts with SiteName, and ", tag" is added for each link inside the
        /// tag block. gen is the text between the first and second comma, which is the first
        /// scraped tag.
        /// </summary>
        private string GetVideoTags(string pageData, out string gen)
        {
            var sb = new StringBuilder();
            sb.Append(SiteName);

            if (pageData.Contains("тагове:"))
            {
                var tags = StringHelper.JustAfter(pageData, "тагове:", "</div>");
                var aTagRegEx = "<a(.*?)</a>";
                foreach (Match m in Regex.Matches(tags, aTagRegEx))
                {
                    var singleTag = m.Groups[1].ToString();

                    // parse the tag
                    var txt = GetTag(singleTag);
                    sb.Append(", " + txt);
                }
            }

            var res = sb.ToString();
            gen = StringHelper.JustAfter(res, ",", ",");
            return res;
        }

        /// <summary>
        /// Always returns a year. A missing date gives 0, which falls back to the current year, and
        /// a date that cannot be parsed also gives the current year.
        /// </summary>
        private int GetYear(string pageData)
        {
            var year = 0;
            var yearTxt = StringHelper.JustAfter(pageData, "<span class=\"clip-upl-date\">", "</span>");
            if (!string.IsNullOrEmpty(yearTxt))
            {
                try
                {
                    yearTxt = yearTxt.Contains(".") ? yearTxt.Replace(@"/", @"/") : yearTxt;
                    year = DateTime.Parse(yearTxt).Year;
                }
                catch
                {
                    year = DateTime.Now.Year;
                }
            }

            return year != 0 && year >= 0 ? year : DateTime.Now.Year;
        }
    }
}
