/*
 * Drives one cell of a feed collection view, which can show a single video, a playlist or a
 * channel through three parallel sets of controls loaded from the FeedItemTable nib. Selection and
 * appearance changes recolour every set together: the Selected setter either applies the highlight
 * or calls ResetFontColor, and ViewWillLayout re-runs that setter so colours follow dark or light
 * mode. Resize stretches the containers to a width taken in ViewDidLoad from the main window.
 * Clicks and commands go to the enclosing NSCollectionView's delegate, cast to FeedViewDelegate,
 * together with the stored feed.
 */
using System;
using Foundation;
using AppKit;
using TelmeLin.ViewControllers.Feeds;

using VD.Mac.TableViews.Feeds;
using TelmeLin.Common;

using CoreGraphics;

namespace VD.Mac.TableViews.Feeds
{
    [Register("FeedItemTableController")]
    public class FeedItemTableController : NSCollectionViewItem
    {
        /// <summary>
        /// Backing store for Feed. Every delegate call below passes this value, so it is null until
        /// Feed is set.
        /// </summary>
        FeedModel feed;
        public FeedItemTableController ParentController { get; set; }

        /// <summary>
        /// The write is wrapped in WillChangeValue and DidChangeValue so key-value observers of the
        /// key "Feed" are told of each change.
        /// </summary>
        [Export("Feed")]
        public FeedModel Feed
        {
            get
            {
                return feed;
            }
            set
            {
                WillChangeValue("Feed");
                feed = value;
                DidChangeValue("Feed");
            }
        }

        /// <summary>
        /// Exposes the plain base view under an exported key, without the FeedItemTable cast done
        /// by the View property below.
        /// </summary>
        [Export("MainView")]
        public NSView MainView
        {
            get { return base.View; }
        }

        /// <summary>
        /// The getter reads only boxContainer while the setter paints all three containers. The
        /// value therefore stays consistent only while colours are changed through this setter.
        /// </summary>
        public NSColor BackgroundColor
        {
            get
            {
                return boxContainer.FillColor;
            }
            set
            {
                boxContainer.FillColor = value;
                boxContainerPlaylist.FillColor = value;
                boxContainerChannel.FillColor = value;
            }
        }

        public NSBox LoadingOverlay
        {
            get { return boxLoading; }
        }

        public NSProgressIndicator LoadingProgress
        {
            get { return progressLoading; }
        }

        public NSTextField LoadingText
        {
            get { return lblLoading; }
        }

        /// <summary>
        /// Hides or shows only the playlist and channel titles; txtTitle of the single-video layout
        /// is left as it is.
        /// </summary>
        public void ToggleTitle(bool hide)
        {
            txtTitlePlaylist.Hidden = hide;
            txtTitleChannel.Hidden = hide;
        }

        /// <summary>
        /// Reads from txtTitle alone, while the setter applies one colour to every title, date,
        /// source, duration and group-size label.
        /// </summary>
        public NSColor ForegroundColor
        {
            get { return txtTitle.TextColor; }
            set {
                txtTitle.TextColor = value;
                txtTitlePlaylist.TextColor = value;
                txtTitleChannel.TextColor = value;

                txtDateAdd.TextColor = value;
                txtDateAddPlaylist.TextColor = value;
                txtDateAddChannel.TextColor = value;

                txtSource.TextColor = value;
                txtSourcePlaylist.TextColor = value;
                txtSourceChannel.TextColor = value;

                txtDuration.TextColor = value;

                txtGroupSizeChannel.TextColor = value;
                txtGroupSizePlaylist.TextColor = value;
            }
        }

        /// <summary>
        /// Restores the appearance-dependent label colours: titles get 82% alpha and the other
        /// labels 72%, white in dark mode and black in light. A chained assignment evaluates to the
        /// assigned colour, so miscColor is the 72% colour, reused for the duration, source and
        /// date labels.
        /// </summary>
        public void ResetFontColor()
        {
            bool dark = Helper.IsViewInDarkMode(View);
            txtTitle.TextColor = txtTitleChannel.TextColor = txtTitlePlaylist.TextColor = dark ? NSColor.FromRgba(255, 255, 255, 0.82f) : NSColor.FromRgba(0, 0, 0, 0.82f);

            var miscColor = txtGroupSizeChannel.TextColor = txtGroupSizePlaylist.TextColor = dark ? NSColor.FromRgba(255, 255, 255, 0.72f) : NSColor.FromRgba(0, 0, 0, 0.72f);
            txtDuration.TextColor = txtSourcePlaylist.TextColor = txtSourceChannel.TextColor = txtSource.TextColor = txtDateAddPlaylist.TextColor = txtDateAddChannel.TextColor = txtDateAdd.TextColor = miscColor;
        }

        /// <summary>
        /// Shows the hover bottom boxes in place of the normal ones only while the loading overlay
        /// is hidden. During loading, or when hover is false, the normal boxes return. Only the
        /// single-video and playlist boxes switch, because the channel layout has no hover box.
        /// </summary>
        public void SwitchMouseOver(bool hover, bool overThumbnail)
        {
            if (hover && boxLoading.Hidden)
            {
                bottomBoxNormal.Hidden = true;
                bottomBoxHover.Hidden = false;

                bottomBoxPlaylistsNormal.Hidden = true;
                bottomBoxPlaylistsHover.Hidden = false;
            }
            else
            {
                bottomBoxNormal.Hidden = false;
                bottomBoxHover.Hidden = true;

                bottomBoxPlaylistsNormal.Hidden = false;
                bottomBoxPlaylistsHover.Hidden = true;
            }
        }

        /// <summary>
        /// Selecting paints the containers blue (31, 118, 250), turns the labels white and gives
        /// the four download buttons white icons. Deselecting clears the background, lets
        /// ResetFontColor pick colours for the current appearance and restores the blue icons. The
        /// setter has no early exit, so assigning the current value repaints everything.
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
                    BackgroundColor = NSColor.FromRgb(31, 118, 250);
                    ForegroundColor = NSColor.White;

                    btnDownload.Image = NSImage.ImageNamed("download-white.png");
                    btnFlashDownload.Image = NSImage.ImageNamed("flash-white.png");

                    btnDownloadPlaylist.Image = NSImage.ImageNamed("download-white.png");
                    btnFlashDownloadPlaylist.Image = NSImage.ImageNamed("flash-white.png");
                }
                else
                {
                    BackgroundColor = NSColor.Clear;
                    ResetFontColor();

                    btnDownload.Image = NSImage.ImageNamed("download-blue.png");
                    btnFlashDownload.Image = NSImage.ImageNamed("flash-blue.png");

                    btnDownloadPlaylist.Image = NSImage.ImageNamed("download-blue.png");
                    btnFlashDownloadPlaylist.Image = NSImage.ImageNamed("flash-blue.png");
                }
            }
        }

        public override void ViewWillLayout()
        {
            bool dark = Helper.IsViewInDarkMode(View);
            // Writing back the value just read re-runs the Selected setter, so an unselected cell
            // picks up label colours for a newly changed appearance.
            bool select = Selected;

            Selected = select;

            // The overlay needs its own layer before Layer.Opacity can be set. An opacity of 0.65
            // leaves the content behind it partly visible.
            boxLoading.WantsLayer = true;
            boxLoading.FillColor = dark ? NSColor.Black : NSColor.White;
            boxLoading.Layer.Opacity = 0.65f;

            // The loading label uses 60% alpha, white in dark mode and black in light.
            lblLoading.TextColor = dark ? NSColor.FromRgba(255, 255, 255, 0.6f) : NSColor.FromRgba(0, 0, 0, 0.6f);

            // Each layout pass picks the dark or light icon variant by name.
            imgPlayVideo.Image = dark ? NSImage.ImageNamed("tbar_play_dark") : NSImage.ImageNamed("tbar_play_light");
            imgPlaylistIcon.Image = dark ? NSImage.ImageNamed("tbar_playlist_dark") : NSImage.ImageNamed("tbar_playlist_light");

            imgThumbnailChannels.Image = dark ? NSImage.ImageNamed("video_dark") : NSImage.ImageNamed("video_light");

            base.ViewWillLayout();
        }

        /// <summary>
        /// Lays the cell out for width w. The loading overlay and the three containers take width w
        /// at boxContainer's height, the spinner goes to x = w / 2 - 8, and the bottom boxes are
        /// right-aligned 13 points from the edge. Example: w = 600 with a 120-wide bottom box puts
        /// the box at x = 467, and a title starting at x = 10 becomes 457 wide.
        /// </summary>
        public void Resize(double w)
        {
            boxLoading.SetFrameSize(new CGSize(w, boxContainer.Frame.Height));
            progressLoading.SetFrameOrigin(new CGPoint((w / 2) - 8, progressLoading.Frame.Y));
            boxContainer.SetFrameSize(new CGSize(w, boxContainer.Frame.Height));
            boxContainerChannel.SetFrameSize(new CGSize(w, boxContainer.Frame.Height));
            boxContainerPlaylist.SetFrameSize(new CGSize(w, boxContainer.Frame.Height));
            bottomBoxNormal.SetFrameOrigin(new CGPoint(w - bottomBoxNormal.Frame.Width - 13, bottomBoxNormal.Frame.Y));
            bottomBoxHover.SetFrameOrigin(new CGPoint(w - bottomBoxHover.Frame.Width - 13, bottomBoxHover.Frame.Y));
            // Runs after the bottom box is moved, because the title width is measured up to that
            // box's new left edge.
            txtTitle.SetFrameSize(new CGSize(bottomBoxNormal.Frame.X - txtTitle.Frame.X, txtTitle.Frame.Height));

            bottomBoxPlaylistsNormal.SetFrameOrigin(new CGPoint(w - bottomBoxPlaylistsNormal.Frame.Width - 13, bottomBoxPlaylistsNormal.Frame.Y));
            bottomBoxPlaylistsHover.SetFrameOrigin(new CGPoint(w - bottomBoxPlaylistsHover.Frame.Width - 13, bottomBoxPlaylistsHover.Frame.Y));
            txtTitlePlaylist.SetFrameSize(new CGSize(bottomBoxPlaylistsNormal.Frame.X - txtTitlePlaylist.Frame.X, txtTitlePlaylist.Frame.Height));

            bottomBoxChannelsNormal.SetFrameOrigin(new CGPoint(w - bottomBoxChannelsNormal.Frame.Width - 13, bottomBoxChannelsNormal.Frame.Y));
            // The channel title is measured against its only bottom box, the normal one.
            txtTitleChannel.SetFrameSize(new CGSize(bottomBoxChannelsNormal.Frame.X - txtTitleChannel.Frame.X, txtTitleChannel.Frame.Height));
        }

        /// <summary>
        /// Links the view back to this controller before anything else so the view can reach it.
        /// The width comes from the main window minus 20, or else from Helper.MainWindowWidth minus
        /// 20. If neither is available, the nib size is kept.
        /// </summary>
        public override void ViewDidLoad()
        {
            View.ParentController = this;

            if (NSApplication.SharedApplication.MainWindow != null)
            {
                Resize(NSApplication.SharedApplication.MainWindow.Frame.Width - 20);
            }
            else if (Helper.MainWindowWidth > 0)
            {
                Resize(Helper.MainWindowWidth - 20);
            }

            boxPlaylistInfo.WantsLayer = true;

            // Both alternate containers go to y = 185 whatever their position in the nib.
            boxContainerPlaylist.SetFrameOrigin(new CGPoint(0, 185));
            boxContainerChannel.SetFrameOrigin(new CGPoint(0, 185));

            imgThumbnail.WantsLayer = imgThumbnailPlaylists.WantsLayer = true;

            // Each button handler forwards to a method that hands the stored feed to
            // FeedViewDelegate.
            btnDownload.Activated += (sender, e) =>
            {
                DownloadClicked();
            };

            btnFlashDownload.Activated += (sender, e) =>
            {
                FlashDownloadClicked();
            };

            btnDownloadPlaylist.Activated += (sender, e) =>
            {
                DownloadGroupClicked();
            };

            btnFlashDownloadPlaylist.Activated += (sender, e) =>
            {
                FlashDownloadGroupClicked();
            };

            base.ViewDidLoad();
        }

        /// <summary>
        /// All four click handlers require the view's direct superview to be an NSCollectionView
        /// whose Delegate is a FeedViewDelegate. If either "as" cast yields null, the call throws
        /// NullReferenceException.
        /// </summary>
        void DownloadClicked()
        {
            ((View.Superview as NSCollectionView).Delegate as FeedViewDelegate).DownloadItemClicked(feed);
        }

        void FlashDownloadClicked()
        {
            ((View.Superview as NSCollectionView).Delegate as FeedViewDelegate).FlashDownloadItemClicked(feed);
        }

        void DownloadGroupClicked()
        {
            ((View.Superview as NSCollectionView).Delegate as FeedViewDelegate).DownloadGroupClicked(feed);
        }

        void FlashDownloadGroupClicked()
        {
            ((View.Superview as NSCollectionView).Delegate as FeedViewDelegate).FlashDownloadGroupClicked(feed);
        }

        /// <summary>
        /// A right-click first tells the delegate which feed is manually selected and highlights
        /// this cell, then passes the event on. Outside a collection view only the base handling
        /// runs.
        /// </summary>
        public override void RightMouseDown(NSEvent theEvent)
        {
            if (View.Superview is NSCollectionView)
            {
                ((View.Superview as NSCollectionView).Delegate as FeedViewDelegate).SetManualSelection(feed);
                Selected = true;
            }

            base.RightMouseDown(theEvent);
        }

        public override void MouseUp(NSEvent theEvent)
        {
            // A ClickCount above 1 covers the second and later clicks of a run, so a triple click
            // also triggers ItemDoubleClicked.
            if (theEvent.ClickCount > 1)
            {
                ((View.Superview as NSCollectionView).Delegate as FeedViewDelegate).ItemDoubleClicked(feed);
            }

            base.MouseUp(theEvent);
        }

        public FeedItemTableController(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public FeedItemTableController(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Loads the FeedItemTable nib from the main bundle. The other two constructors serve
        /// native wrapping and nib decoding.
        /// </summary>
        public FeedItemTableController()
            : base("FeedItemTable", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
        }

        #region Actions

        /// <summary>
        /// Takes the same route as a double click; a null sender ends the command with no effect.
        /// </summary>
        [Action("Play_Command:")]
        void Play_Command(NSObject sender)
        {
            if (sender == null)
                return;

            ((View.Superview as NSCollectionView).Delegate as FeedViewDelegate).ItemDoubleClicked(feed);
        }

        /// <summary>
        /// Asks the delegate to play the feed as a playlist, with the same null-sender check.
        /// </summary>
        [Action("PlayPlaylist_Command:")]
        void PlayPlaylist_Command(NSObject sender)
        {
            if (sender == null)
                return;

            ((View.Superview as NSCollectionView).Delegate as FeedViewDelegate).PlayPlaylist(feed);
        }

        #endregion

        /// <summary>
        /// Hides the base View behind a direct cast, so a view of any other class throws
        /// InvalidCastException here and in every member that uses View.
        /// </summary>
        public new FeedItemTable View
        {
            get
            {
                return (FeedItemTable)base.View;
            }
        }

        #region Outlets

        /// <summary>
        /// Outlets are filled from the nib when the view loads, and the members above assume
        /// loading has happened.
        /// </summary>
        [Outlet]
        NSBox bottomBoxChannelsNormal { get; set; }

        [Outlet]
        NSBox bottomBoxHover { get; set; }

        [Outlet]
        NSBox bottomBoxNormal { get; set; }

        [Outlet]
        NSBox bottomBoxPlaylistsHover { get; set; }

        [Outlet]
        NSBox bottomBoxPlaylistsNormal { get; set; }

        [Outlet]
        NSBox boxContainer { get; set; }

        [Outlet]
        NSBox boxContainerChannel { get; set; }

        [Outlet]
        NSBox boxContainerPlaylist { get; set; }

        [Outlet]
        NSBox boxLoading { get; set; }

        [Outlet]
        NSBox boxPlay { get; set; }

        [Outlet]
        NSBox boxPlaylistInfo { get; set; }

        [Outlet]
        NSBox boxPlayPlaylist { get; set; }

        [Outlet]
        TelmeLin.VDButtonCursor btnDownload { get; set; }

        [Outlet]
        TelmeLin.VDButtonCursor btnDownloadPlaylist { get; set; }

        [Outlet]
        TelmeLin.VDButtonCursor btnFlashDownload { get; set; }

        [Outlet]
        TelmeLin.VDButtonCursor btnFlashDownloadPlaylist { get; set; }

        [Outlet]
        NSButton btnPlay { get; set; }

        [Outlet]
        NSButton btnPlayPlaylist { get; set; }

        [Outlet]
        NSImageView imgPlaylistIcon { get; set; }

        [Outlet]
        NSImageView imgPlayVideo { get; set; }

        [Outlet]
        NSImageView imgThumbnail { get; set; }

        [Outlet]
        NSImageView imgThumbnailChannels { get; set; }

        [Outlet]
        NSImageView imgThumbnailPlaylists { get; set; }

        [Outlet]
        NSTextField lblLoading { get; set; }

        [Outlet]
        NSProgressIndicator progressLoading { get; set; }

        [Outlet]
        NSTextField txtDateAdd { get; set; }

        [Outlet]
        NSTextField txtDateAddChannel { get; set; }

        [Outlet]
        NSTextField txtDateAddPlaylist { get; set; }

        [Outlet]
        NSTextField txtDuration { get; set; }

        [Outlet]
        NSTextField txtGroupSizeChannel { get; set; }

        [Outlet]
        NSTextField txtGroupSizePlaylist { get; set; }

        [Outlet]
        NSTextField txtSource { get; set; }

        [Outlet]
        NSTextField txtSourceChannel { get; set; }

        [Outlet]
        NSTextField txtSourcePlaylist { get; set; }

        [Outlet]
        NSTextField txtTitle { get; set; }

        [Outlet]
        NSTextField txtTitleChannel { get; set; }

        [Outlet]
        NSTextField txtTitlePlaylist { get; set; }

        /// <summary>
        /// Disposes each non-null outlet and nulls its property, so a repeated call skips what is
        /// already released.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (bottomBoxChannelsNormal != null) {
                bottomBoxChannelsNormal.Dispose();
                bottomBoxChannelsNormal = null;
            }

            if (bottomBoxHover != null) {
                bottomBoxHover.Dispose();
                bottomBoxHover = null;
            }

            if (bottomBoxNormal != null) {
                bottomBoxNormal.Dispose();
                bottomBoxNormal = null;
            }

            if (bottomBoxPlaylistsHover != null) {
                bottomBoxPlaylistsHover.Dispose();
                bottomBoxPlaylistsHover = null;
            }

            if (imgPlayVideo != null) {
                imgPlayVideo.Dispose();
                imgPlayVideo = null;
            }

            if (bottomBoxPlaylistsNormal != null) {
                bottomBoxPlaylistsNormal.Dispose();
                bottomBoxPlaylistsNormal = null;
            }

            if (boxContainer != null) {
                boxContainer.Dispose();
                boxContainer = null;
            }

            if (boxContainerChannel != null) {
                boxContainerChannel.Dispose();
                boxContainerChannel = null;
            }

            if (boxContainerPlaylist != null) {
                boxContainerPlaylist.Dispose();
                boxContainerPlaylist = null;
            }

            if (boxLoading != null) {
                boxLoading.Dispose();
                boxLoading = null;
            }

            if (boxPlay != null) {
                boxPlay.Dispose();
                boxPlay = null;
            }

            if (boxPlaylistInfo != null) {
                boxPlaylistInfo.Dispose();
                boxPlaylistInfo = null;
            }

            if (boxPlayPlaylist != null) {
                boxPlayPlaylist.Dispose();
                boxPlayPlaylist = null;
            }

            if (btnDownload != null) {
                btnDownload.Dispose();
                btnDownload = null;
            }

            if (btnDownloadPlaylist != null) {
                btnDownloadPlaylist.Dispose();
                btnDownloadPlaylist = null;
            }

            if (btnFlashDownload != null) {
                btnFlashDownload.Dispose();
                btnFlashDownload = null;
            }

            if (btnFlashDownloadPlaylist != null) {
                btnFlashDownloadPlaylist.Dispose();
                btnFlashDownloadPlaylist = null;
            }

            if (btnPlay != null) {
                btnPlay.Dispose();
                btnPlay = null;
            }

            if (btnPlayPlaylist != null) {
                btnPlayPlaylist.Dispose();
                btnPlayPlaylist = null;
            }

            if (imgPlaylistIcon != null) {
                imgPlaylistIcon.Dispose();
                imgPlaylistIcon = null;
            }

            if (imgThumbnail != null) {
                imgThumbnail.Dispose();
                imgThumbnail = null;
            }

            if (imgThumbnailChannels != null) {
                imgThumbnailChannels.Dispose();
                imgThumbnailChannels = null;
            }

            if (imgThumbnailPlaylists != null) {
                imgThumbnailPlaylists.Dispose();
                imgThumbnailPlaylists = null;
            }

            if (lblLoading != null) {
                lblLoading.Dispose();
                lblLoading = null;
            }

            if (progressLoading != null) {
                progressLoading.Dispose();
                progressLoading = null;
            }

            if (txtDateAdd != null) {
                txtDateAdd.Dispose();
                txtDateAdd = null;
            }

            if (txtDateAddChannel != null) {
                txtDateAddChannel.Dispose();
                txtDateAddChannel = null;
            }

            if (txtDateAddPlaylist != null) {
                txtDateAddPlaylist.Dispose();
                txtDateAddPlaylist = null;
            }

            if (txtDuration != null) {
                txtDuration.Dispose();
                txtDuration = null;
            }

            if (txtGroupSizeChannel != null) {
                txtGroupSizeChannel.Dispose();
                txtGroupSizeChannel = null;
            }

            if (txtGroupSizePlaylist != null) {
                txtGroupSizePlaylist.Dispose();
                txtGroupSizePlaylist = null;
            }

            if (txtSource != null) {
                txtSource.Dispose();
                txtSource = null;
            }

            if (txtSourceChannel != null) {
                txtSourceChannel.Dispose();
                txtSourceChannel = null;
            }

            if (txtSourcePlaylist != null) {
                txtSourcePlaylist.Dispose();
                txtSourcePlaylist = null;
            }

            if (txtTitle != null) {
                txtTitle.Dispose();
                txtTitle = null;
            }

            if (txtTitleChannel != null) {
                txtTitleChannel.Dispose();
                txtTitleChannel = null;
            }

            if (txtTitlePlaylist != null) {
                txtTitlePlaylist.Dispose();
                txtTitlePlaylist = null;
            }
        }

        #endregion
    }
}
