/*
 * Turns a video page into a set of RTMP stream locations and the metadata for them.
 * ResolveVideoURL reads the title, thumbnail, ISO 8601 duration and an mgid from the page. It
 * fills the mgid into the feed address in CONFIG_URL and passes that to ParseVideoInfo, which
 * downloads the feed and then parses it with the string overload. Each rendition element becomes
 * one location, ranked by frame height; the highest rank becomes MappedURL and every rendition
 * goes into Mirrors. ParseEpisodeInfo handles feeds made of several media:content parts by
 * resolving each part the same way and recording it in the inherited episodeParts dictionary.
 */
namespace VD.Core.Video.Resolvers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml;
    using VD.Core.Enums;
    using VD.Core.Helpers;
    using VD.Core.Localization;
    using VD.Core.Models;

    /// <summary>
    /// The Spike resolver.
    /// </summary>
    public class SpikeResolver : BaseResolver
    {
        /// <summary>
        /// The site name.
        /// </summary>
        public const string SiteName = "Spike";
        /// <summary>
        /// The URL_PATTERN.
        /// </summary>
        public const string URL_PATTERN = @"([http://]?(\w*.)?[sS][pP][iI][kK][eE].[cC][oO][mM]/[vV][iI][dD][eE][oO]-[cC][lL][iI][pP][sS]/[a-z0-9]*/.*)|([http://]?(\w*.)?[sS][pP][iI][kK][eE].[cC][oO][mM]/[fF][uU][lL][lL]-[eE][pP][iI][sS][oO][dD][eE][sS]/[a-z0-9]*/.*)";

        /// <summary>
        /// The VIDEO_STREAM_DOMAINS.
        /// </summary>
        public static string[] VIDEO_STREAM_DOMAINS = new string[] { "spike.com" };

        /// <summary>
        /// Gets the main page of server.
        /// </summary>
        public static ResourceLocation MainPageOfServer
        {
            get
            {
                return new ResourceLocation("http://www.spike.com/");
            }
        }

        /// <summary>
        /// The CONFIG_URL.
        /// </summary>
        private const string CONFIG_URL = "http://www.spike.com/feeds/mediagen/?uri={0}";

        /// <summary>
        /// The MEDIACONTENT_PATTERN.
        /// </summary>
        private const string MEDIACONTENT_PATTERN = @"<media:content(?<params>[^>]*)/>";

        /// <summary>
        /// The RENDITION_PATTERN.
        /// </summary>
        private const string RENDITION_PATTERN = @"<rendition(?<params>[^>]*)>(?<content>.*?)</rendition>";

        /// <summary>
        /// The SWF_URL_LINK.
        /// </summary>
        private string SWF_URL_LINK = string.Empty;

        /// <summary>
        /// Parses the video info.
        /// </summary>
        /// <param name="infoContent">Content of the info.</param>
        /// <param name="swfPlayerUrl">The SWF player URL.</param>
        /// <returns>VideoInfo.</returns>
        /// <exception cref="TelmeLinException">InvalidVideoRegion</exception>
        public VideoInfo ParseVideoInfo(string infoContent, string swfPlayerUrl)
        {
            // Either marker means the feed is a region-blocked response; it is rejected here,
            // before any parsing, so the caller gets InvalidVideoRegion rather than an empty list
            // of renditions.
            if (infoContent.Contains("http://media.mtvnservices.com/hosted/assets/slates/"))
            {
                throw new TelmeLinException(LocExtension.GetString("InvalidVideoRegion"));
            }

            if (infoContent.Contains("content is not available for your country"))
            {
                throw new TelmeLinException(LocExtension.GetString("InvalidVideoRegion"));
            }

            var videoInfo = new VideoInfo();

            // Singleline lets the lazy .*? span line breaks inside a rendition, and laziness makes
            // each match stop at its own closing tag rather than the last one in the feed.
            var matches = Regex.Matches(infoContent, RENDITION_PATTERN, RegexOptions.Singleline);

            IList<RTMPResourceLocation> resourceLocations = new List<RTMPResourceLocation>();

            foreach (var match in matches)
            {
                string matchValue = ((Match)match).Value;

                string src = StringHelper.JustAfter(matchValue, "<src>", "</src>");

                // int.Parse throws if the attribute text is not a plain integer, and that aborts
                // the parse of the whole feed, not just this rendition.
                int width = int.Parse(StringHelper.JustAfter(matchValue, "width=\"", "\""));

                int height = int.Parse(StringHelper.JustAfter(matchValue, "height=\"", "\""));

                // Convert.ToInt32 turns a null string into 0 but still throws on non-numeric text.
                int duration = Convert.ToInt32(StringHelper.JustAfter(matchValue, "duration=\"", "\""));

                string type1 = StringHelper.JustAfter(matchValue, "type=\"", "\"");

                VideoStreamTypes type;

                // Only the two MIME types are recognised, and any other type is also treated as
                // FLV.
                switch (type1)
                {
                    case "video/mp4":
                        type = VideoStreamTypes.MP4;
                        break;

                    case "video/x-flv":
                        type = VideoStreamTypes.FLV;
                        break;

                    default:
                        type = VideoStreamTypes.FLV;
                        break;
                }

                // Buckets the height into a rank; only the relative order matters for the sort
                // below. For example 1080 is not above 1080 but is above 720, so it gets 2000; 720
                // gets 1000; 480 gets 100; 360 or less gets 1.
                int qual = 1;

                if (height > 1080)
                {
                    qual = 4000;
                }
                else
                {
                    if (height > 720)
                    {
                        qual = 2000;
                    }
                    else
                    {
                        if (height > 480)
                        {
                            qual = 1000;
                        }
                        else
                        {
                            if (height > 360)
                            {
                                qual = 100;
                            }
                            else
                            {
                                qual = 1;
                            }
                        }
                    }
                }

                resourceLocations.Add(new RTMPResourceLocation(src, new ResourceLocation(swfPlayerUrl), qual)
                                          {
                                              StreamType = type,
                                              Duration = duration,
                                              VideoHeight = height,
                                              VideoWidth = width,
                                              Resolution = width + "x" + height
                                          });
            }

            // The highest-ranked rendition wins. OrderByDescending is stable, so on a tie the
            // earlier rendition in the feed is chosen, and a feed with no renditions gives null.
            RTMPResourceLocation mappedURL = resourceLocations.OrderByDescending(m => m.VideoStreamQuality).FirstOrDefault();

            videoInfo.MappedURL = mappedURL;
            videoInfo.Mirrors = resourceLocations.ToArray();
            return videoInfo;
        }

        /// <summary>
        /// Parses the video info.
        /// </summary>
        /// <param name="infoURL">The info URL.</param>
        /// <param name="swfPlayerUrl">The SWF player URL.</param>
        /// <returns>VideoInfo.</returns>
        public VideoInfo ParseVideoInfo(ResourceLocation infoURL, string swfPlayerUrl)
        {
            string data = GetData(infoURL, 35000);
            return ParseVideoInfo(data, swfPlayerUrl);
        }

        /// <summary>
        /// Parses the episode info.
        /// </summary>
        /// <param name="infoContent">Content of the info.</param>
        /// <param name="swfPlayerUrl">The SWF player URL.</param>
        /// <returns>VideoInfo.</returns>
        /// <exception cref="System.Exception"></exception>
        public VideoInfo ParseEpisodeInfo(string infoContent, string swfPlayerUrl)
        {
            // Each media:content element is one part of the episode. The VideoInfo returned is the
            // one for the last part, while every part is added to episodeParts under its own
            // MappedURL.
            var videoInfo = new VideoInfo();

            // The pattern only matches self-closing media:content tags; a feed with none of them
            // fails with a bare Exception.
            var matches = Regex.Matches(infoContent, MEDIACONTENT_PATTERN, RegexOptions.Singleline);

            if (matches.Count == 0)
            {
                throw new Exception();
            }

            foreach (var match in matches)
            {
                string txt = ((Match)match).Value;

                // Attribute values are XML-escaped, so &amp; is turned back into & before the part
                // URL is requested.
                string url = StringHelper.JustAfter(txt, "url=\"", "\"").Replace("&amp;", "&");

                videoInfo = ParseVideoInfo(new ResourceLocation(url), swfPlayerUrl);
                // The dictionary is created on the first part, with capacity for all parts. If it
                // already exists from an earlier call, the new parts are added to it.
                if (episodeParts == null)
                {
                    episodeParts = new SerializableDictionary<ResourceLocation, ResourceLocation[]>(new Dictionary<ResourceLocation, ResourceLocation[]>(matches.Count));
                }

                episodeParts.Add(videoInfo.MappedURL, videoInfo.Mirrors);
            }

            return videoInfo;
        }

        /// <summary>
        /// Parses the episode info.
        /// </summary>
        /// <param name="infoURL">The info URL.</param>
        /// <param name="swfPlayerUrl">The SWF player URL.</param>
        /// <returns>VideoInfo.</returns>
        public VideoInfo ParseEpisodeInfo(ResourceLocation infoURL, string swfPlayerUrl)
        {
            string data = GetData(infoURL, 35000);
            return ParseEpisodeInfo(data, swfPlayerUrl);
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <param name="pageData">The page data.</param>
        /// <returns>System.String.</returns>
        protected override string GetTitle(string pageData)
        {
            // The ?? only falls back to the title element when the meta lookup yields null, not
            // when it yields an empty string.
            return StringHelper.JustAfter(pageData, "<meta itemprop=\"name\" content=\"", "\"") ?? StringHelper.JustAfter(pageData, "<title>", "</title>");
        }

        /// <summary>
        /// Reads the length of the video.
        /// </summary>
        /// <param name="pageData">The page data.</param>
        /// <returns>System.String.</returns>
        protected override string ReadVideoLength(string pageData)
        {
            // Turns an ISO duration into a clock-like string, for example "T4M32S" becomes "4:32".
            return StringHelper.JustAfter(pageData, "<meta itemprop=\"duration\" content=\"", "\"").Replace("T", "").Replace("M", ":").Replace("S", "").Trim();
        }

        /// <summary>
        /// Resolves the video URL.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="pageData">The page data.</param>
        /// <param name="videoTitle">The video title.</param>
        /// <param name="mirrors">The mirrors.</param>
        /// <param name="metaData">The meta data.</param>
        /// <returns>ResourceLocation.</returns>
        /// <exception cref="System.Exception"></exception>
        protected override ResourceLocation ResolveVideoURL(string url, string pageData, out string videoTitle, out ResourceLocation[] mirrors, out VideoMetaData metaData)
        {
            VideoInfo videoInfo = new VideoInfo();

            videoTitle = GetTitle(pageData);

            string thumbURL = StringHelper.JustAfter(pageData, "<meta itemprop=\"thumbnailUrl\" content=\"", "\"");

            // The query string is cut off so the thumbnail address ends at the image path.
            if (thumbURL != null && thumbURL.IndexOf("?", StringComparison.CurrentCulture) != -1)
            {
                thumbURL = StringHelper.JustBefore(thumbURL, "?");
            }

            string videoDuration = StringHelper.JustAfter(pageData, "<meta itemprop=\"duration\" content=\"", "\"");
            int duration = 0;

            if (!string.IsNullOrEmpty(videoDuration))
            {
                // XmlConvert.ToTimeSpan accepts only ISO 8601 durations starting with P, so
                // "T4M32S" becomes "PT4M32S", which gives 272 seconds. A value it cannot parse is
                // swallowed and leaves duration at 0.
                if (!videoDuration.StartsWith("P", StringComparison.CurrentCulture))
                {
                    videoDuration = "P" + videoDuration;
                }

                try
                {
                    TimeSpan timeSpan = XmlConvert.ToTimeSpan(videoDuration);
                    duration = (int)timeSpan.TotalSeconds;
                }
                catch
                {
                }
            }

            // The mgid is looked for first as a JSON-style "mgid" property and then as a data-mgid
            // attribute. Only a null result stops the method; an empty string from the second
            // lookup goes on to the feed request.
            var mgid = StringHelper.JustAfter(pageData, "\"mgid\": \"", "\",");

            if (string.IsNullOrEmpty(mgid))
            {
                mgid = StringHelper.JustAfter(pageData, "data-mgid=\"", "\"");
            }

            if (mgid == null)
            {
                throw new Exception();
            }

            // The mgid is inserted into the feed address as it is, without URL encoding.
            videoInfo = this.ParseVideoInfo(new ResourceLocation(string.Format(CONFIG_URL, mgid)), SWF_URL_LINK);

            mirrors = videoInfo.Mirrors;

            // GetVideoMetaData leaves VideoUrl set to an empty author string, so it is replaced
            // here with the page URL.
            metaData = this.GetVideoMetaData(pageData, videoTitle);
            metaData.VideoUrl = url;

            // The page's thumbnail and duration overwrite the values taken from the feed for every
            // rendition, including a duration of 0 when the page had none.
            foreach (var res in mirrors)
            {
                res.ThumbnailUrl = thumbURL;
                res.Duration = duration;
            }

            videoInfo.MappedURL.ThumbnailUrl = thumbURL;
            videoInfo.MappedURL.Duration = duration;

            return videoInfo.MappedURL;
        }

        /// <summary>
        /// Gets the tag.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <returns>System.String.</returns>
        private string GetTag(string tag)
        {
            // Keeps only the text before the first '&'. For example " Stand Up&nbsp;" becomes
            // "Stand Up" and "a&b&c" becomes "a". A tag without '&' is only trimmed.
            tag = tag.Trim();

            var str = StringHelper.JustAfter(tag, "&");

            return tag.Replace("&" + str, null);
        }

        /// <summary>
        /// Gets the video meta data.
        /// </summary>
        /// <param name="pageData">The page data.</param>
        /// <param name="videoTitle">The video title.</param>
        /// <returns>VideoMetaData.</returns>
        private VideoMetaData GetVideoMetaData(string pageData, string videoTitle)
        {
            var subTitle = StringHelper.JustAfter(pageData, "<meta name=\"description\" content=\"", ">");
            string genre = string.Empty;
            // The genre comes out of the same tag string that is returned, so both stay
            // consistent.
            var tags = GetVideoTags(pageData, out genre);
            var comment = "Downloaded using TelmeLin (www.video-tool.example)";
            string producer = "";
            string author = "";
            var contentProvider = "http://www.spike.com/";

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
                VideoUrl = author,
                Genre = genre,
                Year = year
            };
        }

        /// <summary>
        /// Gets the video tags.
        /// </summary>
        /// <param name="pageData">The page data.</param>
        /// <param name="genre">The genre.</param>
        /// <returns>System.String.</returns>
        private string GetVideoTags(string pageData, out string genre)
        {
            var sb = new System.Text.StringBuilder();
            // The tag list always starts with a fixed label; each ';'-separated entry of the
            // tags_replace block is cleaned by GetTag and appended with ", ". For example
            // "Comedy&nbsp;;Stand Up" gives "label, Comedy, Stand Up".
            sb.Append("SpikeVideo");

            if (pageData.Contains("Tags:"))
            {
                string res = StringHelper.JustAfter(pageData, "tags_replace\">", "</div>");

                var ar = res.Split(';');

                foreach (var t in ar)
                {
                    var ta = this.GetTag(t);
                    sb.Append(", " + ta);
                }
            }

            var tag = sb.ToString();
            // The genre is the text between the first and second commas, so it is the first page
            // tag after the label.
            genre = StringHelper.JustAfter(tag, ",", ",");

            return tag;
        }

        /// <summary>
        /// Gets the year.
        /// </summary>
        /// <param name="pageData">The page data.</param>
        /// <returns>System.Int32.</returns>
        private int GetYear(string pageData)
        {
            int year = 0;
            // Takes the text after "Posted on:" up to "|", for example "Jan 5, 2012 ", and the
            // year is the part after the comma, "2012".
            var data = StringHelper.JustAfter(pageData, "<strong>Posted on:</strong>", "|");

            if (!string.IsNullOrEmpty(data))
            {
                try
                {
                    if (data.Contains(","))
                    {
                        var res = StringHelper.JustAfter(data, ",").Trim();
                        if (!string.IsNullOrEmpty(res))
                        {
                            // TryParse sets year to 0 when the text is not a number, so the
                            // current-year fallback below applies.
                            int.TryParse(res, out year);
                        }
                    }
                    else
                    {
                        // A date without a comma has no year to read, so the current year is used.
                        year = DateTime.Now.Year;
                    }
                }
                catch (Exception)
                {
                    year = DateTime.Now.Year;
                }
            }

            // Together the two tests mean year > 0; zero or a negative value falls through to the
            // current year.
            if (year != 0 && year >= 0)
            {
                return year;
            }

            return DateTime.Now.Year;
        }
    }
}
