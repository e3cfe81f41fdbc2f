/*
 * Tracks the mouse over one download cell and reports hover state to its DownloadItemController
 * through SwitchMouseOver. Whenever AppKit asks for updated tracking areas, the view replaces its
 * tracking area. It then checks right away whether the pointer is already inside, because a
 * pointer that never moves sends no enter event. Enter, move and exit events work out whether the
 * pointer is in the thumbnail zone, which is more than 76 points above the view's bottom edge in
 * window coordinates. ParentController must be set before the first tracking update or mouse
 * event, because every path calls it without a null check.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace TelmeLin.ViewControllers.Download
{
	[Register("DownloadItem")]
	public class DownloadItem : NSView
	{
		/// <summary>
		/// Holds the current tracking area so it can be removed before a new one is added. Without
		/// this, each layout change would stack another area and repeat the events.
		/// </summary>
		NSTrackingArea trackingArea;
		/// <summary>
		/// Remembers the last thumbnail test so MouseMoved can tell whether the pointer crossed the
		/// thumbnail boundary.
		/// </summary>
		bool overThumbnail = false;

		public DownloadItemController ParentController { get; set; }

		public override void UpdateTrackingAreas ()
		{
			if (trackingArea != null){
				RemoveTrackingArea(trackingArea);
			}
			InitializeTrackingArea ();
			base.UpdateTrackingAreas ();
		}

		public override void MouseExited (NSEvent theEvent)
		{
			overThumbnail = false;
			ParentController.SwitchMouseOver (false, false, false);
			base.MouseExited (theEvent);
		}

		public override void MouseEntered (NSEvent theEvent)
		{
			overThumbnail = IsMouseOverThumbnail (theEvent);
			ParentController.SwitchMouseOver (true, overThumbnail, false);
			base.MouseEntered (theEvent);
		}

		public override void MouseMoved (NSEvent theEvent)
		{
			//If it's still in thumbnail - do not let it refresh borders. It could mess with hover buttons.
			bool controlChange = overThumbnail == IsMouseOverThumbnail(theEvent);
			overThumbnail = IsMouseOverThumbnail(theEvent);
			ParentController.SwitchMouseOver (true, overThumbnail, controlChange);
			base.MouseMoved (theEvent);
		}

		bool IsMouseOverThumbnail(NSEvent theEvent)
		{
			// The view's bounds are converted to window coordinates so their Y can be compared
			// with the event's window location.
			var r = ConvertRectToView (Bounds, null);
			return theEvent.LocationInWindow.Y - r.Y > 76; //Difference needed because stuff is moved above with UI size increase.
		}

		void InitializeTrackingArea ()
		{
			// InVisibleRect makes the area follow the visible rectangle, so the Bounds passed here
			// do not go stale after resizing. ActiveAlways keeps hover working when the window is
			// not key.
			trackingArea = new NSTrackingArea (Bounds, NSTrackingAreaOptions.InVisibleRect | NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveAlways, this, null);
			AddTrackingArea (trackingArea);

			// add it if the mouse is already over - important because user may place mouse on it not moving it and don't get tracking functions.
			var r = ConvertRectToView (Bounds, null);
			if (r.Contains (Window.MouseLocationOutsideOfEventStream)) {
				// This is the same above-76 test as IsMouseOverThumbnail, and it is passed as the
				// thumbnail flag.
				bool controlChange = Window.MouseLocationOutsideOfEventStream.Y - r.Y > 76;
				ParentController.SwitchMouseOver (true, controlChange, false);
			} else {
				ParentController.SwitchMouseOver (false, false, false);
			}
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			// to allow background coloring setting
			WantsLayer = true;
		}

		public DownloadItem (IntPtr handle) : base(handle)
		{
			Initialize ();
		}

		public DownloadItem (): base()
		{
			Initialize ();
		}

		[Export("initWithCoder:")]
		public DownloadItem (NSCoder coder) : base(coder)
		{
			Initialize ();
		}

		/// <summary>
		/// All three constructors call this, and it does nothing.
		/// </summary>
		void Initialize ()
		{
		}

		[Outlet]
		NSButton ButtonDownload { get; set; }

		[Outlet]
		NSButton ButtonFlashDownload { get; set; }

		[Outlet]
		NSTextField DateLabel { get; set; }

		/// <summary>
		/// Disposes each outlet that is set and nulls it, so a second call finds nothing left to
		/// release.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (ButtonDownload != null) {
				ButtonDownload.Dispose ();
				ButtonDownload = null;
			}
			if (ButtonFlashDownload != null) {
				ButtonFlashDownload.Dispose ();
				ButtonFlashDownload = null;
			}
			if (DateLabel != null) {
				DateLabel.Dispose ();
				DateLabel = null;
			}
		}
	}
}
