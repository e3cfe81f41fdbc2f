/*
 * Displays one search result in a collection view, with separate video, playlist and channel
 * layouts, and passes user actions to whichever delegate owns the hosting collection view. Each
 * action method takes View.Superview as an NSCollectionView, reads its Delegate, and calls the
 * matching method on SearchViewDelegate or ClipboardViewDelegate with the current searchItem. The
 * Search property supplies that item. It must be set before SetDurationSize, SwitchMouseOver or a
 * true Selected value is used, because each of them dereferences it. ViewDidLoad styles the layers
 * and wires up the download buttons; Selected, ViewWillLayout and SwitchMouseOver then restyle the
 * views as the state changes.
 */
using System;
using System.Drawing;

using Foundation;
using AppKit;
using CoreGraphics;
using TelmeLin.Common;
using TelmeLin.CollectionViews.Clipboard;
using VD.Core.Localization;
using System.Linq;

namespace TelmeLin.ViewControllers.Search
{
	[Register("SearchItemController")]
	public partial class SearchItemController : NSCollectionViewItem
	{
		#region Constructors
		// Called when created from unmanaged code
		public SearchItemController(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public SearchItemController(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		// Call to load from the XIB/NIB file
		public SearchItemController() : base("SearchItem", NSBundle.MainBundle)
		{
			Initialize();
		}
		/// <summary>
		/// Takes an explicit nib name and bundle; the parameterless constructor uses this path with
		/// "SearchItem" from the main bundle.
		/// </summary>
		public SearchItemController(string nibName, NSBundle nibBundle) : base(nibName, nibBundle)
		{
			Initialize();
		}

		// Shared initialization code
		void Initialize()
		{
		}
		#endregion

		//strongly typed view accessor
		public new SearchItem View
		{
			get
			{
				// The cast throws InvalidCastException if the loaded root view is not a
				// SearchItem.
				return (SearchItem)base.View;
			}
		}

		/// <summary>
		/// Backing field for Search; the action methods pass this field to the delegates directly.
		/// </summary>
		private SearchResultModel searchItem;
		[Export("Search")]
		public SearchResultModel Search
		{

			get
			{
				return searchItem;
			}

			set
			{
				// The key matches the Export name, so key-value observers of "Search" are
				// notified; the two calls must bracket the assignment.
				WillChangeValue("Search");
				this.searchItem = value;
				this.DidChangeValue("Search");
			}
		}

		/// <summary>
		/// False when Search or OriginalMovieInfo is null, or when IsLive is not true.
		/// </summary>
		private bool IsLiveResult => Search?.OriginalMovieInfo?.IsLive == true;

		partial void FollowChannelClicked(NSObject sender)
		{
			// A null sender does nothing.
			if (sender == null) return;

			// Follow state is read from the label text. If it equals the localized FollowButton
			// string, a follow is sent; any other text sends an unfollow. The label then flips, so
			// the next click does the opposite.
			if (lblChannelAction.StringValue == LocExtension.GetString("FollowButton"))
			{
				CallFollowCommand();
				lblChannelAction.StringValue = LocExtension.GetString("Unsubscribe");

			}
			else
			{
				CallUnfollowCommand();
				lblChannelAction.StringValue = LocExtension.GetString("FollowButton");

			}
		}

		public void SetChannelAction(bool subscribed)
		{
			// Keeps the label in step with the known subscription, which FollowChannelClicked
			// relies on to choose its command.
			lblChannelAction.StringValue = subscribed == true ? LocExtension.GetString("Unsubscribe") : LocExtension.GetString("FollowButton");
		}

		public void SetDurationSize()
		{
			// A zero duration hides the badge unless the result is live; a live result keeps the
			// badge even at zero.
			if (Search.Duration == 0 && !IsLiveResult)
			{
				boxDuration.Hidden = lblDuration.Hidden = true;
				return;
			}

			// Width is the text's pixel length plus 10 padding, and the badge is right-aligned 9
			// from the edge. Example: 40 px text gives width 50, and in a 300-wide view x = 300 -
			// 50 - 9 = 241.
			var width = Helper.GetStringLengthInPixels(Search.DurationFormatted, lblDuration.Font) + 10;
			boxDuration.SetFrameSize(new CGSize(width, boxDuration.Frame.Height));
			lblDuration.SetFrameSize(new CGSize(width, lblDuration.Frame.Height));

			boxDuration.SetFrameOrigin(new CGPoint(View.Frame.Width - width - 9, boxDuration.Frame.Y));
			lblDuration.SetFrameOrigin(new CGPoint(View.Frame.Width - width - 9, lblDuration.Frame.Y));

			boxDuration.Hidden = lblDuration.Hidden = false;
		}

		public override void MouseDown(NSEvent theEvent)
		{
			// With Command held, the delegate is not told and Selected is not set; the event goes
			// straight to the base class. Otherwise the delegate records this item before Selected
			// is set.
			if (!theEvent.ModifierFlags.HasFlag(NSEventModifierMask.CommandKeyMask) && View.Superview is NSCollectionView)
			{
				NSCollectionView collectionView = View.Superview as NSCollectionView;
				var del = collectionView.Delegate;
				// Only these two delegate types are recognized; with any other delegate, Selected
				// is still set to true.
				if (del is SearchViewDelegate)
				{
					(del as SearchViewDelegate).SetManualSelection(searchItem);
				}
				else if (del is ClipboardViewDelegate)
				{
					(del as ClipboardViewDelegate).SetManualSelection(searchItem);
				}
				Selected = true;
			}
			base.MouseDown(theEvent);
		}

		public override void MouseUp(NSEvent theEvent)
		{
			// A click count above one forwards the item to the same delegate method that
			// Play_Command uses.
			if (theEvent.ClickCount > 1)
			{
				NSCollectionView collectionView = View.Superview as NSCollectionView;
				var del = collectionView.Delegate;
				if (del is SearchViewDelegate)
				{
					(del as SearchViewDelegate).ItemDoubleClicked(searchItem);
				}
				else if (del is ClipboardViewDelegate)
				{
					(del as ClipboardViewDelegate).ItemDoubleClicked(searchItem);
				}
			}
			base.MouseUp(theEvent);
		}

		/// <summary>
		/// hover swaps all three layouts to their hover bottom boxes. overThumbnail also shows the
		/// play overlays, enables the play buttons, shows the blurred thumbnail and hides the info
		/// badges. fromMouseMove only stops the blur transition from being reapplied; the image is
		/// still set.
		/// </summary>
		public void SwitchMouseOver(bool hover, bool overThumbnail, bool fromMouseMove = false)
		{
			if (hover)
			{
				bottomBoxNormal.Hidden = true;
				bottomBoxHover.Hidden = false;
				bottomBoxPlaylistsNormal.Hidden = true;
				bottomBoxPlaylistsHover.Hidden = false;
				bottomBoxChannelsNormal.Hidden = true;
				bottomBoxChannelsHover.Hidden = false;

				boxPlay.Hidden = !overThumbnail;
				boxPlayPlaylist.Hidden = !overThumbnail;
				btnPlay.Enabled = overThumbnail;
				btnPlayPlaylist.Enabled = overThumbnail;


				if (!fromMouseMove)
				{
					Helper.ApplyBlurTransition(imgThumbnail, "videoImageAnimation");
					Helper.ApplyBlurTransition(imgThumbnailPlaylists, "playlistImageAnimation");

				}

				imgThumbnail.Image = overThumbnail ? Search.BlurredThumbnail : Search.Thumbnail;
				imgThumbnailPlaylists.Image = overThumbnail ? Search.BlurredThumbnail : Search.Thumbnail;

				boxPlaylistInfo.Hidden = imgSourcePlaylist.Hidden = imgHD.Hidden = imgSource.Hidden = lblDuration.Hidden = boxDuration.Hidden = overThumbnail;
				// Runs after the shared assignment above, so a zero-duration, non-live item keeps
				// its duration badge hidden even when the pointer is off the thumbnail.
				if (Search.Duration == 0 && !IsLiveResult)
				{
					boxDuration.Hidden = lblDuration.Hidden = true;
				}

			}
			else
			{
				// Leaving hover always applies the transition, whatever fromMouseMove is.
				Helper.ApplyBlurTransition(imgThumbnail, "videoImageAnimation");
				Helper.ApplyBlurTransition(imgThumbnailPlaylists, "playlistImageAnimation");

				bottomBoxHover.Hidden = true;
				bottomBoxNormal.Hidden = false;
				bottomBoxPlaylistsHover.Hidden = true;
				bottomBoxPlaylistsNormal.Hidden = false;
				bottomBoxChannelsHover.Hidden = true;
				bottomBoxChannelsNormal.Hidden = false;
				boxPlay.Hidden = true;
				boxPlayPlaylist.Hidden = true;
				btnPlay.Enabled = false;
				btnPlayPlaylist.Enabled = false;



				imgThumbnail.Image = Search.Thumbnail;
				imgThumbnailPlaylists.Image = Search.Thumbnail;
				boxPlaylistInfo.Hidden = false;
				// Restores every badge, then the check below hides the duration again if it does
				// not apply.
				boxPlaylistInfo.Hidden = imgSourcePlaylist.Hidden = imgHD.Hidden = imgSource.Hidden = lblDuration.Hidden = boxDuration.Hidden = false;
				if (Search.Duration == 0 && !IsLiveResult)
				{
					boxDuration.Hidden = lblDuration.Hidden = true;
				}

			}
		}

		/// <summary>
		/// The two delegates name their follow methods differently: FollowGroupClicked and
		/// FollowGroup.
		/// </summary>
		private void CallFollowCommand()
		{

			NSCollectionView collectionView = View.Superview as NSCollectionView;
			var del = collectionView.Delegate;
			if (del is SearchViewDelegate)
			{
				(del as SearchViewDelegate).FollowGroupClicked(searchItem);
			}
			else if (del is ClipboardViewDelegate)
			{
				(del as ClipboardViewDelegate).FollowGroup(searchItem);
			}
		}

		private void CallUnfollowCommand()
		{
			NSCollectionView collectionView = View.Superview as NSCollectionView;
			var del = collectionView.Delegate;
			if (del is SearchViewDelegate)
			{
				(del as SearchViewDelegate).UnfollowGroupClicked(searchItem);
			}
			else if (del is ClipboardViewDelegate)
			{
				(del as ClipboardViewDelegate).UnfollowGroup(searchItem);
			}
		}

		/// <summary>
		/// Both the video and the playlist download buttons are wired to this method in
		/// ViewDidLoad, so both layouts reach the same delegate call.
		/// </summary>
		private void CallDownloadCommand()
		{
			NSCollectionView collectionView = View.Superview as NSCollectionView;
			var del = collectionView.Delegate;
			if (del is SearchViewDelegate)
			{
				(del as SearchViewDelegate).DownloadItemClicked(searchItem);
			}
			else if (del is ClipboardViewDelegate)
			{
				(del as ClipboardViewDelegate).DownloadItemClicked(searchItem);
			}
		}

		private void CallFlashDownloadCommand()
		{
			NSCollectionView collectionView = View.Superview as NSCollectionView;
			var del = collectionView.Delegate;
			if (del is SearchViewDelegate)
			{
				(del as SearchViewDelegate).FlashDownloadItemClicked(searchItem);
			}
			else if (del is ClipboardViewDelegate)
			{
				(del as ClipboardViewDelegate).FlashDownloadItemClicked(searchItem);
			}
		}

		public override void ViewDidLoad()
		{
			// Gives the SearchItem view a reference back to this controller.
			View.ParentController = this;

			View.Layer.CornerRadius = 2.0f;

			imgThumbnail.WantsLayer = true;
			imgThumbnailPlaylists.WantsLayer = true;

			boxChannelSelected.WantsLayer = true;
			// Rounds only the two MinY corners of the channel selection box; the mask clips its
			// content to them.
			boxChannelSelected.CornerRadius = 2;
			boxChannelSelected.Layer.MasksToBounds = true;
			boxChannelSelected.Layer.MaskedCorners = CoreAnimation.CACornerMask.MinXMinYCorner | CoreAnimation.CACornerMask.MaxXMinYCorner;

			boxPlaylistInfo.WantsLayer = true;
			boxPlaylistInfo.Layer.MaskedCorners = CoreAnimation.CACornerMask.MaxXMinYCorner | CoreAnimation.CACornerMask.MaxXMaxYCorner;
			boxPlaylistInfo.Layer.CornerRadius = 2;

			lblChannelAction.StringValue = LocExtension.GetString("FollowButton");

			imgThumbnail.ImageScaling = NSImageScale.AxesIndependently;
			imgThumbnailPlaylists.ImageScaling = NSImageScale.AxesIndependently;
			imgThumbnailChannels.ImageScaling = NSImageScale.ProportionallyUpOrDown;
			// Both alternate containers are placed at the same fixed origin.
			boxContainerPlaylist.SetFrameOrigin(new CGPoint(0, 453));
			boxContainerChannels.SetFrameOrigin(new CGPoint(0, 453));


			// Enables layers on all three thumbnails, including the channel thumbnail not enabled
			// above, before their Layer properties are set.
			imgThumbnail.WantsLayer = imgThumbnailPlaylists.WantsLayer = imgThumbnailChannels.WantsLayer = true;
			imgThumbnail.Layer.CornerRadius = imgThumbnailPlaylists.Layer.CornerRadius = 2;
			imgThumbnail.Layer.BorderWidth = imgThumbnailPlaylists.Layer.BorderWidth = 0.5f;
			imgThumbnail.Layer.BorderColor = imgThumbnailPlaylists.Layer.BorderColor = NSColor.Black.ColorWithAlphaComponent(.21f).CGColor;
			imgThumbnailChannels.Layer.BorderWidth = 0;
			imgThumbnailChannels.Layer.CornerRadius = 35.1f;
			imgThumbnailChannels.Layer.MasksToBounds = true;

			// Handlers are added each time ViewDidLoad runs, each lambda reading searchItem when
			// it fires.
			btnDownload.Activated += (object sender, EventArgs e) => CallDownloadCommand();
			btnFlashDownload.Activated += (object sender, EventArgs e) => CallFlashDownloadCommand();
			btnDownloadPlaylists.Activated += (object sender, EventArgs e) => CallDownloadCommand();
			btnFlashDownloadPlaylists.Activated += (object sender, EventArgs e) => CallFlashDownloadCommand();

			base.ViewDidLoad();
		}

		partial void Play_Command(NSObject sender)
		{
			if (sender == null) return;

			NSCollectionView collectionView = View.Superview as NSCollectionView;
			var del = collectionView.Delegate;
			if (del is SearchViewDelegate)
			{
				(del as SearchViewDelegate).ItemDoubleClicked(searchItem);
			}
			else if (del is ClipboardViewDelegate)
			{
				(del as ClipboardViewDelegate).ItemDoubleClicked(searchItem);
			}
		}

		partial void PlayPlaylist_Command(NSObject sender)
		{
			// A null sender does nothing; otherwise the item is sent to the delegate's
			// PlayPlaylist.
			if (sender == null) return;

			NSCollectionView collectionView = View.Superview as NSCollectionView;
			var del = collectionView.Delegate;
			if (del is SearchViewDelegate)
			{
				(del as SearchViewDelegate).PlayPlaylist(searchItem);
			}
			else if (del is ClipboardViewDelegate)
			{
				(del as ClipboardViewDelegate).PlayPlaylist(searchItem);
			}
		}



		public override void RightMouseDown(NSEvent theEvent)
		{
			// Unlike MouseDown, there is no Command-key check, so a right-click always selects the
			// item before the base class handles the event.
			if (View.Superview is NSCollectionView)
			{
				NSCollectionView collectionView = View.Superview as NSCollectionView;
				var del = collectionView.Delegate;
				if (del is SearchViewDelegate)
				{
					(del as SearchViewDelegate).SetManualSelection(searchItem);
				}
				else if (del is ClipboardViewDelegate)
				{
					(del as ClipboardViewDelegate).SetManualSelection(searchItem);
				}
				Selected = true;
			}
			base.RightMouseDown(theEvent);
		}

		public NSColor BackgroundColor
		{

			get
			{
				// The getter reads only boxContainer; the setter writes all three containers so
				// that whichever layout is visible matches.
				return boxContainer.FillColor;
			}
			set
			{
				boxContainer.FillColor = value;
				boxContainerPlaylist.FillColor = value;
				boxContainerChannels.FillColor = value;
			}
		}

		public NSColor ForegroundColor
		{

			get
			{
				// The getter reads only txtTitle; the setter colours the title, date and source
				// fields of all three layouts.
				return txtTitle.TextColor;
			}
			set
			{
				txtTitle.TextColor = value;
				txtTitlePlaylists.TextColor = value;
				txtTitleChannels.TextColor = value;

				txtDateAdded.TextColor = value;
				txtDateAddedPlaylists.TextColor = value;
				txtDateAddChannels.TextColor = value;

				txtSource.TextColor = value;
				txtSourcePlaylists.TextColor = value;
				txtSourceChannels.TextColor = value;
			}
		}

		public void ResetFontColor()
		{
			// Secondary text gets 0.72 alpha and titles get 0.82, in black for light mode and
			// white for dark mode.
			var isDarkMode = Helper.IsViewInDarkMode(View);

			txtDateAdded.TextColor = txtDateAddChannels.TextColor = txtDateAddedPlaylists.TextColor = txtSource.TextColor = txtSourcePlaylists.TextColor = txtSourceChannels.TextColor = isDarkMode == false ? NSColor.FromRgba(0, 0, 0, 0.72f) : NSColor.FromRgba(255, 255, 255, 0.72f);
			txtTitle.TextColor = txtTitleChannels.TextColor = txtTitlePlaylists.TextColor = isDarkMode == false ? NSColor.FromRgba(0, 0, 0, 0.82f) : NSColor.FromRgba(255, 255, 255, 0.82f);

		}

		public override void ViewWillLayout()
		{
			// Assigning Selected to itself reruns the setter, so colours follow the current
			// appearance before layout. The true branch reads searchItem.IsChannel, so Search must
			// be set by then.
			Selected = Selected;

			var isDarkMode = Helper.IsViewInDarkMode(View);
			lblChannelAction.TextColor = NSColor.White.ColorWithAlphaComponent(.85f);
			lblPlaylistItemsNumber.TextColor = isDarkMode ? NSColor.White : NSColor.Black;
			imgPlaylistIcon.Image = isDarkMode ? NSImage.ImageNamed("playlist-white") : NSImage.ImageNamed("playlist-grey");

			base.ViewWillLayout();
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

				if (value)
				{
					// The same blue fills the item and, for channels, the channel selection box;
					// text and button icons switch to white.
					BackgroundColor = NSColor.FromRgb(31, 118, 250);
					if (searchItem.IsChannel)
					{
						boxChannelSelected.FillColor = NSColor.FromRgb(31, 118, 250);
						boxChannelSelected.Hidden = false;
					}


					ForegroundColor = NSColor.White;


					btnDownload.Image = NSImage.ImageNamed("download-white.png");
					btnFlashDownload.Image = NSImage.ImageNamed("flash-white.png");

					btnDownloadPlaylists.Image = NSImage.ImageNamed("download-white.png");
					btnFlashDownloadPlaylists.Image = NSImage.ImageNamed("flash-white.png");
				}
				else
				{
					// Deselection hides the channel highlight for every item type and restores the
					// appearance-dependent text colours and the blue icons.
					boxChannelSelected.Hidden = true;

					BackgroundColor = NSColor.Clear;
					ResetFontColor();

					btnDownload.Image = NSImage.ImageNamed("download-blue.png");
					btnFlashDownload.Image = NSImage.ImageNamed("flash-blue.png");

					btnDownloadPlaylists.Image = NSImage.ImageNamed("download-blue.png");
					btnFlashDownloadPlaylists.Image = NSImage.ImageNamed("flash-blue.png");

				}


			}
		}
	}
}
