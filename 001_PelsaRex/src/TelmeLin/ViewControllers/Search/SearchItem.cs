using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace TelmeLin.ViewControllers.Search
{
	/// <summary>
	/// View of a search result tile (SearchItem.xib): it tells its controller whether the pointer is
	/// over the tile and whether it is over the thumbnail, the part more than 76 points above the
	/// tile's bottom edge.
	/// </summary>
	[Register ("SearchItem")]
	public class SearchItem : NSView
	{
		NSTrackingArea trackingArea;
		bool overThumbnail;

		public SearchItemController ParentController { get; set; }

		public SearchItem (IntPtr handle) : base (handle)
		{
		}

		public SearchItem () : base ()
		{
		}

		[Export ("initWithCoder:")]
		public SearchItem (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			// Needed for the background colours of the tile.
			WantsLayer = true;
		}

		public override void UpdateTrackingAreas ()
		{
			if (trackingArea != null)
				RemoveTrackingArea (trackingArea);
			InitializeTrackingArea ();
			base.UpdateTrackingAreas ();
		}

		public override void MouseEntered (NSEvent theEvent)
		{
			overThumbnail = IsMouseOverThumbnail (theEvent.LocationInWindow);
			ParentController?.SwitchMouseOver (true, overThumbnail, false);
			base.MouseEntered (theEvent);
		}

		public override void MouseMoved (NSEvent theEvent)
		{
			// A move inside the same part of the tile is passed as a mouse-move update, which
			// skips the blur transition.
			bool over = IsMouseOverThumbnail (theEvent.LocationInWindow);
			bool samePart = overThumbnail == over;
			overThumbnail = over;
			ParentController?.SwitchMouseOver (true, overThumbnail, samePart);
			base.MouseMoved (theEvent);
		}

		public override void MouseExited (NSEvent theEvent)
		{
			overThumbnail = false;
			ParentController?.SwitchMouseOver (false, false, false);
			base.MouseExited (theEvent);
		}

		bool IsMouseOverThumbnail (CGPoint locationInWindow)
		{
			var rect = ConvertRectToView (Bounds, null);
			return locationInWindow.Y - rect.Y > 76;
		}

		void InitializeTrackingArea ()
		{
			trackingArea = new NSTrackingArea (Bounds, NSTrackingAreaOptions.InVisibleRect | NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveAlways, this, null);
			AddTrackingArea (trackingArea);

			// A tile that appears under a still pointer gets no MouseEntered, so the pointer is
			// checked here.
			if (Window == null)
				return;
			var rect = ConvertRectToView (Bounds, null);
			var mouse = Window.MouseLocationOutsideOfEventStream;
			if (rect.Contains (mouse)) {
				overThumbnail = IsMouseOverThumbnail (mouse);
				ParentController?.SwitchMouseOver (true, overThumbnail, false);
			} else {
				ParentController?.SwitchMouseOver (false, false, false);
			}
		}
	}
}
