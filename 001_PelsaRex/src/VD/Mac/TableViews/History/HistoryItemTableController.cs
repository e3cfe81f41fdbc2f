/*
 * Drives one cell of a history collection view: it holds a HistoryItemModel and styles three
 * overlapping layouts (plain, playlist and channel containers) to the main window's width, to the
 * selection state and to dark mode. The History property is KVO-observable, so bindings in the
 * item's view update when a new model is assigned. ViewDidLoad sets View.ParentController back to
 * this controller, sizes the layouts and sets the label text. Clicks, double-clicks, right-clicks
 * and the download, flash-download and play buttons all go to the collection view's delegate, cast
 * to HistoryViewDelegate, and pass the current history model.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using TelmeLin.Common;
using TelmeLin.ViewControllers.History;
using VD.Core.Localization;

namespace VD.Mac.TableViews.History
{
	[Register("HistoryItemTableController")]
	public class HistoryItemTableController : NSCollectionViewItem
	{
		private HistoryItemModel history;
		/// <summary>
		/// The setter wraps the assignment in WillChangeValue/DidChangeValue with the key
		/// "History", which must match the Export name so key-value observers and bindings see the
		/// new model.
		/// </summary>
		[Export("History")]
		public HistoryItemModel History
		{
			get
			{
				return this.history;
			}
			set
			{
				WillChangeValue("History");
				this.history = value;
				DidChangeValue("History");
			}
		}
		
		public override void ViewDidLoad()
		{
			View.ParentController = this;
			boxPlaylistInfo.WantsLayer = true;
			// Width comes from the live main window if there is one, otherwise from
			// Helper.MainWindowWidth; with neither, Resize is skipped and the XIB sizes remain.
			// The 20 is taken off either way, e.g. an 820-wide window gives a 800-wide cell.
			if (NSApplication.SharedApplication.MainWindow != null)
			{
				Resize(NSApplication.SharedApplication.MainWindow.Frame.Width - 20);
			}
			else if (Helper.MainWindowWidth > 0)
			{
				Resize(Helper.MainWindowWidth - 20);
			}
			lblChannelAction.StringValue = LocExtension.GetString("FollowButton");
			imgThumbnail.ImageScaling = NSImageScale.AxesIndependently;
			imgThumbnailPlaylist.ImageScaling = NSImageScale.AxesIndependently;
			imgThumbnailChannel.ImageScaling = NSImageScale.AxesIndependently;
			// Both alternate containers get the same origin, so they sit over the same area and
			// the visible one decides the layout.
			boxContainerPlaylist.SetFrameOrigin(new CGPoint(0, 185));
			boxContainerChannel.SetFrameOrigin(new CGPoint(0, 185));
			base.ViewDidLoad();
		}
		
		/// <summary>
		/// Exactly one of the normal and hover boxes is visible after each call.
		/// </summary>
		public void SwitchMouseOver(bool hover, bool overThumbnail)
		{
			if (hover)
			{
				boxNormal.Hidden = true;
				boxHover.Hidden = false;
			}
			else
			{
				boxHover.Hidden = true;
				boxNormal.Hidden = false;
			}
		}
		public void ResetFontColor()
		{
			// Secondary text gets 0.72 alpha and titles 0.82, in white on dark appearance and
			// black on light, so titles stand out slightly more.
			bool dark = Helper.IsViewInDarkMode(View);
			txtDuration.TextColor = txtViewedChannel.TextColor = txtViewedPlaylist.TextColor = txtSource.TextColor = dark ? NSColor.FromRgba(255f, 255f, 255f, 0.72f) : NSColor.FromRgba(0f, 0f, 0f, 0.72f);
			txtTitle.TextColor = txtTitleChannel.TextColor = txtTitlePlaylist.TextColor = dark ? NSColor.FromRgba(255f, 255f, 255f, 0.82f) : NSColor.FromRgba(0f, 0f, 0f, 0.82f);
		}
		
		public NSColor BackgroundColor
		{
			get
			{
				// The getter reads only the plain container; the setter writes all three so every
				// layout variant shares one fill.
				return boxContainer.FillColor;
			}
			set
			{
				boxContainer.FillColor = value;
				boxContainerPlaylist.FillColor = value;
				boxContainerChannel.FillColor = value;
			}
		}
		public NSColor ForegroundColor
		{
			get
			{
				return txtTitle.TextColor;
			}
			set
			{
				txtTitle.TextColor = txtTitlePlaylist.TextColor = txtTitleChannel.TextColor = value;
				txtDuration.TextColor = txtViewedChannel.TextColor = txtViewedPlaylist.TextColor = txtDuration.TextColor = txtSource.TextColor = value;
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
				// The base value is stored first, so reading Selected inside later calls already
				// returns the new state.
				base.Selected = value;
				if (value)
				{
					// Selected items get a blue fill, white text and the white button images;
					// deselected items get a clear fill, appearance-dependent text and blue
					// images.
					BackgroundColor = NSColor.FromRgb(31, 118, 250);
					ForegroundColor = NSColor.White;
					btnDownload.Image = btnDownloadPlaylist.Image = NSImage.ImageNamed("download-white.png");
					btnFlashDownload.Image = btnFlashDownloadPlaylist.Image = NSImage.ImageNamed("flash-white.png");
				}
				else
				{
					BackgroundColor = NSColor.Clear;
					ResetFontColor();
					btnDownload.Image = btnDownloadPlaylist.Image = NSImage.ImageNamed("download-blue.png");
					btnFlashDownload.Image = btnFlashDownloadPlaylist.Image = NSImage.ImageNamed("flash-blue.png");
				}
			}
		}
		public override void ViewWillLayout()
		{
			bool isDark = TelmeLin.Common.Helper.IsViewInDarkMode(this.View);
			// Assigning Selected to itself reruns its setter, so colours are reapplied whenever
			// layout runs, for example after the appearance switches between light and dark.
			this.Selected = this.Selected;
			imgPlayVideo.Image = isDark ? NSImage.ImageNamed("tbar_play_dark") : NSImage.ImageNamed("tbar_play_light");
			imgPlaylist.Image = isDark ? NSImage.ImageNamed("tbar_playlist_dark") : NSImage.ImageNamed("tbar_playlist_light");
			imgThumbnailChannel.Image = isDark ? NSImage.ImageNamed("video_dark") : NSImage.ImageNamed("video_light");
			
			base.ViewWillLayout();
		}
		
		/// <summary>
		/// The containers take width w and keep boxContainer's height. The action boxes are
		/// right-aligned with a 13-point margin: w = 800 and a box width of 120 give x = 667. The
		/// titles then stretch to the left edge of the action box, so a title at x = 80 gets a
		/// width of 587. The boxes must be moved before the titles, because the title widths read
		/// the new boxNormal.Frame.X.
		/// </summary>
		public void Resize(double w)
		{
			boxContainer.SetFrameSize(new CGSize(w, boxContainer.Frame.Height));
			boxContainerPlaylist.SetFrameSize(new CGSize(w, boxContainer.Frame.Height));
			boxContainerChannel.SetFrameSize(new CGSize(w, boxContainer.Frame.Height));
			boxNormal.SetFrameOrigin(new CGPoint(w - boxNormal.Frame.Width - 13, boxNormal.Frame.Y));
			boxHover.SetFrameOrigin(new CGPoint(w - boxHover.Frame.Width - 13, boxHover.Frame.Y));
			
			boxNormalPlaylist.SetFrameOrigin(new CGPoint(w - boxNormal.Frame.Width - 13, boxNormal.Frame.Y));
			boxHoverPlaylist.SetFrameOrigin(new CGPoint(w - boxHover.Frame.Width - 13, boxHover.Frame.Y));
			
			boxNormalChannel.SetFrameOrigin(new CGPoint(w - boxNormalChannel.Frame.Width - 13, boxNormalChannel.Frame.Y));
			boxHoverChannel.SetFrameOrigin(new CGPoint(w - boxHoverChannel.Frame.Width - 13, boxHoverChannel.Frame.Y));
			
			txtTitle.SetFrameSize(new CGSize(boxNormal.Frame.X - txtTitle.Frame.X, txtTitle.Frame.Height));
			txtTitlePlaylist.SetFrameSize(new CGSize(boxNormal.Frame.X - txtTitle.Frame.X, txtTitle.Frame.Height));
			txtTitleChannel.SetFrameSize(new CGSize(boxNormalChannel.Frame.X - txtTitleChannel.Frame.X, txtTitleChannel.Frame.Height));
		}
		public void SetChannelAction(bool subscribed)
		{
			// The label reads "Unsubscribe" when subscribed and the follow text otherwise, both
			// localized.
			lblChannelAction.StringValue = subscribed ? LocExtension.GetString("Unsubscribe") : LocExtension.GetString("FollowButton");
		}
		
		public override void MouseDown(NSEvent theEvent)
		{
			// Only clicks without Shift report a manual selection and select this item.
			// Shift-clicks go straight to base, so the collection view handles extended selection
			// itself.
			if (!theEvent.ModifierFlags.HasFlag(NSEventModifierMask.ShiftKeyMask))
			{
				if (View.Superview is NSCollectionView)
				{
					(((View.Superview as NSCollectionView).Delegate as HistoryViewDelegate)).SetManualSelection(history);
					this.Selected = true;
				}
			}
			base.MouseDown(theEvent);
		}
		public override void MouseUp(NSEvent theEvent)
		{
			// ClickCount above 1 means a double-click, which is reported on mouse-up after the
			// selection made on mouse-down.
			if (theEvent.ClickCount > 1)
			{
				(((View.Superview as NSCollectionView).Delegate as HistoryViewDelegate)).ItemDoubleClicked(history);
			}
			base.MouseUp(theEvent);
		}
		
		public override void RightMouseDown(NSEvent theEvent)
		{
			// Right-clicks select the item before base handling, so any following action works on
			// this row.
			if (View.Superview is NSCollectionView)
			{
				(((View.Superview as NSCollectionView).Delegate as HistoryViewDelegate)).SetManualSelection(history);
				this.Selected = true;
			}
			base.RightMouseDown(theEvent);
		}
		
		// Call to load from the XIB/NIB file
		public HistoryItemTableController (IntPtr handle) : base (handle) {
			Initialize ();
		}
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public HistoryItemTableController (NSCoder coder) : base (coder) {
			Initialize ();
		}
		// Call to load from the XIB/NIB file
		public HistoryItemTableController () : base ("HistoryItemTable", NSBundle.MainBundle) {
			Initialize ();
		}
		// Shared initialization code
		void Initialize ()
		{
		}
		/// <summary>
		/// The view from the NIB is cast to HistoryItemTable; any other view type makes this getter
		/// throw InvalidCastException.
		/// </summary>
		new public HistoryItemTable View {
			get {
				return (HistoryItemTable)base.View;
			}
		}

		[Outlet]
		NSBox boxContainer { get; set; }

		[Outlet]
		NSBox boxContainerChannel { get; set; }

		[Outlet]
		NSBox boxContainerPlaylist { get; set; }

		[Outlet]
		NSBox boxHover { get; set; }

		[Outlet]
		NSBox boxHoverChannel { get; set; }

		[Outlet]
		NSBox boxHoverPlaylist { get; set; }

		[Outlet]
		NSBox boxNormal { get; set; }

		[Outlet]
		NSBox boxNormalChannel { get; set; }

		[Outlet]
		NSBox boxNormalPlaylist { get; set; }

		[Outlet]
		NSBox boxPlay { get; set; }

		[Outlet]
		NSBox boxPlaylistInfo { get; set; }

		[Outlet]
		NSButton btnDownload { get; set; }

		[Outlet]
		NSButton btnDownloadPlaylist { get; set; }

		[Outlet]
		NSButton btnFlashDownload { get; set; }

		[Outlet]
		NSButton btnFlashDownloadPlaylist { get; set; }

		[Outlet]
		NSButton btnPlay { get; set; }

		[Outlet]
		NSImageView imgPlaylist { get; set; }

		[Outlet]
		NSImageView imgPlayVideo { get; set; }

		[Outlet]
		NSImageView imgThumbnail { get; set; }

		[Outlet]
		NSImageView imgThumbnailChannel { get; set; }

		[Outlet]
		NSImageView imgThumbnailPlaylist { get; set; }

		[Outlet]
		NSTextField lblChannelAction { get; set; }

		[Outlet]
		NSTextField txtDateAdded { get; set; }

		[Outlet]
		NSTextField txtDuration { get; set; }

		[Outlet]
		NSTextField txtSource { get; set; }

		[Outlet]
		NSTextField txtTitle { get; set; }

		[Outlet]
		NSTextField txtTitleChannel { get; set; }

		[Outlet]
		NSTextField txtTitlePlaylist { get; set; }

		[Outlet]
		NSTextField txtViewedChannel { get; set; }

		[Outlet]
		NSTextField txtViewedPlaylist { get; set; }

		[Action ("DownloadCommand:")]
		void DownloadCommand (Foundation.NSObject sender)
		{
			// A null sender returns before any delegate call; otherwise the current history model
			// goes to the delegate's download handler.
			if (sender == null)
				return;
			(((View.Superview as NSCollectionView).Delegate as HistoryViewDelegate)).DownloadItemClicked(history);
		}
		
		[Action ("FlashDownloadCommand:")]
		void FlashDownloadCommand (Foundation.NSObject sender)
		{
			if (sender == null)
				return;
			(((View.Superview as NSCollectionView).Delegate as HistoryViewDelegate)).FlashDownloadItemClicked(history);
		}
		
		[Action ("Play_Command:")]
		void Play_Command (Foundation.NSObject sender)
		{
			if (sender == null)
				return;
			(((View.Superview as NSCollectionView).Delegate as HistoryViewDelegate)).PlayItemClicked(history);
		}
		
		/// <summary>
		/// Each outlet is disposed and then nulled; the null-conditional calls let this run even
		/// when some outlets were never connected.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			imgPlayVideo?.Dispose();
			imgPlayVideo = null;

			imgPlaylist?.Dispose();
			imgPlaylist = null;

			boxContainer?.Dispose();
			boxContainer = null;

			boxContainerChannel?.Dispose();
			boxContainerChannel = null;

			boxContainerPlaylist?.Dispose();
			boxContainerPlaylist = null;

			boxHover?.Dispose();
			boxHover = null;

			boxHoverChannel?.Dispose();
			boxHoverChannel = null;

			boxHoverPlaylist?.Dispose();
			boxHoverPlaylist = null;

			boxNormal?.Dispose();
			boxNormal = null;

			boxNormalChannel?.Dispose();
			boxNormalChannel = null;

			boxNormalPlaylist?.Dispose();
			boxNormalPlaylist = null;

			boxPlay?.Dispose();
			boxPlay = null;

			boxPlaylistInfo?.Dispose();
			boxPlaylistInfo = null;

			btnDownload?.Dispose();
			btnDownload = null;

			btnDownloadPlaylist?.Dispose();
			btnDownloadPlaylist = null;

			btnFlashDownload?.Dispose();
			btnFlashDownload = null;

			btnFlashDownloadPlaylist?.Dispose();
			btnFlashDownloadPlaylist = null;

			btnPlay?.Dispose();
			btnPlay = null;

			imgThumbnail?.Dispose();
			imgThumbnail = null;

			imgThumbnailChannel?.Dispose();
			imgThumbnailChannel = null;

			imgThumbnailPlaylist?.Dispose();
			imgThumbnailPlaylist = null;

			lblChannelAction?.Dispose();
			lblChannelAction = null;

			txtDateAdded?.Dispose();
			txtDateAdded = null;

			txtDuration?.Dispose();
			txtDuration = null;

			txtSource?.Dispose();
			txtSource = null;

			txtTitle?.Dispose();
			txtTitle = null;

			txtTitleChannel?.Dispose();
			txtTitleChannel = null;

			txtTitlePlaylist?.Dispose();
			txtTitlePlaylist = null;

			txtViewedChannel?.Dispose();
			txtViewedChannel = null;

			txtViewedPlaylist?.Dispose();
			txtViewedPlaylist = null;
		}
	}
}
