/*
 * Turns DailyMotion and Facebook video pages into downloadable stream locations by overriding
 * BaseResolver's title, length and URL-resolving hooks, and lists DailyMotion playlist videos
 * through TalviNiaAPI searches. For DailyMotion, ResolveVideoURL reads meta tags from the page and
 * follows the player page to its qualities JSON. It then reads the HLS master playlist behind the
 * "auto" entry and turns each variant into an M3U8 location ranked by QualityFromResolution. For
 * Facebook, ResolveVideoURL refetches the watch page and first tries the quality URLs in a
 * manifest from an async endpoint, falling back to sd_src and hd_src links embedded in the page.
 * When they succeed, both hand back one chosen location and pass the kept locations out as
 * mirrors, throwing TelmeLinException when nothing usable is found. The remaining types only hold
 * data: a static holder of one shared result, and property-only classes whose names end in _Sohu
 * and _56Video.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using VD.Core.Common;
using VD.Core.ErrorManagement;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Interfaces;
using VD.Core.TalviNia;
using VD.Core.Enums;

namespace VD.Core.Video.Resolvers
{
    /// <summary>
    /// Serves both as a BaseResolver for single DailyMotion videos and as an IPlaylistDownloader.
    /// The playlist page counter is instance state, so paged calls on one instance advance through
    /// a playlist in sequence.
    /// </summary>
    public class DailyMotionResolver : BaseResolver, IPlaylistDownloader
    {
        #region Fields
        public const string SiteName = "DailyMotion";
        /// <summary>
        /// Matches the site name in any letter case by spelling each letter as a two-case class,
        /// then anything up to "video" and one more character. Group 1 captures the id, which
        /// starts with a word character.
        /// </summary>
        public const string URL_PATTERN = @"(?:[Dd][Aa][Ii][Ll][Yy][Mm][Oo][Tt][Ii][Oo][Nn]\..*video.(\w[\w|-]*))";
        public const string PLAYLIST_PATTERN = @"http(?:s)?://(?:www\.)?dailymotion\.com/playlist/(?<id>[^(?/)|^(\?)|^(&)|^(=)]+)";

        private const string USER_PREFIX = "http://www.dailymotion.com/{0}";
        private const string TitleDelimiter = " - Video Dailymotion";
        private const string VIDEO_INFO_URL = "http://pub.tvigle.ru/xml/index.php?";

        /// <summary>
        /// Backing value for PlaylistNextPageNumber. It starts at 1 and is raised by one after each
        /// paged GetPlaylistVideos call, so a caller that wants to start the same playlist over
        /// must set it back.
        /// </summary>
        private int playlistNextPageNumber = 1;
        #endregion

        public string PlaylistNextPageToken
        {
            get;
            set;
        }

        public int PlaylistNextPageNumber
        {
            get
            {
                return playlistNextPageNumber;
            }
            set
            {
                playlistNextPageNumber = value;
            }
        }

        /// <summary>
        /// Expression-bodied, so each access builds a new ResourceLocation; changes made to one,
        /// such as added cookies, do not carry over to the next.
        /// </summary>
        public static ResourceLocation MainPageOfServer => new ResourceLocation("http://www.dailymotion.com");

        public static string[] VIDEO_STREAM_DOMAINS = new string[] { "dailymotion.com" };

        public int PlaylistPageSize
        {
            get;
            set;
        } = 50;

        /// <summary>
        /// Projects the result of GetPlaylistVideos onto each video's LinkUrl, keeping its order.
        /// The paged flag has the same meaning as in GetPlaylistVideos, including advancing the
        /// page counter.
        /// </summary>
        public IList<string> GetPlaylistItems(string playId, bool paged = false)
        {
            List<string> list = new List<string>();
            foreach (MovieInfo playlistVideo in GetPlaylistVideos(playId, paged))
            {
                list.Add(playlistVideo.LinkUrl);
            }

            return list;
        }

        /// <summary>
        /// The playlist's videos, and its title as the playlist page's title gives it (empty when
        /// only an id was given or the page can't be read).
        /// </summary>
        public IList<MovieInfo> GetPlaylistVideosWithTitle(string url, out string title)
        {
            title = string.Empty;
            if (url.StartsWith("http", StringComparison.CurrentCulture))
            {
                try
                {
                    // GetTitle strips the site's title suffix, and a null result becomes empty
                    // before HTML decoding. Any failure while fetching or parsing leaves title
                    // empty instead of stopping the listing.
                    title = WebUtility.HtmlDecode(GetTitle(GetData(new ResourceLocation(url))) ?? string.Empty);
                }
                catch (Exception)
                {
                    // The videos are listed without a title.
                }
            }
            return GetPlaylistVideos(url);
        }

        /// <summary>
        /// Accepts either a bare search query or a playlist URL. For a URL, the text after
        /// "playlist/" becomes the query with a "playlist_____" prefix, so ".../playlist/x1ab"
        /// gives "playlist_____x1ab". Each search asks TalviNiaAPI for 20 items. Paged mode returns
        /// one page per call and advances the counter; unpaged mode keeps fetching until a short
        /// page arrives.
        /// </summary>
        public IList<MovieInfo> GetPlaylistVideos(string playId, bool paged = false)
        {
            string query = playId;
            if (playId.StartsWith("http", StringComparison.CurrentCulture))
            {
                query = StringHelper.JustAfter(playId, "playlist/");
                // A URL without "playlist/" gives an empty query, and an empty list is returned
                // instead of searching with nothing.
                if (string.IsNullOrEmpty(query))
                {
                    return new List<MovieInfo>();
                }
                query = "playlist_____" + query;
            }

            TalviNiaAPI talviNiaAPI = new TalviNiaAPI();
            string nextPageURI = string.Empty;
            string sTitle = string.Empty;
            List<MovieInfo> searchResults = new List<MovieInfo>();
            // Paged mode starts each call at ((PlaylistNextPageNumber - 1) * 20) + 1, so page 1
            // starts at 1 and page 3 at 41, as 20 items are requested each time. Unpaged mode
            // starts at 0.
            talviNiaAPI.Search("dailymotion", SearchType.PlaylistContent, query, paged ? (((PlaylistNextPageNumber - 1) * 20) + 1) : 0, 20, out nextPageURI, out sTitle, out searchResults, out var _);
            // The counter moves on even when the page came back empty, so the next paged call asks
            // for the following window regardless.
            if (paged)
            {
                playlistNextPageNumber++;
            }

            // A reply of fewer than 18 items is taken as the last page. Such a short first reply
            // is returned as it is, without the Distinct pass below, in paged and unpaged mode
            // alike.
            if (searchResults.Count < 18)
            {
                return searchResults;
            }

            if (!paged)
            {
                // Unpaged mode makes up to 100 more requests, each for 20 items starting at (i *
                // 18) + 1, which is 19, 37 and 55 for i = 1, 2 and 3. The windows step by 18 while
                // asking for 20, so neighbouring windows overlap. The loop stops at the first
                // reply with fewer than 18 items.
                for (int i = 1; i < 101; i++)
                {
                    List<MovieInfo> paredSearchResults = new List<MovieInfo>();
                    int start = (i * 18) + 1;
                    talviNiaAPI.Search("dailymotion", SearchType.PlaylistContent, query, start, 20, out nextPageURI, out sTitle, out paredSearchResults, out var _);
                    searchResults.AddRange(paredSearchResults);
                    if (paredSearchResults.Count < 18)
                    {
                        break;
                    }
                }
            }

            // Distinct drops repeats under MovieInfo's equality and keeps first occurrences in
            // their original order.
            searchResults = new List<MovieInfo>(searchResults).Distinct().ToList();
            return searchResults;
        }

        private ResourceLocation NormalizeURL(ResourceLocation location)
        {
            AppendFamilyFilterCookier(location);
            return location;
        }

        /// <summary>
        /// Takes the text between the first &lt;title&gt; and &lt;/title&gt; and removes the " -
        /// Video Dailymotion" suffix before trimming. A blank title is returned as found.
        /// </summary>
        protected override string GetTitle(string pageData)
        {
            string title = StringHelper.JustAfter(pageData, "<title>", "</title>");
            if (!string.IsNullOrWhiteSpace(title))
            {
                title = title.Replace(TitleDelimiter, string.Empty).Trim();
            }

            return title;
        }

        /// <summary>
        /// Finds the video:duration property, then the first content attribute after it. The value
        /// is returned as raw text, with no parsing.
        /// </summary>
        protected override string ReadVideoLength(string pageData)
        {
            return StringHelper.JustAfter(StringHelper.JustAfter(pageData, "property=\"video:duration\""), "content=\"", "\"");
        }

        /// <summary>
        /// Needs the twitter:player meta tag. Without it, the URL is either handed to the
        /// integration manager's browser, returning null, or the page is replaced with
        /// BaseResolver's preloaded HTML when that HTML belongs to this same URL. The player page
        /// yields the qualities JSON, whose "auto" entry points to a master playlist, and each
        /// distinct variant becomes an M3U8 location. Throws TelmeLinException when the player URL,
        /// the auto URL or every variant is missing.
        /// </summary>
        protected override ResourceLocation ResolveVideoURL(string url, string pageData, out string videoTitle, out ResourceLocation[] mirrors, out VideoMetaData metaData)
        {
            videoTitle = string.Empty;
            mirrors = null;
            metaData = null;
            bool hasPlayer = pageData.IndexOf("<meta name=\"twitter:player\" value=\"", StringComparison.CurrentCulture) != -1;
            // The redirect happens only with no player tag, no preloaded HTML and an integration
            // manager present. Without an integration manager the method goes on and then throws
            // at the player-URL check.
            if (!hasPlayer && string.IsNullOrEmpty(BaseResolver.PreloadedHTMLDailymotion) && NativeImplementation.IntegrationManager != null)
            {
                NativeImplementation.IntegrationManager.RedirectToBrowser(url, "DailyMotion");
                return null;
            }

            if (!hasPlayer && !string.IsNullOrEmpty(BaseResolver.PreloadedHTMLDailymotion) && BaseResolver.PreloadedUrlDailymotion == url)
            {
                pageData = BaseResolver.PreloadedHTMLDailymotion;
            }

            int duration = 0;
            videoTitle = GetTitle(pageData);
            // GetVideoMetaData sets VideoUrl to the producer's page. The next line overwrites it
            // with the URL being resolved.
            metaData = GetVideoMetaData(pageData, videoTitle);
            metaData.VideoUrl = url;
            // The thumbnail is tried from three places in turn, and each later source is used only
            // when the one before gave an empty result.
            string thumbnailUrl = StringHelper.JustAfter(pageData, "thumbnailUrl\" href=\"", "\"");
            if (string.IsNullOrEmpty(thumbnailUrl))
            {
                thumbnailUrl = StringHelper.JustAfter(StringHelper.JustAfter(pageData, pageData, "<link rel=\"thumbnail\""), "href=\"", "\"");
            }

            if (string.IsNullOrEmpty(thumbnailUrl))
            {
                thumbnailUrl = StringHelper.JustAfter(pageData, "\"og:image:secure_url\" content=\"", "\"");
            }

            // A missing or unparsable duration leaves it at 0.
            string durationText = StringHelper.JustAfter(pageData, "video:duration\" content=\"", "\"");
            if (!string.IsNullOrEmpty(durationText))
            {
                int.TryParse(durationText, out duration);
            }

            IList<ResourceLocation> locations = new List<ResourceLocation>();
            string playerUrl = StringHelper.JustAfter(pageData, "<meta name=\"twitter:player\" value=\"", "\"");
            if (string.IsNullOrEmpty(playerUrl))
            {
                throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"));
            }

            pageData = GetData(new ResourceLocation(playerUrl), 35000);
            // JustAfter cuts at the first "}]}" and drops that marker, so it is appended back to
            // close the object before parsing.
            string qualitiesJson = StringHelper.JustAfter(pageData, "\"qualities\":", "}]}") + "}]}";
            JObject qualities = JObject.Parse(qualitiesJson);
            string autoUrl = string.Empty;
            // Only the "auto" key is used. The url of its first entry, with JSON-escaped slashes
            // undone, is the master playlist address.
            foreach (KeyValuePair<string, JToken> quality in qualities)
            {
                if (quality.Key != "auto")
                {
                    continue;
                }

                autoUrl = quality.Value[0]["url"].ToString().Replace("\\/", "/");
            }

            if (string.IsNullOrEmpty(autoUrl))
            {
                throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"));
            }

            // Splitting on "#EXT-X-STREAM" gives one chunk per variant tag, and chunks without
            // RESOLUTION=, such as the playlist header, are skipped. In each chunk, lines[0] is
            // the rest of the tag and lines[1] is the variant URL, cut before any "#".
            string[] streams = System.Text.RegularExpressions.Regex.Split(GetData(new ResourceLocation(autoUrl), 35000), "#EXT-X-STREAM");
            foreach (string stream in streams)
            {
                if (stream.Contains("RESOLUTION="))
                {
                    string[] lines = System.Text.RegularExpressions.Regex.Split(stream, "\n");
                    string videoUrl = StringHelper.JustBefore(lines[1], "#");
                    if (locations.FirstOrDefault((ResourceLocation m) => m.URL == videoUrl) != null)
                    {
                        continue;
                    }

                    // A chunk with "RESOLUTION=1280x720," gives resolution "1280x720", width 1280,
                    // height 720 and quality 1000; unparsable parts leave width or height at 0. A
                    // later variant with an already-seen resolution is dropped, so the first one
                    // per resolution wins.
                    string resolution = StringHelper.JustAfter(stream, "RESOLUTION=", ",");
                    int.TryParse(StringHelper.JustBefore(resolution, "x"), out var width);
                    int.TryParse(StringHelper.JustAfter(resolution, "x"), out var height);
                    int streamQuality = QualityFromResolution(resolution);
                    if (locations.FirstOrDefault((ResourceLocation m) => m.Resolution == resolution) == null)
                    {
                        ResourceLocation location = new F4MResourceLocation(videoUrl, new ResourceLocation(videoUrl), F4MProtocol.M3U8)
                        {
                            VideoStreamQuality = streamQuality,
                            VideoWidth = width,
                            Resolution = resolution,
                            VideoHeight = height,
                            ThumbnailUrl = thumbnailUrl,
                            Duration = duration
                        };
                        locations.Add(location);
                    }
                }
            }

            if (locations.Count == 0)
            {
                throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"));
            }

            mirrors = locations.ToArray();
            // Returns the last kept variant in master playlist order, which is not necessarily the
            // highest quality.
            return locations[locations.Count - 1];
        }

        /// <summary>
        /// Maps exact "WxH" strings to ranking values that grow with resolution, from 1 for 256x144
        /// up to 8000 for 7680x4320. Any other string, including a near size such as 852x480, gets
        /// -100.
        /// </summary>
        private static int QualityFromResolution(string resolution)
        {
            int quality;
            switch (resolution)
            {
                case "7680x4320":
                    quality = 8000;
                    break;
                case "3840x2160":
                    quality = 4005;
                    break;
                case "2560x1440":
                    quality = 4003;
                    break;
                case "1920x1080":
                    quality = 2000;
                    break;
                case "1280x720":
                    quality = 1000;
                    break;
                case "854x480":
                    quality = 101;
                    break;
                case "640x360":
                    quality = 6;
                    break;
                case "426x240":
                    quality = 2;
                    break;
                case "256x144":
                    quality = 1;
                    break;
                default:
                    quality = -100;
                    break;
            }

            return quality;
        }

        /// <summary>
        /// Adds family_filter=off and cookie_enabled=y to the location's cookies when Contains does
        /// not already find them. The second cookie expires two days from the time of the call.
        /// </summary>
        private void AppendFamilyFilterCookier(ResourceLocation url)
        {
            Cookie cookie = new Cookie("family_filter", "off");
            if (!url.Cookies.Contains(cookie))
            {
                url.Cookies.Add(cookie);
            }

            Cookie enabledCookie = new Cookie("cookie_enabled", "y")
            {
                Expires = DateTime.Now.AddDays(2.0)
            };
            if (!url.Cookies.Contains(enabledCookie))
            {
                url.Cookies.Add(enabledCookie);
            }
        }

        /// <summary>
        /// Reads the author block up to its first &lt;/div&gt;, then returns the path after the
        /// site's base address up to the closing quote. For example, an author link ending in
        /// "/someuser" gives "someuser".
        /// </summary>
        private string GetProducer(string pageData)
        {
            string prefix = "http://www.dailymotion.com/";
            return StringHelper.JustAfter(StringHelper.JustAfter(pageData, "<div itemprop=\"author\"", "</div>"), prefix, "\"");
        }

        /// <summary>
        /// Builds metadata from the description meta tag, the producer and GetYear. Rating is
        /// always 0, and VideoUrl points to the producer's page until ResolveVideoURL replaces it.
        /// </summary>
        private VideoMetaData GetVideoMetaData(string pageData, string videoTitle)
        {
            string subTitle = StringHelper.JustAfter(pageData, "<meta name=\"description\" content=\"", "\"/>");
            string tags = "DailyMotion";
            string comment = "Downloaded using TelmeLin (www.videoapp.example)";
            string producer = GetProducer(pageData);
            string contentProvider = "www.dailymotion.com";
            string videoUrl = $"http://www.dailymotion.com/{producer}";
            int year = GetYear(pageData);
            return new VideoMetaData
            {
                Title = videoTitle,
                SubTitle = subTitle,
                Rating = 0,
                Tags = tags,
                Producer = producer,
                Comment = comment,
                ContentProvider = contentProvider,
                VideoUrl = videoUrl,
                Year = year
            };
        }

        /// <summary>
        /// Takes the release_date content value and parses the text between its first quote and
        /// first dash, so content="YYYY-MM-DD" gives the year part. A missing tag, a failed parse,
        /// or a value of zero or below all fall back to the current year.
        /// </summary>
        private int GetYear(string pageData)
        {
            string releaseDate = StringHelper.JustAfter(pageData, "release_date\" content=", "/>");
            int year = 0;
            if (!string.IsNullOrEmpty(releaseDate))
            {
                try
                {
                    int.TryParse(StringHelper.JustAfter(releaseDate, "\"", "-"), out year);
                }
                catch
                {
                    year = DateTime.Now.Year;
                }
            }

            if (year == 0 || year < 0)
            {
                return DateTime.Now.Year;
            }

            return year;
        }
    }
    /// <summary>
    /// Resolves single Facebook video pages. It offers no playlist support, and ReadVideoLength
    /// reports no length.
    /// </summary>
    public class FaceBookResolver : BaseResolver
    {
        #region Fields
        public const string SiteName = "FaceBook";
        /// <summary>
        /// Accepts an optional scheme and www, a page name of letters, digits and dots, then
        /// /videos/ and an optional extra segment. The numeric id is captured in group 1.
        /// </summary>
        public const string URL_PATTERN = @"(?:(?:https?:)?\/\/)?(?:www\.)?facebook\.com\/[a-zA-Z0-9\.]+\/videos\/(?:[a-zA-Z0-9\.]+\/)?([0-9]+)";
        
        #endregion

        public static ResourceLocation MainPageOfServer => new ResourceLocation("http://www.facebook.com");

        public static string[] VIDEO_STREAM_DOMAINS = new string[] { "facebook.com" };

        /// <summary>
        /// Prefers the video_title heading, URL-decoded, then the pageTitle title, then any
        /// &lt;title&gt;. Each fallback runs only while the result is still empty.
        /// </summary>
        protected override string GetTitle(string pageData)
        {
            string title = WebUtility.UrlDecode(StringHelper.JustAfter(pageData, "<h3 class=\"video_title datawrap\">", "</h3>"));
            if (string.IsNullOrEmpty(title))
            {
                title = StringHelper.JustAfter(pageData, "<title id=\"pageTitle\">", "</title>");
            }

            if (string.IsNullOrEmpty(title))
            {
                title = StringHelper.JustAfter(pageData, "<title>", "</title>");
            }

            return title;
        }

        /// <summary>
        /// Tries the preferred_thumbnail uri from inline script, then og:image, then twitter:image.
        /// Whatever is found has its escaped '=' and its &amp;amp; entities undone.
        /// </summary>
        private string GetThumbnail(string pageData)
        {
            string thumbnail = StringHelper.JustAfter(pageData, "preferred_thumbnail:{image:{uri:\"", "\"");
            if (string.IsNullOrEmpty(thumbnail))
            {
                thumbnail = StringHelper.JustAfter(pageData, "<meta property=\"og:image\" content=\"", "\"");
            }

            if (string.IsNullOrEmpty(thumbnail))
            {
                thumbnail = StringHelper.JustAfter(pageData, "<meta property=\"twitter:image\" content=\"", "\"");
            }

            if (!string.IsNullOrEmpty(thumbnail))
            {
                thumbnail = thumbnail.Replace("\\u00253D", "=");
                thumbnail = thumbnail.Replace("&amp;", "&");
            }

            return thumbnail;
        }

        /// <summary>
        /// This overload fetches the page itself, passing the same 35000 argument as the other
        /// fetches here, and reads the title from it.
        /// </summary>
        protected override string GetTitle(ResourceLocation resource)
        {
            return GetTitle(GetData(resource, 35000));
        }

        protected override string ReadVideoLength(string pageData)
        {
            return string.Empty;
        }

        /// <summary>
        /// Looks first for "v=" followed by digits, then for "videos/" followed by digits, and
        /// returns only the digits, so a URL containing v=123 gives "123". Returns empty when
        /// neither appears.
        /// </summary>
        private string GetVideoId(string url)
        {
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(url, "v=[0-9]+");
            if (match.Success)
            {
                return match.Value.Substring("v=".Length);
            }

            System.Text.RegularExpressions.Match videosMatch = System.Text.RegularExpressions.Regex.Match(url, "videos/[0-9]+");
            if (videosMatch.Success)
            {
                return videosMatch.Value.Substring("videos/".Length);
            }

            return string.Empty;
        }

        /// <summary>
        /// Posts to the tahoe async endpoint for the video id, sending the page's client_revision
        /// as __rev, and reads quality URLs from the text after "dash_manifest". Returns null,
        /// leaving mirrors and metaData null, when there is no id, no manifest or no quality URL;
        /// ResolveVideoURL then falls back to inline links.
        /// </summary>
        private ResourceLocation AltResolveVideoUrl(string url, string pageData, out string videoTitle, out ResourceLocation[] mirrors, out VideoMetaData metaData)
        {
            videoTitle = GetTitle(pageData);
            mirrors = null;
            metaData = null;
            string thumbnail = GetThumbnail(pageData);
            int duration = GetDuration(pageData);
            List<ResourceLocation> locations = new List<ResourceLocation>();
            string videoId = GetVideoId(url);
            // Id sources are tried in order: the URL, then the canonical link's videos/ path, then
            // the story_fbid query value.
            if (string.IsNullOrEmpty(videoId))
            {
                videoId = StringHelper.JustAfter(StringHelper.JustAfter(pageData, "link rel=\"canonical\""), "videos/", "/");
                if (string.IsNullOrEmpty(videoId))
                {
                    videoId = StringHelper.JustAfter(url, "story_fbid=", "&");
                }
            }

            if (string.IsNullOrEmpty(videoId))
            {
                return null;
            }

            string revision = StringHelper.JustAfter(pageData, "\"client_revision\":", ",");
            string postData = "__rev=" + revision + "&fb_dtsg=&__a=1&__pc=PHASED%3ADEFAULT";
            string manifest = StringHelper.JustAfter(GetData(new ResourceLocation("https://www.facebook.com/video/tahoe/async/" + videoId + "/?chain=true&isvideo=true&payloadtype=primary")
            {
                PostData = postData
            }, 35000), "dash_manifest");
            if (string.IsNullOrEmpty(manifest))
            {
                return null;
            }

            // Qualities are checked from 1080p down to 144p and added in that order, so
            // mirrors[0], returned at the end, is the highest one found. Their VideoStreamQuality
            // values descend in the same order.
            string url1080 = GetUrlFromManifest(manifest, "1080p");
            if (!string.IsNullOrEmpty(url1080))
            {
                ResourceLocation location1080 = new ResourceLocation
                {
                    URL = url1080,
                    ThumbnailUrl = thumbnail,
                    Duration = duration,
                    StreamType = VideoStreamTypes.MP4,
                    VideoStreamQuality = 2000,
                    Resolution = "1920x1080",
                    VideoHeight = 1080,
                    VideoWidth = 1920
                };
                locations.Add(location1080);
            }

            string url720 = GetUrlFromManifest(manifest, "720p");
            if (!string.IsNullOrEmpty(url720))
            {
                ResourceLocation location720 = new ResourceLocation
                {
                    URL = url720,
                    ThumbnailUrl = thumbnail,
                    Duration = duration,
                    StreamType = VideoStreamTypes.MP4,
                    VideoStreamQuality = 1000,
                    Resolution = "1280x720",
                    VideoHeight = 720,
                    VideoWidth = 1280
                };
                locations.Add(location720);
            }

            string url480 = GetUrlFromManifest(manifest, "480p");
            if (!string.IsNullOrEmpty(url480))
            {
                ResourceLocation location480 = new ResourceLocation
                {
                    URL = url480,
                    ThumbnailUrl = thumbnail,
                    Duration = duration,
                    StreamType = VideoStreamTypes.MP4,
                    VideoStreamQuality = 100,
                    Resolution = "640x480",
                    VideoHeight = 480,
                    VideoWidth = 640
                };
                locations.Add(location480);
            }

            string url360 = GetUrlFromManifest(manifest, "360p");
            if (!string.IsNullOrEmpty(url360))
            {
                ResourceLocation location360 = new ResourceLocation
                {
                    URL = url360,
                    ThumbnailUrl = thumbnail,
                    Duration = duration,
                    StreamType = VideoStreamTypes.MP4,
                    VideoStreamQuality = 1,
                    Resolution = "480x360",
                    VideoHeight = 360,
                    VideoWidth = 480
                };
                locations.Add(location360);
            }

            string url144 = GetUrlFromManifest(manifest, "144p");
            if (!string.IsNullOrEmpty(url144))
            {
                ResourceLocation location144 = new ResourceLocation
                {
                    URL = url144,
                    ThumbnailUrl = thumbnail,
                    Duration = duration,
                    StreamType = VideoStreamTypes.MP4,
                    VideoStreamQuality = -100,
                    Resolution = "256x144",
                    VideoHeight = 144,
                    VideoWidth = 256
                };
                locations.Add(location144);
            }

            if (locations.Count == 0)
            {
                return null;
            }

            mirrors = locations.ToArray();
            return mirrors[0];
        }

        private string GetUrlFromManifest(string manifest, string quality)
        {
            string label = "FBQualityLabel=\\\"" + quality + "\\\"";
            string section = StringHelper.JustAfter(manifest, label);
            if (string.IsNullOrEmpty(section))
            {
                return string.Empty;
            }

            return StringHelper.JustAfter(section, "BaseURL>", "\\u003C").Replace("\\u00253D", "=").Replace("&amp;", "&")
                .Replace("\\/", "/");
        }

        /// <summary>
        /// Throws TelmeLinException, after logging when ShowErrors is set, if the page carries the
        /// class pair checked below. Otherwise it refetches the watch page for the id and tries
        /// AltResolveVideoUrl. Only when that returns null does it read sd_src and hd_src links
        /// from the page. The returned location is a fresh copy of the last mirror with the
        /// duration added.
        /// </summary>
        protected override ResourceLocation ResolveVideoURL(string url, string pageData, out string videoTitle, out ResourceLocation[] mirrors, out VideoMetaData metaData)
        {
            videoTitle = GetTitle(pageData);
            mirrors = null;
            metaData = null;
            // The localized FacebookPrivateVideo text is formatted with "Facebook" as its single
            // argument and reused for both failure cases.
            string errorMessage = LocExtension.GetString("FacebookPrivateVideo");
            errorMessage = string.Format(errorMessage, "Facebook");
            if (pageData.IndexOf("_585r _50f4") >= 0)
            {
                if (BaseResolver.ShowErrors)
                {
                    LogManager.Instance.Add(new LogItem
                    {
                        Type = LogItemType.Critical,
                        Description = errorMessage,
                        Occured = DateTime.Now
                    });
                }

                throw new TelmeLinException(errorMessage);
            }

            string videoId = GetVideoId(url);
            if (string.IsNullOrEmpty(videoId))
            {
                videoId = StringHelper.JustAfter(StringHelper.JustAfter(pageData, "link rel=\"canonical\""), "videos/", "/");
                if (string.IsNullOrEmpty(videoId))
                {
                    videoId = StringHelper.JustAfter(url, "story_fbid=", "&");
                }
            }

            // A URL that is not already the watch URL has its page replaced by the watch page for
            // the id, fetched with the default user agent. Both later paths read from that
            // replaced page.
            if (!string.IsNullOrEmpty(videoId) && !url.StartsWith("https://www.facebook.com/watch/?v="))
            {
                string watchUrl = "https://www.facebook.com/watch/?v=" + videoId;
                pageData = new HttpHelper().GetData(new ResourceLocation(watchUrl), 35000, USERAGENTS.Default);
            }

            // On success this also replaces videoTitle with the title from the page now in hand,
            // while metaData stays null on this path.
            ResourceLocation altLocation = AltResolveVideoUrl(url, pageData, out videoTitle, out mirrors, out metaData);
            if (altLocation != null)
            {
                return altLocation;
            }

            // Each link has its own fallback patterns: quoted JSON keys first, then unquoted keys,
            // and for SD also an HTML-entity-encoded form.
            string sdUrl = StringHelper.JustAfter(pageData, "\"sd_src\":\"", "\"");
            if (string.IsNullOrEmpty(sdUrl))
            {
                sdUrl = StringHelper.JustAfter(pageData, "sd_src:\"", "\"");
            }

            if (string.IsNullOrEmpty(sdUrl))
            {
                sdUrl = StringHelper.JustAfter(pageData, "src&quot;:&quot;", "&quot;");
            }

            string hdUrl = StringHelper.JustAfter(pageData, "\"hd_src\":\"", "\"");
            if (string.IsNullOrEmpty(hdUrl))
            {
                hdUrl = StringHelper.JustAfter(pageData, "hd_src:\"", "\"");
            }

            if (string.IsNullOrEmpty(sdUrl) && string.IsNullOrEmpty(hdUrl))
            {
                if (BaseResolver.ShowErrors)
                {
                    LogManager.Instance.Add(new LogItem
                    {
                        Type = LogItemType.Critical,
                        Description = errorMessage,
                        Occured = DateTime.Now
                    });
                }

                throw new TelmeLinException(errorMessage);
            }

            // Unescapes the backslash-escaped slashes and &amp; in sdUrl. Only sdUrl gets this
            // first pass.
            sdUrl = sdUrl.Replace("\\\\/\\\\/", "//").Replace("\\\\\\/", "/").Replace("&amp;", "&");
            List<ResourceLocation> locations = new List<ResourceLocation>();
            mirrors = locations.ToArray();
            metaData = GetVideoMetaData(pageData, videoTitle);
            if (!string.IsNullOrWhiteSpace(sdUrl))
            {
                sdUrl = sdUrl.Replace("\\/", "/");
            }

            if (!string.IsNullOrWhiteSpace(hdUrl))
            {
                hdUrl = hdUrl.Replace("\\/", "/");
            }

            string thumbnail = GetThumbnail(pageData);
            int duration = GetDuration(pageData);
            // SD is added before HD, so when both exist the HD link comes last and is the one
            // returned.
            if (!string.IsNullOrEmpty(sdUrl))
            {
                ResourceLocation sdLocation = new ResourceLocation(sdUrl)
                {
                    ThumbnailUrl = thumbnail,
                    VideoStreamQuality = 100,
                    StreamType = VideoStreamTypes.MP4
                };
                locations.Add(sdLocation);
            }

            if (!string.IsNullOrEmpty(hdUrl))
            {
                ResourceLocation hdLocation = new ResourceLocation(hdUrl)
                {
                    ThumbnailUrl = thumbnail,
                    VideoStreamQuality = 1000,
                    StreamType = VideoStreamTypes.MP4
                };
                locations.Add(hdLocation);
            }

            mirrors = locations.ToArray();
            // The result copies only the URL, quality and thumbnail from the chosen mirror, then
            // adds the duration, which the mirrors themselves do not carry.
            return new ResourceLocation(locations[locations.Count - 1].URL)
            {
                ThumbnailUrl = thumbnail,
                StreamType = VideoStreamTypes.MP4,
                VideoStreamQuality = locations[locations.Count - 1].VideoStreamQuality,
                Duration = duration
            };
        }

        /// <summary>
        /// Parses the escaped mediaPresentationDuration as an XML (ISO 8601) duration and truncates
        /// it to whole seconds, so "PT1M30.5S" gives 90. A missing or unparsable value gives 0.
        /// </summary>
        private int GetDuration(string pageData)
        {
            string durationText = StringHelper.JustAfter(pageData, "mediaPresentationDuration=\\\"", "\\\"");
            int duration = 0;
            if (!string.IsNullOrEmpty(durationText))
            {
                try
                {
                    duration = (int)System.Xml.XmlConvert.ToTimeSpan(durationText).TotalSeconds;
                }
                catch
                {
                }
            }

            return duration;
        }

        /// <summary>
        /// Only the title comes from the page. Subtitle, producer and VideoUrl are empty, and Year
        /// is left at its default.
        /// </summary>
        private VideoMetaData GetVideoMetaData(string pageData, string videoTitle)
        {
            string subTitle = "";
            string tags = "Facebook";
            string comment = "Downloaded using TelmeLin (www.videoapp.example)";
            string producer = "";
            string videoUrl = "";
            string contentProvider = "www.facebook.com";
            return new VideoMetaData
            {
                Title = videoTitle,
                SubTitle = subTitle,
                Rating = 0,
                Tags = tags,
                Producer = producer,
                Comment = comment,
                ContentProvider = contentProvider,
                VideoUrl = videoUrl
            };
        }
    }
    /// <summary>
    /// Holds one result, its mirrors, its metadata and its title in static fields. Every caller in
    /// the process reads and writes the same values, and each value stays until some caller
    /// replaces it.
    /// </summary>
    public static class _56ComObjectHolder
    {
        public static ResourceLocation Result = null;

        public static ResourceLocation[] Mirrors = null;

        public static VideoMetaData VideoMetaData = null;

        public static string VideoTitle = string.Empty;
    }
    #region Local classes
    /// <summary>
    /// A property-only holder with no logic, reached from RootObject_Sohu through wm_data.
    /// </summary>
    public class WmData_Sohu
    {
        public string wm_username
        {
            get;
            set;
        }

        public string wm_userphoto
        {
            get;
            set;
        }

        public int wm_video
        {
            get;
            set;
        }

        public int wm_isact
        {
            get;
            set;
        }

        public int wm_publisher
        {
            get;
            set;
        }

        public int wm_playtype
        {
            get;
            set;
        }

        public string ugu
        {
            get;
            set;
        }

        public string ugcode
        {
            get;
            set;
        }

        public int wm_user
        {
            get;
            set;
        }

        public int fc_user
        {
            get;
            set;
        }

        public int fc_video
        {
            get;
            set;
        }
    }
    /// <summary>
    /// A property-only holder reached from RootObject_Sohu through data. Per-clip values are kept
    /// in separate lists: clipsURL, clipsBytes and clipsDuration.
    /// </summary>
    public class Data_Sohu
    {
        public string tvName
        {
            get;
            set;
        }

        public string keyword
        {
            get;
            set;
        }

        public string tag
        {
            get;
            set;
        }

        public string ch
        {
            get;
            set;
        }

        public int cid
        {
            get;
            set;
        }

        public int myTvUid
        {
            get;
            set;
        }

        public string fps
        {
            get;
            set;
        }

        public string ipLimit
        {
            get;
            set;
        }

        public int width
        {
            get;
            set;
        }

        public int height
        {
            get;
            set;
        }

        public List<string> clipsURL
        {
            get;
            set;
        }

        public int version
        {
            get;
            set;
        }

        public List<string> clipsBytes
        {
            get;
            set;
        }

        public int num
        {
            get;
            set;
        }

        public string coverImg
        {
            get;
            set;
        }

        public int totalDuration
        {
            get;
            set;
        }

        public int totalBytes
        {
            get;
            set;
        }

        public List<int> clipsDuration
        {
            get;
            set;
        }

        public string relativeId
        {
            get;
            set;
        }

        public int totalBlocks
        {
            get;
            set;
        }

        public List<string> ck
        {
            get;
            set;
        }

        public List<string> hc
        {
            get;
            set;
        }

        public List<string> su
        {
            get;
            set;
        }

        public int sT
        {
            get;
            set;
        }

        public string norVid
        {
            get;
            set;
        }

        public string highVid
        {
            get;
            set;
        }

        public string superVid
        {
            get;
            set;
        }

        public string oriVid
        {
            get;
            set;
        }

        /// <summary>
        /// The leading underscore is required because a C# identifier cannot start with a digit.
        /// </summary>
        public string _4mVid
        {
            get;
            set;
        }

        public int eT
        {
            get;
            set;
        }

        public object eP
        {
            get;
            set;
        }
    }
    /// <summary>
    /// The top of the _Sohu holder tree, with wm_data and data as nested objects. syst is a long,
    /// while the other numbers are int.
    /// </summary>
    public class RootObject_Sohu
    {
        public int prot
        {
            get;
            set;
        }

        public int ct
        {
            get;
            set;
        }

        public string allot
        {
            get;
            set;
        }

        public string reserveIp
        {
            get;
            set;
        }

        public int vt
        {
            get;
            set;
        }

        public int tn
        {
            get;
            set;
        }

        public int sp
        {
            get;
            set;
        }

        public int pid
        {
            get;
            set;
        }

        public int status
        {
            get;
            set;
        }

        public int play
        {
            get;
            set;
        }

        public int pL
        {
            get;
            set;
        }

        public string url
        {
            get;
            set;
        }

        public int uS
        {
            get;
            set;
        }

        public int fms
        {
            get;
            set;
        }

        public int isdl
        {
            get;
            set;
        }

        public string holiday
        {
            get;
            set;
        }

        public int catcode
        {
            get;
            set;
        }

        public int systype
        {
            get;
            set;
        }

        public string cmscat
        {
            get;
            set;
        }

        public string id
        {
            get;
            set;
        }

        public int p2pflag
        {
            get;
            set;
        }

        public int nt
        {
            get;
            set;
        }

        public int tvid
        {
            get;
            set;
        }

        public WmData_Sohu wm_data
        {
            get;
            set;
        }

        public Data_Sohu data
        {
            get;
            set;
        }

        public long syst
        {
            get;
            set;
        }
    }
    /// <summary>
    /// One entry of Info_56Video.rfiles. Every field, including size and time, is kept as a string.
    /// </summary>
    public class Rfile_56Video
    {
        public string filesize
        {
            get;
            set;
        }

        public string totaltime
        {
            get;
            set;
        }

        public string url
        {
            get;
            set;
        }

        public string type
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Nested under RootObject_56Video.info. Its duration is text, and each rfiles entry carries
    /// its own totaltime.
    /// </summary>
    public class Info_56Video
    {
        public string bimg
        {
            get;
            set;
        }

        public string vid
        {
            get;
            set;
        }

        public string m_download
        {
            get;
            set;
        }

        public string textid
        {
            get;
            set;
        }

        public string img
        {
            get;
            set;
        }

        public string key
        {
            get;
            set;
        }

        public string tag
        {
            get;
            set;
        }

        public int rela_opera
        {
            get;
            set;
        }

        public string Subject
        {
            get;
            set;
        }

        public int opera_id
        {
            get;
            set;
        }

        public int hd
        {
            get;
            set;
        }

        public List<Rfile_56Video> rfiles
        {
            get;
            set;
        }

        public string duration
        {
            get;
            set;
        }

        public string tags
        {
            get;
            set;
        }

        public string user_id
        {
            get;
            set;
        }

        public string cid
        {
            get;
            set;
        }
    }

    /// <summary>
    /// The top of the _56Video holder tree. status is a string and st is a long.
    /// </summary>
    public class RootObject_56Video
    {
        public Info_56Video info
        {
            get;
            set;
        }

        public string msg
        {
            get;
            set;
        }

        public int segsize
        {
            get;
            set;
        }

        public string status
        {
            get;
            set;
        }

        public int p2p
        {
            get;
            set;
        }

        public long st
        {
            get;
            set;
        }
    }
    #endregion
}
