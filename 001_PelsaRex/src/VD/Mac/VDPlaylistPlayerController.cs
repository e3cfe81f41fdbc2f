using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using AVFoundation;
using AVKit;
using CoreGraphics;
using Foundation;
using VD.Core.Interfaces;
using VD.Core.Video;
using VD.Mac.CollectionViews.Playlists;
using TelmeLin;
using TelmeLin.Common;
using System.Threading.Tasks;

namespace VD.Mac
{
    /// <summary>
    /// View controller for a playlist
    /// </summary>
    [Register("VDPlaylistPlayerController")]
    public class VDPlaylistPlayerController : NSViewController
    {
        #region Fields

        private PlaylistVideoDataSource dataSource;
        private AVPlayer videoPlayer;
        private NSObject notificationHandle;
        private VDMainController MainController;
        private bool windowDisposed;
        private bool firstPageLoaded;
        private float lastScrollPosition;
        private IPlaylistDownloader downloader;

        #endregion

        #region Methods

        /// <summary>
        /// Disposes of the player when the window or popover is closed
        /// </summary>
        /// <param name="windowClosing">The window is closing and the viewcontroller will be reused</param>
        public void DisposePlayer(bool windowClosing = false)
        {
            // A closing window latches windowDisposed to true until SetData sets it back, so the
            // pending play callback in PlayUrl stays suppressed until then; a plain
            // dispose leaves the flag unchanged.
            windowDisposed |= windowClosing;

            if (videoPlayer == null) return;

            // Pause may throw on a player that is already torn down, but the finally block still
            // disposes it and nulls the field, so a second call returns early at the null check.
            try
            {
                videoPlayer.Pause();
            }
            catch { }
            finally
            {
                videoPlayer.Dispose();
                videoPlayer = null;
            }
        }

        /// <summary>
        /// Initiates playback
        /// </summary>
        /// <param name="url">URL of the media to play</param>
        private void PlayUrl(string url)
        {
            // The old player is torn down on the main thread, but asynchronously, so the asset
            // probe below can run before that disposal has happened.
            InvokeOnMainThread(() =>
            {
                //make sure all connections are closed & removed etc
                if (videoPlayer != null)
                    DisposePlayer();
            });

            //try to build uri from string
            ObjCRuntime.Class.ThrowOnInitFailure = false;
            // With ThrowOnInitFailure off, a malformed URL produces an NSUrl with a zero handle
            // instead of throwing, and the check below returns quietly; the flag is switched back
            // on at once so that other native constructors still throw.
            NSUrl uri = new NSUrl(url);
            ObjCRuntime.Class.ThrowOnInitFailure = true;
            if (uri == null || uri.Handle == IntPtr.Zero) return;

            Task.Run(() =>
            {
                //load asset
                AVAsset asset = AVAsset.FromUrl(uri);

                //check we can play this url - duration is 0 if not
                if ((int)((float)asset.Duration.Value / (float)asset.Duration.TimeScale) <= 0) return;

                // The asset probe may run off the main thread, so the player and the observer are only
                // created on the main thread, and only if the window is still open.
                InvokeOnMainThread(() =>
                {
                    //check the window wasn't closed in the meantime
                    if (windowDisposed) return;

                    //release any player created since the probe started
                    DisposePlayer();

                    //stop observing the previous item
                    if (notificationHandle != null)
                        NSNotificationCenter.DefaultCenter.RemoveObserver(notificationHandle);

                    //create player
                    videoPlayer = new AVPlayer(uri);
                    playerView.Player = videoPlayer;
                    videoPlayer.Play();

                    //start observing end of play event
                    notificationHandle = NSNotificationCenter.DefaultCenter.AddObserver(AVPlayerItem.DidPlayToEndTimeNotification, PlayEnded, videoPlayer.CurrentItem);
                });
            });
        }

        /// <summary>
        /// Post finished play tasks
        /// </summary>
        /// <param name="notification">NSNotification that invoked the event</param>
        private void PlayEnded(NSNotification notification)
        {
            //dispose observer
            if (notificationHandle != null)
                NSNotificationCenter.DefaultCenter.RemoveObserver(notificationHandle);

            //get next video to play
            PlaylistVideoModel next = GetNextItemToPlay();
            // Nothing follows when GetNextItemToPlay returns null, so playback simply stops.
            if (next == null) return;

            //mark as played
            ItemSelected(next);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the URL of the playlist
        /// </summary>
        /// <value>The URL of the playlist</value>
        public string PlaylistUrl { get; private set; }

        #endregion

        #region Events

        /// <summary>
        /// A request to download has been made
        /// </summary>
        /// <param name="model">The model to download</param>
        public void Download(PlaylistVideoModel model)
        {
            // The page URL is passed on, not the resolved media URL, so the save dialog works for
            // items whose media was never resolved.
            Helper.LaunchSaveAsDialog(MainController.Storyboard, model.VideoPageUrl, MainController, true, null, "");
        }

        #endregion

        public VDPlaylistPlayerController(IntPtr handle) : base(handle) { }

        /// <summary>
        /// View has been loaded
        /// </summary>
        public override void ViewDidLoad()
        {
            // The data source has to exist before ConfigureCollectionView, because the delegate
            // and the scroll handler both reach it through this controller.
            dataSource = new PlaylistVideoDataSource(videosList);

            ConfigureCollectionView();

            //start loading animation
            progressLoading.StartAnimation(this);

            base.ViewDidLoad();
        }

        /// <summary>
        /// Called when a new video has been selected
        /// </summary>
        /// <param name="video">New video object</param>
        public void ItemSelected(PlaylistVideoModel video)
        {
            //stop vidoe button animation on other items
            foreach (PlaylistVideoModel model in dataSource.Data)
                model.IsPlaying = false;

            // An item whose media is not yet resolved still has every item's IsPlaying cleared,
            // but it starts no playback.
            if (video.MediaResolved)
            {
                //start video controls animation
                video.IsPlaying = true;
                PlayUrl(video.MediaUrl);
            }
        }

        /// <summary>
        /// Sets the url, title, source and icon of the playlist
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="title">Title</param>
        /// <param name="source">Source host</param>
        /// <param name="icon">Source icon</param>
        /// <param name="mainController">Main view controller</param>
        /// <param name="urls">Optional list of video URLs</param>
        public void SetData(string url, string title, string source, NSImage icon, VDMainController mainController, List<string> urls = null)
        {
            // SetData needs the outlets, so it must run after the view has loaded; MainController
            // is needed later by Download.
            MainController = mainController;

            windowDisposed = false;

            //carve up long playlist titles
            if (title.Length > 70)
                title = title.Substring(0, 68) + "...";

            lblPlaylistName.StringValue = title;

            lblSource.StringValue = source;

            PlaylistUrl = url;

            imgSource.Image = icon;

            // When URLs are supplied, ExtractPlaylistVideos sees a non-empty list and skips
            // fetching, so LoadInfo shows exactly these URLs.
            if (urls != null)
                videoUrls = urls;

            // The playlist is fetched off the main thread, and the models are built on the main
            // thread whether or not the fetch succeeded.
            Task.Run(() => {
                ExtractPlaylistVideos();
            }).ContinueWith(t => InvokeOnMainThread(LoadInfo));

        }

        /// <summary>
        /// Configures the preview collection view
        /// </summary>
        private void ConfigureCollectionView()
        {
            //register class for collection view item
            videosList.RegisterClassForItem(typeof(PlaylistVideoController), "PlaylistVideo");

            //watch for scroll
            NSNotificationCenter.DefaultCenter.AddObserver(new NSString("NSViewBoundsDidChangeNotification"), ScrollChanged, videosList.EnclosingScrollView.ContentView);

            //create flow layout
            var itemSize = new CGSize(470, 80);
            // The top inset is 5 and the right inset is 5, with 5 between items and 15 between
            // rows, for 470×80 cells.
            var inset = new NSEdgeInsets((nfloat)5, (nfloat)0, (nfloat)0, (nfloat)5);
            var flow = new LeftFlowLayout(false)
            {
                ItemSize = itemSize,
                SectionInset = inset,
                MinimumInteritemSpacing = (nfloat)5,
                MinimumLineSpacing = (nfloat)15
            };

            //give the view a layer
            videosList.WantsLayer = true;

            //set layout
            videosList.Selectable = true;
            videosList.AllowsMultipleSelection = false;
            videosList.CollectionViewLayout = flow;
            videosList.Delegate = new PlaylistVideoDelegate(this);
        }

        /// <summary>
        /// Capture scrolling down in the collectionview and load more videos
        /// </summary>
        /// <param name="notification">Notification that fired this event</param>
        private void ScrollChanged(NSNotification notification)
        {
            // Loading is triggered once the scroller passes 99%; lastScrollPosition makes small
            // moves inside that band, or back into it, do nothing until the user scrolls above it
            // first.
            if (videosList.EnclosingScrollView.VerticalScroller.FloatValue > 0.99)
            {
                //user has got to the bottom and scrolled back up a tad, no need to reload
                if(this.lastScrollPosition > 0.99)
                {                    
                    lastScrollPosition = videosList.EnclosingScrollView.VerticalScroller.FloatValue;
                    return;
                }

                lastScrollPosition = videosList.EnclosingScrollView.VerticalScroller.FloatValue;
                
                // ExtractPlaylistVideos returns at once while videoUrls is non-empty, so this
                // reload refetches nothing and LoadInfo adds only URLs not yet in the data
                // source.
                Task.Run(() =>
                {
                    //load next x items into videoUrls collection
                    ExtractPlaylistVideos();

                }).ContinueWith(t => {
                    //load all new models                   
                    InvokeOnMainThread(LoadInfo);
                });
                
            }
            else
            {
                //keep track of last scroll and if user has been here before, don't refetch data
                lastScrollPosition = videosList.EnclosingScrollView.VerticalScroller.FloatValue;
            }
        }

        private List<string> videoUrls = new List<string>();

        /// <summary>
        /// Load the playlist video models
        /// </summary>
        private void LoadInfo()
        {
            // Ordinal equals the index in videoUrls, and GetNextItemToPlay indexes dataSource.Data
            // by it, so Ordinal and list position only line up while each URL has been added once.
            int upper = videoUrls.Count;
            for (var i = dataSource.Data.Count; i < upper; i++)
            {
                PlaylistVideoModel model = new PlaylistVideoModel
                {
                    VideoPageUrl = videoUrls[i],
                    IsPlaying = i == 0,
                    Ordinal = i
                };

                //second page load don't play
                if (firstPageLoaded)
                    model.IsPlaying = false;

                //wait until it is loaded to play
                if (i == 0 && !firstPageLoaded)
                {
                    // Only the first item of the first load starts playback automatically, and
                    // only once its MayPlay fires, meaning once its media URL is available.
                    model.MayPlay += (object sender, EventArgs e) =>
                    {
                        PlayUrl(model.MediaUrl);
                    };
                }

                // Setting the flag inside the loop means every item after index 0 sees
                // firstPageLoaded, so none of them autoplays.
                firstPageLoaded = true;

                // Add the item
                dataSource.Data.Add(model);
                // The collection view is reloaded after every single add, not once after the loop.
                videosList.ReloadData();
            }

            //stop animation and hide the loading box
            progressLoading.StopAnimation(this);

            boxLoading.Hidden = true;
            playerView.Hidden = false;
        }

        /// <summary>
        /// Gets the next video to play
        /// </summary>
        /// <returns>The next model to play</returns>
        private PlaylistVideoModel GetNextItemToPlay()
        {
            // The current item is matched by its URL asset, so a player that has been disposed or
            // holds a non-URL asset ends the chain.
            if (videoPlayer == null || videoPlayer.CurrentItem == null)
                return null;

            AVAsset asset = videoPlayer.CurrentItem.Asset;

            //restrict types of asset we're interested in
            if (!(asset is AVUrlAsset)) return null;

            //get currently played url
            var currentAsset = (asset as AVUrlAsset).Url;

            // The lookup compares the asset URL string exactly with MediaUrl; any change in how
            // the URL is written breaks the match and stops auto-advance.
            var url = currentAsset.ToString();

            PlaylistVideoModel current = dataSource.Data.FirstOrDefault(m => m.MediaUrl == url);

            //no wich item is this
            if (current == null)
                return null;

            //prepare next item, default to first in collection
            if (current.Ordinal >= dataSource.Data.Count - 1)
                return dataSource.Data[0];

            //control next playback - need to ignore items that were unavailable
            PlaylistVideoModel next = dataSource.Data[current.Ordinal + 1];

            // Items with no resolved media are skipped; the walk wraps to the first item at the
            // end of the list without checking whether that item is playable.
            while (string.IsNullOrEmpty(next.MediaUrl))
            {
                //skip to the following item instead
                if (next.Ordinal >= dataSource.Data.Count - 1)
                    return dataSource.Data[0];

                next = dataSource.Data[next.Ordinal + 1];
            }

            return next;
        }

        /// <summary>
        /// Expand playlist
        /// </summary>
        private void ExtractPlaylistVideos()
        {
            // Once any URLs are present this returns at once, so it fetches one page at most, and
            // never if URLs came in through SetData.
            if (videoUrls != null && videoUrls.Count > 0)
                return;

            videoUrls = new List<string>();

            if (string.IsNullOrEmpty(PlaylistUrl))
                return;

            // If the URL is empty or no downloader handler matches, videoUrls is left as an empty
            // list, and LoadInfo then just hides the loading box.
            PlaylistDownloadHandler handler = PlaylistUrl.GetPlaylistDownloader();

            if (handler == null)
                return;

            //Create the video downloader
            if (downloader == null)
                downloader = (IPlaylistDownloader)Activator.CreateInstance(handler.Type);

            //set playlist page query size to 10 items
            downloader.PlaylistPageSize = 10;

            //extract urls
            videoUrls = downloader.GetPlaylistItems(PlaylistUrl, true).ToList();
        }

        [Outlet]
        AppKit.NSBox boxLoading { get; set; }

        [Outlet]
        VDTopBar boxTopBar { get; set; }

        [Outlet]
        AppKit.NSImageView imgSource { get; set; }

        [Outlet]
        AppKit.NSTextField lblPlaylistName { get; set; }

        [Outlet]
        AppKit.NSTextField lblSource { get; set; }

        [Outlet]
        AVPlayerView playerView { get; set; }

        [Outlet]
        AppKit.NSProgressIndicator progressLoading { get; set; }

        [Outlet]
        AppKit.NSCollectionView videosList { get; set; }
        
        void ReleaseDesignerOutlets()
        {
            if (imgSource != null)
            {
                imgSource.Dispose();
                imgSource = null;
            }

            if (boxLoading != null)
            {
                boxLoading.Dispose();
                boxLoading = null;
            }

            if (boxTopBar != null)
            {
                boxTopBar.Dispose();
                boxTopBar = null;
            }

            if (lblPlaylistName != null)
            {
                lblPlaylistName.Dispose();
                lblPlaylistName = null;
            }

            if (lblSource != null)
            {
                lblSource.Dispose();
                lblSource = null;
            }

            if (playerView != null)
            {
                playerView.Dispose();
                playerView = null;
            }

            if (progressLoading != null)
            {
                progressLoading.Dispose();
                progressLoading = null;
            }

            if (videosList != null)
            {
                videosList.Dispose();
                videosList = null;
            }
        }
    }
}
