/*
 * Resolves video pages of the site, which come in two layouts. In one, an inline flashVars object
 * holds the media path; in the other, the media is found by fetching the JSON that the
 * embed_video_url meta tag points to. Along with the URL it scrapes descriptive metadata
 * (description, tags, genre, channel, author link, a rating byte and the posting year) from the
 * page HTML through small helpers that search fixed markup fragments. ReadVideoLength returns the
 * length that ResolveVideoURL cached in videoLength, or else fetches the embed data again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using VD.Core.Helpers;
using VD.Core.Models;

namespace VD.Core.Video.Resolvers
{
    public class BreakResolver : BaseResolver
    {
        public static Dictionary<string, string> DictMapLength = new Dictionary<string, string>();

        public const string SiteName = "Break";

        /// <summary>
        /// Matches "break.com/video/" in any letter case, followed by anything, including nothing.
        /// </summary>
        public const string URL_PATTERN = @"(?:([bB][rR][eE][aA][kK]\.[Cc][Oo][Mm]/[vV][iI][dD][eE][oO]/[\w\W]*))";

        public static string[] VIDEO_STREAM_DOMAINS =
        {
            "break.com"
        };

        /// <summary>
        /// Set by ResolveVideoURL as mm:ss, or as TimeSpan text such as 01:02:03 for an hour or
        /// more. Later ReadVideoLength calls on the same instance return it unchanged.
        /// </summary>
        private string videoLength = string.Empty;

        public static ResourceLocation MainPageOfServer => new ResourceLocation("http://www.break.com");

        /// <summary>
        /// Title comes from the meta name="title" tag, falling back to embed_video_title; an empty
        /// result means neither tag held a value.
        /// </summary>
        protected string GetOnlyTitle(string pageData)
        {
            var title = StringHelper.JustAfter(pageData, "<meta name=\"title\" content=\"", "\"");
            if (!string.IsNullOrEmpty(title))
            {
                return title;
            }
            title = StringHelper.JustAfter(pageData, "<meta name=\"embed_video_title\" content=\"", "\"");

            return title;
        }

        protected override string GetTitle(string pageData)
        {
            var title = StringHelper.JustAfter(pageData, "<meta name=\"title\" content=\"", "\"");
            if (!string.IsNullOrEmpty(title))
            {
                return title;
            }

            title = StringHelper.JustAfter(pageData, "<meta name=\"embed_video_title\" content=\"", "\"");

            return title;
        }

        /// <summary>
        /// Without a cached value this makes one or two extra requests. It always fetches the embed
        /// data; when that data contains an iframe embed, it also fetches the page the iframe
        /// points to and returns its "duration" value up to the next comma.
        /// </summary>
        protected override string ReadVideoLength(string pageData)
        {
            if (!string.IsNullOrEmpty(this.videoLength))
            {
                return this.videoLength;
            }

            var duration = string.Empty;
            var durationURL = StringHelper.JustAfter(pageData, "embed_video_url\" content=\"", "\"");
            var data = GetData(new ResourceLocation(durationURL));
            // Two-step extraction: first the text after the iframe src prefix, then the part
            // between "//" and the next backslash.
            var uri = StringHelper.JustAfter(StringHelper.JustAfter(data, "\"embedCode\": \"<iframe src=\\"), "//", "\\");
            if (string.IsNullOrEmpty(uri))
            {
                duration = StringHelper.JustAfter(data, "\"videoLengthInSeconds\": \"", "\"");
            }
            else
            {
                data = GetData(new ResourceLocation("http://" + uri));
                if (!string.IsNullOrEmpty(data))
                {
                    duration = StringHelper.JustAfter(data, "\"duration\":", ",");
                }
            }
            return duration;
        }

        /// <summary>
        /// The flashVars layout returns one location and no mirrors. The embed layout returns one
        /// mirror equal to the main location, and throws when the embed data has an iframe or no
        /// media uri.
        /// </summary>
        protected override ResourceLocation ResolveVideoURL(string url, string pageData, out string videoTitle,
            out ResourceLocation[] mirrors, out VideoMetaData metaData)
        {
            mirrors = null;
            string flashVars = StringHelper.JustAfter(pageData, "flashVars = {", "}");

            string videoPath = "";
            string thumbailImagePath = "";
            string icon = "";

            videoTitle = "";
            // Metadata is built before the title is known, so its Title is empty. VideoUrl is then
            // replaced with the page URL, overwriting the author link that GetVideoMetaData stored
            // there.
            metaData = GetVideoMetaData(pageData, videoTitle);
            metaData.VideoUrl = url;

            if (string.IsNullOrEmpty(flashVars))
            {
                string durationURL = StringHelper.JustAfter(pageData, "embed_video_url\" content=\"", "\"");
                var data = GetData(new ResourceLocation(durationURL));

                var lUri = StringHelper.JustAfter(StringHelper.JustAfter(data, "\"embedCode\": \"<iframe src=\\"), "//",
                    "\\");

                var _TotalSeconds = StringHelper.JustAfter(data, "videoLengthInSeconds\": \"", "\"");
                int TotalSeconds = 0;
                // A missing or non-numeric seconds value leaves TotalSeconds at 0, which skips
                // both the length cache and loc.Duration.
                int.TryParse(_TotalSeconds, out TotalSeconds);
                if (TotalSeconds > 0)
                {
                    var fromSeconds = TimeSpan.FromSeconds(TotalSeconds);
                    // Example: 754 seconds gives "12:34"; 3723 seconds has Hours 1 and gives the
                    // TimeSpan text "01:02:03".
                    videoLength = (fromSeconds.Hours == 0) ? string.Format("{0:d2}:{1:d2}", fromSeconds.Minutes, fromSeconds.Seconds) : fromSeconds.ToString();
                }
                if (string.IsNullOrEmpty(lUri))
                {
                    // this is an old-fashioned Break video
                    var imageURL = StringHelper.JustAfter(data, "\"thumbUri\": \"", "\"");
                    // "media":[{"uri":"http://media2.break.com/dnet/media/2660/2659958.mp4"
                    var value = StringHelper.JustAfter(
                        StringHelper.JustAfter(data, "\"media\": ["),
                        "\"uri\": \"",
                        "\"");

                    if (!string.IsNullOrEmpty(value))
                    {
                        var loc = new ResourceLocation(value)
                        {
                            ThumbnailUrl = imageURL
                        };
                        if (TotalSeconds > 0)
                        {
                            loc.Duration = TotalSeconds;
                        }
                        mirrors = new[] { loc };
                        return loc;
                    }
                }
                throw new Exception("Unable to get initial info");
            }
            else
            {
                videoPath = StringHelper.JustAfter(flashVars, "videoPath: '", "'");
                thumbailImagePath = StringHelper.JustAfter(flashVars, "thumbnailURL: '", "'");
                icon = StringHelper.JustAfter(flashVars, "icon: '", "'");
                videoTitle = StringHelper.JustAfter(flashVars, "sVidTitle: '", "'");

                // icon supplies the query part: videoPath "a.mp4" with icon "k=1" gives
                // "a.mp4?k=1&ec_seek=0".
                videoPath = string.Format("{0}?{1}&ec_seek=0", videoPath, icon);

                return new ResourceLocation(videoPath)
                {
                    ThumbnailUrl = thumbailImagePath
                };
            }
        }

        /// <summary>
        /// Inserts the user name from the posted-by paragraph into the user-page template; returns
        /// empty when the page has no such paragraph.
        /// </summary>
        private string GetAuthorLink(string pageData)
        {
            var link = "http://www.break.com/user/{0}";

            if (pageData.Contains("<p class=\"brk-cdp-posted-by\">"))
            {
                var userHtml = StringHelper.JustAfter(pageData, "<p class=\"brk-cdp-posted-by\">", "</p>");

                var userName = GetUserName(userHtml);

                return string.Format(link, userName);
            }

            return string.Empty;
        }

        /// <summary>
        /// Channel name from the Channel paragraph, with "&amp;amp;" removed rather than decoded;
        /// empty when the paragraph is absent.
        /// </summary>
        private string GetChanel(string pageData)
        {
            if (pageData.Contains("<strong>Channel</strong>"))
            {
                var chanelHtml = StringHelper.JustAfter(pageData, "<p><strong>Channel</strong>", "</p>");

                return GetChanelName(chanelHtml).Replace("&amp;", string.Empty);
            }

            return string.Empty;
        }

        /// <summary>
        /// Same pattern as GetTag and GetUserName: take the href text up to '&gt;', then return the
        /// anchor text that follows it, up to &lt;/a&gt;.
        /// </summary>
        private string GetChanelName(string chanelHtml)
        {
            var link = StringHelper.JustAfter(chanelHtml, "href=\"", ">");
            return StringHelper.JustAfter(chanelHtml, link + ">", "</a>");
        }

        /// <summary>
        /// Genre is the first anchor in the Categories paragraph: the text after its "/&gt;",
        /// trimmed. It is empty when any step finds nothing.
        /// </summary>
        private string GetGenre(string pageData)
        {
            string result = "";

            var genreRes = StringHelper.JustAfter(pageData, "<strong>Categories", "</p>");

            if (!string.IsNullOrEmpty(genreRes))
            {
                var genreResult = StringHelper.JustAfter(genreRes, "href", "</a>");

                if (!string.IsNullOrEmpty(genreResult))
                {
                    result = StringHelper.JustAfter(genreResult, "/>");
                }
            }

            if (!string.IsNullOrEmpty(result))
            {
                return result.Trim();
            }

            return string.Empty;
        }

        /// <summary>
        /// Rating comes from the view and thumbs-up counters, with thousands separators removed:
        /// thumbs-ups divided by views as integers, plus 63, cast to byte. With 40 thumbs-ups over
        /// 2000 views the quotient is 0, giving 63. If views is 0 or fails to parse, the division
        /// throws and the catch leaves 0; a page without the share-icons block also gives 0.
        /// </summary>
        private byte GetRating(string pageData)
        {
            var ratingRes = StringHelper.JustAfter
                (pageData, "<div class=\"share-icons-wrapper\">", "</div>");

            if (!string.IsNullOrEmpty(ratingRes))
            {
                var viewsRes = StringHelper.JustAfter(ratingRes,
                    "\"ui-Icon ui-Icon--eyeball first\"></span><span class=\"share\">", "</span>");
                if (!string.IsNullOrEmpty(viewsRes) && viewsRes.Contains(","))
                {
                    viewsRes = viewsRes.Replace(",", null);
                }

                var scoresRes = StringHelper.JustAfter(ratingRes,
                    "\"ui-Icon ui-Icon--thumbsUp\"></span><span class=\"share\">", "</span>");
                if (!string.IsNullOrEmpty(scoresRes) && scoresRes.Contains(","))
                {
                    scoresRes = scoresRes.Replace(",", null);
                }

                byte res = 0;
                try
                {
                    int views;
                    int.TryParse(viewsRes, out views);

                    int scores;
                    int.TryParse(scoresRes, out scores);

                    res = (byte)((scores / views) + 63);
                }
                catch { }

                return res;
            }

            return 0;
        }

        private string GetTag(string tagRes)
        {
            var link = StringHelper.JustAfter(tagRes, "href=\"", ">");
            return StringHelper.JustAfter(tagRes, link + ">", "</a>");
        }

        private string GetUserName(string userHtml)
        {
            var link = StringHelper.JustAfter(userHtml, "href=\"", ">");
            return StringHelper.JustAfter(userHtml, link + ">", "</a>");
        }

        /// <summary>
        /// Comment and ContentProvider are fixed strings, Title is whatever the caller passes, and
        /// VideoUrl is the author link, which ResolveVideoURL later overwrites.
        /// </summary>
        private VideoMetaData GetVideoMetaData(string pageData, string videoTitle)
        {
            var subTitle = StringHelper.JustAfter(pageData, "<meta name=\"description\" content=\"", ">");
            var genre = string.Empty;
            var tags = GetVideoTags(pageData, out genre);
            var comment = "Downloaded using TelmeLin (www.media-tool.example)";
            var producer = GetChanel(pageData);
            var link = GetAuthorLink(pageData);
            var rating = GetRating(pageData);
            var contentProvider = "www.break.com";
            var year = GetYear(pageData);

            return new VideoMetaData
            {
                Title = videoTitle,
                SubTitle = subTitle,
                Rating = rating,
                Tags = tags,
                Producer = producer,
                Comment = comment,
                ContentProvider = contentProvider,
                VideoUrl = link,
                Genre = genre,
                Year = year
            };
        }

        /// <summary>
        /// The tag list always starts with the site name, followed by ", tag" for each anchor in
        /// the Tags paragraph, e.g. "Break, funny, fail". The genre output comes from GetGenre, or
        /// else from the text between the first two commas, which in that example is " funny" with
        /// its leading space.
        /// </summary>
        private string GetVideoTags(string pageData, out string gen)
        {
            var tags = new StringBuilder();
            tags.Append(SiteName);
            if (pageData.Contains("<p><strong>Tags</strong>"))
            {
                var tagsRes = StringHelper.JustAfter(pageData, "<p><strong>Tags</strong>", "</p>");
                const string strRegex = @"<a(.*?)</a>";
                // Group 1 is everything between "<a" and "</a>", meaning the attributes and the
                // anchor text, which GetTag then splits apart.
                foreach (Match myMatch in Regex.Matches(tagsRes, strRegex))
                {
                    var _tags = myMatch.Groups[1].ToString() ;

                    var tag = GetTag(_tags);

                    tags.Append(", " + tag);
                }
            }
            var result = tags.ToString();
            gen = GetGenre(pageData);
            if (string.IsNullOrEmpty(gen))
            {
                gen = StringHelper.JustAfter(result, ",", ",");
            }
            return result;
        }

        /// <summary>
        /// Text containing "hours" counts as the current year; otherwise the text after the first
        /// comma is parsed as the year. Missing, zero, negative or unparsable values fall back to
        /// the current year, so the result is never 0.
        /// </summary>
        private int GetYear(string pageData)
        {
            int result = 0;
            var posted = StringHelper.JustAfter(pageData, "class=\"brk-cdp-when-posted\">", "</span>");
            if (!string.IsNullOrEmpty(posted))
            {
                try
                {
                    if (posted.Contains("hours"))
                    {
                        result = DateTime.Now.Year;
                    }
                    else
                    {
                        var postedYear = StringHelper.JustAfter(posted, ",");
                        if (!string.IsNullOrEmpty(postedYear))
                        {
                            int.TryParse(postedYear, out result);
                        }
                    }
                }
                catch
                {
                    result = DateTime.Now.Year;
                }
            }

            if (result != 0 && result >= 0)
            {
                return result;
            }

            return DateTime.Now.Year;
        }
    }
}
