/*
 * Resolves a Metacafe watch page to a media URL that carries an access key. ResolveVideoURL tries
 * a mediaURL parameter, then the player script source, then a video_src link, and the last of
 * these returns an RTMP location at once. If none yields an address, the flashvars block is parsed
 * for both URL and key. Address and key are joined through MEDIA_URL_TEMPLATE, and
 * GetVideoMetaData builds metadata with tags from GetTagsString and a year from GetYear.
 */
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Models;

namespace VD.Core.Video.Resolvers
{
    public class MetaCafeResolver : BaseResolver
    {
        public static string[] VIDEO_STREAM_DOMAINS = new[]{
            @"metacafe.com"
        };
        public const string SiteName = "Meta Cafe";
        public new static ResourceLocation MainPageOfServer
        {
            get { return new ResourceLocation("http://www.metacafe.com"); }
        }
        /// <summary>
        /// Group 1 captures the video id and group 2 the slug after it.
        /// </summary>
        public const string URL_PATTERN = @"(?:[Mm][Ee][Tt][Aa][Cc][Aa][Ff][Ee]\.[Cc][Oo][Mm]/watch/)(\w[\w|-]*)/(\w[\w|-]*)";
        private const string FLASHVARS_PATTERM = @"<param[\ \n]*id=""flashVars""[\ \n]*name=""flashvars""[\ \n]*value=""(?<value>[^""]*)""";
        private const string MEDIA_URL_TEMPLATE = "{0}?__gda__={1}";
        protected override string GetTitle(string pageData)
        {
            return StringHelper.JustAfter(pageData, "<title>", "</title>");
        }
        protected override string ReadVideoLength(string pageData)
        {
            return StringHelper.JustAfter(pageData, "\"duration\":\"", "\"");
        }
        protected override ResourceLocation ResolveVideoURL(string url, string pageData, out string videoTitle, out ResourceLocation[] mirrors, out VideoMetaData metaData)
        {
            mirrors = null;
            videoTitle = GetTitle(pageData);

            // The key is read up front; the flashvars route replaces it with its own __gda__
            // value.
            string mediaAck = StringHelper.JustAfter(pageData, "gdaKey=", "&");
            string imageUrl = StringHelper.JustAfter(pageData, "property=\"og:image\" content=\"", "\"");
            // Query text is dropped from the thumbnail address.
            if (imageUrl != null && imageUrl.IndexOf("?", StringComparison.CurrentCulture) != -1)
            {
                imageUrl = StringHelper.JustBefore(imageUrl, "?");
            }
            // When the video:duration meta is missing, JustAfter gives null, which Convert.ToInt32
            // turns into 0.
            int duration = Convert.ToInt32(StringHelper.JustAfter(pageData, "property=\"video:duration\" content=\"", "\""));
            string mediaUrl = null;
            try
            {
                var h2 = StringHelper.JustAfter(pageData, "mediaURL=", "&");
                if (!string.IsNullOrWhiteSpace(h2))
                {
                    // The replacements run in order, so "%25" becomes "%" first and the escape it
                    // reveals is decoded by a later replacement: "%252F" turns into "%2F" and then
                    // "/". UrlDecode then handles whatever remains.
                    mediaUrl = WebUtility.UrlDecode(h2.Replace("%25", "%").Replace("%2F", "/").Replace("%3F", "?").Replace("%3D", "=").Replace("%3A", ":").Replace("%20", " ").Replace("%5B", "[").Replace("%5D", "]"));
                }
                else
                {
                    h2 = StringHelper.JustAfter(pageData, "<script id=\"meta_player_src\" src=\"", "\">");
                    if (!string.IsNullOrWhiteSpace(h2))
                    {
                        // The script src is decoded once to expose videoURL, which is cut at ? and
                        // then decoded again.
                        mediaUrl = WebUtility.UrlDecode(StringHelper.JustAfter(WebUtility.UrlDecode(h2), "videoURL=", "?"));
                    }
                    else
                    {
                        try
                        {
                            // This route returns an RTMP location at once, without the access key,
                            // thumbnail or duration. A failure inside it is swallowed, and control
                            // continues to the null check below.
                            mediaUrl = StringHelper.JustAfter(StringHelper.JustAfter(pageData, "video_src"), "href=\"", "\"");
                            metaData = GetVideoMetaData(pageData, videoTitle);
                            metaData.VideoUrl = url;
                            return new RTMPResourceLocation(mediaUrl, new ResourceLocation(mediaUrl), 1);
                        }
                        catch
                        {
                        }
                    }
                }
                // Throwing here sends control to the flashvars fallback below. If that fallback
                // also fails, no media URL is available and the method throws.
                if (mediaUrl == null)
                {
                    throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"));
                }
            }
            catch
            {
                // Fallback: the mediaData value inside flashvars is URL-decoded JSON that holds
                // the media URL and the __gda__ key. Errors here are swallowed, and the empty
                // check below raises the final error.
                try
                {
                    Match m = Regex.Match(pageData, FLASHVARS_PATTERM);
                    if (m.Success)
                    {
                        var s2 = WebUtility.UrlDecode(StringHelper.JustAfter(m.Value, "&mediaData=", "&"));
                        // JSON-escaped slashes are restored, and the bracketed prefix is
                        // percent-encoded again for use in a URL.
                        mediaUrl = StringHelper.JustAfter(s2, "\"mediaURL\":\"", "\"").Replace("[From www.metacafe.com] ", "%5BFrom%20www.metacafe.com%5D%20").Replace("\\/", "/");
                        mediaAck = StringHelper.JustAfter(s2, "\"key\":\"__gda__\",\"value\":\"", "\"");
                    }
                    else
                    {
                        throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"));
                    }
                }
                catch
                {
                }
            }
            if (string.IsNullOrEmpty(mediaUrl))
            {
                throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"));
            }
            metaData = GetVideoMetaData(pageData, videoTitle);
            // Replaces the author link that GetVideoMetaData put in VideoUrl with the page url.
            metaData.VideoUrl = url;
            string mediaLocation = string.Format(MEDIA_URL_TEMPLATE, mediaUrl, mediaAck);
            return new ResourceLocation(mediaLocation) { ThumbnailUrl = imageUrl, Duration = duration };
        }


        /// <summary>
        /// Starts with "Metacafe" and appends ", label" for each data-ga-label anchor in the Tags
        /// list. gen is the text between the first two commas with any "(" removed, so "Metacafe,
        /// Music, Live" gives " Music".
        /// </summary>
        private string GetTagsString(string pageData, out string gen)
        {
            StringBuilder tagsAsString = new StringBuilder();

            tagsAsString.Append("Metacafe");

            if (pageData.Contains("<dl id=\"Tags\">"))
            {
                var lfs = StringHelper.JustAfter(pageData, "<dl id=\"Tags\">", "</dl>");
                string pattern = "<a(.*?)</a>";
                foreach (Match match in Regex.Matches(lfs, pattern))
                {
                    var str = StringHelper.JustAfter(match.Groups[1].ToString(), "data-ga-label=\"", "\"");
                    tagsAsString.Append(", " + str);
                }
            }


            var res = tagsAsString.ToString();
            gen = StringHelper.JustAfter(res, ",", ",");
            gen = gen != null && gen.Contains("(") ? gen.Replace("(", null) : gen;
            return res;
        }

        /// <summary>
        /// The producer is the channelName value, and the author link is built from it with
        /// USER_PREFIX.
        /// </summary>
        private VideoMetaData GetVideoMetaData(string pageData, string videoTitle)
        {
            string subTitle = StringHelper.JustAfter(pageData, "<meta name=\"description\" content=\"", ">");
            string gen;
            string tags = GetTagsString(pageData, out gen);
            string comment = "Downloaded using TelmeLin (www.videograb.example)";

            string producer = StringHelper.JustAfter(pageData, "channelName\":\"", "\"");
            string authorLink = string.Format(USER_PREFIX, producer);
            var contentProvider = "www.metacafe.com";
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
        /// Reads the text between "Uploaded on&lt;/small&gt;" and "&lt;small&gt;" and parses what
        /// follows its first comma. For "May 3, 2014" that is " 2014", which int.TryParse accepts
        /// despite the surrounding spaces. Zero or any negative value falls back to the current
        /// year.
        /// </summary>
        private int GetYear(string pageData)
        {
            int publishedYear = 0;
            var date = StringHelper.JustAfter(pageData, "Uploaded on</small>", "<small>");
            if (!string.IsNullOrEmpty(date))
            {
                try
                {
                    var dates = StringHelper.JustAfter(date, ",");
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

        private const string USER_PREFIX = "http://www.metacafe.com/{0}/";
    }
}
