/*
 * Resolves a VK video page into a primary stream and ranked mirrors. The title comes from the
 * video row name or the <title> tag with the site suffix cut off, falling back to og:title and
 * then itemprop name. The page is then URL-decoded and stripped of backslashes, and each urlNNN
 * value becomes a mirror with a quality rank. The thumbnail and ISO 8601 duration are copied onto
 * the primary location and every mirror. Any failure inside ResolveVideoURL is turned into one
 * generic exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using VD.Core.Helpers;
using VD.Core.Models;
using VD.Core.Localization;
using VD.Core.Video.Resolvers;

namespace VD.Core.Video.Resolvers
{
    public class VkVideoResolver : BaseResolver
    {
        public static Dictionary<string, string> dictKS = new Dictionary<string, string>();

        public const string SiteName = "vk";

        public const string URL_PATTERN = @"(http://)?([\w]*.)?vk.com/video(\w*)";
        
        /// <summary>
        /// Gets the main page of the media server. e.g. http://www.Vkontakte.ru
        /// </summary>
        public static ResourceLocation MainPageOfServer
        {
            get { return new ResourceLocation("http://www.Vk.com"); }
        }

        /// <summary>
        /// Returns null only when the page has neither a video row name nor a &lt;title&gt; tag.
        /// GetTitle treats that null as "no title" and does not try its fallbacks.
        /// </summary>
        protected string GetOnlyTitle(string pageData)
        {
            string vidTitle;
            var title = StringHelper.JustAfter(pageData, "\"video_row_info_name\">", "</a>");
            if (!string.IsNullOrEmpty(title))
                vidTitle = StringHelper.JustAfter(title, ">");
            else
            {
                title = StringHelper.JustAfter(pageData, "<title>");
                if(!string.IsNullOrEmpty(title))
                {
                    vidTitle = StringHelper.JustBefore(title, "</title>");
                    if (!string.IsNullOrEmpty(vidTitle))
                        vidTitle = StringHelper.JustBefore(vidTitle, "| ВКонтакте");
                }
                else
                {
                    vidTitle = null;
                }
            }

            return vidTitle;
        }

        /// <summary>
        /// Decodes HTML entities, removes line breaks and trims. The og:title fallback, and then
        /// the itemprop name fallback, are tried only when a title was found but ended up empty.
        /// </summary>
        protected override string GetTitle(string pageData)
        {
            string vidTitle = GetOnlyTitle(pageData);
            
            if(vidTitle != null)
            {
                vidTitle = System.Net.WebUtility.HtmlDecode(vidTitle);
                vidTitle = vidTitle.Replace("\n", "").Replace("\r", "").Trim();

                if (string.IsNullOrEmpty(vidTitle))
                {
                    vidTitle = StringHelper.JustAfter(pageData, "\"og:title\" content=\"", "\"");
                }

                if(string.IsNullOrEmpty(vidTitle))
                {
                    vidTitle = StringHelper.JustAfter(pageData, "itemprop=\"name\" content=\"", "\"");
                }
            }

            return vidTitle;
        }

        protected override string ReadVideoLength(string pageData)
        {
            // Returns the raw duration text shown in the video row markup.
            var duration = StringHelper.JustAfter(pageData, "video_row_duration video_row_count\">", "<");

            return duration;
        }

        /// <summary>
        /// Resolves the real video url from a vk video url 
        /// </summary>
        /// <param name="url">vk video url</param>
        /// <returns>Real video url</returns>
        protected override ResourceLocation ResolveVideoURL(string url, string pageData, 
            out string videoTitle, out ResourceLocation[] mirrors, out VideoMetaData metaData)
        {
            // Any exception thrown in this block, including one from the title or metadata steps,
            // is replaced by the generic exception in the catch.
            try
            {
                videoTitle = GetTitle(pageData);
                mirrors = null;
                metaData = GetVideoMetaData(pageData, videoTitle);
                metaData.VideoUrl = url;

                string realVideoUrl = "";
                IList<ResourceLocation> vl = new List<ResourceLocation>();

                // URL-decoding first and then removing every backslash turns escaped JSON slashes
                // such as "\/" into plain "/" before the urlNNN values are read.
                pageData = System.Net.WebUtility.UrlDecode(pageData); 
                pageData = pageData.Replace("\\", "");

                string video320Url = StringHelper.JustAfter(pageData, "url240\":\"", "\"");
                string videoHdUrl = StringHelper.JustAfter(pageData, "url240\":\"", "\"");

                if (!string.IsNullOrEmpty(videoHdUrl))
                {
                    videoHdUrl = videoHdUrl.Replace("\\/", "/");
                }
                else
                {
                    videoHdUrl = "";
                }

                string videoExtraHdUrl = StringHelper.JustAfter(pageData, "url360\":\"", "\"");
                if (!string.IsNullOrEmpty(videoExtraHdUrl))
                {
                    videoExtraHdUrl = videoExtraHdUrl.Replace("\\/", "/");
                }
                else
                {
                    videoExtraHdUrl = "";
                }

                string video720Url = StringHelper.JustAfter(pageData, "url480\":\"", "\"");
                if (!string.IsNullOrEmpty(video720Url))
                {
                    video720Url = video720Url.Replace("\\/", "/");
                }
                else
                {
                    video720Url = "";
                }

                string video1080hdUrl = StringHelper.JustAfter(pageData, "url720\":\"", "\"");
                if (!string.IsNullOrEmpty(video1080hdUrl))
                {
                    video1080hdUrl = video1080hdUrl.Replace("\\/", "/");
                }
                else
                {
                    video1080hdUrl = "";
                }                

                string thumbUrl = StringHelper.JustAfter(pageData, "itemprop=\"thumbnailUrl\" href=\"", "\"");
                
                string durationString = StringHelper.JustAfter(pageData, "itemprop=\"duration\" content=\"", "\"");
                int duration = 0;
                if (!string.IsNullOrEmpty(durationString))
                {
                    try
                    {
                        // XmlConvert.ToTimeSpan parses ISO 8601 durations, so "PT2M5S" becomes 125
                        // seconds. A value that does not parse leaves the duration at 0.
                        duration = (int)System.Xml.XmlConvert.ToTimeSpan(durationString).TotalSeconds;
                    }
                    catch
                    {
                        // Ignore duration if cannot be parsed!
                    }
                }

                // video320Url takes priority. If it is empty, realVideoUrl ends up as the last
                // non-empty value among the following blocks, taken in their order.
                if (!string.IsNullOrEmpty(video320Url))
                {
                    realVideoUrl = video320Url;
                }

                if (!string.IsNullOrEmpty(videoHdUrl))
                {
                    videoHdUrl = videoHdUrl.Replace("\\/", "/");
                    // The mirror ranks are 1, 100, 100 and 1000, in the order the mirrors are
                    // added.
                    vl.Add(new ResourceLocation(videoHdUrl, 1));
                    if (string.IsNullOrEmpty(video320Url))
                    {
                        realVideoUrl = videoHdUrl;
                    }
                }

                if (!string.IsNullOrEmpty(videoExtraHdUrl))
                {
                    videoExtraHdUrl = videoExtraHdUrl.Replace("\\/", "/");
                    vl.Add(new ResourceLocation(videoExtraHdUrl, 100));
                    if (string.IsNullOrEmpty(video320Url))
                    {
                        realVideoUrl = videoExtraHdUrl;
                    }
                }

                if (!string.IsNullOrEmpty(video720Url))
                {
                    video720Url = video720Url.Replace("\\/", "/");
                    vl.Add(new ResourceLocation(video720Url, 100));
                    if (string.IsNullOrEmpty(video320Url))
                    {
                        realVideoUrl = video720Url;
                    }
                }

                if (!string.IsNullOrEmpty(video1080hdUrl))
                {
                    video1080hdUrl = video1080hdUrl.Replace("\\/", "/");
                    vl.Add(new ResourceLocation(video1080hdUrl, 1000));
                    if (string.IsNullOrEmpty(video320Url))
                    {
                        realVideoUrl = video1080hdUrl;
                    }
                }

                // Every mirror shares the same thumbnail and duration as the primary location.
                foreach(var resLoc in vl)
                {
                    resLoc.ThumbnailUrl = thumbUrl;
                    resLoc.Duration = duration;
                }

                // mirrors is null rather than an empty array when no stream was found.
                mirrors = (vl.Count > 0) ? vl.ToArray<ResourceLocation>() : null;
                // The primary location has the fixed quality 6. Its URL is empty when no stream
                // was found.
                return new ResourceLocation(realVideoUrl, 6)
                {
                    ThumbnailUrl = thumbUrl,
                    Duration = duration
                };
            }
            catch
            {
                throw new System.Exception("Unable to get initial video content");
            }
        }

        /// <summary>
        /// Removes every character that is not a word character, dot, @ or hyphen, so "a b/c.d"
        /// becomes "abc.d". Returns an empty string if Regex.Replace throws.
        /// </summary>
        private string CleanInput(string strIn)
        {
            try
            {
                return Regex.Replace(strIn, @"[^\w\.@-]", "");
            }
            catch
            {
                return string.Empty;
            }
        } 

        /// <summary>
        /// Decode encoded non-ASCII characters
        /// </summary>
        /// <param name="value">encoded text</param>
        /// <returns>decoded text</returns>
        private string DecodeEncodedNonAsciiCharacters(string value)
        {
            return Regex.Replace(
                value,
                @"\\[uU]([0-9A-F]{4})",
                m => ((char)Int32.Parse(m.Groups[1].Value, System.Globalization.NumberStyles.HexNumber)).ToString());
        }

        /// <summary>
        /// Only the title, subtitle and fixed comment and provider carry data. The tags, producer
        /// and URL stay empty, and the caller sets the URL.
        /// </summary>
        private VideoMetaData GetVideoMetaData(string pageData, string videoTitle)
        {
            var subTitle = StringHelper.JustAfter(pageData, "<meta name=\"description\" content=\"", ">");
            var tags = "";
            var comment = "Downloaded using TelmeLin (www.mediatool.example)";
            var url = "";
            var producer = "";

            var contentProvider = "http://www.Vk.com";

            return new VideoMetaData()
            {
                Title = videoTitle,
                SubTitle = subTitle,
                Rating = 0,
                Tags = tags,
                Producer = producer,
                Comment = comment,
                ContentProvider = contentProvider,
                VideoUrl = url
            };
        }

        public static string[] VIDEO_STREAM_DOMAINS = new string[] { "vk.com" };
    }
}
