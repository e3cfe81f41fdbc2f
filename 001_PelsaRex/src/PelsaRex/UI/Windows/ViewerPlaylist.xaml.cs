/*
 * Shows a playlist's videos in a list beside an embedded web browser that plays the selected one.
 * On load, a shared BackgroundWorker fetches the list, either from the list passed in or from a
 * playlist downloader created on first use. Its completion handler, on the UI thread, appends the
 * items and selects the first. Each selection starts a second worker that resolves the video's
 * stream locations, then LaunchResolved builds a player address and navigates the browser there.
 * On the player page, the next and previous buttons and a one-second end-of-video poll change the
 * selection, which repeats the cycle, while scrolling the list to its bottom runs the loader again
 * to append more.
 */
using mshtml;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VD.Core.Enums;
using VD.Core.Interfaces;
using VD.Core.Models;
using VD.Core.Video;
using VD.Core.TalviNia;
using PelsaRex.ViewModel;

namespace PelsaRex.UI.Windows
{
    public partial class ViewerPlaylist : BaseCustomDialog, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Source address handed to the playlist downloader on each load; set only in the
        /// constructor.
        /// </summary>
        private readonly string _playlistUrl = string.Empty;
        private string _playlistName = string.Empty;
        private int _totalVideos = 0;
        private int _indexPlaying = 0;
        /// <summary>
        /// Created on the first load when no list was passed in, then reused; the scroll handler
        /// loads more only while it is set, so a list passed to the constructor never grows.
        /// </summary>
        private IPlaylistDownloader downloader = null;
        private readonly ScrollViewer listScroller = null;
        /// <summary>
        /// One worker for the first load (argument false) and for later scroll loads (argument
        /// true); IsBusy keeps a second run from starting while one is active.
        /// </summary>
        private readonly BackgroundWorker playlistLoader = new BackgroundWorker();

        /// <summary>
        /// Changed only in the loader's completion handler, so additions happen on the UI thread
        /// the list is bound on.
        /// </summary>
        private ObservableCollection<MovieInfo> videos = new ObservableCollection<MovieInfo>();

        /// <summary>
        /// Set when playback ends on the last loaded item, so a later scroll load continues with
        /// its first new video; each resolver launch clears it.
        /// </summary>
        private bool autoPlayEnded = false;
        /// <summary>
        /// List given to the constructor; when set, every load returns it instead of asking a
        /// downloader.
        /// </summary>
        private readonly List<MovieInfo> parsed_movies = null;

        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Releases only the playlist loader worker.
        /// </summary>
        public void Dispose()
        {
            if (this.playlistLoader != null)
                this.playlistLoader.Dispose();
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public ObservableCollection<MovieInfo> Videos
        {
            get { return videos; }
            // The completion handler assigns the same collection back just to raise this notice.
            set { videos = value; NotifyPropertyChanged("Videos"); }
        }

        public string PlaylistName
        {
            get { return _playlistName; }
            set { _playlistName = value; NotifyPropertyChanged("PlaylistName"); }
        }

        public int IndexPlaying
        {
            get { return _indexPlaying; }
            // Both IndexPlaying and TotalVideos raise the notice for Status, the text built from
            // them, not for their own names.
            set { _indexPlaying = value; NotifyPropertyChanged("Status"); }
        }

        public int TotalVideos
        {
            get { return _totalVideos; }
            set { _totalVideos = value; NotifyPropertyChanged("Status"); }
        }

        public string Status
        {
            // One-based position over known total, e.g. playing the third of 20 gives "(3/20)".
            get { return "(" + IndexPlaying.ToString() + "/" + TotalVideos.ToString() + ")"; }
        }

        public ViewerPlaylist(string playlistUrl, string playlistName, int numVideos = 0, List<MovieInfo> videos = null)
        {
            this.InitializeComponent();

            // The view model carries the cancel command; the XAML bindings use the window itself
            // through DataContext.
            ViewModel = new ViewerViewModel();

            DataContext = this;
            this._playlistUrl = playlistUrl;
            this.PlaylistName = playlistName;
            Title = this.PlaylistName;

            // Zero or less keeps the total at 0 until a load raises it to the item count.
            if (numVideos > 0)
                TotalVideos = numVideos;

            // Looked up in the constructor before the window is shown; GetDescendantByType applies
            // templates on the way down so the list's inner ScrollViewer already exists.
            listScroller = GetDescendantByType(lstVideos, typeof(ScrollViewer)) as ScrollViewer;

            if (listScroller != null)
            {
                listScroller.ScrollChanged += delegate
                {
                    // At the bottom the offset equals ScrollableHeight; a list shorter than its
                    // view has both at 0, so any scroll change there also loads.
                    if (listScroller.VerticalOffset == listScroller.ScrollableHeight)
                    {
                        if (downloader != null)
                        {
                            if (!playlistLoader.IsBusy)
                            {
                                // True marks the load as internal, so an empty result ends the
                                // count instead of showing an error.
                                playlistLoader.RunWorkerAsync(true);
                            }
                        }
                    }
                };
            }

            // This is the constructor parameter named videos, not the field of the same name.
            parsed_movies = videos;
        }

        /// <summary>
        /// Reads the whole loading GIF resource into memory and returns it as Base64 for a data
        /// URI, so the browser page needs no separate file.
        /// </summary>
        private string GetBase64LoadingImage()
        {
            Uri uri = new Uri("pack://application:,,,/TelmeLin;component/images/gui/loading.gif");
            string base64Str = string.Empty;

            System.Windows.Resources.StreamResourceInfo streamInfo = Application.GetResourceStream(uri);

            using (System.IO.BinaryReader br = new System.IO.BinaryReader(streamInfo.Stream))
            {
                byte[] bytes = br.ReadBytes((int)streamInfo.Stream.Length);
                base64Str = Convert.ToBase64String(bytes);
            }

            return base64Str;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The spinner goes up before the worker starts, so the browser is not blank during the
            // first fetch.
            NotifyBrowserLoading();

            this.playlistLoader.WorkerSupportsCancellation = true;
            this.playlistLoader.WorkerReportsProgress = true;
            this.playlistLoader.DoWork += Bw_DoWork;
            this.playlistLoader.RunWorkerCompleted += Bw_RunWorkerCompleted;
            // False marks the first load: an empty result shows a message and a non-empty one
            // selects the first video.
            this.playlistLoader.RunWorkerAsync(false);
        }

        private void Bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A failed load has no Result; only a failed first load, with nothing listed, says so.
            if (e.Error != null)
            {
                if (videos.Count == 0)
                    NotifyBrowser("We could not retrieve playlist's videos. It might be empty.");
                return;
            }

            object[] objs = e.Result as object[];
            // A missing playlist handler yields a null list, which is treated as empty.
            List<MovieInfo> movies = (objs[0] == null) ? new List<MovieInfo>() : objs[0] as List<MovieInfo>;
            bool loadIsInternal = (bool)objs[1];

            if (!loadIsInternal)
                if (movies.Count == 0)
                {
                    NotifyBrowser("We could not retrieve playlist's videos. It might be empty.");
                    return;
                }

            foreach (MovieInfo movie in movies)
                videos.Add(movie);

            Videos = videos;

            if(loadIsInternal)
                if (movies.Count == 0)
                    TotalVideos = videos.Count;

            // Keeps the total at least the loaded count, e.g. 0 known and 20 loaded gives 20.
            if (videos.Count > TotalVideos)
                TotalVideos = videos.Count;

            if (!loadIsInternal)
                if (videos.Count > 0)
                {
                    IndexPlaying = 1;
                    // Selecting raises SelectionChanged, which starts resolving and playing this
                    // video.
                    lstVideos.SelectedItem = Videos[0];
                }

            if (loadIsInternal)
                if (this.autoPlayEnded && movies.Count > 0)
                {
                    IndexPlaying++;
                    lstVideos.SelectedItem = movies[0];
                }
        }

        private void Bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread; the list goes back through e.Result together with the load
            // flag from e.Argument.
            if (downloader == null)
                if (this.parsed_movies == null)
                {
                    PlaylistDownloadHandler playlistHandler = VideoDownloadExtension.GetPlaylistDownloader(this._playlistUrl);

                    if (playlistHandler == null)
                    {
                        e.Result = new object[] { null, e.Argument };
                        return;
                    }

                    downloader = (IPlaylistDownloader)Activator.CreateInstance(playlistHandler.Type);

                }

            // With a downloader, each load calls GetPlaylistVideos with the same address and true;
            // the completion handler appends whatever comes back.
            List<MovieInfo> movies = this.parsed_movies ?? downloader.GetPlaylistVideos(this._playlistUrl, true).ToList();

            e.Result = new object[] { movies, e.Argument };
        }

        private void NotifyBrowserLoading()
        {
            string base64Str = GetBase64LoadingImage();

            // Negative margins of half the 60-pixel size center the image on the black page.
            string html = "<html style='height:100%;width:100%;margin:0;padding:0;border:0'><head></head><body style='background-color:black;height:100%;width:100%;margin:0;padding:0;border:0'><img style='width:60px;height:60px;position:absolute;top:50%;left:50%;margin-left:-30px;margin-top:-30px;' src = 'data:image/gif;base64," + base64Str + "' alt = '' /></body></html>";

            browser.DocumentText = html;
        }

        private void LaunchVideoResolver(MovieInfo video)
        {
            NotifyBrowserLoading();

            // A new video is starting, so a pending continue-after-end no longer applies.
            this.autoPlayEnded = false;

            // Each launch gets its own worker, separate from the loader and its IsBusy check.
            BackgroundWorker bwResolver = new BackgroundWorker
            {
                WorkerSupportsCancellation = true,
                WorkerReportsProgress = true
            };
            bwResolver.DoWork += BwResolver_DoWork;
            bwResolver.RunWorkerCompleted += BwResolver_RunWorkerCompleted;
            bwResolver.RunWorkerAsync(video);

            lstVideos.ScrollIntoView(video);
            lstVideos.SelectedItem = video;
        }

        private void BwResolver_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Null when no handler matched the link or no mirrors came back; a resolver error
            // shows the same message, as reading Result would throw it again.
            if (e.Error != null || e.Result == null)
            {
                NotifyBrowser("Video information could not be obtained. Try another video.");
            }
            else
            {
                ResourceLocation[] resolved = (e.Result as object[])[0] as ResourceLocation[];
                VD.Core.Models.MovieInfo movie = (e.Result as object[])[1] as MovieInfo;
                string urlResolved = movie.LinkUrl;
                LaunchResolved(resolved, urlResolved);

                int idx = 1, propIdx = 0;

                // Clears IsPlaying on every item and records the one-based position of the last
                // item with a matching LinkUrl, e.g. a match at the third item gives 3; with no
                // match idx stays 1.
                foreach (VD.Core.Models.MovieInfo video in Videos)
                {
                    propIdx++;
                    video.IsPlaying = false;

                    if (video.LinkUrl == movie.LinkUrl)
                        idx = propIdx;
                }

                movie.IsPlaying = true;
                IndexPlaying = idx;
            }
        }

        private void BwResolver_DoWork(object sender, DoWorkEventArgs e)
        {
            TalviNiaAPI api = new TalviNiaAPI();

            VD.Core.Models.MovieInfo movie = e.Argument as MovieInfo;
            VideoDownloadHandler handler = VideoDownloadExtension.GetHandlerByURL(movie.LinkUrl);

            // Leaving Result unset here gives the completion handler a null Result.
            if (handler == null)
                return;

            VD.Core.Video.Resolvers.BaseResolver currentResolver = (VD.Core.Video.Resolvers.BaseResolver)Activator.CreateInstance(handler.Type);
            // The resolver type comes from the handler chosen by link; both flags are passed as
            // false.
            InitialResourceInfo initialResource = currentResolver.GetInitialResourceInfo(new ResourceLocation(movie.LinkUrl),  false, false);

            if (initialResource == null || initialResource.Mirrors == null)
            {
                e.Result = null;
                return;
            }

            // Mirrors are paired with the movie so the completion handler knows which item they
            // belong to.
            e.Result = new object[] { initialResource.Mirrors.ToArray(), movie };
        }

        private string Base64Encode(string plainText)
        {
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        private void NotifyBrowser(string message)
        {
            // Guarded because Cancel disposes the browser while workers may still complete.
            if (browser.IsDisposed)
                return;

            // The message goes into the markup as given, white on black in a 500 by 100 box
            // centered by negative margins.
            string html = "<html style='height:100%;width:100%;margin:0;padding:0;border:0'><head></head><body style='background-color:#000; height:100%;width:100%;margin:0;padding:0;border:0'><div style='font-size:16px; font-family: Arial;width:500px;height:100px;position:absolute;top:50%;left:50%;margin-left:-250px;margin-top:-50px;text-align:center'><font color='white'>" + message + "</font></div></body></html>";

            browser.DocumentText = html;
        }

        private void LaunchResolved(ResourceLocation[] _mirrors, string sourceUrl)
        {
            string html = string.Empty;
            string embedPlayer = "https://player.example/tabs/search/player/playlist.php?url={0}&mime={1}&thumb={2}";
            string dest = string.Empty;

            // With no mirrors nothing changes, and the loading image from LaunchVideoResolver
            // stays up.
            if (_mirrors != null && _mirrors.Length != 0)
            {
                ResourceLocation movie_audio = _mirrors.FirstOrDefault(m => m.AudioOnly);
                ResourceLocation movie_video = _mirrors.FirstOrDefault(m => m.VideoOnly);

                // When separate audio-only and video-only streams both exist, only streams
                // carrying both are kept.
                if (movie_audio != null && movie_video != null)
                    _mirrors = _mirrors.Where(m => !m.AudioOnly && !m.VideoOnly).ToArray();

                // For source links containing this host only MP4 streams are kept.
                if (sourceUrl.Contains("youtube.com/"))
                    _mirrors = _mirrors.Where(m => m.StreamType == VideoStreamTypes.MP4).ToArray();

                // The filters above can leave no mirror to play.
                if (_mirrors.Length == 0)
                    return;

                // Only the first mirror decides whether this is a live stream; a live stream goes
                // to a separate player page given the source address, not a stream URL.
                bool live_stream = _mirrors[0].URL.Contains("manifest.googlevideo.com");

                if (live_stream)
                {
                    string live_player = "https://player.example/tabs/search/player/livestream.php?url=" + System.Net.WebUtility.UrlEncode(sourceUrl);

                    try
                    {
                        browser.Navigate(live_player);
                    }
                    catch { }

                    return;
                }

                ResourceLocation resource = _mirrors[0];

                if (sourceUrl.Contains("dailymotion.com/"))
                {
                    // For this host a low-quality mirror is preferred, otherwise the last one in
                    // the array.
                    resource = _mirrors.FirstOrDefault(m => m.VideoStreamQuality == (int)VideoQuality.Low);

                    if (resource == null)
                        resource = _mirrors[_mirrors.Length - 1];
                }

                string thumb = string.Empty;

                if (string.IsNullOrEmpty(resource.ThumbnailUrl) == false)
                    thumb = Base64Encode(resource.ThumbnailUrl);

                // Default when none of the checks below applies, including stream types the switch
                // does not list.
                string mime = "video/mp4";

                if (resource is RTMPResourceLocation)
                    mime = "rtmp/mp4";

                else if (resource is F4MResourceLocation)
                    mime = "application/x-mpegURL";

                else
                    switch (resource.StreamType)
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
                            mime = resource.AudioOnly ? "audio/mpeg" : "video/m4v";
                            break;
                        case VideoStreamTypes.MP3:
                            mime = "audio/mpeg";
                            break;
                    }

                string resourceUrl = resource.URL;

                // RTMP and F4M locations skip the link check; any other location that fails it
                // gets a notice page in place of the player.
                if (resource is RTMPResourceLocation == false && resource is F4MResourceLocation == false)
                {
                    if (VD.Core.Video.Resolvers.BaseResolver.IsDownloadLinkValid(resource.URL) == false)
                    {
                        html = "<html style='height:100%;width:100%;margin:0;padding:0;border:0'><head></head><body style='height:100%;width:100%;margin:0;padding:0;border:0'><div style='width:350px;height:100px;font-family:Arial;position:absolute;top:50%;left:50%;margin-left:-189px;margin-top:-50px;' >We are sorry but this video is not available in your region. Please try another video!</div></body></html>";

                        if (browser.IsDisposed == false)
                            browser.DocumentText = html;

                        return;
                    }
                }

                // The stream URL is URL-encoded, while mime and thumbnail go in as Base64.
                string urlEnc = System.Net.WebUtility.UrlEncode(resourceUrl);
                string mimeEnc = Base64Encode(mime);
                dest = string.Format(embedPlayer, urlEnc, mimeEnc, thumb);

                // A Base64 site name is appended for two hosts, matched by substring of the source
                // address.
                if (sourceUrl.Contains("dailymotion.com/"))
                    dest = dest + "&sitename=" + Base64Encode("dailymotion");

                if (sourceUrl.Contains("cf-media.sndcdn.com/"))
                    dest = dest + "&sitename=" + Base64Encode("soundcloud");

                try
                {
                    browser.Navigate(dest);
                }
                catch { }
            }
        }

        private void LstVideos_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            MovieInfo video = lstVideos.SelectedItem as MovieInfo;
            LaunchVideoResolver(video);
        }

        /// <summary>
        /// IndexPlaying is 1-based, so videos[IndexPlaying] is the next item: playing 3 selects
        /// videos[3], the fourth. On the last loaded video nothing happens, even when the total
        /// known is larger.
        /// </summary>
        private void OnNextVideo(object sender, EventArgs e)
        {
            if (IndexPlaying < videos.Count)
                lstVideos.SelectedItem = videos[IndexPlaying];
        }

        private void OnPreviousVideo(object sender, EventArgs e)
        {
            // The current item sits at IndexPlaying - 1, so playing 3 selects videos[1], the
            // second; at the first item nothing happens.
            if (IndexPlaying > 1)
                lstVideos.SelectedItem = videos[IndexPlaying - 2];
        }

        private void Browser_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            if (browser.IsDisposed)
                return;

            // Only the player page has this element; message and loading pages stop here.
            System.Windows.Forms.HtmlElement playerUI = browser.Document.GetElementById("preview-player");

            if (playerUI == null)
                return;

            System.Windows.Forms.HtmlElement nextBut = browser.Document.GetElementById("next");

            if (nextBut != null)
                nextBut.AttachEventHandler("onclick", OnNextVideo);

            System.Windows.Forms.HtmlElement prevBut = browser.Document.GetElementById("previous");

            if (prevBut != null)
                prevBut.AttachEventHandler("onclick", OnPreviousVideo);

            System.Windows.Forms.HtmlElement script = browser.Document.CreateElement("script");
            IHTMLScriptElement scriptFunction = (IHTMLScriptElement)script.DomElement;
            // Relies on a page global named player; the timer below calls this to learn whether
            // playback ended.
            scriptFunction.text = "function getVideoStatus() { return player.ended(); }";
            browser.Document.GetElementsByTagName("head")[0].AppendChild(script);

            System.Windows.Threading.DispatcherTimer timer1 = new System.Windows.Threading.DispatcherTimer();
            // Polls once a second. On end it selects the next video, or at the last loaded one sets
            // autoPlayEnded so a later page load can continue. It stops after the first end.
            timer1.Interval = TimeSpan.FromSeconds(1);
            timer1.Tick += delegate (object s, EventArgs args)
            {
                if (browser.IsDisposed)
                    return;

                // A null result is ignored and the poll tries again on the next tick.
                object scriptCheck = browser.Document.InvokeScript("getVideoStatus");

                if (scriptCheck != null)
                    if ((bool)scriptCheck == true)
                    {
                        if (this.IndexPlaying < this.videos.Count)
                            lstVideos.SelectedItem = videos[IndexPlaying];
                        else
                            this.autoPlayEnded = true;

                        (s as System.Windows.Threading.DispatcherTimer).Stop();
                    }
            };
            timer1.Start();
        }

        Visual GetDescendantByType(Visual element, Type type)
        {
            if (element == null)
                return null;

            // Matches the exact runtime type only, not subclasses.
            if (element.GetType() == type)
                return element;

            Visual foundElement = null;

            // Applying the template builds the visual children that a control not yet shown would
            // otherwise lack.
            if (element is FrameworkElement) (element as FrameworkElement).ApplyTemplate();

            // Depth-first in child order; the first match found is returned.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
                foundElement = GetDescendantByType(visual, type);
                if (foundElement != null)
                    break;
            }
            return foundElement;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any disposal error is swallowed, and finally still runs the view model's cancel
                // command.
                browser.Dispose();
            }
            catch { }
            finally
            {
                (ViewModel as ViewerViewModel).ExecuteCancelCommand();
            }
        }
    }
}
