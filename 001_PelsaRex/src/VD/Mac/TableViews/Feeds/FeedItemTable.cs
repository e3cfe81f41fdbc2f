/*
 * Reports the mouse pointer's position over this view to ParentController through SwitchMouseOver:
 * whether the pointer is inside, and whether it lies within the view's leftmost 68 points. The
 * tracking area is rebuilt whenever AppKit asks for it, and each rebuild also computes the current
 * state from the cursor position. The enter, move and exit handlers then keep that state current.
 */
using System;

using Foundation;
using AppKit;

namespace VD.Mac.TableViews.Feeds
{
	[Register ("FeedItemTable")]
	public class FeedItemTable : NSView
	{
		NSTrackingArea trackingArea;
		public FeedItemTableController ParentController { get; set; }

		public override void UpdateTrackingAreas()
		{
			// based on http://stackoverflow.com/questions/18190888/nstrackingarea-and-mouseover-events-in-a-nstableview
			if (trackingArea != null)
			{
				// Removing the previous area first keeps areas from piling up, each sending its
				// own enter, exit and move events.
				RemoveTrackingArea(trackingArea);
			}

			InitializeTrackingArea();

			base.UpdateTrackingAreas();
		}

		void InitializeTrackingArea()
		{
			trackingArea = new NSTrackingArea(Bounds,
											 NSTrackingAreaOptions.ActiveAlways
											 | NSTrackingAreaOptions.InVisibleRect
											 | NSTrackingAreaOptions.MouseEnteredAndExited
											 | NSTrackingAreaOptions.MouseMoved, this, null);
			AddTrackingArea(trackingArea);

			if (Window == null)
				return;
			// A pointer already inside a new tracking area gets no MouseEntered, so the initial
			// state is read from the cursor directly.
			var cursorWindowLocation = Window.MouseLocationOutsideOfEventStream;
			var cellFrame = ConvertRectToView(Bounds, null);

			if (cellFrame.Contains(cursorWindowLocation))
			{
				// For example, with the view at window x 100 and the cursor at 150, the offset is
				// 50, which is under 68, so the flag is true.
				var overThumb = cursorWindowLocation.X - cellFrame.X < 68;
				ParentController.SwitchMouseOver(true, overThumb);
			}
			else
				ParentController.SwitchMouseOver(false, false);
		}

		public override void MouseEntered(NSEvent theEvent)
		{
			ParentController.SwitchMouseOver(true, IsMouseOverThumbnail(theEvent));
			base.MouseEntered(theEvent);
		}

		public override void MouseExited(NSEvent theEvent)
		{
			ParentController.SwitchMouseOver(false, false);
			base.MouseExited(theEvent);
		}
		public override void MouseMoved(NSEvent theEvent)
		{
			ParentController.SwitchMouseOver(true, IsMouseOverThumbnail(theEvent));
			base.MouseMoved(theEvent);
		}

		bool IsMouseOverThumbnail(NSEvent theEvent)
		{
			var cellFrame = ConvertRectToView(Bounds, null);
			// Passing null to ConvertRectToView gives window coordinates, matching
			// LocationInWindow.
			return theEvent.LocationInWindow.X - cellFrame.X < 68;
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			WantsLayer = true;
		}

		public FeedItemTable (IntPtr handle) : base (handle) {
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public FeedItemTable (NSCoder coder) : base (coder) {
			Initialize ();
		}

		void Initialize () {
		}
	}
}
