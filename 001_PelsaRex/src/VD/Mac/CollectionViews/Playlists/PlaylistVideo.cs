/*
 * The backing view of a playlist tile. Once loaded from the nib it turns on a layer and shows the
 * pointing-hand cursor while the pointer is over it. Because of InVisibleRect, AppKit tracks the
 * view's visible rect rather than the Bounds passed in, so the area stays correct when the view
 * resizes.
 */
namespace VD.Mac.CollectionViews.Playlists
{
    using AppKit;
    using Foundation;
    using System;

    [Register("PlaylistVideo")]
    public class PlaylistVideo : NSView
    {
        #region Private Fields

        private NSTrackingArea trackingArea;

        #endregion Private Fields

        #region Public Methods

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // Setup the view's layer to support drawing -- Very important!
            this.WantsLayer = true;

            // ActiveAlways keeps cursor updates coming even when the window is not key, and the
            // owner is this view, so CursorUpdate below receives them.
            this.trackingArea = new NSTrackingArea(
                this.Bounds,
                NSTrackingAreaOptions.CursorUpdate | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect,
                this,
                null);

            this.AddTrackingArea(this.trackingArea);
        }

        public override void CursorUpdate(NSEvent theEvent)
        {
            base.CursorUpdate(theEvent);

            // The cursor is set after the base call, so the hand replaces whatever cursor the base
            // class chose.
            NSCursor.PointingHandCursor.Set();
        }

        #endregion Public Methods

        #region Public Constructors
        public PlaylistVideo(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public PlaylistVideo(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        #endregion Public Constructors

        #region Private Methods

        private void Initialize()
        {
        }

        #endregion Private Methods
    }
}
