/*
 * Plays a single online video inside a dialog and drives its custom control bar. The constructor
 * resolves the page URL on a background task in InitVideo, which picks a stream mirror, sets it as
 * the source of mediaPlayer and hooks the player events. When the media opens,
 * MediaPlayer_MediaOpened sizes the window, starts the position timer and, if the chosen mirror
 * has its audio in a separate stream, plays that stream in mediaPlayerAudio. Every play, pause,
 * seek, mute and stop is then mirrored on both players. A one-second activity timer and the mouse
 * handlers fade the controls out after about three seconds with no mouse movement.
 */
using MahApps.Metro.Controls;
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Policy;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Unosquare.FFME;
using Unosquare.FFME.Common;
using VD.Core.Common;
using VD.Core.Enums;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Video;
using VD.Core.Video.Resolvers;
using PelsaRex.ViewModel;
using PelsaRex.Wrapper;

namespace PelsaRex.UI.Windows
{
    /// <summary>
    /// Interaction logic for VideoPlayer.xaml
    /// </summary>
    public partial class VideoPlayer : BaseCustomDialog
    {

        /// <summary>
        /// URL of a separate audio stream taken from the chosen mirror's related resource; null or
        /// empty means the video stream is played alone.
        /// </summary>
        private string audioPath = string.Empty;
        private InitialResourceInfo resourceInfo;
        /// <summary>
        /// Set while the slider thumb is dragged so the position timer does not move the thumb
        /// under the user.
        /// </summary>
        private bool sliderThumbDragging;
        private bool videoWasPlaying;
        private PclTimer loopTimer;
        private PclTimer activityTimer;
        /// <summary>
        /// True when mediaPlayer carries the sound itself or no separate audio URL exists; false
        /// means mediaPlayerAudio plays alongside and has to be kept in step with every player
        /// action.
        /// </summary>
        private bool videoHasAudio = false;
        /// <summary>
        /// Set only around the timer's own slider update, so videoPosition_ValueChanged can tell
        /// that change from a user seek and does not seek back.
        /// </summary>
        private bool fromTimer;

        // Control bar activtiy checker
        private DateTime lastMouseMove = DateTime.MinValue;

        // Keeping Media args in variable to access data anywhere needed
        private MediaOpenedEventArgs mediaArgs = null;

        public VideoPlayer(string url)
        {
            // Resolving the URL runs on a pool thread so the dialog can show before the network
            // work finishes; any UI change made from there goes through the Dispatcher.
            InitializeComponent();
            ViewModel = new ViewerViewModel();
            (DataContext as ViewerViewModel).CanBeClosed = true;

            //Initialize video
            Task.Run(() => { this.InitVideo(url); });

            // Start activity timer
            activityTimer = new PclTimer(
                TimeSpan.FromSeconds(1),
                () =>
                {
                    // Ticks once per second, so the controls hide between three and four seconds
                    // after the last mouse move.
                    CheckActivity();
                }, false);

            this.activityTimer.Start();

            // Bind mouse events
            this.MouseEnter += this.VideoPlayer_MouseEnter;
            this.MouseLeave += this.VideoPlayer_MouseLeave;
            this.MouseMove += this.VideoPlayer_MouseMove;
        }

        /// <summary>
        /// The first tick only stamps the current time, because lastMouseMove starts at
        /// DateTime.MinValue and would otherwise hide the controls at once. Later ticks hide them
        /// once more than 3000 ms have passed since the last move.
        /// </summary>
        private void CheckActivity()
        {
            if (this.lastMouseMove.Equals(DateTime.MinValue))
            {
                this.lastMouseMove = DateTime.Now;
            }
            else
            {
                double actvitity = (DateTime.Now - this.lastMouseMove).TotalMilliseconds;
                if (actvitity > 3000) this.ToggleControls(false);
            }
        }

        /// <summary>
        /// Each move resets the idle clock. The opacity is truncated to int, so the early return
        /// happens only when the controls are fully shown; at 0.4, say, it becomes 0 and
        /// ToggleControls is called, which ignores the request while a fade is running.
        /// </summary>
        private void VideoPlayer_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.lastMouseMove = DateTime.Now;

            // Do not call toggle when it is on
            if ((int)playerControls.Opacity == 1) return;

            this.ToggleControls(true);
        }
        /// <summary>
        /// Stopping the activity timer when the mouse leaves means it cannot fire again until
        /// MouseEnter restarts it.
        /// </summary>
        private void VideoPlayer_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Stop activtiy check when player's mouse left
            if (this.activityTimer.IsRunning)
                this.activityTimer.Stop();

            ToggleControls(false);
        }
        /// <summary>
        /// The idle clock is reset before the timer restarts, so the first tick cannot see an old
        /// timestamp and hide the controls right after they appear.
        /// </summary>
        private void VideoPlayer_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.lastMouseMove = DateTime.Now;

            // Start activty check when mouse entered to player
            if (!this.activityTimer.IsRunning)
                this.activityTimer.Start();

            ToggleControls(true);
        }
        /// <summary>
        /// Called from the background initialisation and from player failures, so the status text
        /// is set through Dispatcher.Invoke. It hides the loading image and shows the localised
        /// failure message in its place.
        /// </summary>
        private void OnError()
        {
            Dispatcher.Invoke(() =>
           {
               imgLoading.Visibility = Visibility.Collapsed;
               lblStatus.Text = "UnableToObtainInitialInfo".GetString();
               lblStatus.Margin = new Thickness(0);
           });
        }

        /// <summary>
        /// Runs off the UI thread. An empty URL, a URL with no matching handler, a null result, a
        /// missing mapped URL or any exception all end in OnError, and then no player source is
        /// set.
        /// </summary>
        private void InitVideo(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                this.OnError(); return;
            }

            ResourceLocation currentRes = new ResourceLocation(url);
            VideoDownloadHandler handler = url.GetHandlerByURL();
            if (handler == null)
            {
                this.OnError(); return;
            }

            Type t = handler.Type;
            // The handler's Type is created by reflection and cast, so it must be a BaseResolver
            // with a parameterless constructor.
            BaseResolver instance = (BaseResolver)Activator.CreateInstance(t);
            try
            {
                this.resourceInfo = instance.GetInitialResourceInfo(currentRes, false, true);

                // Failed requests include MappedUrl == null
                if (this.resourceInfo == null || this.resourceInfo.MappedUrl == null)
                {
                    this.OnError(); return;
                }
                // When the mapped URL points to dailymotion, the mapped URL is resolved again with
                // its own handler. The local url is replaced so that the dailymotion branch below
                // is the one that picks the mirror.
                if(this.resourceInfo.MappedUrl.URL.ToLower().Contains("dailymotion")){
                    url = this.resourceInfo.MappedUrl.URL;
                    currentRes = new ResourceLocation(this.resourceInfo.MappedUrl.URL);
                    VideoDownloadHandler handler2 = this.resourceInfo.MappedUrl.URL.GetHandlerByURL();
                    Type t2 = handler2.Type;
                    BaseResolver instance2 = (BaseResolver)Activator.CreateInstance(t2);
                    this.resourceInfo = instance2.GetInitialResourceInfo(currentRes, false, true);

                }

                // after loading player
                ResourceLocation res = null;

                // A YouTube video without a combined mirror takes the last branch, which finds none
                // either, so the mapped URL is played.
                if (url.Contains("youtube") && this.resourceInfo.Mirrors.Any(m => m.StreamType == VideoStreamTypes.DashVideoAudioCombined))
                {
                    // Takes the highest-quality combined mirror. The regex reads the value of the
                    // n query parameter (group 2), and an empty value means the mirror URL is used
                    // as it is.
                    res = this.resourceInfo.Mirrors.Where(m =>m.StreamType == VideoStreamTypes.DashVideoAudioCombined).OrderByDescending(m => m.VideoStreamQuality).FirstOrDefault();
                    string NValueInUrl = Regex.Match(res.URL,"(&|\\?)n=([^&]*)", RegexOptions.Singleline).Groups[2].Value;
                    int itag = res.Itag;
                    int? itag2 = res.RelatedResource?.Itag;
                    // Double quotes inside the source URL are escaped as %22 so that the quoted
                    // value stays one command-line argument.
                    string sourceUrl = "\"" + res.sourceUrl?.Replace("\"", "%22") + "\"";

                    if (NValueInUrl.NotNullOrEmpty())
                    {
                        YtdlpWrapperRaw link1 = new YtdlpWrapperRaw();
                        // Runs the wrapper synchronously with the mirror's format id and the
                        // source URL, then replaces the mirror URL with whatever the tool wrote to
                        // its output.
                        link1.ExecuteSync($"-U -g -f {itag} {sourceUrl}");
                        res.URL = link1.Output.ToString();
                    }
                    if (res.RelatedResource != null)
                    {
                        // The related resource is the separate audio stream, and it goes through
                        // the same n-value check, using its own format id.
                        string NValueOfRelated = Regex.Match(res.RelatedResource?.URL, "(&|\\?)n=([^&]*)", RegexOptions.Singleline).Groups[2].Value;
                        if (NValueOfRelated.NotNullOrEmpty())
                        {
                            YtdlpWrapperRaw link2 = new YtdlpWrapperRaw();
                            link2.ExecuteSync($"-U -g -f {itag2} {sourceUrl}");
                            // If the first call reports ERROR on its error output, the call is
                            // retried with "-4" added to the format id and without -U, and that
                            // second output is used.
                            if (link2.Error.ToString().Contains("ERROR"))
                            {
                                link2.ExecuteSync($"-g -f {itag2}-4 {sourceUrl}");
                                res.RelatedResource.URL = link2.Output.ToString();
                            }
                            else
                            {
                                res.RelatedResource.URL = link2.Output.ToString();
                            }
                        }
                    }
                   

                }
                else if (url.Contains("vimeo"))
                {
                    // For vimeo, only mirrors that carry both video and audio are used, and the
                    // highest quality wins.
                    res = this.resourceInfo.Mirrors.Where(m => !m.VideoOnly && !m.AudioOnly).OrderByDescending(m => m.VideoStreamQuality).FirstOrDefault();
                }
                else if (url.ToLower().Contains("dailymotion"))
                {
                    // For dailymotion, the highest-quality plain Http mirror is used.
                    res = this.resourceInfo.Mirrors.Where(m => m.StreamType == VideoStreamTypes.Http).OrderByDescending(m => m.VideoStreamQuality).FirstOrDefault();
                }
                else {
                    res = this.resourceInfo.Mirrors.Where(m => m.StreamType == VideoStreamTypes.DashVideoAudioCombined).OrderByDescending(m => m.VideoStreamQuality).FirstOrDefault();
                }

                // Null when no mirror was chosen or the mirror has no related audio;
                // MediaPlayer_MediaOpened treats that as "no separate audio".
                this.audioPath = res?.RelatedResource?.URL;

                // When no mirror matched, the mapped URL is played as a fallback.
                string url_to_play = res == null ? this.resourceInfo.MappedUrl.ToString() : res.URL;

                // Should not be relative
                Uri uri = new Uri(url_to_play, UriKind.RelativeOrAbsolute);
                // Dispatch setter
                this.Dispatcher.Invoke(() =>
                {
                    // The source is set on the UI thread because the player control belongs to it.
                    this.mediaPlayer.Source = uri;
                });

               
                // On Older PCs working it may not work when ProplayerAuto is used.
                // So default is legacy out which affects sync
                mediaPlayer.RendererOptions.UseLegacyAudioOut = true;

                // Video events
                this.mediaPlayer.MediaOpened += this.MediaPlayer_MediaOpened;
                // Failure, like a failed resolve, ends in the error message.
                this.mediaPlayer.MediaFailed += this.MediaPlayer_MediaFailed;
                this.mediaPlayer.BufferingStarted += this.MediaPlayer_BufferingStarted;
                this.mediaPlayer.BufferingEnded += this.MediaPlayer_BufferingEnded;

            }
            catch
            {
                this.OnError();
            }
        }

        private void MediaPlayer_BufferingStarted(object sender, EventArgs e)
        {
           
        }

        /// <summary>
        /// After buffering, a separate audio stream is moved to the video position, so any drift
        /// during the stall is removed.
        /// </summary>
        private void MediaPlayer_BufferingEnded(object sender, EventArgs e)
        {
            if (!this.videoHasAudio)
            {
                this.mediaPlayerAudio.Position = this.mediaPlayer.Position;
            }
        }

        private void MediaPlayer_MediaFailed(object sender, MediaFailedEventArgs e)
        {
            this.OnError();
        }

        /// <summary>
        /// The media args are stored first because SizeWindowToVideo reads them.
        /// </summary>
        private void MediaPlayer_MediaOpened(object sender, MediaOpenedEventArgs e)
        {
           
            // Get media info
            this.mediaArgs = e;
            
            // Sets videoHasAudio. For example, a video stream without sound plus an audio URL
            // gives false and turns on the second player; a stream with sound gives true even when
            // an audio URL exists.
            this.SizeWindowToVideo();

            // Determine has audio
            this.videoHasAudio = this.mediaPlayer.HasAudio || string.IsNullOrEmpty(this.audioPath);

            //Disptach events
            this.Dispatcher.Invoke(() =>
             {
                 // The title and total duration come from the resolver. The slider maximum comes
                 // from the opened media, so the two can differ.
                 if (this.resourceInfo != null)
                 {
                     this.lblTitle.Text = this.resourceInfo.Title;
                     this.lblVideoPosition.Text = "00:00 / " + this.resourceInfo.DurationInSeconds.GetDuration();
                 }

                 this.videoPosition.Maximum = this.mediaPlayer.MediaInfo.Duration.TotalSeconds;
                 // Despite the handler's name, the position timer ticks every 10 ms, so the slider
                 // follows playback closely.
                 this.loopTimer = new PclTimer(TimeSpan.FromMilliseconds(10), () =>
                 {
                     OnEverySecondOfPlay();
                 }, false);
                 this.loopTimer.Start();

                 // Playback controls stay disabled until this point, so no handler can act on a
                 // player with no media.
                 this.imgLoading.Visibility = Visibility.Collapsed;
                 this.lblStatus.Visibility = Visibility.Collapsed;
                 this.mediaPlayer.Visibility = Visibility.Visible;

                 this.videoPosition.IsEnabled = true;
                 this.btnPlayPause.IsEnabled = true;
                 this.btnStop.IsEnabled = true;
                 this.btnVolume.IsEnabled = true;

                 // With separate audio, video playback waits for the audio stream to open. Both
                 // players are started together there and the audio is moved to the video
                 // position.
                 if (!this.videoHasAudio)
                 {
                     // Cannot access internal mediaPlayer from another thread
                     var aud = new Uri(this.audioPath, UriKind.RelativeOrAbsolute);
                     this.Dispatcher.Invoke(() =>
                     {
                         this.mediaPlayerAudio.Source = aud;
                     });
                     // Audio failures are ignored, so the video opens but neither player is
                     // started by the audio handler.
                     this.mediaPlayerAudio.MediaFailed += (o, args) =>
                     {
                        
                     };

                     this.mediaPlayerAudio.MediaOpened += (o, args) =>
                     {
                         this.Dispatcher.Invoke(() =>
                         {
                             this.mediaPlayer.Play();
                             this.mediaPlayerAudio.Play();
                         });
                         this.mediaPlayerAudio.Position = this.mediaPlayer.Position;
                     };

                 }
                 else
                 {
                     // With sound in the video stream, only the main player is started.
                     this.Dispatcher.Invoke(() =>
                     {
                         this.mediaPlayer.Play();
                     });
                 }

                 // The play/pause handler reads MediaState at this moment, toggles from it and
                 // sets the button icon to match.
                 this.ButtonPlayPause_Click(this, new RoutedEventArgs());

             });           
        }

        /// <summary>
        /// Does nothing until media has opened and the resource info is known. It is also called
        /// from ToggleControls, which refreshes the bottom grid background.
        /// </summary>
        private void SizeWindowToVideo()
        {
            if (this.mediaArgs== null) return;

            if (this.mediaArgs.Info.Streams != null &&  resourceInfo != null)
            {

                // Looks for the first video stream in the opened media. When none is found, the
                // pair's Value is null, so the audio placeholder image is shown and the size is
                // left as it is.
                var streamInfo = this.mediaArgs.Info.Streams.FirstOrDefault(pair => pair.Value.CodecType == FFmpeg.AutoGen.AVMediaType.AVMEDIA_TYPE_VIDEO);
                if (streamInfo.Equals(null) || streamInfo.Value == null)
                {
                    imgAudio.Visibility = Visibility.Visible;
                    return;
                }
                var mediaInfo = streamInfo.Value;

                int width = mediaInfo.PixelWidth;
                int height = mediaInfo.PixelHeight;
       
                // Keep sizes same
                double min_width = Application.Current.MainWindow.MinWidth - 100;
                double min_height = Application.Current.MainWindow.MinHeight - 100;

                double max_width = Application.Current.MainWindow.ActualWidth - 150;
                double max_height = Application.Current.MainWindow.ActualHeight - 150;

                // Landscape and square videos are fitted by width. For example, with a maximum
                // width of 1050, a 1920x1080 video gives a ratio of 0.5625, so the width becomes
                // 1050 and the height (int)590.6 = 590. A width below the minimum is raised to the
                // minimum instead.
                if (width >= height)
                {
                    // Should be horizontal
                    if (width >= max_width || width < (int)min_width)
                    {
                        double ratio_of_video = (double)height / width;
                        width = width > (int)max_width ? (int)max_width : (int)min_width;
                        height = (int)(width * ratio_of_video);
                    }
                }
                else
                {
                    // Should be vertical
                    if (height >= max_height || height < min_height)
                    {
                        // Portrait videos are fitted by height and then checked by width. For
                        // example, with a maximum height of 750 and a minimum width of 700, a
                        // 1080x1920 video gives a height of 750 and a width of 421. Because 421 is
                        // below 700, the width becomes 700 and the height is recomputed as 750.
                        double ratio_of_video = (double)width / height;
                        height = height > (int)max_height ? (int)max_height : (int)min_height;
                        int computedWidth = (int)(height * ratio_of_video);
                        width = computedWidth;
                        if (computedWidth < min_width)
                        {
                            width = (int)min_width;
                            ratio_of_video = (double)height / width;
                            height = (int)(width * ratio_of_video);
                        }
                    }
                }

                this.Width = width;
                this.Height = height;

                // The opacity is read when this runs: the background is black if the controls are
                // hidden at that time and transparent otherwise.
                this.grdBottom.Background = playerControls.Opacity == 0 ? Brushes.Black : Brushes.Transparent;
            }
        }

        private void OnEverySecondOfPlay()
        {
            // Moves the slider only while the media is playing and the thumb is not being dragged.
            // Errors from reading the position are swallowed, so a bad tick only skips one update.
            if (this.sliderThumbDragging) return;

            // Update media position
            MediaPlaybackState ready = MediaPlaybackState.Play;
            if (this.mediaPlayer.MediaState != ready) return;

            try
            {
                fromTimer = true;
                this.videoPosition.Value = this.mediaPlayer.Position.TotalSeconds;
                fromTimer = false;
            }
            catch
            {

            }
        }

        /// <summary>
        /// The slider value is truncated to whole seconds, so 12.7 seeks to 12 s. With separate
        /// audio, the audio is seeked first and its resulting position is copied to the video, so
        /// both start from the same point.
        /// </summary>
        private void SetVideoPosition(uint second)
        {
            try
            {
                var time = TimeSpan.FromSeconds(second);

                if (!this.videoHasAudio)
                {
                    this.mediaPlayerAudio.Position = time;
                    this.mediaPlayer.Position = this.mediaPlayerAudio.Position;
                }
                else
                {
                    this.mediaPlayer.Position = time;
                }
            }
            catch { }
        }

        /// <summary>
        /// loopTimer may be null, because it is created only when media opens. Exceptions are
        /// swallowed, so base.OnClose still runs. The audio player is stopped and disposed only
        /// when it was in use.
        /// </summary>
        protected override void OnClose()
        {
            try
            {
                this.loopTimer?.Stop();
                this.activityTimer.Stop();
                this.mediaPlayer.Stop();
                this.mediaPlayer.Dispose();

                if (!this.videoHasAudio)
                {
                    this.mediaPlayerAudio.Stop();
                    this.mediaPlayerAudio.Dispose();
                }
            }
            catch { }

            base.OnClose();
        }

        private void ButtonPlayPause_Click(object sender, RoutedEventArgs e)
        {
            // The icon is chosen from the state before the toggle: pausing a playing video shows
            // play.png, and starting a stopped one shows pause.png.
            string imgName = this.mediaPlayer.MediaState == MediaPlaybackState.Play ? "play.png" : "pause.png";

            try
            {
                if (this.mediaPlayer.MediaState == MediaPlaybackState.Play)
                {
                    if (!this.videoHasAudio)
                    {
                        // Pause and play are applied to the audio player and the main player
                        // together, so the two streams stay in step.
                        this.mediaPlayerAudio.Pause();
                        this.mediaPlayer.Pause();
                    }
                    else
                    {
                        this.mediaPlayer.Pause();
                    }
                }
                else
                {
                    if (!this.videoHasAudio)
                    {
                        this.mediaPlayerAudio.Play();
                        this.mediaPlayer.Play();
                    }
                    else
                    {
                        this.mediaPlayer.Play();
                    }
                }

                this.playerPlayPause.Source = GetPlayerButtonImage(imgName);
            }
            catch { }
        }

        /// <summary>
        /// if show == true will make all player control opacity 1, if show == false it will set it to 0 with fadeout storyboard
        /// </summary>
        /// <param name="show"></param>
        private void ToggleControls(bool show)
        {
            // We don't need to act while running the animation
            if (btnCloseWindow.Opacity > 0 && btnCloseWindow.Opacity < 1 ||
               videoPosition.Opacity > 0 && videoPosition.Opacity < 1 ||
               playerControls.Opacity > 0 && playerControls.Opacity < 1)
            { }
            else if ((show && btnCloseWindow.Opacity == 0 && videoPosition.Opacity == 0 && playerControls.Opacity == 0) ||
                 (!show && btnCloseWindow.Opacity == 1 && videoPosition.Opacity == 1 && playerControls.Opacity == 1))
            {
                string revealType = show ? "FadeInEffect" : "FadeOutEffect";
                // The same storyboard resource is started once for each of the three targets, so
                // they fade together. FindResource throws if the key is missing.
                System.Windows.Media.Animation.Storyboard storyboard = (System.Windows.Media.Animation.Storyboard)this.FindResource(revealType);

                if (storyboard != null)
                {
                    storyboard.Begin(playerControls);
                    storyboard.Begin(videoPosition);
                    storyboard.Begin(btnCloseWindow);
                }
                this.SizeWindowToVideo();
            }
        }

        /// <summary>
        /// The icon is chosen from the mute state before it changes. Each player flips its own mute
        /// flag, so the two stay in step only if they started in the same state.
        /// </summary>
        private void ButtonVolume_Click(object sender, RoutedEventArgs e)
        {
            string imgName = this.mediaPlayer.IsMuted ? "sound_on.png" : "sound_off.png";
            try
            {
                this.mediaPlayer.IsMuted = !this.mediaPlayer.IsMuted;

                if (!this.videoHasAudio) this.mediaPlayerAudio.IsMuted = !this.mediaPlayerAudio.IsMuted;

                this.playerVolume.Source = GetPlayerButtonImage(imgName);
            }
            catch { }
        }

        /// <summary>
        /// Stopping resets the icon to play, because the next press of the play button starts
        /// playback.
        /// </summary>
        private void ButtonStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.mediaPlayer.Stop();

                if (!this.videoHasAudio) this.mediaPlayerAudio.Stop();

                this.playerPlayPause.Source = GetPlayerButtonImage("play.png");
            }
            catch { }
        }

        /// <summary>
        /// Builds a new BitmapImage from a pack URI under the application's gui/media image folder
        /// each time it is called.
        /// </summary>
        private ImageSource GetPlayerButtonImage(string imgName)
        {
            var oUri = "pack://application:,,,/TelmeLin;component/images/gui/media/" + imgName;
            var oImageSource = new BitmapImage();
            oImageSource.BeginInit();
            oImageSource.UriSource = new Uri(oUri);
            oImageSource.EndInit();

            return oImageSource;
        }

        /// <summary>
        /// User changes seek the players, while timer-driven changes only refresh the label. The
        /// label shows the current second against the resolver's total duration.
        /// </summary>
        private void videoPosition_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!fromTimer) SetVideoPosition((uint)this.videoPosition.Value);
            this.lblVideoPosition.Text = ((int)this.videoPosition.Value).GetDuration() + " / " + resourceInfo.DurationInSeconds.GetDuration();
        }

        /// <summary>
        /// The playing state is saved so the drag can end without resuming a video the user had
        /// paused. The position timer is stopped and both players are paused for the drag.
        /// </summary>
        private void videoPosition_DragStarted(object sender, DragStartedEventArgs e)
        {
            this.videoWasPlaying = this.mediaPlayer.MediaState == MediaPlaybackState.Play;
            this.loopTimer.Stop();

            if (!this.videoHasAudio)
            {
                this.mediaPlayerAudio.Pause();
                this.mediaPlayer.Pause();
            }
            else
            {
                this.mediaPlayer.Pause();
            }

            this.sliderThumbDragging = true;
        }

        /// <summary>
        /// Seeks to the dropped position, restarts the timer and resumes only if the video was
        /// playing. With separate audio, the video is set to the audio position again after both
        /// start.
        /// </summary>
        private void videoPosition_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            SetVideoPosition((uint)this.videoPosition.Value);
            this.sliderThumbDragging = false;
            this.loopTimer.Start();

            if (this.videoWasPlaying)
            {
                if (!this.videoHasAudio)
                {
                    this.mediaPlayer.Play();
                    this.mediaPlayerAudio.Play();
                    this.mediaPlayer.Position = this.mediaPlayerAudio.Position;
                }
                else
                {
                    this.mediaPlayer.Play();
                }
            }
        }

        /// <summary>
        /// Closing goes through the view model's cancel command.
        /// </summary>
        private void btnCloseWindow_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as ViewerViewModel).CancelDialogCommand.Execute(null);
        }
    }
}
