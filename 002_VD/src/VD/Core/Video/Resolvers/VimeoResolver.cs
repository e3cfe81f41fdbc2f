/*
 * Turns a Vimeo video page into downloadable MP4 stream locations, and lists the videos of a Vimeo
 * channel. For one video, ResolveVideoURL takes the title from og:title and finds a player config
 * URL in the page, trying three sources in turn. It then downloads that config JSON, and
 * ParseVideoInfo turns each progressive file into a ResourceLocation with a quality rank. For
 * channels, GetPlaylistVideos turns a channel page URL into a prefixed playlist id and queries the
 * TalviNiaAPI search in blocks: either one block per call, tracked by PlaylistNextPageNumber, or
 * every block up to a cap in a single call. Metadata such as producer, genre and year comes from
 * meta tags in the same page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using VD.Core.Helpers;
using VD.Core.Models;
using VD.Core.TalviNia;
using VD.Core.Enums;
using VD.Core.Interfaces;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Web;

namespace VD.Core.Video.Resolvers
{
    /// <summary>
    /// Used to resolve the real direct video URL from an initial vimeo video URL 
    /// </summary>
    public class VimeoResolver : BaseResolver, IPlaylistDownloader
    {
        /// <summary>
        /// Also used as the Tags value of the metadata that GetVideoMetaData builds.
        /// </summary>
        public const string SiteName = "Vimeo";

        /// <summary>
        /// The (?x) flag turns on free-spacing mode, so the run of spaces inside the pattern is
        /// ignored. The lookahead rejects channel and album list pages, review pages and ondemand
        /// pages. The id group captures letters and digits, and the player and pro groups accept
        /// the player subdomain and the pro host.
        /// </summary>
        public const string URL_PATTERN = @"(?x)https?://(?:(?:www|(?<player>player))\.)?vimeo(?<pro>pro)?\.com/(?!(?:channels|album)/[^/?#]+/?(?:$|[?#])|[^/]+/review/|ondemand/)                        (?:.*?/)?(?:(?:play_redirect_hls|moogaloop\.swf)\?clip_id=)?(?:videos?/)?(?<id>[a-zA-Z0-9]+)(?:/[\da-f]+)?/?(?:[?&].*)?(?:[#].*)?$";


        /// <summary>
        /// Captures the channel name that follows /channels/ in the id group.
        /// </summary>
        public const string PLAYLIST_PATTERN = @"http(?:s)?://(?:www\.)?vimeo\.com/channels/(?<id>[^(?/)|^(\?)|^(&)|^(=)]+)";

        public static ResourceLocation MainPageOfServer
        {
            get { return new ResourceLocation("http://vimeo.com/"); }
        }

        public int PlaylistPageSize { get; set; } = 50;

        /// <summary>
        /// One-based block counter, read only by paged calls. Each paged call fetches the block for
        /// the current value and then increments it, so repeated calls walk through the channel;
        /// set it back to 1 to start again.
        /// </summary>
        public int PlaylistNextPageNumber { get; set; } = 1;

        public string PlaylistNextPageToken { get; set; }
        
        /// <summary>
        /// Keeps only each video's LinkUrl, in the order GetPlaylistVideos returned the videos.
        /// </summary>
        public IList<string> GetPlaylistItems(string playId, bool paged = false)
        {
            var urls = new List<string>();
            foreach(var v in GetPlaylistVideos(playId, paged))
            {
                urls.Add(v.LinkUrl);
            }
            return urls;
        }

        public IList<MovieInfo> GetPlaylistVideos(string playId, bool paged = false)
        {
            string title;
            return GetPlaylistVideos(playId, paged, out title);
        }

        /// <summary>
        /// The channel's videos, and its title as the channel page's og:title gives it (empty
        /// when only an id was given).
        /// </summary>
        public IList<MovieInfo> GetPlaylistVideosWithTitle(string url, out string title)
        {
            return GetPlaylistVideos(url, false, out title);
        }

        /// <summary>
        /// Accepts either a channel page URL or a playlist id that is already prepared. Results
        /// come in blocks of up to 20 per search call. A block with fewer than 12 items counts as
        /// the last one.
        /// </summary>
        private IList<MovieInfo> GetPlaylistVideos(string playId, bool paged, out string title)
        {
            var playlistId = playId;
            title = string.Empty;
            // Any input that starts with http, including https, is treated as a page to download
            // rather than as an id.
            if (playId.StartsWith("http", StringComparison.CurrentCulture))
            {
                var channelPageData = GetData(new ResourceLocation(playId), 35000);
                title = GetTitle(channelPageData);
                // Reads the channel id from the page's embedded JSON "channel":{"id":"...". If no
                // id is found, an empty list is returned, although title may already be set.
                playlistId = StringHelper.JustAfter(channelPageData, "\"channel\":{\"id\":\"", "\"");
                if (string.IsNullOrEmpty(playlistId))
                    return new List<MovieInfo>();
                // The search below is run with this prefixed form, not with the bare channel id.
                playlistId = "playlist_____" + playlistId;
            }

            TalviNiaAPI api = new TalviNiaAPI();
            string playlistMd5 = string.Empty;
            string playlistPostBody = string.Empty;
            List<MovieInfo> listItems = new List<MovieInfo>();
            APIException error;

            // Sets the start position. In paged mode, with PlaylistNextPageNumber 3 the start is
            // (3 - 1) * 12 + 1 = 25. Unpaged calls start at 0. The error out value is not read
            // afterwards.
            api.Search("vimeo", SearchType.PlaylistContent, 
                playlistId, 
                paged? (PlaylistNextPageNumber - 1)  * 12 + 1 : 0, 
                20,
                out playlistMd5,
                out playlistPostBody, out listItems, out error, "", "");

            if(paged)
            {
                // The counter advances even when this block came back empty.
                PlaylistNextPageNumber++;
            }

            // A short first block returns at once, so the loop and the Distinct step are skipped.
            if (listItems.Count < 12)
                return listItems;

            if (!paged)
            {
                // Fetches up to 100 more blocks, at positions pageStart * 12 + 1 (13, 25, 37, …,
                // 1201). The loop stops at the first block that has fewer than 12 items.
                for (int pageStart = 1; pageStart < 101; pageStart++)
                {
                    List<MovieInfo> nextItems = new List<MovieInfo>();
                    int postIndex = pageStart * 12 + 1;
                    api.Search(
                        "vimeo", SearchType.PlaylistContent, playlistId, postIndex, 20, out playlistMd5, out playlistPostBody,
                        out nextItems, out error, "", "");
                    listItems.AddRange(nextItems);
                    if (nextItems.Count < 12)
                        break;
                }
            }

            // Distinct compares items with MovieInfo's default equality comparer, so duplicates
            // are dropped only as far as that comparer judges them equal.
            listItems = new List<MovieInfo>(listItems).Distinct().ToList();
            return listItems;
        }

        /// <summary>
        /// Returns an empty string when there is no og:title meta tag. A few common entities are
        /// replaced by hand, and WebUtility.HtmlDecode then decodes any others.
        /// </summary>
        protected override string GetTitle(string pageData)
        {
            var title = StringHelper.JustAfter(pageData, "property=\"og:title\" content=\"", "\">");
            if (string.IsNullOrEmpty(title))
                return string.Empty;

            title = title.Replace("&quot;", "\"")
                .Replace("&amp;", "&")
                .Replace("&#39;", "'")
                .Replace("&#039;", "'");
            return WebUtility.HtmlDecode(title);
        }

        protected override string ReadVideoLength(string pageData)
        {
            // Returns the raw content of the duration meta tag, without converting it.
            return StringHelper.JustAfter(pageData, "duration\" content=\"","\">");
        }

        protected override ResourceLocation ResolveVideoURL(string url, string pageData, out string videoTitle, out ResourceLocation[] mirrors, out VideoMetaData metaData)
        {
            metaData = null;
            mirrors = null;
            videoTitle = string.Empty;

            // Search result pages are recognised case-insensitively and give null with empty
            // outputs, so no config is fetched for them.
            if(url.ToLower().Contains("/search?"))
            {
                return null;
            }

            videoTitle = GetTitle(pageData);
            var configUrl = GetConfigUrl(pageData, url);

            VideoInfo vinfo = ParseVideoInfo(new ResourceLocation(configUrl));
            mirrors = vinfo.Mirrors;
            // GetVideoMetaData fills VideoUrl with the author link. The next line overwrites it
            // with the page URL.
            metaData = GetVideoMetaData(pageData, videoTitle);
            metaData.VideoUrl = url;

            // Returns the first entry in the config's progressive list, not the highest-ranked
            // one, or null when the list is empty.
            return mirrors.FirstOrDefault();
        }

        /// <summary>
        /// Tries three sources in order: the data-config-url attribute, then a JSON config_url
        /// value, then a URL built from the clip id in an embedded player.vimeo.com/video/ link. It
        /// throws when none of them is present.
        /// </summary>
        private string GetConfigUrl(string pageData, string url)
        {
            string configUrl = StringHelper.JustAfter(pageData, "data-config-url=\"", "\"");
            
            // If data-config-url is not found, fall back to config_url or build the configUrl from the video id in the page
            if (string.IsNullOrEmpty(configUrl))
            {
                configUrl = StringHelper.JustAfter(pageData, "\"config_url\":\"", "\"");
                if (string.IsNullOrEmpty(configUrl))
                {
                    var clipId = StringHelper.JustAfter(pageData, "player.vimeo.com/video/", "\"");
                    if(string.IsNullOrEmpty(clipId))
                    {
                        throw new TelmeLinException("Can't get data config url");
                    } else if(clipId.Contains("?"))
                    {
                        // Drops the query part, so a captured "12345?h=ab" becomes "12345".
                        clipId = StringHelper.JustBefore(clipId, "?");
                    }

                    configUrl =
                        "https://player.vimeo.com/video/"
                        + clipId
                        + "/config?autoplay=0&byline=0&bypass_privacy=1&context=clip.main&default_to_hd=1&portrait=0&title=0";
                }
                else
                {
                    configUrl = configUrl.Replace("\\/", "/");
                }
            }
            // Runs on every path and turns the HTML-encoded &amp; in the query string into a plain
            // &.
            configUrl = configUrl.Replace("&amp;", "&");
            return configUrl;
        }

        /// <summary>
        /// Trims and upper-cases the text between "category=" and the next semicolon, so " music "
        /// becomes "MUSIC". Returns an empty string when nothing is found.
        /// </summary>
        private string GetGenre(string pageData)
        {
            var genre = StringHelper.JustAfter(pageData, "category=", ";");
            if (!string.IsNullOrEmpty(genre))
                return genre.Trim().ToUpper();
            return string.Empty;
        }

        /// <summary>
        /// Both outputs stay empty unless the page has an itemprop="author" element. Both are read
        /// from the markup between that attribute and the next &lt;/div&gt;: the producer from its
        /// content attribute, the link from its href.
        /// </summary>
        private void GetProducerAndAuthorLink(string pageData, out string producer, out string authorLink)
        {
            producer = "";
            authorLink = "";
            if (pageData.Contains("itemprop=\"author\""))
            {
                var authorData = StringHelper.JustAfter(pageData, "itemprop=\"author\"", "</div>");
                producer = StringHelper.JustAfter(authorData, "content=\"", "\"");
                authorLink = StringHelper.JustAfter(authorData, "href=\"", "\"");
            }
        }

        private VideoMetaData GetVideoMetaData(string pageData, string videoTitle)
        {
            var subTitle = StringHelper.JustAfter(pageData, "<meta name=\"description\" content=\"", ">");
            var tags = SiteName;
            var comment = "Downloaded using TelmeLin (www.mediatool.example)";
            var producer = "";
            var videoUrl = "";
            // The author link is stored in videoUrl. The caller replaces it with the page URL
            // afterwards.
            GetProducerAndAuthorLink(pageData, out producer, out videoUrl);
            var contentProvider = "http://vimeo.com/";
            var genre = GetGenre(pageData);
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
                VideoUrl = videoUrl,
                Genre = genre,
                Year = year
            };
        }

        /// <summary>
        /// Reads the dateCreated meta tag and parses the digits between its opening quote and the
        /// first dash. A missing tag, text that does not parse, or a result of zero or less all
        /// give the current year instead.
        /// </summary>
        private int GetYear(string pageData)
        {
            var year = 0;
            var ytDateStart = StringHelper.JustAfter(pageData, "<meta itemprop=\"dateCreated\" content=", ">");
            if (!string.IsNullOrEmpty(ytDateStart))
            {
                try
                {
                    var ySplit = StringHelper.JustAfter(ytDateStart, "\"", "-");
                    if (!string.IsNullOrEmpty(ySplit))
                        int.TryParse(ySplit, out year);
                }
                catch
                {
                    year = DateTime.Now.Year;
                }
            }
            if (year == 0 || year < 0)
                return DateTime.Now.Year;
            return year;
        }

        /// <summary>
        /// Expects request.files.progressive, video.thumbs."640" and video.duration in the JSON. If
        /// any of these keys is missing, the chained lookups throw. Every file gets the same
        /// thumbnail and duration.
        /// </summary>
        public VideoInfo ParseVideoInfo(string infoContent)
        {
            VideoInfo vi = new VideoInfo();
            List<ResourceLocation> mirrors = new List<ResourceLocation>();

            JObject joResponse = JObject.Parse(infoContent);
            JToken request = joResponse["request"];

            JToken files = request["files"]["progressive"];
            var thumbUrl = joResponse["video"]["thumbs"]["640"].Value<string>();
            var duration = joResponse["video"]["duration"].Value<int>();

            List<JToken> files_list = files.ToList();

            foreach (JToken file in files_list)
            {
                int width = file["width"].Value<int>();
                int height = file["height"].Value<int>();
                int q = 1;
                // Ranks each file by its height: above 1080 gives 4000, 721–1080 gives 2000,
                // 641–720 gives 1000, 481–640 gives 100, and the rest get 1. So a 720-pixel file
                // ranks 1000, and a 1080-pixel file ranks 2000.
                if (height > 1080)
                {
                    q = 4000;
                }
                else if (height > 720)
                {
                    q = 2000;
                }
                else if (height > 640)
                {
                    q = 1000;
                }
                else if (height > 480)
                {
                    q = 100;
                }
                else
                {
                    q = 1;
                }
                string url = file["url"].Value<string>();

                ResourceLocation rl = new ResourceLocation(url, q);
                rl.StreamType = Enums.VideoStreamTypes.MP4;
                rl.ThumbnailUrl = thumbUrl;
                rl.Duration = duration;
                rl.VideoWidth = width;
                rl.VideoHeight = height;
                // For example, "1280x720".
                rl.Resolution = width.ToString() + "x" + height.ToString();
                mirrors.Add(rl);
            }

            vi.Mirrors = mirrors.ToArray();
            return vi;
        }

        public VideoInfo ParseVideoInfo(ResourceLocation infoURL)
        {
            // Downloads the config document and parses it with the string overload.
            return ParseVideoInfo(GetData(infoURL, 35000));
        }

        public static string[] VIDEO_STREAM_DOMAINS = new string[] { "vimeo.com" };
    }
}
