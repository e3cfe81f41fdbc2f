/*
 * Drives one cell of a collection view that shows a search or clipboard result in a video,
 * playlist or channel layout, each with its own container, bottom bar, hover bar and text fields
 * from the SearchItemTable nib. Clicks and button actions treat the view's superview as an
 * NSCollectionView and pass the bound Search item to that view's delegate when it is a
 * SearchViewDelegate or ClipboardViewDelegate. The Selected setter, ResetFontColor and
 * ViewWillLayout recolor the outlets for selection and dark mode, SwitchMouseOver swaps normal and
 * hover bars, and Resize fits all layouts to a given width.
 */
using AppKit;
using Foundation;
using ObjCRuntime;
using System;
using System.Linq;
using CoreGraphics;
using VD.Core.Localization;
using TelmeLin.Common;
using TelmeLin.ViewControllers.Search;
using TelmeLin.CollectionViews.Clipboard;

namespace VD.Mac.TableViews.Search
{
	/// <summary>
	/// Registered under this name so the Objective-C runtime and the nib can create the item;
	/// ViewDidLoad dereferences the outlets below, so they have to be connected in that nib.
	/// </summary>
	[Register ("SearchItemTableController")]
	public class SearchItemTableController : NSCollectionViewItem
    {
		/// <summary>
		/// Backing store for Search; every delegate call in this class passes this value, so it is
		/// the item the cell acts on.
		/// </summary>
		private SearchResultModel searchItem;
		/// <summary>
		/// Exported as a key-value property; wrapping the assignment in WillChangeValue and
		/// DidChangeValue notifies observers and bindings keyed on "Search", which a plain field
		/// write would not.
		/// </summary>
		[Export ("Search")]
		public SearchResultModel Search
		{
			get
			{
				return searchItem;
			}
			set
			{
				this.WillChangeValue ("Search");
				searchItem = value;
				this.DidChangeValue ("Search");
			}
		}

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
        }

        /// <summary>
        /// Sizes the cell before first display. With a main window 1000 wide it calls Resize(980);
        /// with no main window it falls back to Helper.MainWindowWidth minus 20, and if that is not
        /// positive the nib widths stay as they are.
        /// </summary>
        public override void ViewDidLoad()
        {
            View.ParentController = this;
            this.boxPlaylistInfo.WantsLayer = true;
            if (NSApplication.SharedApplication.MainWindow != null)
            {
                Resize(NSApplication.SharedApplication.MainWindow.Frame.Width - 20);
            }
            else if (Helper.MainWindowWidth > 0)
            {
                Resize(Helper.MainWindowWidth - 20);
            }
            // Starts the channel label in the follow state; FollowChannelClicked later compares
            // this text to decide which command to send.
            this.lblChannelAction.StringValue = LocExtension.GetString("FollowButton");
            // Thumbnails are stretched on both axes to fill their views rather than keeping their
            // aspect ratio.
            this.imgThumbnail.ImageScaling = NSImageScale.AxesIndependently;
            this.imgThumbnailsPlaylists.ImageScaling = NSImageScale.AxesIndependently;
            this.imgThumbnailChannels.ImageScaling = NSImageScale.AxesIndependently;
            // The playlist and channel containers are both placed at origin (0, 185), so they
            // occupy the same spot.
            this.boxContainerPlaylist.SetFrameOrigin(new CGPoint(0, 185));
            this.boxContainerChannel.SetFrameOrigin(new CGPoint(0, 185));
            base.ViewDidLoad();
        }

        /// <summary>
        /// Finds the collection view holding this item and sends follow for searchItem to its
        /// delegate; a delegate of any other type gets no call. The four Call* helpers share this
        /// dispatch and differ only in the delegate method they call.
        /// </summary>
        void CallFollowCommand()
        {
            var collectionView = View.Superview as NSCollectionView;
            if (collectionView.Delegate is SearchViewDelegate)
            {
                (collectionView.Delegate as SearchViewDelegate).FollowGroupClicked(searchItem);
            }
            else if (collectionView.Delegate is ClipboardViewDelegate)
            {
                (collectionView.Delegate as ClipboardViewDelegate).FollowGroup(searchItem);
            }
        }

        /// <summary>
        /// Unfollow counterpart, used by FollowChannelClicked when the label no longer reads the
        /// follow text.
        /// </summary>
        void CallUnfollowCommand()
        {
            var collectionView = View.Superview as NSCollectionView;
            if (collectionView.Delegate is SearchViewDelegate)
            {
                (collectionView.Delegate as SearchViewDelegate).UnfollowGroupClicked(searchItem);
            }
            else if (collectionView.Delegate is ClipboardViewDelegate)
            {
                (collectionView.Delegate as ClipboardViewDelegate).UnfollowGroup(searchItem);
            }
        }

        /// <summary>
        /// Shared by the video and playlist download buttons; only the item is passed on, not which
        /// button was pressed.
        /// </summary>
        void CallDownloadCommand()
        {
            var collectionView = View.Superview as NSCollectionView;
            if (collectionView.Delegate is SearchViewDelegate)
            {
                (collectionView.Delegate as SearchViewDelegate).DownloadItemClicked(searchItem);
            }
            else if (collectionView.Delegate is ClipboardViewDelegate)
            {
                (collectionView.Delegate as ClipboardViewDelegate).DownloadItemClicked(searchItem);
            }
        }

        /// <summary>
        /// Same routing as CallDownloadCommand, for the two flash download buttons.
        /// </summary>
        void CallFlashDownloadCommand()
        {
            var collectionView = View.Superview as NSCollectionView;
            if (collectionView.Delegate is SearchViewDelegate)
            {
                (collectionView.Delegate as SearchViewDelegate).FlashDownloadItemClicked(searchItem);
            }
            else if (collectionView.Delegate is ClipboardViewDelegate)
            {
                (collectionView.Delegate as ClipboardViewDelegate).FlashDownloadItemClicked(searchItem);
            }
        }

        /// <summary>
        /// Before the base handles a right click, the item names itself the delegate's manual
        /// selection and marks itself selected, so the delegate and the highlight both point at
        /// this item.
        /// </summary>
        public override void RightMouseDown(NSEvent theEvent)
        {
            if (View.Superview is NSCollectionView)
            {
                var collectionView = View.Superview as NSCollectionView;
                if (collectionView.Delegate is SearchViewDelegate)
                {
                    (collectionView.Delegate as SearchViewDelegate).SetManualSelection(searchItem);
                }
                else if (collectionView.Delegate is ClipboardViewDelegate)
                {
                    (collectionView.Delegate as ClipboardViewDelegate).SetManualSelection(searchItem);
                }
                this.Selected = true;
            }
            base.RightMouseDown(theEvent);
        }

        public override void MouseDown(NSEvent theEvent)
        {
            // A Command-click skips the manual selection and highlight and goes only to the base
            // handler; a plain click selects this item the same way RightMouseDown does.
            if (!theEvent.ModifierFlags.HasFlag(NSEventModifierMask.CommandKeyMask)
                && View.Superview is NSCollectionView)
            {
                var collectionView = View.Superview as NSCollectionView;
                if (collectionView.Delegate is SearchViewDelegate)
                {
                    (collectionView.Delegate as SearchViewDelegate).SetManualSelection(searchItem);
                }
                else if (collectionView.Delegate is ClipboardViewDelegate)
                {
                    (collectionView.Delegate as ClipboardViewDelegate).SetManualSelection(searchItem);
                }
                // Setting Selected runs the override below, which recolors the cell.
                this.Selected = true;
            }
            base.MouseDown(theEvent);
        }

        public override void MouseUp(NSEvent theEvent)
        {
            // The release of a double-click (ClickCount 2 or more) acts like the play button,
            // sending searchItem to the delegate's ItemDoubleClicked; a single click only reaches
            // the base.
            if (theEvent.ClickCount > 1)
            {
                var collectionView = View.Superview as NSCollectionView;
                if (collectionView.Delegate is SearchViewDelegate)
                {
                    (collectionView.Delegate as SearchViewDelegate).ItemDoubleClicked(searchItem);
                }
                else if (collectionView.Delegate is ClipboardViewDelegate)
                {
                    (collectionView.Delegate as ClipboardViewDelegate).ItemDoubleClicked(searchItem);
                }
            }
            base.MouseUp(theEvent);
        }

        /// <summary>
        /// Shows the hover variant of every layout's bottom bar when hover is true and the normal
        /// variant otherwise. All three pairs flip together, so after the call each pair has
        /// exactly one visible box whichever layout is showing.
        /// </summary>
        public void SwitchMouseOver(bool hover, bool overThumbnail)
        {
            if (hover) // switch to hover layer
            {
                this.bottomBox.Hidden = true;
                this.bottomBoxHover.Hidden = false;
                this.bottomBoxPlaylists.Hidden = true;
                this.bottomBoxPlaylistsHover.Hidden = false;
                this.bottomBoxChannels.Hidden = true;
                this.bottomBoxChannelsHover.Hidden = false;
            }
            else // switch to normal layer
            {
                this.bottomBoxHover.Hidden = true;
                this.bottomBox.Hidden = false;
                this.bottomBoxPlaylistsHover.Hidden = true;
                this.bottomBoxPlaylists.Hidden = false;
                this.bottomBoxChannelsHover.Hidden = true;
                this.bottomBoxChannels.Hidden = false;
            }
        }

        /// <summary>
        /// Sets the channel label from the subscription state; FollowChannelClicked compares
        /// against this same text, so the label also holds the follow state.
        /// </summary>
        public void SetChannelAction(bool subscribed)
        {
            this.lblChannelAction.StringValue = subscribed ? LocExtension.GetString("Unsubscribe") : LocExtension.GetString("FollowButton");
        }
        /// <summary>
        /// Every assignment, even of the current value, reapplies the selected or unselected color
        /// scheme; ViewWillLayout depends on this to refresh colors.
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
                    // Selected scheme: fixed-color background, white text, a light channel button
                    // with a dark label, and the white download and flash icons.
                    this.BackgroundColor = NSColor.FromRgb(31, 118, 250);
                    this.ForegroundColor = NSColor.White;
                    this.boxChannelAction.FillColor = NSColor.FromRgb(247, 247, 247);
                    this.lblChannelAction.TextColor = NSColor.FromRgb(38, 38, 38);
                    this.btnDownloadVideo.Image = NSImage.ImageNamed("download-white.png");
                    this.btnFlashDownloadVideo.Image = NSImage.ImageNamed("flash-white.png");
                    this.btnDownloadPlaylist.Image = NSImage.ImageNamed("download-white.png");
                    this.btnFlashDownloadPlaylist.Image = NSImage.ImageNamed("flash-white.png");
                }
                else
                {
                    // Unselected scheme: clear background, appearance-dependent text from
                    // ResetFontColor, and the channel button and icon colors reversed from the
                    // selected scheme.
                    this.BackgroundColor = NSColor.Clear;
                    ResetFontColor();
                    this.boxChannelAction.FillColor = NSColor.FromRgb(31, 118, 250);
                    this.lblChannelAction.TextColor = NSColor.White;
                    this.btnDownloadVideo.Image = NSImage.ImageNamed("download-blue.png");
                    this.btnFlashDownloadVideo.Image = NSImage.ImageNamed("flash-blue.png");
                    this.btnDownloadPlaylist.Image = NSImage.ImageNamed("download-blue.png");
                    this.btnFlashDownloadPlaylist.Image = NSImage.ImageNamed("flash-blue.png");
                }
            }
        }

        /// <summary>
        /// Reads boxContainer only but writes all three layout containers, so the getter stands for
        /// the others only while colors are set through this property.
        /// </summary>
        public NSColor BackgroundColor
        {
            get
            {
                return this.boxContainer.FillColor;
            }
            set
            {
                this.boxContainer.FillColor = value;
                this.boxContainerPlaylist.FillColor = value;
                this.boxContainerChannel.FillColor = value;
            }
        }

        /// <summary>
        /// Like BackgroundColor, reads txtTitle only but writes the title, date, source and group
        /// size fields of all three layouts plus txtDuration.
        /// </summary>
        public NSColor ForegroundColor
        {
            get
            {
                return this.txtTitle.TextColor;
            }
            set
            {
                this.txtTitle.TextColor = value;
                this.txtTitlePlaylists.TextColor = value;
                this.txtTitleChannels.TextColor = value;
                this.txtDateAdd.TextColor = value;
                this.txtDateAddPlaylist.TextColor = value;
                this.txtDateAddChannel.TextColor = value;
                this.txtSource.TextColor = value;
                this.txtSourcePlaylist.TextColor = value;
                this.txtSourceChannel.TextColor = value;
                this.txtDuration.TextColor = value;
                this.txtGroupSizeChannel.TextColor = value;
                this.txtGroupSizePlaylist.TextColor = value;
            }
        }

        /// <summary>
        /// Restores the unselected text colors for the current appearance. Secondary fields get
        /// black at 72% opacity in light mode or white at 72% in dark mode, and the three titles
        /// get a more opaque 82%. The chained assignments give each group a single shared NSColor.
        /// </summary>
        public void ResetFontColor()
        {
            var isDarkMode = Helper.IsViewInDarkMode(View);

            this.txtDateAdd.TextColor = this.txtDateAddChannel.TextColor = this.txtDateAddPlaylist.TextColor = this.txtSource.TextColor = this.txtSourceChannel.TextColor = this.txtSourcePlaylist.TextColor = this.txtDuration.TextColor
                 = this.txtGroupSizeChannel.TextColor = this.txtGroupSizePlaylist.TextColor = !isDarkMode ? NSColor.FromRgba(0, 0, 0, 0.72F) : NSColor.FromRgba(255, 255, 255, 0.72F);

            this.txtTitle.TextColor = this.txtTitleChannels.TextColor = this.txtTitlePlaylists.TextColor
                = !isDarkMode ? NSColor.FromRgba(0, 0, 0, 0.82F) : NSColor.FromRgba(255, 255, 255, 0.82F);
        }

        /// <summary>
        /// Runs on every layout pass. Reassigning Selected to itself reapplies the color scheme so
        /// ResetFontColor picks up the current light or dark mode, then the playlist icon, play
        /// icon and channel thumbnail are swapped to their dark or light images.
        /// </summary>
        public override void ViewWillLayout()
        {
            this.Selected = this.Selected;
            var isDarkMode = Helper.IsViewInDarkMode(View);

            this.imgPlaylistIcon.Image = isDarkMode ? NSImage.ImageNamed("tbar_playlist_dark") : NSImage.ImageNamed("tbar_playlist_light");
            this.imgPlayVideo.Image = isDarkMode ? NSImage.ImageNamed("tbar_play_dark") : NSImage.ImageNamed("tbar_play_light");
            this.imgThumbnailChannels.Image = isDarkMode ? NSImage.ImageNamed("video_dark") : NSImage.ImageNamed("video_light");
            base.ViewWillLayout();
        }

        /// it could be the param looks like MainWindowWidth - 20
        public void Resize(double w)
        {
            // All three containers take width w at boxContainer's height. Each bottom bar is
            // placed 13 points from the right edge, and each title then fills the space up to its
            // bar. Example: w = 980 with a bar 200 wide gives x = 980 - 200 - 13 = 767, and a
            // title starting at x = 20 becomes 767 - 20 = 747 wide.
            boxContainer.SetFrameSize(new CGSize(w, boxContainer.Frame.Height));
            boxContainerChannel.SetFrameSize(new CGSize(w, boxContainer.Frame.Height));
            boxContainerPlaylist.SetFrameSize(new CGSize(w, boxContainer.Frame.Height));

            bottomBox.SetFrameOrigin(new CGPoint(w - bottomBox.Frame.Width - 13, bottomBox.Frame.Y));
            bottomBoxHover.SetFrameOrigin(new CGPoint(w - bottomBoxHover.Frame.Width - 13, bottomBoxHover.Frame.Y));
            // The title width reads the bar's new X, so the bar has to be moved before the title
            // is sized.
            txtTitle.SetFrameSize(new CGSize(bottomBox.Frame.X - txtTitle.Frame.X, txtTitle.Frame.Height));

            bottomBoxPlaylists.SetFrameOrigin(new CGPoint(w - bottomBoxPlaylists.Frame.Width - 13, bottomBoxPlaylists.Frame.Y));
            bottomBoxPlaylistsHover.SetFrameOrigin(new CGPoint(w - bottomBoxPlaylistsHover.Frame.Width - 13, bottomBoxPlaylistsHover.Frame.Y));
            txtTitlePlaylists.SetFrameSize(new CGSize(bottomBoxPlaylists.Frame.X - txtTitlePlaylists.Frame.X, txtTitlePlaylists.Frame.Height));

            bottomBoxChannels.SetFrameOrigin(new CGPoint(w - bottomBoxChannels.Frame.Width - 13, bottomBoxChannels.Frame.Y));
            bottomBoxChannelsHover.SetFrameOrigin(new CGPoint(w - bottomBoxChannelsHover.Frame.Width - 13, bottomBoxChannelsHover.Frame.Y));
            txtTitleChannels.SetFrameSize(new CGSize(bottomBoxChannels.Frame.X - txtTitleChannels.Frame.X, txtTitleChannels.Frame.Height));
        }

        #region Constructors

        // Called when created from unmanaged code
        public SearchItemTableController (IntPtr handle) : base (handle)
		{
            Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SearchItemTableController (NSCoder coder) : base (coder)
		{
            Initialize ();
		}
		
		// Call to load from the XIB/NIB file
		public SearchItemTableController () : base ("SearchItemTable", NSBundle.MainBundle)
		{
			Initialize ();
		}
		
		// Shared initialization code
		void Initialize ()
		{
		}

		#endregion

		//strongly typed view accessor
		public new SearchItemTable View {
			// Casts the base view, so reading View throws InvalidCastException if the nib's root
			// view is not a SearchItemTable.
			get {
				return (SearchItemTable)base.View;
			}
		}

		/// <summary>
		/// Outlets are wired by the nib; names containing Playlist or Channel belong to those
		/// layouts, and the Hover boxes are the alternates that SwitchMouseOver shows.
		/// </summary>
		[Outlet]
		AppKit.NSBox bottomBox { get; set; }

		[Outlet]
		AppKit.NSBox bottomBoxChannels { get; set; }

		[Outlet]
		AppKit.NSBox bottomBoxChannelsHover { get; set; }

		[Outlet]
		AppKit.NSBox bottomBoxHover { get; set; }

		[Outlet]
		AppKit.NSBox bottomBoxPlaylists { get; set; }

		[Outlet]
		AppKit.NSBox bottomBoxPlaylistsHover { get; set; }

		[Outlet]
		AppKit.NSBox boxChannelAction { get; set; }

		[Outlet]
		AppKit.NSBox boxContainer { get; set; }

		[Outlet]
		AppKit.NSBox boxContainerChannel { get; set; }

		[Outlet]
		AppKit.NSBox boxContainerPlaylist { get; set; }

		[Outlet]
		AppKit.NSBox boxPlay { get; set; }

		[Outlet]
		AppKit.NSBox boxPlaylistInfo { get; set; }

		[Outlet]
		AppKit.NSBox boxPlayPlaylist { get; set; }

		[Outlet]
		AppKit.NSButton btnChannelAction { get; set; }

		[Outlet]
		AppKit.NSButton btnDownloadPlaylist { get; set; }

		[Outlet]
		AppKit.NSButton btnDownloadVideo { get; set; }

		[Outlet]
		AppKit.NSButton btnFlashDownloadPlaylist { get; set; }

		[Outlet]
		AppKit.NSButton btnFlashDownloadVideo { get; set; }

		[Outlet]
		AppKit.NSButton btnPlay { get; set; }

		[Outlet]
		AppKit.NSButton btnPlayPlaylist { get; set; }

		[Outlet]
		AppKit.NSImageView imgPlaylistIcon { get; set; }

		[Outlet]
		AppKit.NSImageView imgPlayVideo { get; set; }

		[Outlet]
		AppKit.NSImageView imgThumbnail { get; set; }

		[Outlet]
		AppKit.NSImageView imgThumbnailChannels { get; set; }

		[Outlet]
		AppKit.NSImageView imgThumbnailsPlaylists { get; set; }

		[Outlet]
		AppKit.NSTextField lblChannelAction { get; set; }

		[Outlet]
		AppKit.NSTextField txtDateAdd { get; set; }

		[Outlet]
		AppKit.NSTextField txtDateAddChannel { get; set; }

		[Outlet]
		AppKit.NSTextField txtDateAddPlaylist { get; set; }

		[Outlet]
		AppKit.NSTextField txtDuration { get; set; }

		[Outlet]
		AppKit.NSTextField txtGroupSizeChannel { get; set; }

		[Outlet]
		AppKit.NSTextField txtGroupSizePlaylist { get; set; }

		[Outlet]
		AppKit.NSTextField txtSource { get; set; }

		[Outlet]
		AppKit.NSTextField txtSourceChannel { get; set; }

		[Outlet]
		AppKit.NSTextField txtSourcePlaylist { get; set; }

		[Outlet]
		AppKit.NSTextField txtTitle { get; set; }

		[Outlet]
		AppKit.NSTextField txtTitleChannels { get; set; }

		[Outlet]
		AppKit.NSTextField txtTitlePlaylists { get; set; }

		/// <summary>
		/// Each action returns early on a null sender. The playlist and video download actions both
		/// end in CallDownloadCommand.
		/// </summary>
		[Action ("DownloadPlaylistCommand:")]
		void DownloadPlaylistCommand (Foundation.NSObject sender)
		{
			if (sender == null)
			{
				return;
			}

			CallDownloadCommand();
		}
		[Action ("DownloadVideoCommand:")]
		void DownloadVideoCommand (Foundation.NSObject sender)
		{
			if (sender == null)
			{
				return;
			}

			CallDownloadCommand();
		}
		[Action ("FlashDownloadPlaylistCommand:")]
		void FlashDownloadPlaylistCommand (Foundation.NSObject sender)
		{
			if (sender == null)
			{
				return;
			}

			CallFlashDownloadCommand();
		}
		[Action ("FlashDownloadVideoCommand:")]
		void FlashDownloadVideoCommand (Foundation.NSObject sender)
		{
			if (sender == null)
			{
				return;
			}

			CallFlashDownloadCommand();
		}
		/// <summary>
		/// The label's current text is the follow state. If it equals the localized follow text,
		/// the cell sends follow and switches the label to the unsubscribe text; otherwise it sends
		/// unfollow and switches back. The label changes right after the delegate call, whatever
		/// the delegate did.
		/// </summary>
		[Action ("FollowChannelClicked:")]
		void FollowChannelClicked (Foundation.NSObject sender)
		{
			if (sender == null)
			{
				return;
			}

			if (this.lblChannelAction.StringValue == LocExtension.GetString("FollowButton"))
			{
				CallFollowCommand();
				this.lblChannelAction.StringValue = LocExtension.GetString("Unsubscribe");
			}
			else
			{
				CallUnfollowCommand();
				this.lblChannelAction.StringValue = LocExtension.GetString("FollowButton");
			}
		}

		/// <summary>
		/// Sends the play button to the delegate's ItemDoubleClicked, the same path as a
		/// double-click in MouseUp.
		/// </summary>
		[Action ("Play_Command:")]
		void Play_Command(NSObject sender)
		{
			if (sender == null)
			{
				return;
			}

			var collectionView = View.Superview as NSCollectionView;
			if (collectionView.Delegate is SearchViewDelegate)
			{
				(collectionView.Delegate as SearchViewDelegate).ItemDoubleClicked(searchItem);
			}
			else if (collectionView.Delegate is ClipboardViewDelegate)
			{
				(collectionView.Delegate as ClipboardViewDelegate).ItemDoubleClicked(searchItem);
			}
		}

		/// <summary>
		/// The playlist play button passes the item to the delegate's PlayPlaylist, using the same
		/// two-delegate dispatch as the other commands.
		/// </summary>
		[Action ("PlayPlaylist_Command:")]
		void PlayPlaylist_Command(NSObject sender)
		{
			if (sender == null)
			{
				return;
			}

			var collectionView = View.Superview as NSCollectionView;
			if (collectionView.Delegate is SearchViewDelegate)
			{
				(collectionView.Delegate as SearchViewDelegate).PlayPlaylist(searchItem);
			}
			else if (collectionView.Delegate is ClipboardViewDelegate)
			{
				(collectionView.Delegate as ClipboardViewDelegate).PlayPlaylist(searchItem);
			}
		}

		/// <summary>
		/// Disposes each connected outlet and clears its property. The null checks skip outlets
		/// that were never connected or were already released, so a second call does nothing more.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (bottomBox != null) {
				bottomBox.Dispose ();
				bottomBox = null;
			}

			if (bottomBoxChannels != null) {
				bottomBoxChannels.Dispose ();
				bottomBoxChannels = null;
			}

			if (bottomBoxChannelsHover != null) {
				bottomBoxChannelsHover.Dispose ();
				bottomBoxChannelsHover = null;
			}

			if (bottomBoxHover != null) {
				bottomBoxHover.Dispose ();
				bottomBoxHover = null;
			}

			if (bottomBoxPlaylists != null) {
				bottomBoxPlaylists.Dispose ();
				bottomBoxPlaylists = null;
			}

			if (bottomBoxPlaylistsHover != null) {
				bottomBoxPlaylistsHover.Dispose ();
				bottomBoxPlaylistsHover = null;
			}

			if (imgPlayVideo != null) {
				imgPlayVideo.Dispose ();
				imgPlayVideo = null;
			}

			if (boxChannelAction != null) {
				boxChannelAction.Dispose ();
				boxChannelAction = null;
			}

			if (boxContainer != null) {
				boxContainer.Dispose ();
				boxContainer = null;
			}

			if (boxContainerChannel != null) {
				boxContainerChannel.Dispose ();
				boxContainerChannel = null;
			}

			if (boxContainerPlaylist != null) {
				boxContainerPlaylist.Dispose ();
				boxContainerPlaylist = null;
			}

			if (boxPlay != null) {
				boxPlay.Dispose ();
				boxPlay = null;
			}

			if (boxPlaylistInfo != null) {
				boxPlaylistInfo.Dispose ();
				boxPlaylistInfo = null;
			}

			if (boxPlayPlaylist != null) {
				boxPlayPlaylist.Dispose ();
				boxPlayPlaylist = null;
			}

			if (btnChannelAction != null) {
				btnChannelAction.Dispose ();
				btnChannelAction = null;
			}

			if (btnDownloadPlaylist != null) {
				btnDownloadPlaylist.Dispose ();
				btnDownloadPlaylist = null;
			}

			if (btnDownloadVideo != null) {
				btnDownloadVideo.Dispose ();
				btnDownloadVideo = null;
			}

			if (btnFlashDownloadPlaylist != null) {
				btnFlashDownloadPlaylist.Dispose ();
				btnFlashDownloadPlaylist = null;
			}

			if (btnFlashDownloadVideo != null) {
				btnFlashDownloadVideo.Dispose ();
				btnFlashDownloadVideo = null;
			}

			if (btnPlay != null) {
				btnPlay.Dispose ();
				btnPlay = null;
			}

			if (btnPlayPlaylist != null) {
				btnPlayPlaylist.Dispose ();
				btnPlayPlaylist = null;
			}

			if (imgPlaylistIcon != null) {
				imgPlaylistIcon.Dispose ();
				imgPlaylistIcon = null;
			}

			if (imgThumbnail != null) {
				imgThumbnail.Dispose ();
				imgThumbnail = null;
			}

			if (imgThumbnailChannels != null) {
				imgThumbnailChannels.Dispose ();
				imgThumbnailChannels = null;
			}

			if (imgThumbnailsPlaylists != null) {
				imgThumbnailsPlaylists.Dispose ();
				imgThumbnailsPlaylists = null;
			}

			if (lblChannelAction != null) {
				lblChannelAction.Dispose ();
				lblChannelAction = null;
			}

			if (txtDateAdd != null) {
				txtDateAdd.Dispose ();
				txtDateAdd = null;
			}

			if (txtDateAddChannel != null) {
				txtDateAddChannel.Dispose ();
				txtDateAddChannel = null;
			}

			if (txtDateAddPlaylist != null) {
				txtDateAddPlaylist.Dispose ();
				txtDateAddPlaylist = null;
			}

			if (txtDuration != null) {
				txtDuration.Dispose ();
				txtDuration = null;
			}

			if (txtGroupSizeChannel != null) {
				txtGroupSizeChannel.Dispose ();
				txtGroupSizeChannel = null;
			}

			if (txtGroupSizePlaylist != null) {
				txtGroupSizePlaylist.Dispose ();
				txtGroupSizePlaylist = null;
			}

			if (txtSource != null) {
				txtSource.Dispose ();
				txtSource = null;
			}

			if (txtSourceChannel != null) {
				txtSourceChannel.Dispose ();
				txtSourceChannel = null;
			}

			if (txtSourcePlaylist != null) {
				txtSourcePlaylist.Dispose ();
				txtSourcePlaylist = null;
			}

			if (txtTitle != null) {
				txtTitle.Dispose ();
				txtTitle = null;
			}

			if (txtTitleChannels != null) {
				txtTitleChannels.Dispose ();
				txtTitleChannels = null;
			}

			if (txtTitlePlaylists != null) {
				txtTitlePlaylists.Dispose ();
				txtTitlePlaylists = null;
			}
		}
	}
}
