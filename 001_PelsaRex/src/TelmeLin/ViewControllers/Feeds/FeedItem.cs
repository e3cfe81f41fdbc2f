/*
 * Tracks the pointer over a feed tile view and reports hover state to its FeedItemController
 * through SwitchMouseOver. AppKit asks the view to update its tracking areas, and each time the
 * view rebuilds a tracking area that delivers enter, move and exit events. Each event decides
 * whether the pointer is over the thumbnail part of the view from its height above the view's
 * bottom edge.
 */
using System;
using AppKit;
using Foundation;

namespace TelmeLin.ViewControllers.Feeds;

[Register(nameof(FeedItem))]
public class FeedItem : NSView
{
    public FeedItemController ParentController { get; set; }
    private NSTrackingArea trackingArea;
    private bool overThumbnail;

    public override void UpdateTrackingAreas()
    {
        // update tracking area
        if (trackingArea != null)
        {
            // The old area is removed before a new one is added, so the view holds only one area
            // of its own at a time.
            RemoveTrackingArea(trackingArea);
        }

        InitializeTrackingArea();

        base.UpdateTrackingAreas();
    }

    private void InitializeTrackingArea()
    {
        //Initialize the tracking area
        var mouseOptions = (NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect);
        // With InVisibleRect the area follows the view's visible rectangle, so Bounds here does
        // not fix its size. ActiveAlways keeps events coming while the window is not key.
        trackingArea = new NSTrackingArea(Bounds, mouseOptions, this, null);
        AddTrackingArea(trackingArea);

        // The pointer is checked at once because a rebuilt area gets no entered event when the
        // pointer is already inside it. Both rect and the mouse location are in window
        // coordinates.
        var rect = ConvertRectToView(Bounds, null);
        var mouseLocation = Window.MouseLocationOutsideOfEventStream;
        if (rect.Contains(mouseLocation))
        {
            var overTumbnail = mouseLocation.Y - rect.Y > 76;
            ParentController.SwitchMouseOver(true, overTumbnail, false);
        }
        else
        {
            ParentController.SwitchMouseOver(false, false, false);
        }
    }

    public override void MouseEntered(NSEvent theEvent)
    {
        overThumbnail = IsMouseOverThumbnail(theEvent);
        ParentController.SwitchMouseOver(true, overThumbnail, false);
        base.MouseEntered(theEvent);
    }

    public override void MouseMoved(NSEvent theEvent)
    {
        // change is true when the pointer stayed on the same side of the thumbnail boundary as at
        // the previous event.
        var change = overThumbnail == IsMouseOverThumbnail(theEvent);
        overThumbnail = IsMouseOverThumbnail(theEvent);
        ParentController.SwitchMouseOver(true, overThumbnail, change);
        base.MouseMoved(theEvent);
    }

    public override void MouseExited(NSEvent theEvent)
    {
        overThumbnail = false;
        ParentController.SwitchMouseOver(false, false, false);
        base.MouseExited(theEvent);
    }

    private bool IsMouseOverThumbnail(NSEvent theEvent)
    {
        var rect = ConvertRectToView(Bounds, null);
        // Window coordinates grow upward, so this is the pointer's height above the view's bottom
        // edge. With rect.Y at 100, a pointer at Y 190 gives 90, which exceeds 76 and counts as
        // over the thumbnail, while Y 170 gives 70 and does not.
        return theEvent.LocationInWindow.Y - rect.Y > 76;
    }

    public override void AwakeFromNib()
    {
        base.AwakeFromNib();
        WantsLayer = true;
    }

    public FeedItem(IntPtr handle) : base(handle)
    {
        Initialize();
    }

    [Export("initWithCoder:")]
    public FeedItem(NSCoder coder) : base(coder)
    {
        Initialize();
    }

    void Initialize()
    {
    }
}
