/*
 * Controls one playlist tile. When a PlaylistVideoModel is assigned, the tile resolves the video's
 * page URL on a worker thread. It then fills the model with title, duration, thumbnail and media
 * URL, and swaps the loading spinner for the content box, or for a failure label if nothing usable
 * came back. Selecting a tile whose media is resolved reports the model to
 * PlaylistVideoDelegate.ItemSelected, and the Download button reports it to
 * PlaylistVideoDelegate.Download. Both reach that delegate through the collection view that is the
 * tile's superview.
 */
namespace VD.Mac.CollectionViews.Playlists
{
    using AppKit;
    using CoreGraphics;
    using Foundation;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using VD.Core.Localization;
    using VD.Core.Models;
    using VD.Core.Video;
    using VD.Core.Video.Resolvers;
    using TelmeLin.Common;

    [Register("PlaylistVideoController")]
    public class PlaylistVideoController : NSCollectionViewItem
    {
        #region Private Fields

        private PlaylistVideoModel video;

        /// <summary>
        /// Holds the latest lookup result for the current video; null means the lookup failed or
        /// gave nothing usable.
        /// </summary>
        private InitialResourceInfo resourceInfo;

        #endregion Private Fields

        #region Public Properties

        [Export("Video")]
        public PlaylistVideoModel Video
        {
            get
            {
                return this.video;
            }
            set
            {
                this.WillChangeValue("Video");
                this.video = value;
                this.DidChangeValue("Video");

                // Every assignment starts a new lookup, including each time the data source's
                // GetItem hands this tile a model.
                this.StartResolving();
            }
        }

        public override bool Selected
        {
            get
            {
                return base.Selected;
            }
            set
            {
                base.Selected = value;

                // Reporting waits for the model's MediaResolved, so selecting a tile that is still
                // loading or has failed tells the player nothing.
                if (this.Selected && this.Video.MediaResolved)
                {
                    // The delegate is found through the superview rather than stored, so this
                    // works only while the view sits directly in the playlist collection view.
                    PlaylistVideoDelegate collectionViewDelegate = (this.View.Superview as NSCollectionView).Delegate as PlaylistVideoDelegate;

                    collectionViewDelegate.ItemSelected(this.Video);
                }
            }
        }
        #endregion Public Properties

        #region Outlets

        [Outlet]
        private NSBox boxContent { get; set; }

        [Outlet]
        private TelmeLin.VDBlueButton btnDownload { get; set; }

        [Outlet]
        private NSImageView imgPlaying { get; set; }

        [Outlet]
        private NSImageView imgThumbnail { get; set; }

        [Outlet]
        private NSTextField lblDuration { get; set; }

        [Outlet]
        private NSTextField lblFailed { get; set; }

        [Outlet]
        private NSTextField lblLoading { get; set; }

        [Outlet]
        private NSTextField lblVideoTitle { get; set; }

        [Outlet]
        private NSProgressIndicator progressLoading { get; set; }

        #endregion Outlets

        #region Public Methods

        public override void ViewWillLayout()
        {
            base.ViewWillLayout();

            // The play icon is chosen at each layout so that it follows the appearance: white in
            // dark mode, grey otherwise.
            this.imgPlaying.Image = Helper.IsViewInDarkMode(this.View) ?
                NSImage.ImageNamed("play_white") :
                NSImage.ImageNamed("play_grey");
        }

        /// <summary>
        /// Each call starts a new lookup and does not cancel earlier ones. A lookup's result is
        /// shown only while its video is still the tile's, so a stale one changes nothing.
        /// </summary>
        public void StartResolving()
        {
            // The current video is captured before the task starts. For example, if Video changes
            // from A to B during the lookup, A's continuation sees Video equal to B and returns
            // without touching the tile.
            PlaylistVideoModel resolving = this.Video;
            Task<InitialResourceInfo> t = Task.Factory.StartNew(this.ResolveURL);

            // The continuation runs even when ResolveURL threw, which counts as no result. The UI
            // update is marshalled to the main thread because AppKit views must only be touched
            // there.
            t.ContinueWith(obj => this.InvokeOnMainThread(() =>
            {
                if (this.Video != resolving)
                    return;

                // Reading Result on a faulted task would rethrow its exception, so IsFaulted is
                // checked first and mapped to null.
                this.resourceInfo = obj.IsFaulted ? null : obj.Result;
                this.LoadInfo();
            }));
        }

        /// <summary>
        /// Runs on the main thread from StartResolving's continuation, since it touches outlets. A
        /// null resourceInfo puts the tile in the failed state; otherwise the resolved fields are
        /// copied into the model and the content is shown.
        /// </summary>
        private void LoadInfo()
        {
            if (this.resourceInfo == null)
            {
                this.progressLoading.StopAnimation(this);

                // The failure is recorded on the model as well as shown on the tile.
                Video.MediaFailed = true;

                this.progressLoading.Hidden = true;
                this.lblLoading.Hidden = true;
                this.boxContent.Hidden = true;
                this.lblFailed.Hidden = false;

                return;
            }

            Video.VideoTitle = resourceInfo.Title;
            Video.Duration = resourceInfo.DurationInSeconds;
            Video.Thumbnail = Helper.GetImageFromUrl(resourceInfo.Thumbnail);

            // Chooses, among mirrors with no RelatedResource, the one with the highest
            // VideoStreamQuality. For example, with mirrors A < B < C in quality where C has a
            // RelatedResource, B wins. OrderByDescending is stable, so ties keep list order.
            ResourceLocation bestMirror = resourceInfo.Mirrors.Where(m =>
                m.RelatedResource == null).OrderByDescending(m => m.VideoStreamQuality).FirstOrDefault();

            // ResolveURL has already rejected results without a MappedUrl, so bestMirror is never
            // null after this fallback.
            if (bestMirror == null)
                bestMirror = resourceInfo.MappedUrl;

            Video.MediaUrl = bestMirror.ToString();

            // Called only after MediaUrl is set, so anything it notifies sees the final URL.
            Video.InvokeMayPlay();

            this.progressLoading.StopAnimation(this);

            this.progressLoading.Hidden = true;
            this.lblLoading.Hidden = true;
            this.lblFailed.Hidden = true;
            this.boxContent.Hidden = false;
        }

        /// <summary>
        /// Runs on a worker thread. Every early return below gives null, which LoadInfo reads as
        /// failure.
        /// </summary>
        private InitialResourceInfo ResolveURL()
        {
            if (string.IsNullOrEmpty(Video.VideoPageUrl))
                return null;

            // The handler is chosen from the page URL, and a URL that no handler matches gives
            // null.
            VideoDownloadHandler suitableHandler = VideoDownloadExtension.GetHandlerByURL(Video.VideoPageUrl);

            if (suitableHandler == null)
                return null;

            // The handler's Type is created through its parameterless constructor and must derive
            // from BaseResolver. Otherwise the cast throws, the task faults, and the tile shows
            // the failure label.
            BaseResolver usedResolver = (BaseResolver)Activator.CreateInstance(suitableHandler.Type);

            if (usedResolver == null)
                return null;
            
            InitialResourceInfo resolvedInfo = usedResolver.GetInitialResourceInfo(new ResourceLocation(Video.VideoPageUrl), false, false);

            if (resolvedInfo == null || resolvedInfo.MappedUrl == null)
                return null;

            return resolvedInfo;
        }
        
        /// <summary>
        /// Sets up the tile's look once: 60% opacity, a zero-width border in a fixed blue,
        /// localized texts, and the spinner started. Every tile therefore starts in the loading
        /// state until LoadInfo hides the spinner.
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            this.View.WantsLayer = true;
            this.View.AlphaValue = .6f;
            this.View.Layer.BorderColor = new CGColor(.12156862745098039f, .4627450980392157f, .9803921568627451f);
            // With a width of 0 the border is invisible; raising BorderWidth alone would show it
            // in the colour set above.
            this.View.Layer.BorderWidth = 0;

            this.btnDownload.Title = LocExtension.GetString("Download");
            this.lblFailed.StringValue = LocExtension.GetString("UnableToObtainInitialInfo");

            this.progressLoading.StartAnimation(this);

            // The handler passes the controller itself as sender, so the null check in
            // Download_Command passes for button clicks.
            btnDownload.Activated += (sender, e) =>
            {
                this.Download_Command(this);
            };
        }

        #endregion Public Methods

        #region Public Constructors
        public PlaylistVideoController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public PlaylistVideoController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Loads the nib named PlaylistVideo from the main bundle.
        /// </summary>
        public PlaylistVideoController() : base("PlaylistVideo", NSBundle.MainBundle)
        {
            Initialize();
        }

        public PlaylistVideoController(string nibName, NSBundle nibBundle) : base(nibName, nibBundle)
        {
            Initialize();
        }

        #endregion Public Constructors

        #region Private Methods

        private void Initialize()
        {
        }

        /// <summary>
        /// Disposes and clears each outlet that is still set, so a repeated call does nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (this.btnDownload != null)
            {
                this.btnDownload.Dispose();
                this.btnDownload = null;
            }

            if (this.boxContent != null)
            {
                this.boxContent.Dispose();
                this.boxContent = null;
            }

            if (this.imgPlaying != null)
            {
                this.imgPlaying.Dispose();
                this.imgPlaying = null;
            }

            if (this.imgThumbnail != null)
            {
                this.imgThumbnail.Dispose();
                this.imgThumbnail = null;
            }

            if (this.lblDuration != null)
            {
                this.lblDuration.Dispose();
                this.lblDuration = null;
            }

            if (this.lblFailed != null)
            {
                this.lblFailed.Dispose();
                this.lblFailed = null;
            }

            if (this.lblLoading != null)
            {
                this.lblLoading.Dispose();
                this.lblLoading = null;
            }

            if (this.lblVideoTitle != null)
            {
                this.lblVideoTitle.Dispose();
                this.lblVideoTitle = null;
            }

            if (this.progressLoading != null)
            {
                this.progressLoading.Dispose();
                this.progressLoading = null;
            }
        }

        #endregion Private Methods

        //strongly typed view accessor
        public new PlaylistVideo View
        {
            get
            {
                // The cast throws InvalidCastException if the nib's root view is not a
                // PlaylistVideo.
                return (PlaylistVideo)base.View;
            }
        }

        /// <summary>
        /// Also exported as the Download_Command: action, so a nib connection can call it directly;
        /// a null sender does nothing.
        /// </summary>
        [Action("Download_Command:")]
        private void Download_Command(NSObject sender)
        {
            if (sender == null)
                return;

            // Reaches the delegate through the superview, just as the Selected setter does; the
            // delegate hands the model to VDPlaylistPlayerController.Download.
            PlaylistVideoDelegate collectionViewDelegate = (this.View.Superview as NSCollectionView).Delegate as PlaylistVideoDelegate;

            collectionViewDelegate.Download(Video);
        }
    }
}
