/*
 * Drives one tile of a macOS history grid. The tile shows a `HistoryItemModel` through three sets
 * of outlets: a plain one, a `Playlist` one and a `Channel` one, and most styling is written to
 * all three at once. Hover, selection and appearance changes are applied by rewriting visibility,
 * images and colours on those outlets. Clicks and button actions are not handled here; they are
 * passed to the `HistoryViewDelegate` of the `NSCollectionView` that holds the view. `History`
 * must be assigned before `SetDurationSize`, `SwitchMouseOver` or any action runs, and outlets are
 * only usable after the nib has loaded.
 */
namespace TelmeLin.ViewControllers.History
{
    using System;
    using System.CodeDom.Compiler;
    using System.Linq;
    using AppKit;
    using CoreAnimation;
    using CoreGraphics;
    using Foundation;
    using VD.Core.Localization;
    using TelmeLin.Common;

    /// <summary>
    /// Registers the class with the Objective-C runtime under this name so a nib or storyboard can
    /// create it and connect its outlets and actions.
    /// </summary>
    [Register("HistoryItemController")]
    public class HistoryItemController : NSCollectionViewItem
    {
        #region Computed Properties
        /// <summary>
        /// Outlets are filled in by the nib loader when the view loads; before that, and after
        /// `ReleaseDesignerOutlets`, they are null, so every method that touches them needs a
        /// loaded view.
        /// </summary>
        [Outlet]
        NSBox bottomBoxHover { get; set; }

        [Outlet]
        NSBox bottomBoxHoverChannel { get; set; }

        [Outlet]
        NSBox bottomBoxHoverPlaylist { get; set; }

        [Outlet]
        NSBox bottomBoxNormal { get; set; }

        [Outlet]
        NSBox bottomBoxNormalChannel { get; set; }

        [Outlet]
        NSBox bottomBoxNormalPlaylist { get; set; }

        [Outlet]
        NSBox boxChannelSelected { get; set; }

        [Outlet]
        NSBox boxContainer { get; set; }

        [Outlet]
        NSBox boxContainerChannel { get; set; }

        [Outlet]
        NSBox boxContainerPlaylist { get; set; }

        [Outlet]
        NSBox boxDuration { get; set; }

        [Outlet]
        NSBox boxPlay { get; set; }

        [Outlet]
        NSBox boxPlaylistInfo { get; set; }

        [Outlet]
        NSBox boxPlayPlaylist { get; set; }

        [Outlet]
        VDButtonCursor btnDownload { get; set; }

        [Outlet]
        VDButtonCursor btnDownloadPlaylist { get; set; }

        [Outlet]
        VDButtonCursor btnFlashDownload { get; set; }

        [Outlet]
        VDButtonCursor btnFlashDownloadPlaylist { get; set; }

        [Outlet]
        VDButtonCursor btnPlay { get; set; }

        [Outlet]
        VDButtonCursor btnPlayPlaylist { get; set; }

        [Outlet]
        NSImageView imgPlaylistIcon { get; set; }

        [Outlet]
        NSImageView imgSource { get; set; }

        [Outlet]
        NSImageView imgSourcePlaylist { get; set; }

        [Outlet]
        NSImageView imgThumbnail { get; set; }

        [Outlet]
        NSImageView imgThumbnailChannel { get; set; }

        [Outlet]
        NSImageView imgThumbnailPlaylist { get; set; }

        [Outlet]
        NSTextField lblChannelAction { get; set; }

        [Outlet]
        NSTextField lblDuration { get; set; }

        [Outlet]
        NSTextField txtFirstViewed { get; set; }

        [Outlet]
        NSTextField txtFirstViewedChannel { get; set; }

        [Outlet]
        NSTextField txtFirstViewedPlaylist { get; set; }

        [Outlet]
        NSTextField txtLastViewed { get; set; }

        [Outlet]
        NSTextField txtLastViewedChannel { get; set; }

        [Outlet]
        NSTextField txtLastViewedPlaylist { get; set; }

        [Outlet]
        NSTextField txtTitle { get; set; }

        [Outlet]
        NSTextField txtTitleChannel { get; set; }

        [Outlet]
        NSTextField txtTitlePlaylist { get; set; }

        /// <summary>
        /// Backing store for `History`; the mouse handlers and the download and play actions read
        /// this field directly, which gives the same value as the property.
        /// </summary>
        HistoryItemModel history;
        
        /// <summary>
        /// Exported so bindings and key-value observers can watch the key "History"; the setter
        /// brackets the assignment with `WillChangeValue`/`DidChangeValue` so observers are told
        /// before and after the change.
        /// </summary>
        [Export("History")]
        public HistoryItemModel History
        {
            get => history;
            set
            {
                WillChangeValue("History");
                history = value;
                DidChangeValue("History");
            }
        }

        /// <summary>
        /// Sizes and right-aligns the duration badge to fit the formatted text, or hides it when
        /// the entry has no real duration; call it after `History` is set and whenever the view
        /// width changes, since the position depends on `View.Frame.Width`.
        /// </summary>
        public void SetDurationSize()
        {
            // Both conditions must hold: a zero `Duration` with any text other than "00:00" or
            // "00:00:00" still shows the badge, and so does non-zero `Duration` with that
            // placeholder text.
            if ((History.Duration == 0 && (History.DurationFormatted == "00:00" || History.DurationFormatted == "00:00:00"))) {
                lblDuration.Hidden = boxDuration.Hidden = true;
                return;
            }

            // Badge width is the pixel width of the text in the label's font plus 10 points of
            // padding; for example, text measuring 40 gives a width of 50.
            var textLength = Common.Helper.GetStringLengthInPixels(History.DurationFormatted, lblDuration.Font) + 10;
            boxDuration.SetFrameSize(new CGSize(textLength , boxDuration.Frame.Height));
            lblDuration.SetFrameSize(new CGSize(textLength, lblDuration.Frame.Height));
            // Right-aligns box and label with a 9-point gap from the tile's right edge: with a
            // 300-point-wide view and width 50, both start at x = 300 - 50 - 9 = 241, and their y
            // and height are kept.
            boxDuration.SetFrameOrigin(new CGPoint(View.Frame.Width - textLength - 9, boxDuration.Frame.Y));
            lblDuration.SetFrameOrigin(new CGPoint(View.Frame.Width - textLength - 9, lblDuration.Frame.Y));
            // Unhides explicitly because an earlier call on this reused item may have hidden the
            // badge for a different entry.
            lblDuration.Hidden = boxDuration.Hidden = false;
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Switches the tile between normal and hover looks across all three outlet sets;
        /// `overThumbnail` further decides whether the play overlay and blurred thumbnail show, and
        /// `fromMouseMove` lets repeated calls while the pointer moves skip the blur animation.
        /// </summary>
        public void SwitchMouseOver(bool hover, bool overThumbnail, bool fromMouseMove = false)
        {
            if (hover)
            {
                bottomBoxNormal.Hidden = bottomBoxNormalChannel.Hidden = bottomBoxNormalPlaylist.Hidden = true;

                bottomBoxHover.Hidden = bottomBoxHoverChannel.Hidden = bottomBoxHoverPlaylist.Hidden = false;

                // The play box is visible and its button enabled only while the pointer is over
                // the thumbnail, so the button can't be clicked while hidden.
                boxPlay.Hidden = boxPlayPlaylist.Hidden = !overThumbnail;
                btnPlay.Enabled = btnPlayPlaylist.Enabled = overThumbnail;

                // The blur transition runs only on entering hover, not on each mouse-move update,
                // so it isn't restarted while the pointer moves inside the tile.
                if (!fromMouseMove)
                    Common.Helper.ApplyBlurTransition(imgThumbnail,
                                                      "videoImageAnimation",
                                                      0.4f);

                // Only the plain and playlist thumbnails switch to the blurred image; the channel
                // thumbnail keeps its image in every state.
                imgThumbnail.Image = imgThumbnailPlaylist.Image = overThumbnail ? History.BlurredThumbnail : History.Thumbnail;

                // Over the thumbnail the source icons and the duration badge are hidden; elsewhere
                // in the tile they are shown.
                imgSourcePlaylist.Hidden = boxDuration.Hidden = lblDuration.Hidden = imgSource.Hidden = overThumbnail;
            }
            else
            {
                // Leaving hover always runs the transition, whatever `fromMouseMove` is, so the
                // swap back to the sharp thumbnail is animated.
                Common.Helper.ApplyBlurTransition(imgThumbnail, "videoImageAnimation", 0.4f);

                bottomBoxHover.Hidden = bottomBoxHoverChannel.Hidden = bottomBoxHoverPlaylist.Hidden = true;

                bottomBoxNormal.Hidden = bottomBoxNormalChannel.Hidden = bottomBoxNormalPlaylist.Hidden = false;

                boxPlay.Hidden = boxPlayPlaylist.Hidden = true;
                btnPlay.Enabled = btnPlayPlaylist.Enabled = false;

                imgThumbnail.Image = imgThumbnailPlaylist.Image = History.Thumbnail;

                imgSourcePlaylist.Hidden = boxDuration.Hidden = lblDuration.Hidden = imgSource.Hidden = false;
            }

            // Both branches may have unhidden the duration badge, so the zero-duration rule from
            // `SetDurationSize` is applied again at the end to keep a placeholder duration hidden.
            if (History.Duration == 0 && (History.DurationFormatted == "00:00" || History.DurationFormatted == "00:00:00"))
                lblDuration.Hidden = boxDuration.Hidden = true;
        }

        /// <summary>
        /// Restores the unselected text colours for the current appearance: secondary date labels
        /// at 72% opacity and titles at 82%, white in dark mode and black otherwise.
        /// </summary>
        public void ResetFontColor()
        {
            var isDarkMode = Common.Helper.IsViewInDarkMode(View);

            txtLastViewed.TextColor = txtFirstViewed.TextColor = txtFirstViewedPlaylist.TextColor = txtFirstViewedChannel.TextColor =
               txtLastViewedPlaylist.TextColor = txtLastViewedChannel.TextColor = isDarkMode ? NSColor.FromRgba(255,255,255, 0.72f) : NSColor.FromRgba(0,0,0, 0.72f);

            txtTitle.TextColor = txtTitlePlaylist.TextColor = txtTitleChannel.TextColor = isDarkMode ? NSColor.FromRgba(255,255,255, 0.82f) : NSColor.FromRgba(0,0,0, 0.82f);
        }

        #region Computed Properties

        /// <summary>
        /// Reading returns only the plain container's fill; writing sets the plain, playlist and
        /// channel containers together so they stay the same.
        /// </summary>
        public NSColor BackgroundColor
        {
            get { return boxContainer.FillColor; }
            set { boxContainer.FillColor = boxContainerPlaylist.FillColor = boxContainerChannel.FillColor = value; }
        }

        /// <summary>
        /// Reading returns only the plain title's colour; writing gives all nine title and date
        /// fields one colour, dropping the 72%/82% contrast that `ResetFontColor` sets.
        /// </summary>
        public NSColor ForegroundColor
        {
            get { return txtTitle.TextColor; }
            set
            {
                txtTitle.TextColor =
                txtLastViewed.TextColor =
                txtFirstViewed.TextColor =
                txtTitlePlaylist.TextColor =
                txtLastViewedPlaylist.TextColor =
                txtFirstViewedPlaylist.TextColor =
                txtTitleChannel.TextColor =
                txtLastViewedChannel.TextColor =
                txtFirstViewedChannel.TextColor = value;
            }
        }

        /// <summary>
        /// Applies selection styling after the base property stores the value: selected uses a
        /// solid blue fill, white text and white icons; unselected uses a clear fill,
        /// appearance-dependent text and blue icons.
        /// </summary>
        public override bool Selected
        {
            get { return base.Selected; }
            set
            {
                base.Selected = value;
                if (value == true)
                {
                    // Opaque RGB blue with full alpha, so the container fill fully covers whatever
                    // lies behind the tile while it is selected.
                    BackgroundColor = NSColor.FromRgb(31, 118, 250);
                    ForegroundColor = NSColor.White;

                    btnDownload.Image = btnDownloadPlaylist.Image = NSImage.ImageNamed("download-white.png");
                    btnFlashDownload.Image = btnFlashDownloadPlaylist.Image = NSImage.ImageNamed("flash-white.png");

                    boxContainer.BorderWidth = boxContainerPlaylist.BorderWidth = boxContainerChannel.BorderWidth = 0;
                }
                else
                {
                    BackgroundColor = NSColor.Clear;
                    // `ResetFontColor` is used instead of a fixed colour so unselected text
                    // follows the current light or dark appearance.
                    ResetFontColor();
                    btnDownload.Image = btnDownloadPlaylist.Image = NSImage.ImageNamed("download-blue.png");
                    btnFlashDownload.Image = btnFlashDownloadPlaylist.Image = NSImage.ImageNamed("flash-blue.png");
                    // Border width is zero in both branches, so selection is shown only by fill
                    // and colours, not by an outline.
                    boxContainer.BorderWidth = boxContainerPlaylist.BorderWidth = boxContainerChannel.BorderWidth = 0;
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs before each layout pass, which is where appearance changes show up, so colours and
        /// icons that depend on dark mode are recomputed here.
        /// </summary>
        public override void ViewWillLayout()
        {
            // Assigning the current value back runs the `Selected` setter again, which in the
            // unselected case calls `ResetFontColor` and re-reads the appearance.
            Selected = Selected; // this is needed to be reset when resizing windows from light -> dark
  
            var isDarkMode = Common.Helper.IsViewInDarkMode(View);
            // The follow label is white at 85% opacity in both appearances; only the playlist icon
            // below changes with the mode.
            lblChannelAction.TextColor = NSColor.White.ColorWithAlphaComponent(0.85f);
            imgPlaylistIcon.Image = isDarkMode ? NSImage.ImageNamed("playlist-white") : NSImage.ImageNamed("playlist-grey");

            base.ViewWillLayout();
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Every constructor calls `Initialize`, which is empty, so no setup happens before the nib
        /// loads; view-dependent setup is in `ViewDidLoad`.
        /// </summary>
        public HistoryItemController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public HistoryItemController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Loads the nib named "HistoryItem" from the main bundle.
        /// </summary>
        public HistoryItemController() : base("HistoryItem", NSBundle.MainBundle)
        {
            Initialize();
        }

        public HistoryItemController(string nibName, NSBundle nibBundle) : base(nibName, nibBundle)
        {
            Initialize();
        }

        void Initialize()
        {
        }
        #endregion

        //strongly typed view accessor
        public new HistoryItem View
        {
            get
            {
                // A direct cast, so it throws if the loaded view is not a `HistoryItem`;
                // `ViewDidLoad` relies on it to set the back-reference.
                return (HistoryItem)base.View;
            }
        }

        /// <summary>
        /// One-time view setup after the nib loads: it links the view back to this controller,
        /// turns on layers, and sets corner rounding, borders, image scaling, the initial follow
        /// label text and fixed container origins.
        /// </summary>
        public override void ViewDidLoad()
        {
            View.ParentController = this;
            // `Layer` is used without a `WantsLayer` assignment here, so the view must already be
            // layer-backed from its nib setup.
            View.Layer.CornerRadius = 2;

            imgThumbnail.WantsLayer = true;
            imgThumbnailPlaylist.WantsLayer = true;

            // Frame and bounds change notifications are turned off for the tile view.
            View.PostsFrameChangedNotifications =
            View.PostsBoundsChangedNotifications = false;

            //---- setting corner radius
            boxChannelSelected.WantsLayer = true;
            // Only the two MinY corners are rounded because `MaskedCorners` limits the radius to
            // the listed corners; `MasksToBounds` clips the content to that shape.
            boxChannelSelected.CornerRadius = 2;
            boxChannelSelected.Layer.MasksToBounds = true;
            boxChannelSelected.Layer.MaskedCorners = CACornerMask.MinXMinYCorner | CACornerMask.MaxXMinYCorner;

            boxPlaylistInfo.WantsLayer = true;
            // Only the MaxX corners (the right side) of the playlist info box are rounded.
            boxPlaylistInfo.Layer.MaskedCorners = CACornerMask.MaxXMinYCorner | CACornerMask.MaxXMaxYCorner;
            boxPlaylistInfo.Layer.CornerRadius = 2;

            //-----Localizations
            lblChannelAction.StringValue = LocExtension.GetString("FollowButton");

            // The plain and playlist thumbnails stretch to fill their frames whatever the aspect
            // ratio, while the channel thumbnail scales proportionally.
            imgThumbnail.ImageScaling = imgThumbnailPlaylist.ImageScaling = NSImageScale.AxesIndependently;
            imgThumbnailChannel.ImageScaling = NSImageScale.ProportionallyUpOrDown;

            // The playlist and channel containers are placed at the same fixed origin (0, 453) at
            // load time, overriding where the nib put them.
            boxContainerPlaylist.SetFrameOrigin(new CGPoint(0f, 453f));
            boxContainerChannel.SetFrameOrigin(new CGPoint(0f, 453f));
            imgThumbnailPlaylist.WantsLayer = imgThumbnailChannel.WantsLayer = imgThumbnail.WantsLayer = true;
            imgThumbnail.Layer.CornerRadius = imgThumbnailPlaylist.Layer.CornerRadius = 2;
            imgThumbnail.Layer.BorderWidth = imgThumbnailPlaylist.Layer.BorderWidth = 0.5f;
            imgThumbnail.Layer.BorderColor = imgThumbnailPlaylist.Layer.BorderColor = NSColor.Black.ColorWithAlphaComponent(0.21f).CGColor;
            imgThumbnailChannel.Layer.BorderWidth = 0;
            // `MasksToBounds` is needed so the rounded corner radius clips the channel image and
            // doesn't just shape the layer background.
            imgThumbnailChannel.Layer.CornerRadius = 35.1f;
            imgThumbnailChannel.Layer.MasksToBounds = true;

            base.ViewDidLoad();
        }

        #region Helper Methods
        /// <summary>
        /// Sets the follow label to match the subscription state; `Follow_Command` later reads this
        /// text to decide whether to follow or unfollow, so it must be set for each bound entry.
        /// </summary>
        public void SetChannelAction(bool subscribed)
        {
            lblChannelAction.StringValue = subscribed ? LocExtension.GetString("Unsubscribe") : LocExtension.GetString("FollowButton");
        }

        /// <summary>
        /// A plain click reports the entry to the delegate as a manual selection and marks the tile
        /// selected; a shift-click skips this and only reaches the base handler. The collection
        /// view's delegate must be a `HistoryViewDelegate`.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            if ((   !(theEvent.ModifierFlags.HasFlag(NSEventModifierMask.ShiftKeyMask))) && 
                (View.Superview is NSCollectionView))
            {
                ((View.Superview as NSCollectionView).Delegate as HistoryViewDelegate).SetManualSelection(history);
                Selected = true;
            }

            // The base handler is called in every case, so the collection view still sees the
            // event after the custom selection.
            base.MouseDown(theEvent);
        }

        public override void MouseUp(NSEvent theEvent)
        {
            // On a double click the entry goes to the delegate's double-click handler; unlike
            // `MouseDown`, this path doesn't check that the superview is a collection view, and
            // the base handler still runs afterwards.
            if (theEvent.ClickCount > 1)
            {
                ((View.Superview as NSCollectionView).Delegate as HistoryViewDelegate).ItemDoubleClicked(history);
            }
            base.MouseUp(theEvent);
        }

        public override void RightMouseDown(NSEvent theEvent)
        {
            // Right clicks select the entry whatever modifiers are held, unlike `MouseDown`, which
            // ignores shift-clicks.
            if ((View.Superview is NSCollectionView))
            {
                ((View.Superview as NSCollectionView).Delegate as HistoryViewDelegate).SetManualSelection(history);
                Selected = true;
            }
            base.RightMouseDown(theEvent);
        }
        #endregion

        #region Actions
        /// <summary>
        /// Disposes each outlet and sets it to null; the null checks mean a second call does
        /// nothing. Afterwards every method that touches outlets would dereference null, so nothing
        /// else may run on this item.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (bottomBoxHover != null)
            {
                bottomBoxHover.Dispose();
                bottomBoxHover = null;
            }

            if (bottomBoxHoverChannel != null)
            {
                bottomBoxHoverChannel.Dispose();
                bottomBoxHoverChannel = null;
            }

            if (bottomBoxHoverPlaylist != null)
            {
                bottomBoxHoverPlaylist.Dispose();
                bottomBoxHoverPlaylist = null;
            }

            if (bottomBoxNormal != null)
            {
                bottomBoxNormal.Dispose();
                bottomBoxNormal = null;
            }

            if (bottomBoxNormalChannel != null)
            {
                bottomBoxNormalChannel.Dispose();
                bottomBoxNormalChannel = null;
            }

            if (bottomBoxNormalPlaylist != null)
            {
                bottomBoxNormalPlaylist.Dispose();
                bottomBoxNormalPlaylist = null;
            }

            if (boxChannelSelected != null)
            {
                boxChannelSelected.Dispose();
                boxChannelSelected = null;
            }

            if (boxContainer != null)
            {
                boxContainer.Dispose();
                boxContainer = null;
            }

            if (imgPlaylistIcon != null)
            {
                imgPlaylistIcon.Dispose();
                imgPlaylistIcon = null;
            }

            if (boxContainerChannel != null)
            {
                boxContainerChannel.Dispose();
                boxContainerChannel = null;
            }

            if (boxContainerPlaylist != null)
            {
                boxContainerPlaylist.Dispose();
                boxContainerPlaylist = null;
            }

            if (boxDuration != null)
            {
                boxDuration.Dispose();
                boxDuration = null;
            }

            if (boxPlay != null)
            {
                boxPlay.Dispose();
                boxPlay = null;
            }

            if (boxPlaylistInfo != null)
            {
                boxPlaylistInfo.Dispose();
                boxPlaylistInfo = null;
            }

            if (boxPlayPlaylist != null)
            {
                boxPlayPlaylist.Dispose();
                boxPlayPlaylist = null;
            }

            if (btnDownload != null)
            {
                btnDownload.Dispose();
                btnDownload = null;
            }

            if (btnDownloadPlaylist != null)
            {
                btnDownloadPlaylist.Dispose();
                btnDownloadPlaylist = null;
            }

            if (btnFlashDownload != null)
            {
                btnFlashDownload.Dispose();
                btnFlashDownload = null;
            }

            if (btnFlashDownloadPlaylist != null)
            {
                btnFlashDownloadPlaylist.Dispose();
                btnFlashDownloadPlaylist = null;
            }

            if (btnPlay != null)
            {
                btnPlay.Dispose();
                btnPlay = null;
            }

            if (btnPlayPlaylist != null)
            {
                btnPlayPlaylist.Dispose();
                btnPlayPlaylist = null;
            }

            if (imgSource != null)
            {
                imgSource.Dispose();
                imgSource = null;
            }

            if (imgSourcePlaylist != null)
            {
                imgSourcePlaylist.Dispose();
                imgSourcePlaylist = null;
            }

            if (imgThumbnail != null)
            {
                imgThumbnail.Dispose();
                imgThumbnail = null;
            }

            if (imgThumbnailChannel != null)
            {
                imgThumbnailChannel.Dispose();
                imgThumbnailChannel = null;
            }

            if (imgThumbnailPlaylist != null)
            {
                imgThumbnailPlaylist.Dispose();
                imgThumbnailPlaylist = null;
            }

            if (lblChannelAction != null)
            {
                lblChannelAction.Dispose();
                lblChannelAction = null;
            }

            if (lblDuration != null)
            {
                lblDuration.Dispose();
                lblDuration = null;
            }

            if (txtFirstViewed != null)
            {
                txtFirstViewed.Dispose();
                txtFirstViewed = null;
            }

            if (txtFirstViewedChannel != null)
            {
                txtFirstViewedChannel.Dispose();
                txtFirstViewedChannel = null;
            }

            if (txtFirstViewedPlaylist != null)
            {
                txtFirstViewedPlaylist.Dispose();
                txtFirstViewedPlaylist = null;
            }

            if (txtLastViewed != null)
            {
                txtLastViewed.Dispose();
                txtLastViewed = null;
            }

            if (txtLastViewedChannel != null)
            {
                txtLastViewedChannel.Dispose();
                txtLastViewedChannel = null;
            }

            if (txtLastViewedPlaylist != null)
            {
                txtLastViewedPlaylist.Dispose();
                txtLastViewedPlaylist = null;
            }

            if (txtTitle != null)
            {
                txtTitle.Dispose();
                txtTitle = null;
            }

            if (txtTitleChannel != null)
            {
                txtTitleChannel.Dispose();
                txtTitleChannel = null;
            }

            if (txtTitlePlaylist != null)
            {
                txtTitlePlaylist.Dispose();
                txtTitlePlaylist = null;
            }
        }

        /// <summary>
        /// Passes the bound entry to the delegate's download handler; a null sender does nothing,
        /// so only calls that come from a control act.
        /// </summary>
        [Action("DownloadCommand:")]
        void DownloadCommand(NSObject sender)
        {
            if (sender == null) return;
            ((View.Superview as NSCollectionView).Delegate as HistoryViewDelegate).DownloadItemClicked(history);
        }

        /// <summary>
        /// Same pattern as `DownloadCommand`, sent to the delegate's flash-download handler.
        /// </summary>
        [Action("FlashDownloadCommand:")]
        void FlashDownloadCommand(NSObject sender)
        {
            if (sender == null) return;
            ((View.Superview as NSCollectionView).Delegate as HistoryViewDelegate).FlashDownloadItemClicked(history);
        }

        /// <summary>
        /// Switches follow state by comparing the label with the localized "FollowButton" text: if
        /// they match, it follows and the label becomes "Unsubscribe"; otherwise it unfollows and
        /// restores the follow text. Unlike the other actions, a null sender is not ignored.
        /// </summary>
        [Action("Follow_Command:")]
        void Follow_Command(NSObject sender)
        {
            var historyDel = ((View.Superview as NSCollectionView).Delegate as HistoryViewDelegate);

            // The decision relies on the label, so the label must be set correctly (see
            // `SetChannelAction`) or the wrong delegate method is called.
            if (lblChannelAction.StringValue == LocExtension.GetString("FollowButton"))
            {
                historyDel.FollowClicked(History);
                lblChannelAction.StringValue = LocExtension.GetString("Unsubscribe");
            }
            else
            {
                historyDel.UnfollowClicked(History);
                lblChannelAction.StringValue = LocExtension.GetString("FollowButton");
            }
        }

        /// <summary>
        /// Passes the bound entry to the delegate's play handler; a null sender does nothing, and
        /// because `SwitchMouseOver` enables the play buttons only over the thumbnail, a click can
        /// only come from there.
        /// </summary>
        [Action("Play_Command:")]
        void Play_Command(NSObject sender)
        {
            if (sender == null) return;
            ((View.Superview as NSCollectionView).Delegate as HistoryViewDelegate).PlayItemClicked(history);
        }
        #endregion
    }
}
