/*
 * Forwards pointer hover over a download row to its ParentController as SwitchMouseOver(hover,
 * overThumbnail). A tracking area that follows the visible rect delivers enter, move and exit
 * events. It is rebuilt whenever AppKit asks for new tracking areas, and each rebuild also reads
 * the current pointer position directly. The thumbnail zone is the leftmost 68 points of the view,
 * measured in window coordinates.
 */
using System;
using System.Linq;
using AppKit;
using Foundation;
using TelmeLin.Common;
using VD.Core.Models;
using CoreGraphics;

namespace VD.Mac.TableViews.Download
{
    [Register("DownloadItemTable")]
    public class DownloadItemTable : NSView
    {
        /// <summary>
        /// Must be set before events arrive, since every handler calls it without a null check.
        /// </summary>
        public DownloadItemTableController ParentController { get; set; }
        private NSTrackingArea trackingArea;

        public override void UpdateTrackingAreas()
        {
            // Removing the old area first keeps areas from piling up across rebuilds and sending
            // duplicate events.
            if (trackingArea != null)
                RemoveTrackingArea(trackingArea);

            InitializeTrackingArea();
            base.UpdateTrackingAreas();
        }

        public override void MouseExited(NSEvent theEvent)
        {
            // Leaving the view clears both the hover and the thumbnail state.
            ParentController.SwitchMouseOver(false, false);
            base.MouseExited(theEvent);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            ParentController.SwitchMouseOver(true, IsMouseOverThumbnail(theEvent));
            base.MouseEntered(theEvent);
        }

        public override void MouseMoved(NSEvent theEvent)
        {
            ParentController.SwitchMouseOver(true, IsMouseOverThumbnail(theEvent));
            base.MouseMoved(theEvent);
        }

        private bool IsMouseOverThumbnail(NSEvent theEvent)
        {
            // A null target converts to window coordinates, matching LocationInWindow. Example:
            // view at window x 100, pointer at 150 gives 50, inside; pointer at 170 gives 70,
            // outside.
            var frame = ConvertRectToView(Bounds, null);
            var isThumbnail = theEvent.LocationInWindow.X - frame.X < 68;
            return isThumbnail;
        }

        private void InitializeTrackingArea()
        {
            // InVisibleRect makes AppKit track the visible rect rather than these Bounds;
            // ActiveAlways keeps events coming while the app is inactive.
            trackingArea = new NSTrackingArea(this.Bounds, (NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect), this, null);
            AddTrackingArea(trackingArea);

            var frame = ConvertRectToView(Bounds, null);
            // Reads the pointer position at once, because no enter event fires when the view
            // appears or moves under a stationary pointer. A view out of its window is skipped.
            if (Window == null)
                return;
            var point = Window.MouseLocationOutsideOfEventStream;
            if (frame.Contains(point))
            {
                var isThumbnail = point.X - frame.X < 68;
                ParentController.SwitchMouseOver(true, isThumbnail);
            }
            else
            {
                ParentController.SwitchMouseOver(false, false);
            }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            this.WantsLayer = true;
        }

        public DownloadItemTable(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public DownloadItemTable(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
        }
    }
}
