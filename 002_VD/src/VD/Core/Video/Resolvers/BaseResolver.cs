/*
 * Turns a video page URL into an InitialResourceInfo with the resolved media location, mirrors,
 * title, duration and thumbnail. GetInitialResourceInfo is the entry point. It runs either page
 * scraping (GetInitialResourceInfoInternally, which downloads the page and hands it to the
 * subclass's ResolveVideoURL) or the TalviNiaAPI lookup (GetInitialResourceInfoAPI) first, and
 * falls back to the other when the first returns null or throws. Both builders fill the same
 * record shape; the entry point then checks the mapped URL and cleans the title. Static helpers
 * probe remote links for validity and size, and derive a file extension from stream types.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using VD.Core.Enums;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.TalviNia;

namespace VD.Core.Video.Resolvers
{
    /// <summary>
    /// Each subclass scrapes one site; this base decides between scraping and the remote TalviNia
    /// lookup and tidies the title. The mappedUrl and DefaultVideoExtension fields are overwritten
    /// on every resolve, so they describe only the latest call.
    /// </summary>
    public abstract class BaseResolver
    {

        /// <summary>
        /// Show Errors
        /// </summary>
        public static bool ShowErrors { get; set; } = true;

        public bool UseAPIForSignatureDecoding { get; set; }

        /// <summary>
        /// Virtual with a false default, so a subclass has to override it to report adult content.
        /// </summary>
        public virtual bool IsAdultContent()
        {
            return false;
        }

        /// <summary>
        /// Copied unchanged into every InitialResourceInfo that either lookup path builds; it is
        /// protected so subclasses can fill it during ResolveVideoURL, and it stays null unless one
        /// does.
        /// </summary>
        protected SerializableDictionary<ResourceLocation, ResourceLocation[]> episodeParts;

        // preloaded html for Facebook
        public static string PreloadedHTMLFacebook { get; set; }

        public static string PreloadedUrlFacebook { get; set; }

        // preloaded html for Dailymotion
        public static string PreloadedHTMLDailymotion { get; set; }

        public static string PreloadedUrlDailymotion { get; set; }

        /// <summary>
        /// Subclass hook that reads a title out of already downloaded page HTML; the base lookups
        /// shown here do not call it themselves.
        /// </summary>
        protected abstract string GetTitle(string pageData);

        /// <summary>
        /// Core subclass hook: from the page URL and its HTML it returns the main media location
        /// and fills the title, mirrors and metadata. A null return counts as failure, and throwing
        /// is allowed too, because GetInitialResourceInfo catches exceptions and tries the API
        /// instead.
        /// </summary>
        protected abstract ResourceLocation ResolveVideoURL(string url, string pageData, out string videoTitle,
            out ResourceLocation[] mirrors, out VideoMetaData metaData);

        /// <summary>
        /// Returns raw duration text from the page; GetVideoLength wraps it, swallows its
        /// exceptions and accepts either a plain seconds count or a time string.
        /// </summary>
        protected abstract string ReadVideoLength(string pageData);

        /// <summary>
        /// Mapped Url - it can be null if MappedUrl failed to be obtained
        /// </summary>
        private ResourceLocation mappedUrl;

        /// <summary>
        /// The extension comes from the first mirror's stream type, else the mapped URL's, else
        /// ".mp4", by prefixing the enum member name with a dot. A stream type named AudioOnly
        /// first becomes ".AudioOnly" and is then rewritten to ".mp3". A value with no defined
        /// member name gives just "." because Enum.GetName returns null.
        /// </summary>
        public static string GetFileFormat(ResourceLocation mappedUrl, ResourceLocation[] mirrors)
        {
            string retRes;

            // Mirrors win even when a mapped URL is also present, so the extension follows
            // mirrors[0].
            if (mirrors != null && mirrors.Length > 0)
            {
                retRes = @"." + Enum.GetName(typeof (VideoStreamTypes), mirrors[0].StreamType);
            }
            else
            {
                if (mappedUrl != null)
                {
                    retRes = @"." + Enum.GetName(typeof (VideoStreamTypes), mappedUrl.StreamType);
                }
                else
                {
                    retRes = @".mp4";
                }
            }
            if (retRes == ".AudioOnly")
            {
                retRes = ".mp3";
            }

            return retRes;
        }

        /// <summary>
        /// The default is an empty array rather than null, so callers can iterate without a null
        /// check.
        /// </summary>
        public virtual string[] GetFeedUrls()
        {
            var urls = new string[]
            {
            };
            return urls;
        }

        public virtual string GetRssFeedTitle(string url)
        {
            return string.Empty;
        }

        /// <summary>
        /// Plain page fetch with the default user agent and a 35-second default timeout; it is
        /// virtual so a subclass can change how its page or API requests are made.
        /// </summary>
        public virtual string GetData(ResourceLocation resource, int timeoutMs = 35000)
        {
            var httpHelper = new HttpHelper();
            return httpHelper.GetData(resource, timeoutMs, USERAGENTS.Default);
        }

        /// <summary>
        /// Scraping path: downloads the page once, lets the subclass resolve it, then packages the
        /// result. The mappedUrl field is cleared first, so if the download or ResolveVideoURL
        /// throws, the field holds null instead of the previous call's value.
        /// GetInitialResourceInfoAPI uses a local variable with the same name, so this field only
        /// ever reflects scraping.
        /// </summary>
        private InitialResourceInfo GetInitialResourceInfoInternally(ResourceLocation resource)
        {
            var httpHelper = new HttpHelper();
            mappedUrl = null;
            string pageData = httpHelper.GetData(resource, 35000, USERAGENTS.Default);
            string videoTitle;
            ResourceLocation[] mirrors;
            VideoMetaData metaData;
            mappedUrl = ResolveVideoURL(resource.URL, pageData, out videoTitle, out mirrors, out metaData);
            // A null from the subclass is passed up as null, which the caller takes as the signal
            // to try the API.
            if (mappedUrl == null)
            {
                return null;
            }

            string duration = string.Empty;
            // A zero or negative duration leaves Duration as an empty string instead of a
            // formatted zero.
            if (mappedUrl.Duration > 0)
            {
                duration = StringHelper.FormatDurationInSeconds(mappedUrl.Duration.ToString());
            }

            // The title is decoded before it is copied into the metadata, so both carry the same
            // text.
            videoTitle = WebUtility.HtmlDecode(videoTitle);
            if (metaData != null)
            {
                metaData.Title = videoTitle;
            }
            var info = new InitialResourceInfo
            {
                Title = videoTitle,
                Duration = duration,
                MappedUrl = mappedUrl,
                MetaDataInfo = metaData, 
                OriginalURL = resource,
                Thumbnail = mappedUrl.ThumbnailUrl,
                EpisodeParts = episodeParts,
                UploadDate = GetUploadDate(pageData)
                
            };
            if (mirrors != null)
            {
                info.Mirrors = mirrors.ToList();
            }
            info.Timestamp = DateTime.Now;
            return info;
        }

        /// <summary>
        /// Estimates download size from one mirror: the one with the highest VideoStreamQuality,
        /// with ties broken by the highest Fps. Returns 0 when there is no info or no mirrors, when
        /// the remote lookup returns null, or when it throws, so 0 means unknown rather than an
        /// empty file.
        /// </summary>
        public static long GetMaxDownloadFileSize(InitialResourceInfo info)
        {
            long fsize = 0;
            if (info == null || info.Mirrors == null || info.Mirrors.Count == 0)
            {
                return fsize;
            }
            var httpHelper = new HttpHelper();
            // order by quality type and FPS
            // get the largest file size
            var resource =
                info.Mirrors.OrderByDescending(
                        m => m.VideoStreamQuality)
                    .ThenByDescending(
                        m => m.Fps)
                    .FirstOrDefault();
            try
            {
                // Only the chosen mirror is probed; its size is returned as the maximum without
                // checking the others.
                var remoteFileInfo = httpHelper.GetRemoteResource(new ResourceLocation(resource.URL), out _, false);
                if (remoteFileInfo == null)
                {
                    return fsize;
                }
                return remoteFileInfo.FileSize;
            }
            catch
            {
            }
            return fsize;
        }

        /// <summary>
        /// True only when the verification returns HTTP 200; any other status counts as invalid.
        /// </summary>
        public static bool IsDownloadLinkValid(string url)
        {
            var httpHelper = new HttpHelper();
            var status = httpHelper.VerifyResource(new ResourceLocation(url));
            return status == HttpStatusCode.OK;
        }

        /// <summary>
        /// API path: asks TalviNiaAPI for the location, title, mirrors, metadata and a resolution
        /// string. On failure, the API's error text, if any, goes into errorMessage and null is
        /// returned. errorMessage is reset to empty before the call, so text from a previous call
        /// cannot carry over.
        /// </summary>
        private InitialResourceInfo GetInitialResourceInfoAPI(ResourceLocation rl, out string errorMessage)
        {
            var estimatedExpDate = DateTime.Now;

            var talviNiaApi = new TalviNiaAPI();
            errorMessage = string.Empty;
            string videoTitle;
            string resolution;
            VideoMetaData metaData;
            ResourceLocation[] mirrors;
            APIException apiException;
            var mappedUrl = talviNiaApi.GetVideoLocation(rl.URL, out videoTitle, out estimatedExpDate,
                out mirrors, out metaData, out apiException,
                out resolution);
            if (mappedUrl == null)
            {
                if (apiException != null && !string.IsNullOrEmpty(apiException.error))
                {
                    errorMessage = apiException.error;
                }
                return null;
            }
            string duration = string.Empty;
            if (mappedUrl.Duration > 0)
            {
                duration = StringHelper.FormatDurationInSeconds(mappedUrl.Duration.ToString());
            }
            // Unlike the scraping path, UploadDate is set to the current time instead of being
            // read from the page, and the title is not HTML-decoded here.
            var info = new InitialResourceInfo
            {
                Title = videoTitle,
                Duration = duration,
                MappedUrl = mappedUrl,
                MetaDataInfo = metaData,
                OriginalURL = rl,
                Thumbnail = mappedUrl.ThumbnailUrl,
                EpisodeParts = episodeParts,
                UploadDate = DateTime.Now
            };
            // Resolution is split at "x": "1280x720" gives Width 1280 and Height 720. A side that
            // fails to parse as an integer leaves that dimension unset.
            if (!string.IsNullOrEmpty(resolution))
            {
                int value;
                if (int.TryParse(StringHelper.JustBefore(resolution, "x"), out value))
                {
                    info.Width = Convert.ToInt32(StringHelper.JustBefore(resolution, "x").Trim());
                }
                if (int.TryParse(StringHelper.JustAfter(resolution, "x"), out value))
                {
                    info.Height = Convert.ToInt32(StringHelper.JustAfter(resolution, "x").Trim());
                }
            }
            if (mirrors != null)
            {
                info.Mirrors = mirrors.ToList();
            }
            info.Timestamp = DateTime.Now;
            // Only this path updates DefaultVideoExtension; after a scrape the property keeps
            // whatever value it had before.
            DefaultVideoExtension = GetFileFormat(mappedUrl, mirrors);
            return info;
        }

        /// <summary>
        /// Entry point. Whether scraping or the API runs first depends on forceAPI and the URL's
        /// host; the other path is the fallback when the first returns null or throws. A result
        /// without a non-empty MappedUrl.URL becomes null, or, when throwErrors is true, an
        /// exception carrying the last error message. A null rl or rl.URL throws before any lookup.
        /// </summary>
        public InitialResourceInfo GetInitialResourceInfo(ResourceLocation rl, bool forceAPI = false,
            bool throwErrors = false)
        {
            InitialResourceInfo info;
            string errorMessage = string.Empty;
            // Lowercased once so that every host check below ignores letter case.
            var lurl = rl.URL.ToLower();

            if (!forceAPI)
            {
                // For this fixed set of host substrings the site scraper runs first and the API
                // second; every other URL gets the reverse order.
                if (lurl.Contains("youtube.com/") || lurl.Contains("twitch.tv/") || lurl.Contains("youtu.be/") ||
                    lurl.Contains("vimeo.com/") || lurl.Contains("xvideos.com/") || lurl.Contains("vbox7.com/") ||
                    lurl.Contains("myspace.com/") || lurl.Contains("southpark.cc.com") || lurl.Contains("spike.com") ||
                    lurl.Contains("twitter.com/") || lurl.Contains("tube8.com/") || lurl.Contains("tudou.com/") ||
                    lurl.Contains("vk.com/") || lurl.Contains("cc.com/") || lurl.Contains("comedycentral.com/") ||
                    lurl.Contains("collegehumor.com/") || lurl.Contains("startv.com.tr/") ||
                    lurl.Contains("dailymotion.com/") || lurl.Contains("facebook.com/"))
                {
                    try
                    {
                        info = GetInitialResourceInfoInternally(rl);
                        if (info == null)
                        {
                            info = GetInitialResourceInfoAPI(rl, out errorMessage);
                        }
                    }
                    catch (Exception e)
                    {
                        if (throwErrors)
                        {
                            errorMessage = e.Message;
                        }
                        // A throwing scraper still leads to an API attempt; if that also fails,
                        // info is null and is handled by the check below.
                        info = GetInitialResourceInfoAPI(rl, out errorMessage);
                    }

                    // A missing or empty mapped URL counts as failure, whichever path produced the
                    // result.
                    if (info == null || info.MappedUrl == null || string.IsNullOrEmpty(info.MappedUrl.URL))
                    {
                        if (throwErrors)
                        {
                            throw new Exception(errorMessage);
                        }
                        info = null;
                    }
                    else if (info.MappedUrl.URL.Contains("vimeocdn.com/") && !IsDownloadLinkValid(info.MappedUrl.URL))
                    {
                        // check Vimeo URL it is not valid although we have a result
                        // try to get it again
                        info = GetInitialResourceInfoInternally(rl);
                        // A vimeocdn link that fails the HTTP 200 check gets one more scrape. If
                        // that fails or the link is still invalid, the API result is returned
                        // directly, which skips the HTML decoding and the title cleanup at the end
                        // of this method.
                        if (info == null || info.MappedUrl == null || !IsDownloadLinkValid(info.MappedUrl.URL))
                        {
                            // failed to get it twice - use API
                            return GetInitialResourceInfoAPI(rl, out errorMessage);
                        }
                    }
                    if (info != null)
                    {
                        info.Title = WebUtility.HtmlDecode(info.Title);
                    }
                }
                else
                {
                    // API first; the scraper is tried only when the API returns null.
                    try
                    {
                        info = GetInitialResourceInfoAPI(rl, out errorMessage);
                        if (info == null)
                        {
                            info = GetInitialResourceInfoInternally(rl);
                        }
                    }
                    catch
                    {
                        // An exception from either call leads to one more API attempt.
                        info = GetInitialResourceInfoAPI(rl, out errorMessage);
                    }
                    if (info == null || info.MappedUrl == null || string.IsNullOrEmpty(info.MappedUrl.URL))
                    {
                        if (throwErrors)
                        {
                            // When no path supplied error text, the localized
                            // UnableToObtainInitialInfo message is used.
                            if (string.IsNullOrEmpty(errorMessage))
                            {
                                errorMessage = "UnableToObtainInitialInfo".GetString();
                            }
                            throw new Exception(errorMessage);
                        }
                        info = null;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(info.Title))
                        {
                            info.Title = WebUtility.HtmlDecode(info.Title);
                        }

                        // Periscope pages are kept only when the mapped stream is live; a non-live
                        // result becomes null without an exception, even when throwErrors is set.
                        if (lurl.Contains("periscope.tv/"))
                        {
                            // we are interested only in LiveStream ones
                            if (!info.MappedUrl.IsLive)
                            {
                                info = null;
                            }
                        }
                    }
                }
            }
            else
            {
                // forceAPI uses the same API-first order and live-only rule as the non-listed
                // hosts, whatever the host is.
                try
                {
                    info = GetInitialResourceInfoAPI(rl, out errorMessage);
                    if (info == null)
                    {
                        info = GetInitialResourceInfoInternally(rl);
                    }
                }
                catch
                {
                    info = GetInitialResourceInfoAPI(rl, out errorMessage);
                }

                if (info == null || info.MappedUrl == null || string.IsNullOrEmpty(info.MappedUrl.URL))
                {
                    if (throwErrors)
                    {
                        if (string.IsNullOrEmpty(errorMessage))
                        {
                            errorMessage = "UnableToObtainInitialInfo".GetString();
                        }
                        throw new Exception(errorMessage);
                    }
                    info = null;
                }
                else
                {
                    if (!string.IsNullOrEmpty(info.Title))
                    {
                        info.Title = WebUtility.HtmlDecode(info.Title);
                    }

                    if (lurl.Contains("periscope.tv/") && !info.MappedUrl.IsLive)
                    {
                        info = null;
                    }
                }
            }

            // Runs on every result that reaches this point. Truncation comes after symbol removal,
            // so the 252-character limit applies to the cleaned text; a 300-character title keeps
            // its first 252.
            if (info != null && !string.IsNullOrEmpty(info.Title))
            {
                // dozens of sites - one single fix
                // remove incompatible symbols
                info.Title = RemoveIncompatibleSymbols(info.Title);
                // remove new-line symbol
                info.Title = info.Title.Replace("\n", " ");
                if (info.Title.Length > 252)
                {
                    info.Title = info.Title.Substring(0, 252);
                }
            }

            return info;
        }

        /// <summary>
        /// Each field may have one or more digits or be absent, e.g. "PT05M10S"; a missing field
        /// counts as zero. A null argument makes Regex.Match throw.
        /// </summary>
        public virtual int GetSecondsFromFormatedDuration(string duration)
        {
            // PT01H54M30S --> 6870
            var match = Regex.Match(duration, @"PT(?:(\d+)H)?(?:(\d+)M)?(?:(\d+)S)?");
            // The "0" prefix turns empty groups into zero, so "PT05M10S" gives 0 h, 5 m, 10 s and
            // returns 310. Text with no "PT" produces no match, so all groups are empty and the
            // result is 0.
            var timeSpan = new TimeSpan(Convert.ToInt32("0" + match.Groups[1].Value),
                Convert.ToInt32("0" + match.Groups[2].Value),
                Convert.ToInt32("0" + match.Groups[3].Value));
            return (int)timeSpan.TotalSeconds;
        }

        /// <summary>
        /// Wraps the URL in a ResourceLocation and delegates to the virtual
        /// GetTitle(ResourceLocation), which downloads the page.
        /// </summary>
        public string GetVideoTitle(string url)
        {
            var rl = new ResourceLocation(url);
            return GetTitle(rl);
        }

        /// <summary>
        /// Default title lookup: downloads the page and returns the raw text between &lt;title&gt;
        /// and &lt;/title&gt;, without HTML decoding. Returns null when the resource is null or the
        /// page data is empty.
        /// </summary>
        protected virtual string GetTitle(ResourceLocation resource)
        {
            string title = null;

            if (resource == null)
            {
                return title;

            }
            var http = new HttpHelper();
            string pageData = http.GetData(resource, 35000, USERAGENTS.Default);

            if (!string.IsNullOrEmpty(pageData))
            {
                title = StringHelper.JustAfter(pageData, "<title>", "</title>");
            }

            return title;
        }

        protected virtual DateTime? GetUploadDate(string pageData)
        {
            return null;
        }

        /// <summary>
        /// Always returns a string, and "00:00:00" unless ReadVideoLength yields usable text. An
        /// all-digit value is treated as a seconds count; anything else is passed on as a time
        /// string. An exception while reading or formatting keeps the default.
        /// </summary>
        protected string GetVideoLength(string pageData)
        {
            string videoLength = null;
            string fdur = "00:00:00";

            try
            {
                videoLength = ReadVideoLength(pageData);
            }
            catch (Exception)
            { }

            if (!string.IsNullOrEmpty(videoLength))
            {
                try
                {
                    videoLength = videoLength.Trim();
                    if (!string.IsNullOrEmpty(videoLength))
                    {
                        //The duration of the video in seconds
                        videoLength = videoLength.Trim();
                        int value;
                        if (int.TryParse(videoLength, out value))
                        {
                            fdur = StringHelper.GetTimeFromSeconds(videoLength, StringHelper.FromTime.Seconds);
                        }
                        else if (!string.IsNullOrEmpty(videoLength))
                        {
                            fdur = StringHelper.GetTimeFormat(videoLength);
                        }
                    }
                }
                catch (Exception) { }
            }
            return fdur;
        }

        /// <summary>
        /// Sends a HEAD request and returns the Content-Length header. Returns 0 when the header is
        /// missing or not a number, or when creating or sending the request throws.
        /// </summary>
        public static Int64 GetRemoteFileSize(string url)
        {
            try
            {
                var fileReq = WebRequest.Create(url) as HttpWebRequest;
                fileReq.Method = "HEAD";

                long contentLength = 0L;
                using (var webResponse = fileReq.GetResponse())
                {
                    long l;
                    if (Int64.TryParse(webResponse.Headers.Get("Content-Length"), out l))
                    {
                        contentLength = l;
                    }
                }
                return contentLength;
            }
            catch
            {
                return 0L;
            }
        }

        private string GetDuration(string videoUrl)
        {
            return string.Empty;
        }

        /// <summary>
        /// Makes a title usable as a file name. Slashes, backslashes, quotes and angle brackets
        /// become '-'; colons, '|', '?' and some entity fragments are removed; ".com" loses its
        /// dot. Example: "A/B: C?" becomes "A-B C". The "\\n"-style patterns match a literal
        /// backslash followed by a letter, not control characters; real newlines are replaced by
        /// the caller.
        /// </summary>
        private string RemoveIncompatibleSymbols(string title)
        {
            if (string.IsNullOrEmpty(title))
            {
                return title;
            }

            return
                title.Replace("/", "-")
                    .Replace(":", string.Empty)
                    .Replace("&amp;", string.Empty)
                    .Replace("quot;", string.Empty)
                    .Replace(".com", "com")
                    .Replace("|", string.Empty)
                    .Replace("?", string.Empty)
                    .Replace("\\n", string.Empty)
                    .Replace("\\r", string.Empty)
                    .Replace("\\r\\n", string.Empty)
                    .Replace("\\n\\r", string.Empty)
                    .Replace("\\t", string.Empty)
                    .Replace("&nbsp;", " ")
                    .Replace("&#39;", "'")
                    .Replace("\\", "-")
                    .Replace("\"", "-")
                    .Replace("<", "-")
                    .Replace(">", "-")
                    .Trim();
        }

        public virtual bool AlwaysUseProxy => false;

        /// <summary>
        /// Starts as ".mp4" and is reassigned by GetInitialResourceInfoAPI; the property is virtual
        /// so a subclass can supply its own value.
        /// </summary>
        private string _defaultVideoExtension = ".mp4";
        public virtual string DefaultVideoExtension
        {
            get { return _defaultVideoExtension; }
            set { _defaultVideoExtension = value; }
        }
    }
}
