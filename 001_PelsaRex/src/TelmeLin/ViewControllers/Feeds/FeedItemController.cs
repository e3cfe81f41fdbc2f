/*
 * Runs one cell of a feed grid in an AppKit collection view, showing one FeedModel through three
 * parallel layouts (video, playlist, channel) whose matching outlets are always styled together.
 * Hover, selection and light or dark appearance only switch visibility, colors, icons and
 * thumbnails on those outlets. User actions are passed, with the current feed, to the
 * FeedViewDelegate that is the Delegate of the NSCollectionView holding this item's view.
 * ViewWillLayout reapplies Selected on every layout pass, so the colors follow the current
 * selection and appearance.
 */
using System;

using AppKit;
using CoreGraphics;
using Foundation;

using VD.Core.Localization;

using TelmeLin.Common;

namespace TelmeLin.ViewControllers.Feeds
{
    [Register("FeedItemController")]
    public partial class FeedItemController : NSCollectionViewItem
    {
        /// <summary>
        /// Backing field for Feed; the Selected setter and the click forwarders read it directly,
        /// so they need it to be non-null.
        /// </summary>
        private FeedModel feed;
        [Export("Feed")]
        public FeedModel Feed
        {
            get { return feed; }
            set
            {
                // Wrapping the assignment in WillChangeValue/DidChangeValue tells key-value
                // observers of the exported "Feed" key about the change; a bare field write would
                // leave them stale.
                this.WillChangeValue("Feed");
                feed = value;
                this.DidChangeValue("Feed");
            }
        }

        [Export("MainView")]
        public NSView MainView => View;

        /// <summary>
        /// The getter reads only txtTitle and assumes all nine labels share one color; the setter
        /// writes the title, date and source labels of all three layouts.
        /// </summary>
        public NSColor ForegroundColor
        {
            get => this.txtTitle.TextColor;
            set
            {
                this.txtTitle.TextColor = value;
                this.txtTitlePlaylist.TextColor = value;
                this.txtTitleChannel.TextColor = value;
                this.txtDateAdd.TextColor = value;
                this.txtDateAddPlaylist.TextColor = value;
                this.txtDateAddChannel.TextColor = value;
                this.txtSource.TextColor = value;
                this.txtSourcePlaylist.TextColor = value;
                this.txtSourceChannel.TextColor = value;
            }
        }

        /// <summary>
        /// The getter reads only boxContainer; the setter fills the containers of all three
        /// layouts.
        /// </summary>
        public NSColor BackgroundColor
        {
            get => this.boxContainer.FillColor;
            set
            {
                this.boxContainer.FillColor = value;
                this.boxContainerPlaylist.FillColor = value;
                this.boxContainerChannel.FillColor = value;
            }
        }

        /// <summary>
        /// Hides the duration badge only when Duration is 0 and the formatted text is exactly
        /// "00:00" or "00:00:00"; a zero Duration with any other text still shows. Otherwise it
        /// sizes the badge to the text and right-aligns it. Example: view width 300 and text width
        /// 40 give w = 50 and x = 300 - 50 - 9 = 241.
        /// </summary>
        public void SetDurationSize()
        {
            if (this.Feed.Duration == 0)
            {
                if (this.Feed.DurationFormatted == "00:00" || this.Feed.DurationFormatted == "00:00:00")
                {
                    this.boxDuration.Hidden = lblDuration.Hidden = true;
                    return;
                }
            }

            // Ten points are added to the measured text width as padding, and the box and its
            // label get the same width.
            nint w = Helper.GetStringLengthInPixels(this.Feed.DurationFormatted, this.lblDuration.Font) + 10;

            this.boxDuration.SetFrameSize(new CGSize(w, this.boxDuration.Frame.Height));
            this.lblDuration.SetFrameSize(new CGSize(w, this.lblDuration.Frame.Height));
            // The box and the label get the same x, so the label stays inside the badge with a
            // 9-point gap from the right edge.
            this.boxDuration.SetFrameOrigin(new CGPoint((this.View.Frame.Width - w) - 9, this.boxDuration.Frame.Y));
            this.lblDuration.SetFrameOrigin(new CGPoint((this.View.Frame.Width - w) - 9, this.lblDuration.Frame.Y));

            this.boxDuration.Hidden = lblDuration.Hidden = false;
        }

        /// <summary>
        /// On hover, the video and playlist layouts switch to their hover footers, while the
        /// channel layout keeps its normal footer in both states. The play overlays and buttons
        /// appear and become enabled only when the pointer is over the thumbnail. In that case the
        /// icon, count, duration and source overlays are hidden and the blurred thumbnail is shown.
        /// </summary>
        public void SwitchMouseOver(bool hover, bool overThumbnail, bool fromMouseMove = false)
        {
            if (hover)
            {
                this.bottomBoxNormal.Hidden = true;
                this.bottomBoxHover.Hidden = false;
                this.bottomBoxPlaylistsNormal.Hidden = true;
                this.bottomBoxPlaylistsHover.Hidden = false;
                this.bottomBoxChannelsNormal.Hidden = false;
                this.bottomBoxChannelsHover.Hidden = true;

                this.boxPlay.Hidden = !overThumbnail;
                this.boxPlayPlaylist.Hidden = !overThumbnail;
                this.btnPlay.Enabled = overThumbnail;
                this.btnPlayPlaylist.Enabled = overThumbnail;

                this.imgPlaylistIcon.Hidden = overThumbnail;
                this.lblPlaylistVideosNumber.Hidden = overThumbnail;
                this.boxPlaylistInfo.Hidden = this.boxDuration.Hidden =
                this.lblDuration.Hidden = this.imgSource.Hidden = this.imgSourcePlaylist.Hidden = overThumbnail;

                // When the call comes from a mouse move, the image is swapped without starting a
                // new blur transition; leaving the hover always animates.
                if (!fromMouseMove)
                {
                    Helper.ApplyBlurTransition(this.imgThumbVideo, "videoImageAnimation", 0.4f);
                    Helper.ApplyBlurTransition(this.imgThumbPlaylist, "playlistImageAnimation", 0.4f);
                }
                this.imgThumbVideo.Image = (overThumbnail) ? Feed.BlurredThumbnail : Feed.Thumbnail;
                this.imgThumbPlaylist.Image = (overThumbnail) ? Feed.BlurredThumbnail : Feed.Thumbnail;
            }
            else
            {
                Helper.ApplyBlurTransition(this.imgThumbVideo, "videoImageAnimation", 0.4f);
                Helper.ApplyBlurTransition(this.imgThumbPlaylist, "playlistImageAnimation", 0.4f);

                this.bottomBoxHover.Hidden = true;
                this.bottomBoxNormal.Hidden = false;
                this.bottomBoxPlaylistsHover.Hidden = true;
                this.bottomBoxPlaylistsNormal.Hidden = false;
                this.bottomBoxChannelsHover.Hidden = true;
                this.bottomBoxChannelsNormal.Hidden = false;

                this.boxPlay.Hidden = true;
                this.boxPlayPlaylist.Hidden = true;
                this.btnPlay.Enabled = false;
                this.btnPlayPlaylist.Enabled = false;

                this.imgPlaylistIcon.Hidden = false;
                this.lblPlaylistVideosNumber.Hidden = false;
                this.boxPlaylistInfo.Hidden = this.boxDuration.Hidden =
                this.lblDuration.Hidden = this.imgSource.Hidden = this.imgSourcePlaylist.Hidden = false;

                this.imgThumbVideo.Image = this.Feed.Thumbnail;
                this.imgThumbPlaylist.Image = this.Feed.Thumbnail;
            }

            // The branches above unhide the duration badge, so the SetDurationSize rule is applied
            // again here to keep an empty duration hidden.
            if (this.Feed.Duration == 0)
            {
                if (this.Feed.DurationFormatted == "00:00" || this.Feed.DurationFormatted == "00:00:00")
                {
                    this.boxDuration.Hidden = lblDuration.Hidden = true;
                }
            }
        }

        /// <summary>
        /// Selection paints the blue fill, white text and white button icons, and adds the channel
        /// highlight only for channel feeds. Deselection hides that highlight, clears the fill,
        /// restores the appearance-dependent text colors and switches the icons back to blue.
        /// </summary>
        public override bool Selected
        {
            get
            {
                return base.Selected;
            }
            set
            {
                base.Selected = value;

                if (value)
                {
                    this.BackgroundColor = NSColor.FromRgb(31, 118, 250);
                    // Reads the feed field directly, so selecting an item before Feed is set
                    // throws.
                    if (feed.IsChannel)
                    {
                        this.boxChannelSelected.FillColor = NSColor.FromRgb(31, 118, 250);
                        this.boxChannelSelected.Hidden = false;
                    }
                    this.ForegroundColor = NSColor.White;

                    this.btnDownload.Image = NSImage.ImageNamed("download-white.png");
                    this.btnFlashDownload.Image = NSImage.ImageNamed("flash-white.png");

                    this.btnDownloadPlaylists.Image = NSImage.ImageNamed("download-white.png");
                    this.btnFlashDownloadPlaylists.Image = NSImage.ImageNamed("flash-white.png");

                    return;
                }

                // Hidden on every deselect because only the selected branch, and only for
                // channels, shows it.
                this.boxChannelSelected.Hidden = true;
                this.BackgroundColor = NSColor.Clear;
                this.ResetFontColor();

                this.btnDownload.Image = NSImage.ImageNamed("download-blue.png");
                this.btnFlashDownload.Image = NSImage.ImageNamed("flash-blue.png");

                this.btnDownloadPlaylists.Image = NSImage.ImageNamed("download-blue.png");
                this.btnFlashDownloadPlaylists.Image = NSImage.ImageNamed("flash-blue.png");
            }
        }

        /// <summary>
        /// Each forwarder needs the view to sit directly in an NSCollectionView whose Delegate is a
        /// FeedViewDelegate; otherwise an "as" cast yields null and the call throws.
        /// </summary>
        private void DownloadClicked()
        {
            (((View.Superview as NSCollectionView).Delegate) as FeedViewDelegate).DownloadItemClicked(feed);
        }

        private void FlashDownloadClicked()
        {
            (((View.Superview as NSCollectionView).Delegate) as FeedViewDelegate).FlashDownloadItemClicked(feed);
        }

        private void DownloadGroupClicked()
        {
            (((View.Superview as NSCollectionView).Delegate) as FeedViewDelegate).DownloadGroupClicked(feed);
        }

        private void FlashDownloadGroupClicked()
        {
            (((View.Superview as NSCollectionView).Delegate) as FeedViewDelegate).FlashDownloadGroupClicked(feed);
        }

        #region Constructors

        // Called when created from unmanaged code
        public FeedItemController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public FeedItemController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public FeedItemController() : base("FeedItem", NSBundle.MainBundle)
        {
            Initialize();
        }

        public FeedItemController(string nibName, NSBundle nibBundle) : base(nibName, nibBundle)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        #endregion

        /// <summary>
        /// Only when inside a collection view, the delegate is told to select this feed and the
        /// item is marked selected before the base handler runs.
        /// </summary>
        public override void RightMouseDown(NSEvent theEvent)
        {
            if (this.View.Superview is NSCollectionView)
            {
                (((View.Superview as NSCollectionView).Delegate) as FeedViewDelegate).SetManualSelection(feed);
                this.Selected = true;
            }

            base.RightMouseDown(theEvent);
        }

        public override void MouseUp(NSEvent theEvent)
        {
            // Every mouse-up with more than one click is forwarded. Example: a double-click sends
            // counts 1 then 2 and forwards once, while a triple click forwards on both count 2 and
            // count 3.
            if (theEvent.ClickCount > 1)
            {
                (((View.Superview as NSCollectionView).Delegate) as FeedViewDelegate).ItemDoubleClicked(feed);
            }

            base.MouseUp(theEvent);
        }

        /// <summary>
        /// Expose the loading overlay, its progress indicator and its label so other code can show
        /// loading state.
        /// </summary>
        public NSBox LoadingOverlay => this.boxLoading;
        public NSProgressIndicator LoadingProgress => this.progressLoading;
        public NSTextField LoadingText => this.lblLoadingFeed;

        /// <summary>
        /// Dates and sources get alpha 0.72 and titles 0.82, black in the light appearance and
        /// white in the dark one, so titles stand out a little.
        /// </summary>
        public void ResetFontColor()
        {
            var isDarkMode = Helper.IsViewInDarkMode(View);

            this.txtDateAdd.TextColor = this.txtDateAddChannel.TextColor = this.txtDateAddPlaylist.TextColor =
                this.txtSource.TextColor = this.txtSourceChannel.TextColor = this.txtSourcePlaylist.TextColor =
                    (!isDarkMode) ? NSColor.FromRgba(0, 0, 0, 0.72f) : NSColor.FromRgba(255, 255, 255, 0.72f);

            this.txtTitle.TextColor = this.txtTitleChannel.TextColor = this.txtTitlePlaylist.TextColor =
                (!isDarkMode) ? NSColor.FromRgba(0, 0, 0, 0.82f) : NSColor.FromRgba(255, 255, 255, 0.82f);
        }

        public override void ViewWillLayout()
        {
            var isDarkMode = Helper.IsViewInDarkMode(View);

            // Setting Selected to its own value runs the setter again, which repaints fill, text
            // and icons for the current state and appearance.
            this.Selected = this.Selected; //force reset font color and colors while scrolling viewport
            // WantsLayer is set before Layer is used, because a view without layer backing has no
            // layer to change.
            boxLoading.WantsLayer = true;
            this.boxLoading.FillColor = (isDarkMode) ? NSColor.Black : NSColor.White;
            // At 0.65 opacity the loading overlay dims the cell but leaves it visible.
            boxLoading.Layer.Opacity = 0.65f;
            this.lblLoadingFeed.TextColor = (isDarkMode) ? NSColor.FromRgba(255, 255, 255, 0.6f) : NSColor.FromRgba(0, 0, 0, 0.6f);
            this.lblPlaylistVideosNumber.TextColor = (isDarkMode) ? NSColor.White : NSColor.Black;
            this.imgPlaylistIcon.Image = (isDarkMode) ? NSImage.ImageNamed("playlist-white") : NSImage.ImageNamed("playlist-grey");

            base.ViewWillLayout();
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            View.WantsLayer = true;

            boxLoading.WantsLayer = true;
            this.View.ParentController = this;
            // Corner radius with MasksToBounds clips every subview to the rounded outline of the
            // cell.
            this.View.Layer.CornerRadius = 2;
            View.Layer.MasksToBounds = true;

            this.boxChannelSelected.WantsLayer = true;
            this.boxChannelSelected.Layer.CornerRadius = 2;
            // Only the two corners on the layer's minimum-Y edge are rounded.
            this.boxChannelSelected.Layer.MaskedCorners = CoreAnimation.CACornerMask.MinXMinYCorner | CoreAnimation.CACornerMask.MaxXMinYCorner;
            this.boxChannelSelected.Layer.MasksToBounds = true;

            this.boxPlaylistInfo.WantsLayer = true;
            // Only the two corners on the right (maximum-X) edge are rounded.
            this.boxPlaylistInfo.Layer.MaskedCorners = CoreAnimation.CACornerMask.MaxXMinYCorner | CoreAnimation.CACornerMask.MaxXMaxYCorner;
            this.boxPlaylistInfo.Layer.CornerRadius = 2;

            this.lblLoadingFeed.StringValue = LocExtension.GetString("LoadingSingleFeed");
            this.imgThumbVideo.ImageScaling = NSImageScale.AxesIndependently;
            this.imgThumbPlaylist.ImageScaling = NSImageScale.AxesIndependently;
            // The channel thumbnail keeps its aspect ratio and gets a much larger corner radius
            // than the 2 points used on the other thumbnails.
            this.imgThumbChannel.ImageScaling = NSImageScale.ProportionallyUpOrDown;
            this.imgThumbChannel.WantsLayer = true;
            this.imgThumbChannel.Layer.BorderWidth = 0;
            this.imgThumbChannel.Layer.CornerRadius = 35.1f;
            this.imgThumbChannel.Layer.MasksToBounds = true;

            // The three layout containers and the loading overlay get the same origin, so they
            // overlap in one spot.
            this.boxContainer.SetFrameOrigin(new CGPoint(0, 427));
            this.boxContainerPlaylist.SetFrameOrigin(new CGPoint(0, 427));
            this.boxContainerChannel.SetFrameOrigin(new CGPoint(0, 427));
            this.boxLoading.SetFrameOrigin(new CGPoint(0, 427));

            this.imgThumbVideo.WantsLayer = this.imgThumbPlaylist.WantsLayer = this.imgThumbChannel.WantsLayer = true;
            this.imgThumbVideo.Layer.CornerRadius = this.imgThumbPlaylist.Layer.CornerRadius = 2;
            this.imgThumbVideo.Layer.BorderWidth = this.imgThumbPlaylist.Layer.BorderWidth = this.imgThumbChannel.Layer.BorderWidth = 0.5f;
            // A 0.5-point border of black at 0.21 alpha outlines all three thumbnails.
            this.imgThumbVideo.Layer.BorderColor = this.imgThumbPlaylist.Layer.BorderColor = this.imgThumbChannel.Layer.BorderColor = NSColor.Black.ColorWithAlphaComponent(0.21f).CGColor;

            // The handlers are attached once, when the view loads. The forwarders read feed only
            // at click time, so they send whatever Feed holds at that moment.
            this.btnDownload.Activated += (object sender, EventArgs e) =>
            {
                this.DownloadClicked();
            };

            this.btnFlashDownload.Activated += (object sender, EventArgs e) =>
            {
                this.FlashDownloadClicked();
            };

            this.btnDownloadPlaylists.Activated += (object sender, EventArgs e) =>
            {
                this.DownloadGroupClicked();
            };

            this.btnFlashDownloadPlaylists.Activated += (object sender, EventArgs e) =>
            {
                this.FlashDownloadGroupClicked();
            };
        }

        /// <summary>
        /// Hides the base View with a cast to FeedItem, so every View use in this class throws
        /// InvalidCastException if the loaded view is of another type.
        /// </summary>
        new public FeedItem View => (FeedItem)base.View;

        /// <summary>
        /// Calls with a null sender are ignored; the play button uses the same delegate method as a
        /// double-click.
        /// </summary>
        [Action("Play_Command:")]
        private void Play_Command(NSObject sender)
        {
            if (sender == null)
                return;

            (((View.Superview as NSCollectionView).Delegate) as FeedViewDelegate).ItemDoubleClicked(feed);
        }

        /// <summary>
        /// Calls with a null sender are ignored; otherwise the feed is handed to the delegate's
        /// PlayPlaylist.
        /// </summary>
        [Action("PlayPlaylist_Command:")]
        private void PlayPlaylist_Command(NSObject sender)
        {
            if (sender == null)
                return;

            (((View.Superview as NSCollectionView).Delegate) as FeedViewDelegate).PlayPlaylist(feed);
        }
    }
}
