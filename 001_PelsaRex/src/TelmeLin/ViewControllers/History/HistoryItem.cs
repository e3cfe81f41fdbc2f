/*
 * Tracks the pointer over a history tile and reports hover state to its controller through
 * SwitchMouseOver. A tracking area covering the view delivers enter, move and exit events. Each
 * event reports whether the pointer is in the view and whether it sits more than 76 points above
 * the view's bottom edge in window coordinates. The area is rebuilt whenever AppKit asks for
 * tracking areas to be updated, and ParentController must be set before any of these events
 * arrive.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace TelmeLin.ViewControllers.History
{
	[Register ("HistoryItem")]
	public class HistoryItem : NSView
	{
		NSTrackingArea trackingArea;
		bool overThumbnail;

		public HistoryItemController ParentController
		{
			get;
			set;
		}

		public override void UpdateTrackingAreas()
		{
			// Removing the previous area first keeps a single tracking area on the view after each
			// rebuild.
			if (trackingArea != null)
				RemoveTrackingArea (trackingArea);
			
			InitializeTrackingArea ();
			base.UpdateTrackingAreas ();
		}

		void InitializeTrackingArea()
		{
			trackingArea = new NSTrackingArea (Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect | NSTrackingAreaOptions.MouseMoved, this, null);
			AddTrackingArea (trackingArea);

			// Recomputing hover from the pointer's current position keeps the state right when the
			// area is rebuilt while the pointer is already inside.
			var rect = ConvertRectToView (Bounds, null);
			var point = Window.MouseLocationOutsideOfEventStream;

			if (rect.Contains (point)) 
			{
				bool over = point.Y - rect.Y > 76;
				ParentController.SwitchMouseOver (true, over, false);
				return;
			}
			ParentController.SwitchMouseOver (false, false, false);
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib ();
			WantsLayer = true;
		}

		public HistoryItem (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public HistoryItem (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		public override void MouseEntered(NSEvent theEvent)
		{
			overThumbnail = IsMouseOverThumbnail (theEvent);
			ParentController.SwitchMouseOver (true, overThumbnail, false);
			base.MouseEntered (theEvent);
		}

		public override void MouseMoved(NSEvent theEvent)
		{
			// autoHide is true when the pointer stayed on the same side of the 76-point line since
			// the last event; moving from 80 to 90 points keeps it true, while 80 to 70 makes it
			// false.
			var autoHide = overThumbnail == IsMouseOverThumbnail (theEvent);
			overThumbnail = IsMouseOverThumbnail (theEvent);
			ParentController.SwitchMouseOver (true, overThumbnail, autoHide);
			base.MouseMoved (theEvent);
		}

		public override void MouseExited(NSEvent theEvent)
		{
			overThumbnail = false;
			ParentController.SwitchMouseOver (false, false, false);
			base.MouseExited (theEvent);
		}

		bool IsMouseOverThumbnail(NSEvent theEvent)
		{
			// get relative position of this view
			var rect = ConvertRectToView (Bounds, null);
			// Example: with the view's bottom at window Y 100, a pointer at Y 190 is 90 points up,
			// so this returns true.
			return theEvent.LocationInWindow.Y - rect.Y > 76;
		}
	}
}
