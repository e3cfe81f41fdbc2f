/*
 * Shows a video or playlist preview inside a hosted WebBrowser dialog. On load, Window_Loaded
 * paints a spinner page built from an embedded image and starts a BackgroundWorker. Its DoWork
 * handler resolves the source URL off the UI thread into a title and a set of stream mirrors, kept
 * in _title and _mirrors. RunWorkerCompleted then builds a player-page URL from those fields and
 * navigates the browser to it, or shows an inline HTML message instead. Playlists skip resolution
 * and go straight to a playlist page, and browser_LoadCompleted fits the browser to each loaded
 * document.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Reflection;
using VD.Core.Models;
using ResourceLocation = VD.Core.Models.ResourceLocation;
using VD.Core.Video;
using PelsaRex.ViewModel;
using VD.Core.Video.Cache;
using VD.Core.Video.Resolvers;
using VD.Core.Enums;
using System.Web;
using Microsoft.Win32;
using System.ComponentModel;

namespace PelsaRex.UI.Windows
{
    /// <summary>
    /// Interaction logic for Viewer.xaml
    /// </summary>
    public partial class Viewer : BaseCustomDialog
    {
        /// <summary>
        /// Height cap in pixels for the browser: in browser_LoadCompleted, a taller document is
        /// scaled down with its aspect ratio kept.
        /// </summary>
        public const int MAX_BROWSERHEIGHT = 371;
        private string _title = string.Empty;
        /// <summary>
        /// _title and _mirrors are written on the worker thread by InitVideoUrl and read on the UI
        /// thread in RunWorkerCompleted, which runs only after DoWork has returned.
        /// </summary>
        private ResourceLocation[] _mirrors;
        /// <summary>
        /// Set in InitVideoUrl from the resolved handler's name; the CC flag later rewrites the
        /// stream URL, and the other flag changes mirror choice and sitename.
        /// </summary>
        bool isCC = false;
        bool isDailyMotion = false;
        /// <summary>
        /// True only when the playlist constructor was used; it makes DoWork return without
        /// resolving anything.
        /// </summary>
        bool isPlaylist = false;
        string playlistSiteName = string.Empty;

        
        string sourceUrl = string.Empty;
        string playlistName = string.Empty;

        public Viewer(string playlistUrl, string siteName, string playlistTitle)
        {
            InitializeComponent();
            this.ViewModel = new ViewerViewModel();
            this.SizeChanged += Viewer_SizeChanged;

            this.isPlaylist = true;
            this.sourceUrl = playlistUrl;
            this.playlistName = playlistTitle;
            this.playlistSiteName = siteName;
            if (string.IsNullOrEmpty(playlistSiteName))
            {
                Uri uri = new Uri(sourceUrl);
                var host = System.Net.WebUtility.UrlEncode(uri.Host).ToLower().Replace("www.", string.Empty);
                playlistSiteName = VD.Core.Helpers.StringHelper.JustBefore(host, ".");
            }

            // Suppresses script error dialogs from the page; if the underlying COM browser does
            // not exist yet, HideScriptErrors retries on Loaded.
            HideScriptErrors(browser, true);

        }

        public Viewer(string url)
        {
            InitializeComponent();
            this.ViewModel = new ViewerViewModel();
            this.SizeChanged += Viewer_SizeChanged;


            this.sourceUrl = url;
            HideScriptErrors(browser, true);
        }

        protected override void OnClose()
        {
            base.OnClose();
            // The browser is disposed after the base close logic, so it must not be used once
            // OnClose has run.
            browser.Dispose();
           
        }

        private void browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // Runs after every completed navigation, including the spinner and message pages, and
            // reads the document's scroll size through late-bound COM access.
            var width = ((dynamic)browser.Document).Body.parentElement.scrollWidth;
            var height = ((dynamic)browser.Document).Body.parentElement.scrollHeight;
            
            // Example: a 640x480 document exceeds the 371 cap, so width becomes 640*371/480 = 494
            // (integer math on the COM ints), and the window takes that width too.
            if (height > MAX_BROWSERHEIGHT)
            {
                browser.Height = 370;
                browser.Width = (double)((width * MAX_BROWSERHEIGHT) / height);

                this.Width = browser.Width;

            }
            else
            {
                browser.Height = height;
                browser.Width = (double)(((dynamic)browser.Document).Body.parentElement.scrollWidth);
            }
            ((ViewerViewModel)this.DataContext).CanBeClosed = true;
           
        }

        private void Viewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the browser as wide as the window; setting this.Width in browser_LoadCompleted
            // also lands here. Any exception from the assignment is ignored.
            if (browser == null)
                return;

            try
            {
                browser.Width = this.ActualWidth;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Reads preload.png from the application's pack resources and returns it as Base64, so
        /// that Window_Loaded can inline it as a data URI without a file on disk.
        /// </summary>
        private string GetBase64LoadingImage()
        {
            Uri uri = new Uri(@"pack://application:,,,/TelmeLin;component/images/gui/preload.png");
            string base64 = string.Empty;
            var info = System.Windows.Application.GetResourceStream(uri);

            using (var br = new System.IO.BinaryReader(info.Stream))
            {
                Byte[] gifData = br.ReadBytes((Int32)info.Stream.Length);
                base64 = Convert.ToBase64String(gifData);
            }

            return base64;
        }
        private void InitializeMembers(bool pageUrl, string title, string url)
        {
            
            // Shows a loading caption and replaces sourceUrl; the remaining arguments are not read
            // here.
            base.Title = "Loading video...";
           this.sourceUrl = url;

        }

        // Return value: 0 - Not supported; 2 - Added now; 3 - Already in Cache;

        private int InitVideoUrl(String url, out string title, out ResourceLocation[] mirrors)
        {
            // The out parameters get defaults first, so the caller sees "Play video" and null
            // mirrors when nothing resolves or an exception is caught.
            title = "Play video";
            mirrors = null;
            int status = 0;
            try
            {
                // A null handler means the URL is unsupported, and status stays 0.
                var handler = VD.Core.Video.VideoDownloadExtension.GetHandlerByURL(url);
                if (handler != null)
                {
                    // The handler is matched by its ToString text, and the flags it sets stay on
                    // this instance for RunWorkerCompleted.
                    if (handler.ToString() == "ComedyCentral" || handler.ToString() == "MTV")
                    {
                        isCC = true;
                    }
                    else if (handler.ToString() == "DailyMotion")
                    {
                        isDailyMotion = true;
                    }
                    var sourceUrl = new ResourceLocation(url);
                    // A cache hit still resolves the streams so the preview has mirrors; status 3
                    // marks the item as already cached.
                    var cacheItem = VideoCache.Instance.GetCacheItem(sourceUrl.URL, (VD.Core.Enums.VideoQuality)sourceUrl.VideoStreamQuality);
                    if (cacheItem != null)
                    {
                        title = cacheItem.Caption;
                        status = 3;
                    }
                    // A new resolver is created for each call from handler.Type. If that type is
                    // not a BaseResolver, the cast throws and the catch returns the status reached
                    // so far.
                    var instance = (BaseResolver)Activator.CreateInstance(handler.Type);
                    bool isYoutube = (instance is YouTubeResolver);
                    var resource = instance.GetInitialResourceInfo(sourceUrl, false, false);
                    // Resolution counts only when a non-blank MappedUrl comes back. Otherwise
                    // status stays 3 for a cache hit or 0 without one, and mirrors stays null.
                    if ((resource != null) && (resource.MappedUrl != null) && !string.IsNullOrWhiteSpace(resource.MappedUrl.URL))
                    {
                        status = (cacheItem == null) ? 2 : 3;
                        title = resource.Title;
                        if (instance is YouTubeResolver)
                        {
                            // For YouTubeResolver only mirrors whose URL contains "video/mp4" and
                            // that are not video-only are kept, so the preview gets combined audio
                            // and video. Where never yields null, so the empty check is what
                            // triggers the MappedUrl fallback.
                            mirrors = resource.Mirrors.Where(m => m.URL.Contains("video/mp4") && !m.VideoOnly).ToArray(); ;
                            if (mirrors == null || mirrors.Length == 0)
                            {
                                mirrors = new ResourceLocation[] { resource.MappedUrl };
                            }
                        }
                        else
                        {
                            // Other resolvers use every mirror, or MappedUrl alone when they list
                            // none.
                            if (resource.Mirrors == null || resource.Mirrors.Count == 0)
                            {
                                mirrors = new ResourceLocation[] { resource.MappedUrl };
                            }
                            else
                            {
                                mirrors = resource.Mirrors.ToArray();
                            }
                        }

                    }

                }
            }
            catch
            {


            }
            // The only caller ignores this value and relies on the out parameters.
            return status;
        }
        private void backgroundVideoUrlRetriever_DoWork(object sender, DoWorkEventArgs e)
        {
            // Playlists need no resolution; _mirrors stays null and RunWorkerCompleted takes its
            // playlist branch.
            if (isPlaylist)
            {
                return;
            }
            // Only URLs starting with "http" (https included) are resolved; anything else leaves
            // _mirrors null, which leads to the "cannot be previewed" message.
            if (sourceUrl.StartsWith("http"))
            {
                InitVideoUrl(sourceUrl, out _title, out _mirrors);
            }
        }

        private void BackgroundVideoUrlRetriever_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            
            // Playlists never set _title, so their window title becomes the empty string.
            base.Title = _title;

            var host = string.Empty;
            // A URL that fails to parse leaves host empty, and the player URLs are still built
            // with an empty host parameter.
            try
            {
                Uri uri = new Uri(sourceUrl);
                host = System.Net.WebUtility.UrlEncode(uri.Host).ToLower().Replace("www.", string.Empty);
            }
            catch
            {

            }


            if (isPlaylist && !string.IsNullOrEmpty(playlistSiteName) && !string.IsNullOrEmpty(sourceUrl))
            {
                // The playlist page receives the URL, site name and title in Base64, while host is
                // passed as already URL-encoded text.
                string url2Playlist = "https://player-service.example/tabs/search/player/playlist.php?playlist=" + Base64Encode(sourceUrl) + "&sitename=" + Base64Encode(playlistSiteName) + "&host=" + host + "&title=" + Base64Encode(playlistName);
                try
                {

                    browser.Navigate(url2Playlist);
                }
                catch
                {
                }
                return;

            }

            string base64 = string.Empty;
            string format = "https://player-service.example/tabs/search/player/single.php?url={0}&mime={1}&thumb={2}";
            string html = string.Empty;
            if (_mirrors != null && _mirrors.Length > 0)
            {

                // When both audio-only and other mirrors exist, the audio-only ones are dropped so
                // that _mirrors[0] is a video stream. A list holding only audio mirrors is kept
                // unchanged.
                var resourceLocationAudio = _mirrors.FirstOrDefault(m => m.AudioOnly);
                var resourceLocationVideo = _mirrors.FirstOrDefault(m => !m.AudioOnly);
                if (resourceLocationAudio != null && resourceLocationVideo != null)
                {
                    _mirrors = _mirrors.Where(m => !m.AudioOnly).ToArray();

                }


                // Two checks look at the first mirror's URL and three at the page URL. Because the
                // else-if chain below tests Twitch first, a Twitch page wins even when another
                // flag also matches.
                bool isYoutubeLivestream = _mirrors[0].URL.Contains("manifest.googlevideo.com");
                bool isPeriscopeLivestream = _mirrors[0].URL.Contains("periscope.tv/");
                bool isTwitchLivestream = this.sourceUrl.Contains("twitch.tv/");
                bool isShowroomLivestream = this.sourceUrl.Contains("showroom-live.com/");
                bool isSoundcloud = this.sourceUrl.Contains("cf-media.sndcdn.com/");

                if (isTwitchLivestream)
                {
                    // The chosen mirror is URL-encoded rather than Base64-encoded, and the
                    // thumbnail is taken from the second mirror.
                    var tvsrc = ChooseTwitchMirror();
                    var tvplayLivestreamUrl = "https://player-service.example/tabs/search/player/livestream.php?url=" + System.Net.WebUtility.UrlEncode(tvsrc) + "&sitename=" + Base64Encode("twitch") + "&mime=" + Base64Encode("application/x-mpegURL") + "&thumb=" + System.Net.WebUtility.UrlEncode(_mirrors[1].ThumbnailUrl) + "&host=" + host;
                    try
                    {
                        browser.Navigate(tvplayLivestreamUrl);

                    }
                    catch
                    {
                    }

                }
                else if (isYoutubeLivestream)
                {
                    // Live YouTube streams pass the original page URL instead of the manifest
                    // stream URL.
                    var ytfPlayLivestreamUrl = "https://player-service.example/tabs/search/player/livestream.php?url=" + System.Net.WebUtility.UrlEncode(this.sourceUrl) + "&sitename=" + Base64Encode("youtube") + "&host=" + host;
                    try
                    {
                        browser.Navigate(ytfPlayLivestreamUrl);

                    }
                    catch
                    {
                    }
                }
                else if (isPeriscopeLivestream)
                {
                    var ytfPlayLivestreamUrl = "https://player-service.example/tabs/search/player/livestream.php?url=" + System.Net.WebUtility.UrlEncode(_mirrors[0].URL) + "&sitename=" + Base64Encode("periscope") + "&mime=" + Base64Encode("application/x-mpegURL") + "&thumb=" + System.Net.WebUtility.UrlEncode(_mirrors[0].ThumbnailUrl) + "&host=" + host;
                    if (!string.IsNullOrEmpty(_mirrors[0].RawCookies))
                    {
                        // Cookies are appended only when the first mirror carries any,
                        // Base64-encoded like the other player parameters.
                        ytfPlayLivestreamUrl = ytfPlayLivestreamUrl + "&cookies=" + Base64Encode(_mirrors[0].RawCookies);
                    }
                    try
                    {
                        browser.Navigate(ytfPlayLivestreamUrl);

                    }
                    catch
                    {
                    }
                }
                else if (isShowroomLivestream)
                {
                    var ytfPlayLivestreamUrl = "https://player-service.example/tabs/search/player/livestream.php?url=" + System.Net.WebUtility.UrlEncode(_mirrors[0].URL) + "&sitename=" + Base64Encode("showroom") + "&mime=" + Base64Encode("application/x-mpegURL") + "&thumb=" + System.Net.WebUtility.UrlEncode(_mirrors[0].ThumbnailUrl) + "&host=" + host;
                    try
                    {
                        browser.Navigate(ytfPlayLivestreamUrl);

                    }
                    catch
                    {
                    }
                }

                else if ((_mirrors[0].URL.Contains("googlevideo.com/")))
                {
                    // Non-live streams on the same video host also go to the single-video page
                    // with the page URL and no mime or thumbnail.
                    var ytfPlayLivestreamUrl = "https://player-service.example/tabs/search/player/single.php?url=" + System.Net.WebUtility.UrlEncode(this.sourceUrl) + "&sitename=" + Base64Encode("youtube") + "&host=" + host;
                    try
                    {
                        browser.Navigate(ytfPlayLivestreamUrl);

                    }
                    catch
                    {
                    }
                }
                else
                {
                    var resourceLocation = _mirrors[0];
                    if (isDailyMotion)
                    {
                        // For DailyMotion the mirror with quality 1 is preferred, falling back to
                        // the last mirror.
                        resourceLocation = _mirrors.FirstOrDefault(m => m.VideoStreamQuality == 1);
                        if (resourceLocation == null)
                            resourceLocation = _mirrors[_mirrors.Length - 1];
                    }
                    string thumbUrl = string.Empty;
                    if (!string.IsNullOrEmpty(resourceLocation.ThumbnailUrl))
                    {
                        thumbUrl = Base64Encode(resourceLocation.ThumbnailUrl);
                    }
                    // The mime type comes from the location type for RTMP and F4M. Otherwise it
                    // follows StreamType, and any stream type not listed keeps "video/mp4". An
                    // audio-only MP4 becomes "audio/mpeg".
                    string mime = "video/mp4";
                    if (resourceLocation is RTMPResourceLocation)
                    {
                        mime = "rtmp/mp4";
                    }
                    else if (resourceLocation is F4MResourceLocation)
                    {
                        mime = "application/x-mpegURL";
                    }
                    else
                    {

                        switch (resourceLocation.StreamType)
                        {
                            case VideoStreamTypes.FLV:
                                mime = "video/x-flv";
                                break;
                            case VideoStreamTypes.WebM:
                                mime = "video/webm";
                                break;
                            case VideoStreamTypes.ThreeGP:
                                mime = "video/3gpp";
                                break;
                            case VideoStreamTypes.MP4:
                                mime = (resourceLocation.AudioOnly ? "audio/mpeg" : "video/m4v");
                                break;
                            case VideoStreamTypes.MP3:
                                mime = "audio/mpeg";
                                break;
                        }

                    }
                    var src = resourceLocation.URL;
                    if (isCC)
                    {
                        var part2 = VD.Core.Helpers.StringHelper.JustAfter(src, "//");
                        var part1 = VD.Core.Helpers.StringHelper.JustBefore(src, "//");
                        string[] words = src.Split(Convert.ToChar("/"));
                        int len = words.Length;
                        words[len - 1] = "mp4:" + (words[len - 1]);

                        var partxfinal = string.Empty;
                        var positionx = 0;
                        foreach (string palabra in words)
                        {
                            if (positionx > 0)
                            {
                                partxfinal = partxfinal + "/" + palabra;
                            }
                            positionx++;

                        }

                        src = part1 + partxfinal;
                    }

                    // Availability is checked only for plain stream locations and uses the
                    // unrewritten URL. A failed check shows the region message and skips
                    // navigation to the player.
                    if (!(resourceLocation is RTMPResourceLocation) && !(resourceLocation is F4MResourceLocation))
                    {
                        var av = BaseResolver.IsDownloadLinkValid(resourceLocation.URL);
                        if (av == false)
                        {
                            html = "<html style='height:100%;width:100%;margin:0;padding:0;border:0'><head></head><body style='height:100%;width:100%;margin:0;padding:0;border:0'><div style='width:350px;height:100px;font-family:Arial;position:absolute;top:50%;left:50%;margin-left:-189px;margin-top:-50px;' >We are sorry but this video is not available in your region. Please try another video!</div></body></html>";
                            browser.NavigateToString(html);
                            return;
                        }

                    }

                    // The stream URL is URL-encoded, mime and thumbnail are Base64-encoded, and
                    // the thumbnail is empty when the mirror has none.
                    var csrc = WebUtility.UrlEncode(src);
                    var cmime = Base64Encode(mime);
                    var cHostEncoded = Base64Encode(VD.Core.Helpers.StringHelper.JustBefore(host, "."));
                    base64 = string.Format(format, csrc, cmime, thumbUrl);

                    // The sitename is fixed for DailyMotion and SoundCloud sources; otherwise it
                    // is the host part before the first "." in Base64.
                    if (isDailyMotion)
                    {
                        base64 = base64 + "&sitename=" + Base64Encode("dailymotion") + "&host=" + host;
                    }
                    else if (isSoundcloud)
                    {
                        base64 = base64 + "&sitename=" + Base64Encode("soundcloud") + "&host=" + host;
                    }
                    else
                    {
                        base64 = base64 + "&sitename=" + cHostEncoded + "&host=" + host;
                    }
                    // Navigation errors are swallowed, and in that case the spinner page stays
                    // visible.
                    try
                    {
                        browser.Navigate(base64);
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                // Reached when resolution produced no mirrors, which includes unsupported URLs,
                // failed resolution, or a source URL not starting with "http".
                html = "<html style='height:100%;width:100%;margin:0;padding:0;border:0'><head></head><body style='height:100%;width:100%;margin:0;padding:0;border:0'><div style='width:350px;height:100px;font-family:Arial;position:absolute;top:50%;left:50%;margin-left:-189px;margin-top:-50px;' >We are sorry but this video cannot be neither previewed nor downloaded. Please try another video!</div></body></html>";
                browser.NavigateToString(html);

            }

        }
        private string Base64Encode(string plainText)
        {
            // UTF-8 bytes in the standard Base64 alphabet; the result goes into query strings
            // without further URL-encoding. A null argument throws from GetBytes.
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }
        private string ChooseTwitchMirror()
        {
            // Prefers a 480-pixel-high mirror, then 360, then the last mirror, and returns an
            // empty string when there are no mirrors at all.
            if (_mirrors == null)
                return string.Empty;

            var resourceLocation = _mirrors.FirstOrDefault(m => m.VideoHeight == 480);
            if (resourceLocation == null)
                resourceLocation = _mirrors.FirstOrDefault(m => m.VideoHeight == 360);
            if (resourceLocation == null)
                resourceLocation = _mirrors[_mirrors.Length - 1];
            return resourceLocation.URL;
        }


        private void HideScriptErrors(WebBrowser wb, bool hide)
        {
            // Reaches the private ActiveX field of the WPF WebBrowser through reflection and sets
            // its Silent property by late-bound COM invocation. If the field does not exist,
            // nothing happens.
            FieldInfo fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            if (fiComWebBrowser == null) return;
            object objComWebBrowser = fiComWebBrowser.GetValue(wb);
            if (objComWebBrowser == null)
            {
                // The COM object appears only once the control is loaded, so the call is repeated
                // on Loaded. Each attempt that still finds null adds another handler.
                wb.Loaded += (o, s) => HideScriptErrors(wb, hide); //In case we are to early
                return;
            }
            objComWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser, new object[] { hide });
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The spinner page is shown before work starts, so the browser has content while the
            // worker resolves the URL.
            string base64 = GetBase64LoadingImage();
            string html = "<html style='height:100%;width:100%;margin:0;padding:0;border:0'><head></head><body style='height:100%;width:100%;margin:0;padding:0;border:0;background-color:#000000;'><img style='width:178px;height:100px;position:absolute;top:50%;left:50%;margin-left:-89px;margin-top:-50px;' src = 'data:image/png;base64," + base64 + "' alt = '' /></body></html>";
            browser.NavigateToString(html);
            var worker = new BackgroundWorker();
            worker.DoWork += backgroundVideoUrlRetriever_DoWork;
            worker.RunWorkerCompleted += BackgroundVideoUrlRetriever_RunWorkerCompleted;
            worker.WorkerSupportsCancellation = true;
            worker.WorkerReportsProgress = true;
            // RunWorkerCompleted is raised back on the UI thread, so the browser can be navigated
            // there safely.
            worker.RunWorkerAsync();

        }
    }
}
